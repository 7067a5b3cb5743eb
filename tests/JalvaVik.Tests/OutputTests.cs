/*
 * Tests the graphics SignalR hub on the in-memory test server. Connect opens a client and records
 * each message it receives as "Name payload" in a list. A client then registers as an output or as
 * a monitor, and the test checks the order of messages, that a persistent graphic taken earlier is
 * replayed without its entry animation, and OutputStateService's count of connected outputs. A
 * second test checks where the output page and its script are served.
 */
using System.Text.Json;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using JalvaVik.Web.Hubs;

namespace JalvaVik.Tests;

public class OutputTests
{
    /// <summary>
    /// The HttpMessageHandlerFactory routes the connection through TestServer's handler, so no real
    /// socket is opened. Handlers run off the test thread, which is why every write to the log, and
    /// every read in the tests, takes the lock on the list.
    /// </summary>
    internal static async Task<(HubConnection Hub, List<string> Log)> Connect(AppFactory app)
    {
        var log = new List<string>();
        var hub = new HubConnectionBuilder()
            .WithUrl(new Uri(app.Server.BaseAddress, "hubs/graphics"), o => o.HttpMessageHandlerFactory = _ => app.Server.CreateHandler())
            .Build();
        void On(string name) => hub.On(name, new[] { typeof(JsonElement) }, a => { lock (log) log.Add(name + " " + a[0]); return Task.CompletedTask; });
        // Handlers are registered before StartAsync so that no message sent during registration is
        // missed.
        foreach (var m in new[] { "SetDemo", "SetTheme", "SetLayers", "SetContentRegion", "Take", "SetWindows" }) On(m);
        hub.On("Registered", () => { lock (log) log.Add("Registered"); });
        await hub.StartAsync();
        return (hub, log);
    }

    [Fact]
    public async Task An_output_that_registers_after_a_take_gets_the_state_then_the_take_without_entry_animation()
    {
        await using var app = new AppFactory();
        // The graphic is taken before any client connects, so an output can only learn of it
        // through the state replayed when it registers.
        await app.Services.GetRequiredService<GraphicsBroadcaster>().TakePersistent(new GraphicCommand("scoreboard-1", "Scoreboard", new { homeScore = 2 }));
        var outputs = app.Services.GetRequiredService<OutputStateService>();

        var (output, log) = await Connect(app);
        await output.InvokeAsync("RegisterAsOutput");
        // Polls for up to 50 × 50 ms = 2.5 s until the hub confirms registration.
        for (int i = 0; i < 50 && !log.Contains("Registered"); i++) await Task.Delay(50);
        // The state messages come first, then the replayed Take, and "Registered" comes last.
        // SetWindows is handled but is not expected here.
        Assert.Equal(["SetDemo", "SetTheme", "SetLayers", "SetContentRegion", "Take", "Registered"], log.Select(l => l.Split(' ')[0]));
        Assert.Equal("SetDemo True", log[0]);
        // The [5..] skips the "Take " prefix, leaving only the JSON payload to parse.
        var take = JsonDocument.Parse(log[4][5..]).RootElement;
        Assert.Equal(("scoreboard-1", "Scoreboard", false), (take.GetProperty("instanceId").GetString(), take.GetProperty("kind").GetString(), take.GetProperty("animateIn").GetBoolean()));
        Assert.Equal(2, take.GetProperty("data").GetProperty("homeScore").GetInt32());
        Assert.Equal(1, outputs.ConnectedCount);

        // A monitor also receives the replayed Take, but ConnectedCount stays at 1, so monitors
        // are not counted as outputs.
        var (monitor, mlog) = await Connect(app);
        await monitor.InvokeAsync("RegisterAsMonitor");
        for (int i = 0; i < 50 && !mlog.Contains("Registered"); i++) await Task.Delay(50);
        Assert.Contains(mlog, l => l.StartsWith("Take"));
        Assert.Equal(1, outputs.ConnectedCount);

        await output.DisposeAsync();
        // The disconnect is handled asynchronously, so the test polls until the count drops to 0.
        for (int i = 0; i < 50 && outputs.ConnectedCount > 0; i++) await Task.Delay(50);
        Assert.Equal(0, outputs.ConnectedCount);
        await monitor.DisposeAsync();
    }

    [Fact]
    public async Task Output_page_is_served_at_output_and_output_html()
    {
        await using var app = new AppFactory();
        var http = app.CreateClient();
        var page = await http.GetStringAsync("/output");
        Assert.Contains("/output.js", page);
        // /output and /output.html must return the same page, and the script it references must
        // contain the monitor registration.
        Assert.Equal(page, await http.GetStringAsync("/output.html"));
        Assert.Contains("RegisterAsMonitor", await http.GetStringAsync("/output.js"));
    }
}

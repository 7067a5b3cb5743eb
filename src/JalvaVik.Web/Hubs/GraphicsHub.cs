/*
 * SignalR hub where overlay and monitor clients join one shared outputs group, and each newcomer
 * gets the current scene state replayed to it. Registration sends the demo flag, then each scene
 * part that is not null, then the remembered persistent commands, and finally "Registered".
 * OutputStateService counts only overlay connections and raises Changed on every add or remove.
 */
using Microsoft.AspNetCore.SignalR;
using JalvaVik.Infrastructure.Services;

namespace JalvaVik.Web.Hubs;

public class GraphicsHub : Hub
{
    public const string OutputsGroup = "outputs";

    private readonly OutputStateService _state;
    private readonly SceneStateService _scene;
    private readonly LicenseService _lisans;

    public GraphicsHub(OutputStateService state, SceneStateService scene, LicenseService lisans)
    {
        _state = state;
        _scene = scene;
        _lisans = lisans;
    }

    public Task RegisterAsOutput() => Register(monitor: false);

    /// <summary>Monitör kaydı: replay state alır, ama overlay bağlı sayılmaz
    /// (ConnectedCount'a eklenmez). Grup/replay mekanizması aynı.</summary>
    public Task RegisterAsMonitor() => Register(monitor: true);

    private async Task Register(bool monitor)
    {
        // Joining the group before capturing state means broadcasts sent while the replay runs
        // also reach this caller.
        await Groups.AddToGroupAsync(Context.ConnectionId, OutputsGroup);
        if (!monitor)
            _state.Add(Context.ConnectionId);

        await Clients.Caller.SendAsync("SetDemo", _lisans.Current.Demo);

        var s = _scene.Capture();

        if (s.Theme != null)
            await Clients.Caller.SendAsync("SetTheme", s.Theme);

        if (s.Layers != null)
            await Clients.Caller.SendAsync("SetLayers", s.Layers);

        if (s.Templates != null)
            await Clients.Caller.SendAsync("SetTemplates", s.Templates);

        if (s.Logo != null)
            await Clients.Caller.SendAsync("SetLogo", s.Logo);

        if (s.Ticker != null)
            await Clients.Caller.SendAsync("SetTicker", s.Ticker);

        if (s.Windows != null)
            await Clients.Caller.SendAsync("SetWindows", s.Windows);

        if (s.Background != null)
            await Clients.Caller.SendAsync("SetBackground", s.Background);

        if (s.Kulak != null)
            await Clients.Caller.SendAsync("SetKulak", s.Kulak);

        if (s.Clock != null)
            await Clients.Caller.SendAsync("SetClock", s.Clock);

        if (s.ContentRegion != null)
            await Clients.Caller.SendAsync("SetContentRegion", s.ContentRegion);

        if (s.Content != null)
            await Clients.Caller.SendAsync("SetContent", s.Content);

        // Sorting by InstanceId gives a fixed replay order. AnimateIn is turned off so the
        // graphics that are already on air appear at once instead of animating in again.
        foreach (var persistent in s.Persistent.Values.OrderBy(c => c.InstanceId))
            await Clients.Caller.SendAsync("Take", persistent with { AnimateIn = false });

        // Marks the end of the replay for the client.
        await Clients.Caller.SendAsync("Registered");
    }

    public long GetServerTime() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    public override Task OnDisconnectedAsync(Exception? exception)
    {
        // Monitors were never added, so removing one is a no-op on the dictionary, but Changed
        // still fires.
        _state.Remove(Context.ConnectionId);
        return base.OnDisconnectedAsync(exception);
    }
}

public class OutputStateService
{
    /// <summary>
    /// Used as a concurrent set, and the byte value is ignored. Because Add uses the indexer, a
    /// repeated connection id is counted only once.
    /// </summary>
    private readonly System.Collections.Concurrent.ConcurrentDictionary<string, byte> _outputs = new();

    public int ConnectedCount => _outputs.Count;
    public event Action? Changed;

    public void Add(string connectionId)
    {
        _outputs[connectionId] = 1;
        Changed?.Invoke();
    }

    public void Remove(string connectionId)
    {
        _outputs.TryRemove(connectionId, out _);
        Changed?.Invoke();
    }
}

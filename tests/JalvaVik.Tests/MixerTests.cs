/*
 * Starts three web apps on free loopback ports and drives one MixerControlService against them:
 * two built by ObsStub.Program.Build, one of them with a password, and one built by
 * VmixStub.Program.Build. xUnit creates a fresh class instance for each test, so every test gets
 * new apps through InitializeAsync and a new mixer. Each test builds MixerSettings from a
 * SceneConfig that carries an app's real port. It then checks the result objects the mixer
 * returns, and also the app's own state: OBS through the ObsState service's Handle method, vMix
 * through the XML served at /api/.
 */
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using JalvaVik.Domain;
using JalvaVik.Infrastructure.Services;

namespace JalvaVik.Tests;

/// <summary>Drives MixerControlService against the OBS and vMix stand-ins, started here on free ports.</summary>
public class MixerTests : IAsyncLifetime
{
    /// <summary>
    /// Assigned in InitializeAsync before any test runs; the null! only silences the nullable
    /// warning until then.
    /// </summary>
    private WebApplication obs = null!, obsLocked = null!, vmix = null!;
    /// <summary>
    /// Built directly from the two control services, without DI, so these tests need no AppFactory.
    /// </summary>
    private readonly MixerControlService mixer = new(new ObsControlService(), new VmixControlService());

    internal static async Task<WebApplication> Start(Func<string[], WebApplication> build, params string[] args)
    {
        var app = build(["--Urls", "http://127.0.0.1:0", .. args]);
        await app.StartAsync();
        return app;
    }

    /// <summary>
    /// Once started, app.Urls reports the bound address, so this returns the port the OS actually
    /// chose rather than 0.
    /// </summary>
    internal static int Port(WebApplication app) => new Uri(app.Urls.First()).Port;

    public async Task InitializeAsync()
    {
        obs = await Start(ObsStub.Program.Build);
        obsLocked = await Start(ObsStub.Program.Build, "--Password", "gizli");
        vmix = await Start(VmixStub.Program.Build);
    }

    public async Task DisposeAsync()
    {
        foreach (var a in new[] { obs, obsLocked, vmix }) await a.DisposeAsync();
    }

    /// <summary>
    /// Turns on OBS auto-connect at the given app's port. The empty default password suits the two
    /// apps started without --Password.
    /// </summary>
    private static MixerSettings Obs(WebApplication app, string password = "") =>
        MixerSettings.From(new SceneConfig { MixerKind = "obs", ObsAutoConnect = true, ObsPort = Port(app), ObsPassword = password });

    /// <summary>
    /// X is order * 500, so order 0 sits at X 0 and order 1 at X 500, and the 480-wide windows
    /// never overlap.
    /// </summary>
    private static LayoutWindow Win(int id, string name, int order, string kind = "color") =>
        new() { Id = id, Name = name, Order = order, X = order * 500, Width = 480, Height = 270, ObsSourceKind = kind };

    [Fact]
    public void Settings_default_to_obs_on_this_machine_with_both_mixers_off()
    {
        // A blank host and port 0 are expected to fall back to the defaults asserted below. With
        // neither auto-connect flag set, AutoConnect stays false.
        var s = MixerSettings.From(new SceneConfig { ObsHost = " ", ObsPort = 0 });
        Assert.Equal(("OBS", false, false), (s.Label, s.IsVmix, s.AutoConnect));
        Assert.Equal(("127.0.0.1", 4455, "", true), (s.Obs.Host, s.Obs.Port, s.Obs.Password, s.Obs.HideUnassigned));
        Assert.Equal(("127.0.0.1", 8088, ""), (s.Vmix.Host, s.Vmix.Port, s.Vmix.User));
        // The kind is matched after trimming and without regard to case, so " VMIX " selects vMix.
        // AutoConnect then follows VmixAutoConnect.
        var v = MixerSettings.From(new SceneConfig { MixerKind = " VMIX ", VmixAutoConnect = true });
        Assert.Equal(("vMix", true, true), (v.Label, v.IsVmix, v.AutoConnect));
    }

    [Fact]
    public async Task Obs_connects_with_and_without_a_password_and_a_wrong_one_or_closed_port_gives_an_error()
    {
        // A fresh OBS app reports "Scene" as its program scene, and TestAsync returns that name
        // when it succeeds.
        var open = await mixer.TestAsync(Obs(obs));
        Assert.True(open.Ok, open.Error);
        Assert.Equal("Scene", open.Scene);
        Assert.True(await mixer.PingAsync(Obs(obs)));

        var locked = await mixer.TestAsync(Obs(obsLocked, "gizli"));
        Assert.True(locked.Ok, locked.Error);

        // A password that does not match must come back as Ok false with a message, not as an
        // exception.
        var wrong = await mixer.TestAsync(Obs(obsLocked, "yanlis"));
        Assert.False(wrong.Ok);
        Assert.False(string.IsNullOrEmpty(wrong.Error));

        // Port 1 is expected to refuse the connection. WaitAsync caps the wait at 10 seconds, so a
        // hanging connect fails the test instead of stalling it.
        var closed = MixerSettings.From(new SceneConfig { ObsAutoConnect = true, ObsPort = 1 });
        var none = await mixer.TestAsync(closed).WaitAsync(TimeSpan.FromSeconds(10));
        Assert.False(none.Ok);
        Assert.False(string.IsNullOrEmpty(none.Error));
    }

    [Fact]
    public async Task Setting_up_one_scene_creates_it_and_its_sources_and_returns_their_names()
    {
        var s = Obs(obs);
        var windows = new[] { Win(1, "Sunucu", 0), Win(2, "Konuk", 1) };
        // With names assigned by default, each window gets an ObsSourceName. Sorting with Order()
        // makes the check independent of creation order, and the source list also holds "MAIN"
        // besides the window sources.
        var r = await mixer.SetupSceneAsync(s, new ObsScenePlan("Stüdyo", windows), "http://localhost:5275/output");
        Assert.True(r.Ok, r.Error);
        Assert.True(r.SceneCreated);
        Assert.Equal(["Konuk", "Sunucu"], windows.Select(w => w.ObsSourceName).Order());
        var sources = await mixer.GetSourceNamesAsync(s);
        Assert.Contains("Sunucu", sources);
        Assert.Contains("MAIN", sources);
    }

    [Fact]
    public async Task Rebuild_apply_and_hide_change_the_scenes_and_switch_the_program_scene()
    {
        var s = Obs(obs);
        var a = new[] { Win(1, "A1", 0) };
        var b = new[] { Win(2, "B1", 0), Win(3, "B2", 1) };
        // Both plans are built in one call, and Scenes counts the scenes it produced.
        var r = await mixer.RebuildScenesAsync(s, [new ObsScenePlan("Sahne A", a), new ObsScenePlan("Sahne B", b)], "http://localhost:5275/output");
        Assert.True(r.Ok, r.Error);
        Assert.Equal(2, r.Scenes);

        // live: true must make "Sahne B" the program scene, which is read straight from the app's
        // ObsState.
        var applied = await mixer.ApplyWindowsAsync(s, b, "Sahne B", live: true);
        Assert.True(applied.Ok, applied.Error);
        var state = obs.Services.GetRequiredService<ObsStub.ObsState>();
        Assert.Equal("Sahne B", (string?)state.Handle("GetSceneList", new()).Data!["currentProgramSceneName"]);

        var hidden = await mixer.HideWindowsAsync(s, b, "Sahne B");
        Assert.True(hidden.Ok, hidden.Error);
        // After hiding, both B items must still exist in the scene but have sceneItemEnabled
        // false.
        var items = state.Handle("GetSceneItemList", new() { ["sceneName"] = "Sahne B" }).Data!["sceneItems"]!.AsArray();
        Assert.All(items.Where(i => (string?)i!["sourceName"] is "B1" or "B2"), i => Assert.False((bool)i!["sceneItemEnabled"]!));
    }

    [Fact]
    public async Task Bind_plan_marks_windows_bound_or_missing_and_applying_binds_the_missing_ones()
    {
        var s = Obs(obs);
        // Only "Spiker" gets a source here, so planning the two windows below finds one bound and
        // one missing.
        await mixer.SetupSceneAsync(s, new ObsScenePlan("Haber", [Win(1, "Spiker", 0)]), "http://localhost:5275/output");
        var windows = new[] { Win(1, "Spiker", 0), Win(2, "Muhabir", 1, "browser") };
        var plan = ObsControlService.PlanScene(7, "Haber", windows, await mixer.GetSourceNamesAsync(s));
        Assert.Equal((1, 1), (plan.BoundCount, plan.MissingCount));
        Assert.Equal(ObsBindState.Missing, plan.Windows.Single(w => w.Window.Name == "Muhabir").State);

        // assignNames: false keeps the window names as they are. Running setup again creates the
        // missing source, so a new plan finds nothing missing.
        var r = await mixer.SetupSceneAsync(s, new ObsScenePlan("Haber", windows), "http://localhost:5275/output", assignNames: false);
        Assert.True(r.Ok, r.Error);
        var again = ObsControlService.PlanScene(7, "Haber", windows, await mixer.GetSourceNamesAsync(s));
        Assert.Equal(0, again.MissingCount);
    }

    [Fact]
    public async Task Vmix_connects_applies_and_hides_overlay_layers()
    {
        // Only VmixPort is set; host and user come from the defaults checked in the first test.
        var s = MixerSettings.From(new SceneConfig { MixerKind = "vmix", VmixAutoConnect = true, VmixPort = Port(vmix) });
        var t = await mixer.TestAsync(s);
        Assert.True(t.Ok, t.Error);
        Assert.Equal(["Cam 1", "Cam 2", "Program Mix"], await mixer.GetSourceNamesAsync(s));

        var w = Win(1, "Sol", 0);
        w.VmixSourceName = "Cam 2";
        Assert.True((await mixer.ApplyWindowsAsync(s, [w])).Ok);
        // Reads the vMix app's XML state synchronously through .Result. This is done once after
        // apply and once after hide.
        XElement State() => XElement.Parse(new HttpClient().GetStringAsync($"http://127.0.0.1:{Port(vmix)}/api/").Result);
        var overlay = State().Descendants("input").Single(i => (string?)i.Attribute("number") == "3").Element("overlay");
        Assert.NotNull(overlay);
        // The rectangle comes from Win(1, "Sol", 0): X 0, Y 0, 480 by 270.
        Assert.Equal("0,0,480,270", (string?)overlay!.Attribute("rectangle"));

        Assert.True((await mixer.HideWindowsAsync(s, [w])).Ok);
        // Hiding must remove every overlay element, not only the one on input 3.
        Assert.Empty(State().Descendants("overlay"));
    }
}

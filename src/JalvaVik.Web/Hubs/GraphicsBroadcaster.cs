using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using JalvaVik.Domain;
using JalvaVik.Infrastructure.Data;
using JalvaVik.Infrastructure.Services;

namespace JalvaVik.Web.Hubs;

public class GraphicsBroadcaster
{
    private readonly IHubContext<GraphicsHub> _hub;
    private readonly SceneStateService _scene;

    public GraphicsBroadcaster(IHubContext<GraphicsHub> hub, SceneStateService scene)
    {
        _hub = hub;
        _scene = scene;
    }

    /// <summary>
    /// Every broadcast goes only to this group, which also holds monitors, so monitors see the same
    /// commands as counted outputs.
    /// </summary>
    private IClientProxy Outputs => _hub.Clients.Group(GraphicsHub.OutputsGroup);

    /// <summary>PERSISTENT layer — stays on air until explicitly cleared or
    /// replaced. The latest command per InstanceId is remembered so newly
    /// connected outputs can replay them.</summary>
    public Task TakePersistent(GraphicCommand cmd)
    {
        // Recorded before sending, so an output that registers in between still gets the command
        // through replay.
        _scene.SetPersistent(cmd);
        return Outputs.SendAsync("Take", cmd);
    }

    /// <summary>Removes a single persistent command. The replay state forgets it
    /// so a refreshing output doesn't bring it back. The animateOut flag is
    /// forwarded verbatim to the outputs.</summary>
    public Task ClearPersistent(string instanceId, bool animateOut = true)
    {
        // Forgotten before the send, so a refreshing output never replays a graphic that has
        // already been cleared.
        _scene.ClearPersistent(instanceId);
        return Outputs.SendAsync("Clear", instanceId, animateOut);
    }

    /// <summary>TRANSIENT layer — sent to the outputs but never recorded,
    /// so it is never replayed.</summary>
    public Task TakeTransient(GraphicCommand cmd) => Outputs.SendAsync("Take", cmd);

    /// <summary>Clears a single transient instance by id.</summary>
    public Task ClearTransient(string instanceId) => Outputs.SendAsync("Clear", instanceId, true);

    /// <summary>Propagates the license demo flag to every connected output.</summary>
    public Task SetDemo(bool demo) => Outputs.SendAsync("SetDemo", demo);

    /// <summary>Sends fresh per-field data to an already-rendered persistent
    /// graphic instance without re-mounting.</summary>
    public Task Update(string instanceId, object data)
    {
        // Stored so that replay mounts the graphic with its latest data, not the data it was taken
        // with.
        _scene.UpdatePersistentData(instanceId, data);
        return Outputs.SendAsync("Update", instanceId, data);
    }

    /// <summary>Wipes every persistent layer on every output and forgets the
    /// current lineup team.</summary>
    public Task ClearAll()
    {
        _scene.ClearAllPersistent();
        // The lineup team id lives outside the persistent map, so it has to be reset on its own.
        _scene.SetLineupTeamId(null);
        return Outputs.SendAsync("ClearAll");
    }

    /// <summary>
    /// Lineups and bants go through the persistent layer, so they survive an output refresh.
    /// </summary>
    public Task TakeLineup(GraphicCommand cmd) => TakePersistent(cmd);
    public Task ClearLineup(string instanceId)
    {
        // Reset before the clear, so replay never keeps a team id for a lineup that is gone.
        _scene.SetLineupTeamId(null);
        return ClearPersistent(instanceId, true);
    }

    public Task SetWindows(object windows)
    {
        _scene.SetWindows(windows);
        return Outputs.SendAsync("SetWindows", windows);
    }

    public Task SetLogo(string? logo)
    {
        _scene.SetLogo(logo);
        return Outputs.SendAsync("SetLogo", logo);
    }

    public Task SetLayers(object layers)
    {
        _scene.SetLayers(layers);
        return Outputs.SendAsync("SetLayers", layers);
    }

    public Task SetTicker(object ticker)
    {
        _scene.SetTicker(ticker);
        return Outputs.SendAsync("SetTicker", ticker);
    }

    public Task SetContentRegion(object region)
    {
        _scene.SetContentRegion(region);
        return Outputs.SendAsync("SetContentRegion", region);
    }

    public Task SetContent(object content)
    {
        _scene.SetContent(content);
        return Outputs.SendAsync("SetContent", content);
    }

    public Task ClearContent()
    {
        _scene.ClearContent();
        return Outputs.SendAsync("ClearContent");
    }

    public Task SetTheme(object theme)
    {
        _scene.SetTheme(theme);
        return Outputs.SendAsync("SetTheme", theme);
    }

    public Task SetBackground(object background)
    {
        _scene.SetBackground(background);
        return Outputs.SendAsync("SetBackground", background);
    }

    public Task SetKulak(object kulak)
    {
        _scene.SetKulak(kulak);
        return Outputs.SendAsync("SetKulak", kulak);
    }

    public Task SetClock(object clock)
    {
        _scene.SetClock(clock);
        return Outputs.SendAsync("SetClock", clock);
    }

    public Task SetTemplates(object templates)
    {
        _scene.SetTemplates(templates);
        return Outputs.SendAsync("SetTemplates", templates);
    }

    /// <summary>
    /// Fills the live state from the stored settings and sends it to the open outputs: at start,
    /// so an output that connects after a restart gets the same look, and after a restore.
    /// </summary>
    public async Task LoadAsync(JalvaVikDbContext db, SceneConfig cfg, TemplateService templates)
    {
        templates.RefreshInstalledPresets();
        await SetTemplates(SceneMapper.Templates(templates));
        await SetTheme(SceneMapper.Theme(cfg));
        await SetLayers(SceneMapper.Layers(cfg));
        await SetContentRegion(SceneMapper.ContentRegion(cfg));
        await SetLogo(cfg.LogoActive ? cfg.LogoPath : null);
        await SetTicker(cfg.TickerActive ? SceneMapper.Ticker(cfg) : null!);
        await SetKulak(cfg.KulakActive ? SceneMapper.Kulak(cfg) : null!);
        await SetClock(cfg.ClockActive ? SceneMapper.Clock(cfg) : null!);
        var scene = cfg.ActiveSceneId is int sceneId ? await db.Scenes.FindAsync(sceneId) : null;
        _scene.SetActiveSceneId(scene?.Id);
        await SetWindows(scene is null ? null! : SceneMapper.Windows(await db.LayoutWindows.Where(w => w.SceneId == scene.Id).ToListAsync()));
        await SetBackground(scene is null ? null! : SceneMapper.Background(scene));
    }

    public Task SetBant(GraphicCommand cmd) => TakePersistent(cmd);
    public Task ClearBant(string instanceId) => ClearPersistent(instanceId, true);
}

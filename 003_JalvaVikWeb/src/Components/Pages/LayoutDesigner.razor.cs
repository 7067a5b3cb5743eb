using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using JalvaVik.Domain;
using JalvaVik.Infrastructure.Data;
using JalvaVik.Infrastructure.Services;
using JalvaVik.Web.Components.Layout;
using JalvaVik.Web.Components.Shared;
using JalvaVik.Web.Hubs;
using JalvaVik.Web.Services;

namespace JalvaVik.Web.Components.Pages;

[Layout(typeof(ConsoleLayout))]
[Route("/sahne")]
[Route("/hazirlik")]
public partial class LayoutDesigner : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Inline CSS values for the page's buttons and highlights; changing them alters every element
    /// that interpolates these strings, since no stylesheet class backs them.
    /// </summary>
    private const string Accent = "#2f6df6";
    private const string BtnGhost = "padding:7px 12px;background:#151b29;border:1px solid #262e42;color:#c6cede;border-radius:7px;font-weight:600;font-size:12px;cursor:pointer;white-space:nowrap";
    private const string BtnDanger = "padding:6px 11px;background:#1d1016;border:1px solid #6e1f2e;color:#ff7585;border-radius:6px;font-weight:600;font-size:12px;cursor:pointer";

    /// <summary>
    /// Null until the first mixer status arrives, so markup reading it must handle the
    /// not-yet-known state.
    /// </summary>
    private MixerStatus? mixerStatus;
    private int? selWinId;
    private bool regionVisiblePreview;
    private Scene? currentScene;
    private string? logoError;
    private ElementReference previewEl;
    private IJSObjectReference? dragModule;
    private DotNetObjectReference<LayoutDesigner>? selfRef;
    private bool subscribed;
    /// <summary>
    /// Tri-state: null means no template check has run yet, distinct from a failed check.
    /// </summary>
    private bool? tplOk;
    private string? tplMsg;
    private string? tplMsgKind;
    private string? icerikError;
    private string? bgError;
    /// <summary>
    /// Null means no mixer action attempted yet; true or false is the last outcome shown with
    /// mixerMsg.
    /// </summary>
    private bool? mixerOk;
    private string? mixerMsg;
    private bool mixerConnected;
    private ObsBindPrompt? obsBind;
    private bool obsSceneBusy;
    private bool obsSceneOk;
    private string? obsSceneMsg;

    [Inject] private ILocalization L { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private IDbContextFactory<JalvaVikDbContext> DbFactory { get; set; } = default!;
    [Inject] private TemplateService Tpl { get; set; } = default!;
    [Inject] private MixerControlService Mixer { get; set; } = default!;
    [Inject] private MediaStorageService Media { get; set; } = default!;
    [Inject] private GraphicsBroadcaster Broadcaster { get; set; } = default!;
    [Inject] private SceneStateService SceneState { get; set; } = default!;
    [Inject] private OutputStateService OutputState { get; set; } = default!;
    [Inject] private BroadcastProfileService Profiles { get; set; } = default!;

    private static readonly string[] Tabs = ["sahneler", "logo", "icerik", "obs", "tasarim", "panel", "katman", "akis"];
    private const long MaxImageBytes = 5 * 1024 * 1024;
    private static readonly CultureInfo TrKultur = CultureInfo.GetCultureInfo("tr-TR");

    private SceneConfig cfg = new();
    private string tab = "sahneler";
    private MixerSettings Mix => MixerSettings.From(cfg);
    private List<Scene> scenes = [];
    private List<LayoutWindow> windows = [];
    private List<string> mixerSources = [];
    private List<TickerMessage> tickerMsgs = [];
    private List<Guest> guests = [];
    private List<Poll> polls = [];
    private List<CallToAction> ctas = [];
    private List<Sponsor> sponsorlar = [];
    private string profileId = "";
    private List<string> layerOrder = [];
    private HashSet<string> hiddenPanelObjs = new(StringComparer.OrdinalIgnoreCase);

    // ==================== yaşam döngüsü ====================

    protected override async Task OnInitializedAsync()
    {
        var q = System.Web.HttpUtility.ParseQueryString(new Uri(Nav.Uri).Query).Get("tab");
        if (q is not null && Tabs.Contains(q)) tab = q;

        await using var db = await DbFactory.CreateDbContextAsync();
        cfg = await db.SceneConfigs.AsNoTracking().FirstOrDefaultAsync(c => c.Id == 1) ?? new SceneConfig { Id = 1 };
        profileId = cfg.BroadcastProfile;
        hiddenPanelObjs = ParseCsv(cfg.HiddenObjects);
        layerOrder = SceneLayerCatalog.Normalize(cfg.LayerOrder);

        scenes = await db.Scenes.OrderBy(s => s.Order).ThenBy(s => s.Id).AsNoTracking().ToListAsync();
        // The page always edits a scene, so a first one is made when there is none.
        if (scenes.Count == 0)
        {
            var ilk = new Scene { Name = "Sahne 1" };
            db.Scenes.Add(ilk);
            await db.SaveChangesAsync();
            scenes.Add(ilk);
        }
        currentScene = scenes.FirstOrDefault(s => s.Id == SceneState.ActiveSceneId) ?? scenes[0];
        windows = await WindowsOf(db, currentScene.Id);
        tickerMsgs = await db.TickerMessages.OrderBy(x => x.Order).ThenBy(x => x.Id).AsNoTracking().ToListAsync();
        guests = await db.Guests.OrderBy(x => x.Order).ThenBy(x => x.Id).AsNoTracking().ToListAsync();
        polls = await db.Polls.OrderBy(x => x.Order).ThenBy(x => x.Id).AsNoTracking().ToListAsync();
        ctas = await db.CallToActions.OrderBy(x => x.Order).ThenBy(x => x.Id).AsNoTracking().ToListAsync();
        sponsorlar = await db.Sponsors.OrderBy(x => x.Order).ThenBy(x => x.Id).AsNoTracking().ToListAsync();
        mixerConnected = Mix.AutoConnect && Mixer.Connected(Mix);
        L.CultureChanged += Yenile;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!subscribed)
        {
            subscribed = true;
            SceneState.PendingChanged += Yenile;
            OutputState.Changed += Yenile;
        }
        if (!firstRender) return;
        try
        {
            selfRef = DotNetObjectReference.Create(this);
            dragModule = await JS.InvokeAsync<IJSObjectReference>("import", "/layout-drag.js");
            await dragModule.InvokeVoidAsync("init", previewEl, selfRef);
        }
        catch (JSDisconnectedException) { }
    }

    private void Yenile() => _ = InvokeAsync(StateHasChanged);

    public async ValueTask DisposeAsync()
    {
        L.CultureChanged -= Yenile;
        SceneState.PendingChanged -= Yenile;
        OutputState.Changed -= Yenile;
        if (dragModule is not null)
        {
            try
            {
                await dragModule.InvokeVoidAsync("dispose");
                await dragModule.DisposeAsync();
            }
            catch (JSDisconnectedException) { }
        }
        selfRef?.Dispose();
    }

    /// <summary>The drag module reports a moved or resized preview window, in 1920×1080 units.</summary>
    [JSInvokable]
    public async Task OnWindowDragged(int id, int x, int y, int width, int height)
    {
        if (windows.FirstOrDefault(w => w.Id == id) is not { } w) return;
        (w.X, w.Y, w.Width, w.Height) = (x, y, Math.Max(16, width), Math.Max(9, height));
        selWinId = id;
        await SaveWindow(w);
        StateHasChanged();
    }

    // ==================== kayıt yardımcıları ====================

    private static Task<List<LayoutWindow>> WindowsOf(JalvaVikDbContext db, int sceneId) =>
        db.LayoutWindows.Where(w => w.SceneId == sceneId).OrderBy(w => w.Order).ThenBy(w => w.Id).AsNoTracking().ToListAsync();

    private static HashSet<string> ParseCsv(string? csv) =>
        new((csv ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries), StringComparer.OrdinalIgnoreCase);

    private static string Deger(ChangeEventArgs e) => e.Value?.ToString() ?? "";

    /// <summary>Writes an edited row back; the page holds detached copies.</summary>
    private async Task Kaydet<T>(T row) where T : class
    {
        await using var db = await DbFactory.CreateDbContextAsync();
        db.Update(row);
        await db.SaveChangesAsync();
    }

    private async Task<T> Ekle<T>(List<T> list, T row) where T : class
    {
        await using var db = await DbFactory.CreateDbContextAsync();
        db.Add(row);
        await db.SaveChangesAsync();
        list.Add(row);
        return row;
    }

    private async Task Sil<T>(List<T> list, T row) where T : class
    {
        await using var db = await DbFactory.CreateDbContextAsync();
        db.Remove(row);
        await db.SaveChangesAsync();
        list.Remove(row);
    }

    /// <summary>Saves the settings this page edits, leaving the rest of the row as other pages wrote it.</summary>
    private async Task SaveConfig()
    {
        await using var db = await DbFactory.CreateDbContextAsync();
        var c = await db.SceneConfigs.FindAsync(1);
        if (c is null) db.SceneConfigs.Add(c = new SceneConfig { Id = 1 });
        (c.LogoActive, c.LogoPath) = (cfg.LogoActive, cfg.LogoPath);
        (c.TickerText, c.TickerSpeed, c.TickerActive, c.TickerUpper) = (cfg.TickerText, cfg.TickerSpeed, cfg.TickerActive, cfg.TickerUpper);
        (c.KulakText, c.KulakCorner, c.KulakStyle, c.KulakActive) = (cfg.KulakText, cfg.KulakCorner, cfg.KulakStyle, cfg.KulakActive);
        (c.ContentX, c.ContentY, c.ContentW, c.ContentH) = (cfg.ContentX, cfg.ContentY, cfg.ContentW, cfg.ContentH);
        (c.HiddenObjects, c.LayerOrder, c.ObjectAnims) = (cfg.HiddenObjects, cfg.LayerOrder, cfg.ObjectAnims);
        c.MixerKind = cfg.MixerKind;
        (c.ObsAutoConnect, c.ObsHost, c.ObsPort, c.ObsPassword, c.ObsSceneName, c.ObsHideUnassigned) =
            (cfg.ObsAutoConnect, cfg.ObsHost, cfg.ObsPort, cfg.ObsPassword, cfg.ObsSceneName, cfg.ObsHideUnassigned);
        (c.VmixAutoConnect, c.VmixHost, c.VmixPort, c.VmixUser, c.VmixPassword, c.VmixInputName) =
            (cfg.VmixAutoConnect, cfg.VmixHost, cfg.VmixPort, cfg.VmixUser, cfg.VmixPassword, cfg.VmixInputName);
        await db.SaveChangesAsync();
    }

    /// <summary>Reads an uploaded image within the size limit into the media folder; null with the error text when refused.</summary>
    private async Task<(string? Path, string? Error)> GorselKaydet(IBrowserFile file)
    {
        if (file.Size > MaxImageBytes) return (null, L.T("ortak.dosya_buyuk_5"));
        try
        {
            await using var s = file.OpenReadStream(MaxImageBytes);
            return (await Media.SaveAsync(s, file.Name), null);
        }
        catch (Exception ex) { return (null, L.T("takim.yukleme_hata", ex.Message)); }
    }

    // ==================== üst bar, sekmeler, stiller ====================

    private void PageTitleContent(RenderTreeBuilder b) => b.AddContent(0, L.T("nav.hazirlik"));
    private string OutPill => ConsoleChrome.OutputPill(OutputState.ConnectedCount > 0);
    private string OutWord => OutputState.ConnectedCount > 0 ? OutputState.ConnectedCount.ToString() : L.T("ortak.yok");
    private void CaptureObsBindPrompt(object o) => obsBind = (ObsBindPrompt)o;
    private void CaptureMixerStatus(object o) => mixerStatus = (MixerStatus)o;
    private void CapturePreviewStage(ElementReference el) => previewEl = el;

    private void ShowScenesTab() => tab = "sahneler";
    private void ShowLogoTab() => tab = "logo";
    private void ShowContentTab() => tab = "icerik";
    private void ShowMixerTab() => tab = "obs";
    private void ShowDesignTab() => tab = "tasarim";
    private void ShowPanelTab() => tab = "panel";
    private void ShowLayerTab() => tab = "katman";
    private void ShowFlowTab() => tab = "akis";

    private string TabStyle(string key) =>
        "padding:7px 13px;border-radius:7px;font-weight:600;font-size:12.5px;cursor:pointer;white-space:nowrap;" +
        (tab == key ? $"background:{Accent};color:#fff" : "background:transparent;color:#98a2b8");
    private static string LabelChip(bool on) =>
        "padding:6px 11px;border-radius:99px;font-size:12px;font-weight:600;cursor:pointer;" +
        (on ? $"background:{Accent};border:1px solid {Accent};color:#fff" : "background:#151b29;border:1px solid #262e42;color:#c6cede");
    private static string ChipStyle(bool on) => LabelChip(on);
    private static string CardStyle(bool selected) =>
        "padding:11px 12px;border-radius:9px;cursor:pointer;background:#0b0e15;border:1px solid " + (selected ? Accent : "#1e2534");
    private static string BadgeSm(bool selected) =>
        "font-size:10px;font-weight:700;padding:3px 7px;border-radius:5px;white-space:nowrap;max-width:120px;overflow:hidden;text-overflow:ellipsis;" +
        (selected ? $"background:{Accent};color:#fff" : "background:#1b2233;color:#aab3c7");
    private static string AnimThumb(bool on) =>
        "padding:0;border-radius:6px;cursor:pointer;background:#0b0e15;overflow:hidden;border:2px solid " + (on ? Accent : "#1e2534");
    private static string LayerBtn(bool enabled) =>
        "width:26px;height:24px;border-radius:5px;border:1px solid #262e42;background:#151b29;font-size:11px;" +
        (enabled ? "color:#c6cede;cursor:pointer" : "color:#3a4256;cursor:default");

    // ==================== önizleme ====================

    private static bool ShownInPreview(LayoutWindow w) => w.Visible;
    private static string ClientKey(LayoutWindow w) => w.Id.ToString(CultureInfo.InvariantCulture);
    private static string Pct(int v, int of) => (v * 100.0 / of).ToString("0.###", CultureInfo.InvariantCulture) + "%";
    private static string WinBox(LayoutWindow w) =>
        $"position:absolute;left:{Pct(w.X, 1920)};top:{Pct(w.Y, 1080)};width:{Pct(w.Width, 1920)};height:{Pct(w.Height, 1080)};box-sizing:border-box;cursor:move;" +
        (w.ShowFrame ? $"border:0.3cqw solid {w.FrameColor}" : "border:0.15cqw dashed #3a4256");
    private static string NameBar(LayoutWindow w) =>
        $"position:absolute;left:0;right:0;bottom:0;padding:0.3cqw 0.8cqw;font-size:1.2cqw;font-weight:700;background:{w.NameBarColor};color:{w.NameColor}";
    private string RegionStyle =>
        $"position:absolute;left:{Pct(cfg.ContentX, 1920)};top:{Pct(cfg.ContentY, 1080)};width:{Pct(cfg.ContentW, 1920)};height:{Pct(cfg.ContentH, 1080)};border:0.15cqw dashed rgba(47,127,230,.9);background:rgba(47,127,230,.08)";
    /// <summary>Seconds per ticker loop: the text's width over the speed, like the output's own ticker.</summary>
    private int TickerDur => Math.Max(4, (TickerShown.Length * 18 + 1920) / Math.Clamp(cfg.TickerSpeed, 20, 200));
    private string TickerShown => cfg.TickerUpper ? cfg.TickerText.ToUpper(TrKultur) : cfg.TickerText;
    private bool CanliSahne => currentScene is not null && SceneState.ActiveSceneId == currentScene.Id;
    private bool BekleyenCanli => CanliSahne && SceneState.IsPending(currentScene!.Id);
    private LayoutWindow? SelectedWindow => windows.FirstOrDefault(w => w.Id == selWinId);
    private void SelectPreviewWindow(LayoutWindow w) => selWinId = w.Id;

    // ==================== sahneler ====================

    private async Task SelectScene(Scene s)
    {
        currentScene = s;
        selWinId = null;
        await using var db = await DbFactory.CreateDbContextAsync();
        windows = await WindowsOf(db, s.Id);
    }

    private async Task AddScene()
    {
        var s = await Ekle(scenes, new Scene { Name = $"Sahne {scenes.Count + 1}", Order = scenes.Count });
        await SelectScene(s);
    }

    private async Task OnSceneName(ChangeEventArgs e)
    {
        var ad = Deger(e).Trim();
        if (currentScene is null || ad.Length == 0) return;
        currentScene.Name = ad;
        await Kaydet(currentScene);
        IsaretleCanli();
    }

    private async Task OnSceneShort(ChangeEventArgs e)
    {
        if (currentScene is null) return;
        var kisa = Deger(e).Trim().ToUpper(TrKultur);
        currentScene.ShortName = kisa.Length > 6 ? kisa[..6] : kisa;
        await Kaydet(currentScene);
    }

    private async Task DeleteScene()
    {
        if (currentScene is null || scenes.Count <= 1) return;
        var id = currentScene.Id;
        await using (var db = await DbFactory.CreateDbContextAsync())
        {
            db.LayoutWindows.RemoveRange(db.LayoutWindows.Where(w => w.SceneId == id));
            db.Scenes.Remove(currentScene);
            if (await db.SceneConfigs.FindAsync(1) is { } c && c.ActiveSceneId == id) c.ActiveSceneId = null;
            await db.SaveChangesAsync();
        }
        // A deleted live scene leaves the air.
        if (SceneState.ActiveSceneId == id)
        {
            SceneState.SetActiveSceneId(null);
            SceneState.ClearPending(id);
            await Broadcaster.SetWindows(Array.Empty<object>());
        }
        if (cfg.ActiveSceneId == id) cfg.ActiveSceneId = null;
        scenes.Remove(currentScene);
        await SelectScene(scenes[0]);
    }

    /// <summary>An edit to the live scene waits for the desk: /yayin shows it as pending.</summary>
    private void IsaretleCanli()
    {
        if (CanliSahne) SceneState.MarkPending(currentScene!.Id);
    }

    // ==================== pencereler ====================

    private async Task SaveWindow(LayoutWindow w)
    {
        await Kaydet(w);
        IsaretleCanli();
    }

    private async Task AddWindow()
    {
        if (currentScene is null) return;
        var n = windows.Count;
        var w = await Ekle(windows, new LayoutWindow
        {
            SceneId = currentScene.Id, Name = $"Pencere {n + 1}", Order = n, X = 40 + n * 60 % 1200, Y = 40 + n * 60 % 600,
        });
        selWinId = w.Id;
        IsaretleCanli();
    }

    private Task PresetTwo() => Preset([(10, 275, 945, 531), (965, 275, 945, 531)]);
    private Task PresetThree() => Preset([(10, 364, 627, 353), (647, 364, 627, 353), (1284, 364, 627, 353)]);
    private Task PresetFullscreen() => Preset([(0, 0, 1920, 1080)]);

    /// <summary>Places the first windows on the given boxes, adding missing ones; the others are hidden.</summary>
    private async Task Preset((int X, int Y, int W, int H)[] boxes)
    {
        if (currentScene is null) return;
        while (windows.Count < boxes.Length) await AddWindow();
        for (var i = 0; i < windows.Count; i++)
        {
            var w = windows[i];
            w.Visible = i < boxes.Length;
            if (w.Visible) (w.X, w.Y, w.Width, w.Height) = boxes[i];
            await Kaydet(w);
        }
        IsaretleCanli();
    }

    private void SelectWindowCard(LayoutWindow w) => selWinId = w.Id;
    private void OnWindowNameInput(LayoutWindow w, ChangeEventArgs e) => w.Name = Deger(e);

    /// <summary>Saves the window whose name was typed (the selected one, or every window when none is).</summary>
    private async Task OnChanged()
    {
        foreach (var w in SelectedWindow is { } sel ? [sel] : windows) await Kaydet(w);
        IsaretleCanli();
    }

    private async Task DeleteWindow(LayoutWindow w)
    {
        await Sil(windows, w);
        if (selWinId == w.Id) selWinId = null;
        IsaretleCanli();
    }

    private Task SetWindowX(LayoutWindow w, int v) { w.X = v; return SaveWindow(w); }
    private Task SetWindowY(LayoutWindow w, int v) { w.Y = v; return SaveWindow(w); }
    private Task SetWindowWidth(LayoutWindow w, int v) { w.Width = Math.Max(16, v); return SaveWindow(w); }
    private Task SetWindowHeight(LayoutWindow w, int v) { w.Height = Math.Max(9, v); return SaveWindow(w); }
    private Task SetWindowFrameColor(LayoutWindow w, string v) { w.FrameColor = v; return SaveWindow(w); }
    private Task SetWindowNameBarColor(LayoutWindow w, string v) { w.NameBarColor = v; return SaveWindow(w); }
    private Task SetWindowShowName(LayoutWindow w, bool v) { w.ShowName = v; return SaveWindow(w); }
    private Task SetWindowVisible(LayoutWindow w, bool v) { w.Visible = v; return SaveWindow(w); }
    private Task SetWindowShowFrame(LayoutWindow w, bool v) { w.ShowFrame = v; return SaveWindow(w); }

    // ==================== pencere ↔ mikser kaynağı ====================

    /// <summary>A stored name the mixer list lacks is put first so it stays visible.</summary>
    private IEnumerable<string> SourceOptionsFor(LayoutWindow w)
    {
        var mevcut = MixerControlService.SourceNameOf(Mix, w);
        return string.IsNullOrWhiteSpace(mevcut) || mixerSources.Contains(mevcut) ? mixerSources : mixerSources.Prepend(mevcut);
    }

    private string EmptySourceLabel(LayoutWindow w) =>
        (Mix.IsVmix ? L.T("yayin.vmix_giris_sec") : L.T("yayin.obs_kaynak_sec")) +
        (Mix.IsVmix ? "" : " (" + ObsControlService.DefaultSourceName(w) + ")");

    /// <summary>Only the stored binding changes here; the live scene takes it on the desk.</summary>
    private async Task OnWindowSourceChanged(LayoutWindow w, ChangeEventArgs e)
    {
        MixerControlService.SetSourceName(Mix, w, Deger(e).Trim());
        await SaveWindow(w);
    }

    private Task SetWindowObsSourceKind(LayoutWindow w, string v) { w.ObsSourceKind = (v ?? "").Trim(); return Kaydet(w); }

    private string KaynakTuru(ObsSourceKindDef k) => L.TOr($"kaynaktur.{(k.Key.Length == 0 ? "mevcut" : k.Key)}", k.Label);

    private async Task CardSourceClick()
    {
        if (mixerConnected) await MixerFetchSources();
        else mixerStatus?.Open();
    }

    private async Task MixerFetchSources()
    {
        mixerSources = (await Mixer.GetSourceNamesAsync(Mix)).ToList();
        mixerOk = mixerSources.Count > 0;
        mixerMsg = mixerSources.Count > 0 ? string.Join(", ", mixerSources) : (Mixer.LastError(Mix) ?? L.T("yayin.kaynak_bulunamadi"));
    }

    private async Task ObsSceneSetup()
    {
        if (currentScene is null || windows.Count == 0) return;
        obsSceneBusy = true;
        try
        {
            var url = ObsControlService.OutputUrlFor(Mix.Obs, new Uri(Nav.BaseUri));
            var r = await Mixer.SetupSceneAsync(Mix, new ObsScenePlan(currentScene.Name.Trim(), windows), url);
            obsSceneOk = r.Ok;
            if (r.Ok)
            {
                // SetupScene writes the source names and kinds it used back onto the windows.
                foreach (var w in windows) await Kaydet(w);
                await MixerFetchSources();
                obsSceneMsg = L.T("obsbind.sonuc_tam", r.Created + r.Linked + r.Kept, r.Created, r.Linked, r.Kept, url)
                    + (r.Notes is { Count: > 0 } n ? L.T("obsbind.sonuc_atlanan", string.Join("; ", n)) : "");
            }
            else obsSceneMsg = r.Error;
        }
        finally { obsSceneBusy = false; }
    }

    private async Task OnMixerStatus(bool connected)
    {
        mixerConnected = connected;
        if (connected && mixerSources.Count == 0) mixerSources = (await Mixer.GetSourceNamesAsync(Mix)).ToList();
        else if (!connected) mixerSources.Clear();
        if (obsBind is not null) await obsBind.OnMixerStatusAsync(connected);
        StateHasChanged();
    }

    /// <summary>The prompt saved the windows' bindings: they and the source list are read again.</summary>
    private async Task OnObsBindApplied(string? sonuc)
    {
        obsSceneMsg = sonuc;
        obsSceneOk = true;
        mixerSources = (await Mixer.GetSourceNamesAsync(Mix)).ToList();
        if (currentScene is not null)
        {
            await using var db = await DbFactory.CreateDbContextAsync();
            windows = await WindowsOf(db, currentScene.Id);
        }
        StateHasChanged();
    }

    // ==================== sahne arka planı ====================

    private sealed record AnimBg(string Key, string Name);

    /// <summary>Animated backgrounds: each key is a page at /bg/&lt;key&gt;.html, which the output shows too.</summary>
    private static readonly AnimBg[] AnimBgs =
    [
        new("gradyan", "Akan gradyan"),
        new("izgara", "Işıklı ızgara"),
        new("isik", "Işık hüzmeleri"),
    ];

    private async Task SaveSceneBackground()
    {
        if (currentScene is null) return;
        await Kaydet(currentScene);
        if (CanliSahne) await Broadcaster.SetBackground(SceneMapper.Background(currentScene)!);
    }

    private Task ClearSceneAnimation() { if (currentScene is not null) currentScene.BackgroundAnimation = null; return SaveSceneBackground(); }
    private Task SetSceneAnimation(AnimBg a) { if (currentScene is not null) currentScene.BackgroundAnimation = a.Key; return SaveSceneBackground(); }
    private Task OnSceneBgColor(ChangeEventArgs e) { if (currentScene is not null) currentScene.BackgroundColor = Deger(e); return SaveSceneBackground(); }
    private Task ClearSceneBgColor() { if (currentScene is not null) currentScene.BackgroundColor = null; return SaveSceneBackground(); }

    private async Task OnSceneBgImage(InputFileChangeEventArgs e)
    {
        if (currentScene is null) return;
        var (yol, hata) = await GorselKaydet(e.File);
        bgError = hata;
        if (yol is null) return;
        Media.Delete(currentScene.BackgroundImagePath);
        currentScene.BackgroundImagePath = yol;
        await SaveSceneBackground();
    }

    private async Task ClearSceneBgImage()
    {
        if (currentScene is null) return;
        Media.Delete(currentScene.BackgroundImagePath);
        currentScene.BackgroundImagePath = null;
        await SaveSceneBackground();
    }

    // ==================== logo / ticker / kulak ====================

    private async Task OnLogoSelected(InputFileChangeEventArgs e)
    {
        var (yol, hata) = await GorselKaydet(e.File);
        logoError = hata;
        if (yol is null) return;
        Media.Delete(cfg.LogoPath);
        cfg.LogoPath = yol;
        await OnLogoActiveChanged();
    }

    private async Task RemoveLogo()
    {
        Media.Delete(cfg.LogoPath);
        cfg.LogoPath = null;
        await OnLogoActiveChanged();
    }

    private async Task OnLogoActiveChanged()
    {
        await SaveConfig();
        await Broadcaster.SetLogo(cfg.LogoActive ? cfg.LogoPath : null);
    }

    private Task OnTickerText(ChangeEventArgs e) { cfg.TickerText = Deger(e); return ApplyTicker(); }

    private async Task ApplyTicker()
    {
        await SaveConfig();
        await Broadcaster.SetTicker(SceneMapper.Ticker(cfg));
    }

    private Task AddTickerMsg() => Ekle(tickerMsgs, new TickerMessage { Order = tickerMsgs.Count });
    private Task OnTickerMsgText(TickerMessage m, ChangeEventArgs e) { m.Text = Deger(e).Trim(); return Kaydet(m); }
    private Task OnTickerMsgShort(TickerMessage m, ChangeEventArgs e) { m.ShortName = Kisa(Deger(e)); return Kaydet(m); }
    private Task DeleteTickerMsg(TickerMessage m) => Sil(tickerMsgs, m);

    private static string Kisa(string v)
    {
        var k = v.Trim().ToUpper(TrKultur);
        return k.Length > 6 ? k[..6] : k;
    }

    private Task OnKulakText(ChangeEventArgs e) { cfg.KulakText = Deger(e).Trim(); return ApplyKulak(); }
    private Task SetKulakCornerH(string corner) { cfg.KulakCorner = corner; return ApplyKulak(); }
    private Task SetKulakStyleH(string style) { cfg.KulakStyle = style; return ApplyKulak(); }

    private async Task ApplyKulak()
    {
        await SaveConfig();
        await Broadcaster.SetKulak(SceneMapper.Kulak(cfg));
    }

    // ==================== konuklar / anketler ====================

    private Task AddGuest() => Ekle(guests, new Guest { Order = guests.Count });
    private Task OnGuestName(Guest g, ChangeEventArgs e) { g.Name = Deger(e).Trim(); return Kaydet(g); }
    private Task OnGuestTitle(Guest g, ChangeEventArgs e) { g.Title = Deger(e).Trim(); return Kaydet(g); }
    private Task DeleteGuest(Guest g) => Sil(guests, g);

    private Task AddPoll() => Ekle(polls, new Poll { Order = polls.Count });
    private Task OnPollQuestion(Poll p, ChangeEventArgs e) { p.Question = Deger(e).Trim(); return Kaydet(p); }
    private Task OnPollOpt1(Poll p, ChangeEventArgs e) { p.Opt1 = Deger(e).Trim(); return Kaydet(p); }
    private Task OnPollOpt2(Poll p, ChangeEventArgs e) { p.Opt2 = Deger(e).Trim(); return Kaydet(p); }
    private Task OnPollOpt3(Poll p, ChangeEventArgs e) { p.Opt3 = Deger(e).Trim(); return Kaydet(p); }
    private Task OnPollOpt4(Poll p, ChangeEventArgs e) { p.Opt4 = Deger(e).Trim(); return Kaydet(p); }
    private Task DeletePoll(Poll p) => Sil(polls, p);

    // ==================== içerik bölgesi / çağrılar / sponsorlar ====================

    private async Task SaveContentRegion()
    {
        await SaveConfig();
        await Broadcaster.SetContentRegion(SceneMapper.ContentRegion(cfg));
    }

    private Task AddCta() => Ekle(ctas, new CallToAction { Icon = "🔔", Order = ctas.Count });
    private Task OnCtaIcon(CallToAction c, ChangeEventArgs e) { c.Icon = Deger(e).Trim(); return Kaydet(c); }
    private Task OnCtaTitle(CallToAction c, ChangeEventArgs e) { c.Title = Deger(e).Trim(); return Kaydet(c); }
    private Task OnCtaSubtitle(CallToAction c, ChangeEventArgs e) { c.Subtitle = Deger(e).Trim(); return Kaydet(c); }
    private Task OnCtaStyle(CallToAction c, ChangeEventArgs e) { c.Style = Deger(e); return Kaydet(c); }
    private Task DeleteCta(CallToAction c) => Sil(ctas, c);

    private Task AddSponsor() => Ekle(sponsorlar, new Sponsor { Order = sponsorlar.Count });
    private Task OnSponsorName(Sponsor s, ChangeEventArgs e) { s.Name = Deger(e).Trim(); return Kaydet(s); }
    private Task OnSponsorText(Sponsor s, ChangeEventArgs e) { s.Text = Deger(e).Trim(); return Kaydet(s); }

    private async Task OnSponsorBanner(Sponsor s, InputFileChangeEventArgs e)
    {
        var (yol, hata) = await GorselKaydet(e.File);
        icerikError = hata;
        if (yol is null) return;
        Media.Delete(s.BannerPath);
        s.BannerPath = yol;
        await Kaydet(s);
    }

    private async Task OnSponsorLogo(Sponsor s, InputFileChangeEventArgs e)
    {
        var (yol, hata) = await GorselKaydet(e.File);
        icerikError = hata;
        if (yol is null) return;
        Media.Delete(s.LogoPath);
        s.LogoPath = yol;
        await Kaydet(s);
    }

    private async Task DeleteSponsor(Sponsor s)
    {
        await Sil(sponsorlar, s);
        Media.Delete(s.BannerPath);
        Media.Delete(s.LogoPath);
    }

    // ==================== mikser ====================

    private async Task SelectMixer(string kind)
    {
        cfg.MixerKind = kind;
        mixerSources.Clear();
        mixerConnected = Mix.AutoConnect && Mixer.Connected(Mix);
        await SaveConfig();
    }

    /// <summary>The host, port and password edits are memory-only, so they are saved before the test.</summary>
    private async Task MixerTest()
    {
        await SaveConfig();
        var r = await Mixer.TestAsync(Mix);
        mixerOk = mixerConnected = r.Ok;
        mixerMsg = r.Ok
            ? (r.Scene is null ? L.T("mikser.baglandi", Mix.Label) : L.T("mikser.baglandi_hedef", Mix.Label, r.Scene))
            : L.T("mikser.hata", Mix.Label, r.Error ?? "");
    }

    // ==================== tasarım ====================

    private sealed record TplKind(string Kind, string Ad);

    private static readonly Dictionary<string, string> TplAdlari = new()
    {
        ["Isimlik"] = "İsimlik", ["Bant"] = "Kuşak / Bant", ["Scoreboard"] = "Skor Kuşağı", ["Card"] = "Kart",
        ["Substitution"] = "Oyuncu Değişikliği", ["Info"] = "Duyuru", ["Gol"] = "Gol", ["SporOlay"] = "Maç Olayı",
        ["Lineup"] = "Kadro", ["KadroCift"] = "Çift Kadro", ["Anket"] = "Anket",
    };

    private static IEnumerable<TplKind> TplKinds => TemplateService.SupportedKinds.Select(k => new TplKind(k, TplAdlari.GetValueOrDefault(k, k)));

    private bool PresetActive(string presetId) => TemplatePresetCatalog.KindsOf(presetId).All(k => Tpl.ActivePreset(k) == presetId);
    private bool IsActivePresetFor(TplKind k, TemplatePreset p) => Tpl.ActivePreset(k.Kind) == p.Id;

    /// <summary>Every template change reaches the outputs at once.</summary>
    private Task PushTemplates() => Broadcaster.SetTemplates(SceneMapper.Templates(Tpl));

    private Task ResetAllTemplates()
    {
        Tpl.RemoveAll();
        (tplOk, tplMsg, tplMsgKind) = (null, null, null);
        return PushTemplates();
    }

    private Task ApplyPreset(TemplatePreset p)
    {
        (tplOk, tplMsg) = Tpl.InstallPreset(p.Id);
        tplMsgKind = null;
        return PushTemplates();
    }

    private async Task OnTemplateZip(TplKind k, InputFileChangeEventArgs e)
    {
        tplMsgKind = k.Kind;
        if (e.File.Size > MaxImageBytes) { (tplOk, tplMsg) = (false, L.T("ortak.dosya_buyuk_5")); return; }
        using var ms = new MemoryStream();
        await using (var s = e.File.OpenReadStream(MaxImageBytes)) await s.CopyToAsync(ms);
        ms.Position = 0;
        (tplOk, tplMsg) = await Tpl.InstallAsync(k.Kind, ms);
        await PushTemplates();
    }

    private Task RevertTemplate(TplKind k)
    {
        Tpl.Remove(k.Kind);
        (tplOk, tplMsg, tplMsgKind) = (null, null, k.Kind);
        return PushTemplates();
    }

    // ==================== panel nesneleri ====================

    private async Task ApplyProfile()
    {
        await Profiles.ApplyAsync(profileId);
        await using var db = await DbFactory.CreateDbContextAsync();
        if (await db.SceneConfigs.AsNoTracking().FirstOrDefaultAsync(c => c.Id == 1) is { } c)
            (cfg.BroadcastProfile, cfg.HiddenObjects) = (c.BroadcastProfile, c.HiddenObjects);
        hiddenPanelObjs = ParseCsv(cfg.HiddenObjects);
    }

    private bool ProfileCustomized => BroadcastProfileCatalog.IsCustomized(profileId, cfg.HiddenObjects);
    private string CurrentProfileInfo
    {
        get { var p = BroadcastProfileCatalog.Find(profileId); return L.TOr(p.AciklamaKey, p.Aciklama); }
    }
    private static IEnumerable<string> PanelObjGroups => SceneObjectCatalog.Groups;
    private static IEnumerable<SceneObject> PanelObjs => SceneObjectCatalog.All;
    private static bool InGroup(string grup, SceneObject o) => o.Grup == grup;

    /// <summary>The hidden set is written in catalog order, as the desk reads it.</summary>
    private Task TogglePanelObj(SceneObject o)
    {
        if (!hiddenPanelObjs.Remove(o.Key)) hiddenPanelObjs.Add(o.Key);
        cfg.HiddenObjects = string.Join(",", SceneObjectCatalog.Keys.Where(hiddenPanelObjs.Contains));
        return SaveConfig();
    }

    // ==================== katmanlar ====================

    /// <summary>layerOrder runs back to front; the list shows the front first.</summary>
    private IEnumerable<string> LayerTopDown => Enumerable.Reverse(layerOrder);

    private Task MoveLayerUp(string key) => SwapLayer(key, +1);
    private Task MoveLayerDown(string key) => SwapLayer(key, -1);

    private Task SwapLayer(string key, int step)
    {
        var i = layerOrder.IndexOf(key);
        var j = i + step;
        // The fixed layers (the first and the last) never move.
        if (i < 1 || j < 1 || i > layerOrder.Count - 2 || j > layerOrder.Count - 2) return Task.CompletedTask;
        (layerOrder[i], layerOrder[j]) = (layerOrder[j], layerOrder[i]);
        return SaveLayers();
    }

    private string LayerAnim(string key) => SceneLayerCatalog.ParseAnims(cfg.ObjectAnims).GetValueOrDefault(key, "");

    private Task OnLayerAnim(string key, ChangeEventArgs e)
    {
        var anims = SceneLayerCatalog.ParseAnims(cfg.ObjectAnims);
        if (Deger(e).Length == 0) anims.Remove(key); else anims[key] = Deger(e);
        cfg.ObjectAnims = SceneLayerCatalog.BuildAnims(anims);
        return SaveLayers();
    }

    private Task ResetLayers()
    {
        layerOrder = SceneLayerCatalog.DefaultOrder.ToList();
        cfg.ObjectAnims = "";
        return SaveLayers();
    }

    private async Task SaveLayers()
    {
        cfg.LayerOrder = string.Join(",", layerOrder);
        await SaveConfig();
        await Broadcaster.SetLayers(SceneMapper.Layers(cfg));
    }

    // ==================== ayar düğmeleri ====================

    /// <summary>
    /// Only the preview flag changes here; nothing is saved.
    /// </summary>
    private void SetRegionPreview(bool value) { regionVisiblePreview = value; }

    // Her asama ayrı: sadece BU asamayi degisti, diger yuvalari DOKUNMA (onun durumu kendi sayfasinda).
    private Task SetLogoActive(bool value) { cfg.LogoActive = value; return OnLogoActiveChanged(); }
    /// <summary>
    /// The active flag, upper placement and speed all rerun ApplyTicker, so each change takes
    /// effect at once.
    /// </summary>
    private Task SetTickerActive(bool value) { cfg.TickerActive = value; return ApplyTicker(); }
    private Task SetTickerUpper(bool value) { cfg.TickerUpper = value; return ApplyTicker(); }
    private Task SetTickerSpeed(int value) { cfg.TickerSpeed = value; return ApplyTicker(); }
    private Task SetKulakActive(bool value) { cfg.KulakActive = value; return ApplyKulak(); }
    /// <summary>
    /// Corner codes passed on are "tr" for right and "tl" for left.
    /// </summary>
    private Task SetKulakTopRight() => SetKulakCornerH("tr");
    private Task SetKulakTopLeft() => SetKulakCornerH("tl");
    /// <summary>
    /// Style keys passed on are "live" and "info".
    /// </summary>
    private Task SetKulakLive() => SetKulakStyleH("live");
    private Task SetKulakInfo() => SetKulakStyleH("info");
    /// <summary>
    /// Each coordinate edit saves the whole region. X, Y, W and H are not checked here.
    /// </summary>
    private Task SetContentX(int value) { cfg.ContentX = value; return SaveContentRegion(); }
    private Task SetContentY(int value) { cfg.ContentY = value; return SaveContentRegion(); }
    private Task SetContentW(int value) { cfg.ContentW = value; return SaveContentRegion(); }
    private Task SetContentH(int value) { cfg.ContentH = value; return SaveContentRegion(); }

    /// <summary>
    /// The mixer keys are "obs" and "vmix".
    /// </summary>
    private Task UseObsMixer() => SelectMixer("obs");
    private Task UseVmixMixer() => SelectMixer("vmix");

    // OBS bağlantısı
    private Task SetObsAutoConnect(bool value) { cfg.ObsAutoConnect = value; return SaveConfig(); }
    /// <summary>
    /// Host, port and password only change cfg in memory. Unlike the auto-connect toggle, nothing
    /// is saved here.
    /// </summary>
    private void SetObsHost(string value) { cfg.ObsHost = value; }
    private void SetObsPort(int value) { cfg.ObsPort = value; }
    private void SetObsPassword(string value) { cfg.ObsPassword = value; }

    // OBS: varsayılan ek sahne 

    private void SetObsSceneName(string value) { cfg.ObsSceneName = value; }
    /// <summary>
    /// Unlike the scene name, this flag is saved at once.
    /// </summary>
    private Task SetObsHideUnassigned(bool value) { cfg.ObsHideUnassigned = value; return SaveConfig(); }

    // vMix bağlantısı
    private Task SetVmixAutoConnect(bool value) { cfg.VmixAutoConnect = value; return SaveConfig(); }
    /// <summary>
    /// Same for the vMix fields: they change in memory only and are not saved on each edit.
    /// </summary>
    private void SetVmixHost(string value) { cfg.VmixHost = value; }
    private void SetVmixPort(int value) { cfg.VmixPort = value; }
    private void SetVmixUser(string value) { cfg.VmixUser = value; }
    private void SetVmixPassword(string value) { cfg.VmixPassword = value; }
    private void SetVmixInputName(string value) { cfg.VmixInputName = value; }

    // Bu türe dosya yüklenmiş mi?
    private bool HasCustomTemplate(string sk) => Tpl.Exists(sk);
    // Hazir tema secimi
    private Task SetProfile(string value) { profileId = value; return ApplyProfile(); }
}

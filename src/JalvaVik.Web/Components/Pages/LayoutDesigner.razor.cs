/*
 * A Blazor page, routed at /sahne and /hazirlik, for editing the broadcast setup: scenes and their
 * layout windows, the logo, ticker and corner badge, guests, polls, calls to action, sponsors, the
 * mixer connection, graphics templates, panel objects and the layer order. OnInitializedAsync
 * loads configuration row 1 and the lists as untracked copies. Each handler then changes a copy in
 * memory and writes it back through a fresh DbContext from the factory, using Kaydet, Ekle, Sil or
 * SaveConfig. Logo, ticker, badge, content region, layers, templates and a live scene's background
 * are pushed at once through GraphicsBroadcaster, while window edits to the live scene only mark
 * it pending in SceneState. BuildRenderTree builds the markup by hand from small helpers that each
 * open their own sequence region, and a JavaScript module imported after the first render drives
 * dragging on the preview and calls back into OnWindowDragged until DisposeAsync releases it.
 */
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
using Microsoft.AspNetCore.Components.Web;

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
    /// <summary>
    /// BtnGhost is the neutral look used by add, refresh and apply buttons, and BtnDanger is the
    /// red look used by every delete and remove button, so a change here restyles all of them
    /// together.
    /// </summary>
    private const string BtnGhost = "padding:7px 12px;background:#151b29;border:1px solid #262e42;color:#c6cede;border-radius:7px;font-weight:600;font-size:12px;cursor:pointer;white-space:nowrap";
    private const string BtnDanger = "padding:6px 11px;background:#1d1016;border:1px solid #6e1f2e;color:#ff7585;border-radius:6px;font-weight:600;font-size:12px;cursor:pointer";

    /// <summary>
    /// Null until the first mixer status arrives, so markup reading it must handle the
    /// not-yet-known state.
    /// </summary>
    private MixerStatus? mixerStatus;
    /// <summary>
    /// Id of the selected window, shared by the preview boxes, the window cards and the footer. It
    /// is null when nothing is selected, and it is reset on a scene change and when the selected
    /// window is deleted.
    /// </summary>
    private int? selWinId;
    /// <summary>
    /// This flag lives only on the page and is never copied into cfg, so it starts as false each
    /// time the page is created.
    /// </summary>
    private bool regionVisiblePreview;
    /// <summary>
    /// The scene being edited. After OnInitializedAsync it is set, and DeleteScene refuses to
    /// remove the last scene, but handlers still check it for null before use.
    /// </summary>
    private Scene? currentScene;
    private string? logoError;
    /// <summary>
    /// Filled by the reference capture on the preview stage during render, then handed to the drag
    /// module's init after the first render.
    /// </summary>
    private ElementReference previewEl;
    /// <summary>
    /// Held from the first render until DisposeAsync, which calls the module's dispose and then
    /// releases the module reference itself.
    /// </summary>
    private IJSObjectReference? dragModule;
    /// <summary>
    /// The reference the drag module uses to call OnWindowDragged. It is created on the first
    /// render and released at the end of DisposeAsync.
    /// </summary>
    private DotNetObjectReference<LayoutDesigner>? selfRef;
    /// <summary>
    /// subscribed makes the event hookup in OnAfterRenderAsync happen once. kapandi is set at the
    /// start of DisposeAsync so that an import still pending can tell the page is already gone.
    /// </summary>
    private bool subscribed, kapandi;
    /// <summary>
    /// Tri-state: null means no template check has run yet, distinct from a failed check.
    /// </summary>
    private bool? tplOk;
    /// <summary>
    /// tplMsg holds the text from the last template action, and tplOk chooses its colour. Null
    /// means no message is shown.
    /// </summary>
    private string? tplMsg;
    /// <summary>
    /// Decides where tplMsg appears. Null places it above the preset cards, and a kind key places
    /// it under that kind's card in the custom section.
    /// </summary>
    private string? tplMsgKind;
    /// <summary>
    /// Upload error for sponsor banners and logos, shown under the content tab. The next sponsor
    /// upload overwrites it, with null on success.
    /// </summary>
    private string? icerikError;
    /// <summary>
    /// Upload error for the scene background image. It is set from GorselKaydet on every attempt,
    /// so a later successful upload clears it.
    /// </summary>
    private string? bgError;
    /// <summary>
    /// Null means no mixer action attempted yet; true or false is the last outcome shown with
    /// mixerMsg.
    /// </summary>
    private bool? mixerOk;
    private string? mixerMsg;
    /// <summary>
    /// Last known mixer connection state. It is set at load, by OnMixerStatus, by SelectMixer and
    /// by MixerTest, and it decides whether the card button fetches sources or opens the mixer
    /// status panel.
    /// </summary>
    private bool mixerConnected;
    /// <summary>
    /// Captured reference to the ObsBindPrompt child. OnMixerStatus forwards connection changes to
    /// it once the capture has run.
    /// </summary>
    private ObsBindPrompt? obsBind;
    /// <summary>
    /// True while ObsSceneSetup runs. The setup button is disabled and shows its busy text
    /// meanwhile.
    /// </summary>
    private bool obsSceneBusy;
    /// <summary>
    /// obsSceneOk colours obsSceneMsg green or red. Both are set by ObsSceneSetup and by
    /// OnObsBindApplied.
    /// </summary>
    private bool obsSceneOk;
    private string? obsSceneMsg;

    /// <summary>
    /// All services come from dependency injection. DbFactory hands out a short-lived context for
    /// each operation, so the page holds no open context between events.
    /// </summary>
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

    /// <summary>
    /// Used only to check the ?tab= query value on load. The tab bar itself is laid out in
    /// RenderTabBar.
    /// </summary>
    private static readonly string[] Tabs = ["sahneler", "logo", "icerik", "obs", "tasarim", "panel", "katman", "akis"];
    /// <summary>
    /// 5 × 1024 × 1024 = 5,242,880 bytes. This is the cap for images and template zips alike, and
    /// the same number is passed to OpenReadStream so that the stream also stops past it.
    /// </summary>
    private const long MaxImageBytes = 5 * 1024 * 1024;
    /// <summary>
    /// Turkish casing rules, used for ticker text and short names, so that a lowercase dotted i
    /// upper-cases to İ and not to I.
    /// </summary>
    private static readonly CultureInfo TrKultur = CultureInfo.GetCultureInfo("tr-TR");

    /// <summary>
    /// In-memory copy of configuration row 1. Some setters change it without saving, so it can run
    /// ahead of the stored row until the next SaveConfig.
    /// </summary>
    private SceneConfig cfg = new();
    private string tab = "sahneler";
    /// <summary>
    /// Rebuilt from cfg on every read, so a change to MixerKind or to a host field is seen by the
    /// next use of Mix with no extra bookkeeping.
    /// </summary>
    private MixerSettings Mix => MixerSettings.From(cfg);
    /// <summary>
    /// The lists are loaded once in Order-then-Id order and never reloaded wholesale, except for
    /// windows. Ekle appends the saved row and Sil removes it, which keeps each list in step with
    /// the table.
    /// </summary>
    private List<Scene> scenes = [];
    private List<LayoutWindow> windows = [];
    private List<string> mixerSources = [];
    private List<TickerMessage> tickerMsgs = [];
    private List<Guest> guests = [];
    private List<Poll> polls = [];
    private List<CallToAction> ctas = [];
    private List<Sponsor> sponsorlar = [];
    /// <summary>
    /// Selected broadcast profile id. It is bound to the profile dropdown, set from cfg at load and
    /// changed by SetProfile.
    /// </summary>
    private string profileId = "";
    /// <summary>
    /// Layer keys from back to front, normalised from cfg.LayerOrder at load. SaveLayers writes the
    /// list back as a comma-joined string.
    /// </summary>
    private List<string> layerOrder = [];
    /// <summary>
    /// Case-insensitive, so a stored key that differs from the catalog key only in letter case
    /// still counts as hidden.
    /// </summary>
    private HashSet<string> hiddenPanelObjs = new(StringComparer.OrdinalIgnoreCase);

    // ==================== yaşam döngüsü ====================

    protected override async Task OnInitializedAsync()
    {
        // A tab can be opened from the address, e.g. /hazirlik?tab=logo opens the logo tab. A
        // value not in Tabs is ignored and the default scenes tab stays.
        var q = System.Web.HttpUtility.ParseQueryString(new Uri(Nav.Uri).Query).Get("tab");
        if (q is not null && Tabs.Contains(q)) tab = q;

        // One context serves all the startup reads and the first-scene insert, and it is disposed
        // when the method returns.
        await using var db = await DbFactory.CreateDbContextAsync();
        // This page reads and writes only configuration row 1. When that row is missing, an
        // unsaved object with Id 1 stands in, and SaveConfig creates the row on the first save.
        cfg = await db.SceneConfigs.AsNoTracking().FirstOrDefaultAsync(c => c.Id == 1) ?? new SceneConfig { Id = 1 };
        profileId = cfg.BroadcastProfile;
        // The comma list of hidden objects becomes the set that drives the checkboxes on the panel
        // tab.
        hiddenPanelObjs = BroadcastProfileCatalog.Parse(cfg.HiddenObjects);
        layerOrder = SceneLayerCatalog.Normalize(cfg.LayerOrder);

        // Scenes come in Order, with ties broken by Id, and are untracked, because every later
        // write goes through its own context.
        scenes = await db.Scenes.OrderBy(s => s.Order).ThenBy(s => s.Id).AsNoTracking().ToListAsync();
        // The page always edits a scene, so a first one is made when there is none.
        if (scenes.Count == 0)
        {
            var ilk = new Scene { Name = "Sahne 1" };
            db.Scenes.Add(ilk);
            // Saving here gives the new scene its store-generated key before its windows are
            // queried below.
            await db.SaveChangesAsync();
            scenes.Add(ilk);
        }
        // The scene that is live on air opens first when it is among the loaded ones, and
        // otherwise the first in order opens. E.g. with scenes 3 and 7 and ActiveSceneId 7, scene
        // 7 opens; with ActiveSceneId null, scene 3 opens.
        currentScene = scenes.FirstOrDefault(s => s.Id == SceneState.ActiveSceneId) ?? scenes[0];
        // Only the opened scene's windows are loaded. SelectScene reloads them whenever another
        // scene is chosen.
        windows = await WindowsOf(db, currentScene.Id);
        tickerMsgs = await db.TickerMessages.OrderBy(x => x.Order).ThenBy(x => x.Id).AsNoTracking().ToListAsync();
        guests = await db.Guests.OrderBy(x => x.Order).ThenBy(x => x.Id).AsNoTracking().ToListAsync();
        polls = await db.Polls.OrderBy(x => x.Order).ThenBy(x => x.Id).AsNoTracking().ToListAsync();
        ctas = await db.CallToActions.OrderBy(x => x.Order).ThenBy(x => x.Id).AsNoTracking().ToListAsync();
        sponsorlar = await db.Sponsors.OrderBy(x => x.Order).ThenBy(x => x.Id).AsNoTracking().ToListAsync();
        // Connected is asked only when auto-connect is on for the chosen mixer. With auto-connect
        // off, the page starts as disconnected whatever the mixer's real state is.
        mixerConnected = Mix.AutoConnect && Mixer.Connected(Mix);
        // Hooked before the first render. The two state events are hooked after render, and
        // DisposeAsync removes all three.
        L.CultureChanged += Yenile;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // OnAfterRenderAsync runs after every render, so this flag limits the hookup to the first
        // pass through here.
        if (!subscribed)
        {
            subscribed = true;
            SceneState.PendingChanged += Yenile;
            OutputState.Changed += Yenile;
        }
        // Only the first render sets up the drag module. By then previewEl is filled, because
        // reference captures are assigned before OnAfterRenderAsync runs.
        if (!firstRender) return;
        try
        {
            // Created before the import is awaited, so DisposeAsync can release it even while the
            // import is still pending.
            selfRef = DotNetObjectReference.Create(this);
            // Loads the drag script as an ES module through the JS runtime's import call and keeps
            // the module reference for later calls.
            dragModule = await JS.InvokeAsync<IJSObjectReference>("import", "/layout-drag.js");
            // Disposed while the import was pending: selfRef is gone and DisposeAsync found no module.
            if (kapandi) { await dragModule.DisposeAsync(); return; }
            // init receives the stage element and the .NET reference. After this, moves and
            // resizes on the stage arrive through OnWindowDragged.
            await dragModule.InvokeVoidAsync("init", previewEl, selfRef);
        }
        catch (JSDisconnectedException) { }
    }

    /// <summary>
    /// Event handlers from other services may run outside this component's dispatcher, so the
    /// rerender is queued through InvokeAsync and the returned task is discarded.
    /// </summary>
    private void Yenile() => _ = InvokeAsync(StateHasChanged);

    public async ValueTask DisposeAsync()
    {
        // Set first, so that an import finishing after this point sees the flag in
        // OnAfterRenderAsync and disposes its own module.
        kapandi = true;
        // Removing a handler that was never added has no effect in C#, so all three are removed
        // even when OnAfterRenderAsync never ran.
        L.CultureChanged -= Yenile;
        SceneState.PendingChanged -= Yenile;
        OutputState.Changed -= Yenile;
        // Null when the first render never happened or the import has not finished. In that case
        // OnAfterRenderAsync handles the module on its own.
        if (dragModule is not null)
        {
            try
            {
                // The module's own dispose is called before its reference is released. Once the
                // circuit is gone, either call throws JSDisconnectedException, which is ignored.
                await dragModule.InvokeVoidAsync("dispose");
                await dragModule.DisposeAsync();
            }
            catch (JSDisconnectedException) { }
        }
        // Released last. The null-conditional covers a page disposed before its first render.
        selfRef?.Dispose();
    }

    /// <summary>The drag module reports a moved or resized preview window, in 1920×1080 units.</summary>
    [JSInvokable]
    public async Task OnWindowDragged(int id, int x, int y, int width, int height)
    {
        // An id not in the current list is ignored, e.g. one from a window deleted or from a scene
        // switched while the drag was in flight.
        if (windows.FirstOrDefault(w => w.Id == id) is not { } w) return;
        (w.X, w.Y, w.Width, w.Height) = (x, y, Math.Max(16, width), Math.Max(9, height));
        // A dragged window becomes the selected one, the same as a click on it. The minimums
        // clamp, e.g. a width of 5 is stored as 16 and a height of 0 as 9.
        selWinId = id;
        // Saving through SaveWindow also marks the live scene as pending when this window belongs
        // to it.
        await SaveWindow(w);
        // A call coming from JavaScript is not a Blazor UI event, so no automatic rerender
        // follows, and the page requests one itself.
        StateHasChanged();
    }

    // ==================== kayıt yardımcıları ====================

    private static Task<List<LayoutWindow>> WindowsOf(JalvaVikDbContext db, int sceneId) =>
        db.LayoutWindows.Where(w => w.SceneId == sceneId).OrderBy(w => w.Order).ThenBy(w => w.Id).AsNoTracking().ToListAsync();

    /// <summary>
    /// Turns an event value into text, with null as an empty string, so callers can Trim or test
    /// Length without a null check.
    /// </summary>
    private static string Deger(ChangeEventArgs e) => e.Value?.ToString() ?? "";

    /// <summary>Writes an edited row back; the page holds detached copies.</summary>
    private async Task Kaydet<T>(T row) where T : class
    {
        // Each write gets its own context, so nothing tracked from an earlier edit is carried over
        // into this save.
        await using var db = await DbFactory.CreateDbContextAsync();
        // Update attaches the untracked row and marks the whole row as Modified, so every column
        // is written, not only the edited one.
        db.Update(row);
        await db.SaveChangesAsync();
    }

    private async Task<T> Ekle<T>(List<T> list, T row) where T : class
    {
        await using var db = await DbFactory.CreateDbContextAsync();
        db.Add(row);
        // The save must succeed before the row joins the list, so a failed insert throws and
        // leaves the list unchanged.
        await db.SaveChangesAsync();
        list.Add(row);
        // The returned row now carries its store-generated key, which AddScene and AddWindow read
        // right away.
        return row;
    }

    private async Task Sil<T>(List<T> list, T row) where T : class
    {
        await using var db = await DbFactory.CreateDbContextAsync();
        // Remove attaches the untracked row and marks it Deleted by its key, so no prior read is
        // needed.
        db.Remove(row);
        await db.SaveChangesAsync();
        // The list entry is removed only after the save, so a failed delete leaves the row on
        // screen.
        list.Remove(row);
    }

    /// <summary>Saves the settings this page edits, leaving the rest of the row as other pages wrote it.</summary>
    private async Task SaveConfig()
    {
        // Unlike Kaydet, this reads the stored row instead of overwriting it, so only the fields
        // copied below come from the page.
        await using var db = await DbFactory.CreateDbContextAsync();
        // FindAsync returns a tracked row, so plain assignments below are enough for SaveChanges
        // to write the changed values.
        var c = await db.SceneConfigs.FindAsync(1);
        if (c is null) db.SceneConfigs.Add(c = new SceneConfig { Id = 1 });
        (c.LogoActive, c.LogoPath) = (cfg.LogoActive, cfg.LogoPath);
        (c.TickerText, c.TickerSpeed, c.TickerActive, c.TickerUpper) = (cfg.TickerText, cfg.TickerSpeed, cfg.TickerActive, cfg.TickerUpper);
        (c.KulakText, c.KulakCorner, c.KulakStyle, c.KulakActive) = (cfg.KulakText, cfg.KulakCorner, cfg.KulakStyle, cfg.KulakActive);
        (c.ContentX, c.ContentY, c.ContentW, c.ContentH) = (cfg.ContentX, cfg.ContentY, cfg.ContentW, cfg.ContentH);
        (c.HiddenObjects, c.LayerOrder, c.ObjectAnims) = (cfg.HiddenObjects, cfg.LayerOrder, cfg.ObjectAnims);
        // ActiveSceneId and BroadcastProfile are not copied here, so the values stored for them
        // stay as they are.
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
        // Checked against the size the browser reports, before any bytes are read. E.g. a 6 MB
        // file is refused here with the size message.
        if (file.Size > MaxImageBytes) return (null, L.T("ortak.dosya_buyuk_5"));
        try
        {
            // Passing the limit makes the read itself throw past 5 MB, and the catch below turns
            // that into the upload error text.
            await using var s = file.OpenReadStream(MaxImageBytes);
            // On success the error half is null, and the returned path is what callers store on
            // the row and use as an img src.
            return (await Media.SaveAsync(s, file.Name), null);
        }
        catch (Exception ex) { return (null, L.T("takim.yukleme_hata", ex.Message)); }
    }

    // ==================== üst bar, sekmeler, stiller ====================

    private void PageTitleContent(RenderTreeBuilder b) => b.AddContent(0, L.T("nav.hazirlik"));
    /// <summary>
    /// Both read OutputState.ConnectedCount. With 2 outputs the pill shows the number 2, and with 0
    /// it shows the text for the ortak.yok key instead.
    /// </summary>
    private string OutPill => ConsoleChrome.OutputPill(OutputState.ConnectedCount > 0);
    private string OutWord => OutputState.ConnectedCount > 0 ? OutputState.ConnectedCount.ToString() : L.T("ortak.yok");
    /// <summary>
    /// Each capture callback stores a reference handed over during render. The casts match the
    /// component types opened where these callbacks are attached.
    /// </summary>
    private void CaptureObsBindPrompt(object o) => obsBind = (ObsBindPrompt)o;
    private void CaptureMixerStatus(object o) => mixerStatus = (MixerStatus)o;
    private void CapturePreviewStage(ElementReference el) => previewEl = el;

    /// <summary>
    /// Each tab button only sets the tab key. The rerender that follows the click picks the
    /// matching body in BuildRenderTree.
    /// </summary>
    private void ShowScenesTab() => tab = "sahneler";
    private void ShowLogoTab() => tab = "logo";
    private void ShowContentTab() => tab = "icerik";
    private void ShowMixerTab() => tab = "obs";
    private void ShowDesignTab() => tab = "tasarim";
    private void ShowPanelTab() => tab = "panel";
    private void ShowLayerTab() => tab = "katman";
    private void ShowFlowTab() => tab = "akis";

    /// <summary>
    /// The active tab gets the accent background and white text, and the others stay transparent.
    /// </summary>
    private string TabStyle(string key) =>
        "padding:7px 13px;border-radius:7px;font-weight:600;font-size:12.5px;cursor:pointer;white-space:nowrap;" +
        (tab == key ? $"background:{Accent};color:#fff" : "background:transparent;color:#98a2b8");
    private static string LabelChip(bool on) =>
        "padding:6px 11px;border-radius:99px;font-size:12px;font-weight:600;cursor:pointer;" +
        (on ? $"background:{Accent};border:1px solid {Accent};color:#fff" : "background:#151b29;border:1px solid #262e42;color:#c6cede");
    /// <summary>
    /// Returns the same string as LabelChip. The scene chips use this name, while the badge and
    /// mixer chips call LabelChip.
    /// </summary>
    private static string ChipStyle(bool on) => LabelChip(on);
    /// <summary>
    /// The selected card gets the accent border, and every other card the dim one.
    /// </summary>
    private static string CardStyle(bool selected) =>
        "padding:11px 12px;border-radius:9px;cursor:pointer;background:#0b0e15;border:1px solid " + (selected ? Accent : "#1e2534");
    /// <summary>
    /// Long window names are cut with an ellipsis past 120px so the badge never pushes the name
    /// input aside.
    /// </summary>
    private static string BadgeSm(bool selected) =>
        "font-size:10px;font-weight:700;padding:3px 7px;border-radius:5px;white-space:nowrap;max-width:120px;overflow:hidden;text-overflow:ellipsis;" +
        (selected ? $"background:{Accent};color:#fff" : "background:#1b2233;color:#aab3c7");
    /// <summary>
    /// The 2px border turns to the accent colour on the background thumbnail that is currently
    /// chosen.
    /// </summary>
    private static string AnimThumb(bool on) =>
        "padding:0;border-radius:6px;cursor:pointer;background:#0b0e15;overflow:hidden;border:2px solid " + (on ? Accent : "#1e2534");
    /// <summary>
    /// Disabled arrows get a darker colour and a default cursor to match their disabled attribute.
    /// </summary>
    private static string LayerBtn(bool enabled) =>
        "width:26px;height:24px;border-radius:5px;border:1px solid #262e42;background:#151b29;font-size:11px;" +
        (enabled ? "color:#c6cede;cursor:pointer" : "color:#3a4256;cursor:default");

    // ==================== önizleme ====================

    private static bool ShownInPreview(LayoutWindow w) => w.Visible;
    /// <summary>
    /// Invariant culture keeps the id free of culture-specific digits and separators in the
    /// data-cid attribute.
    /// </summary>
    private static string ClientKey(LayoutWindow w) => w.Id.ToString(CultureInfo.InvariantCulture);
    /// <summary>
    /// Converts a 1920×1080 coordinate into a percentage of the stage. E.g. Pct(480, 1920) gives
    /// 25% and Pct(275, 1080) gives 25.463%; invariant culture keeps the dot decimal separator that
    /// CSS needs.
    /// </summary>
    private static string Pct(int v, int of) => (v * 100.0 / of).ToString("0.###", CultureInfo.InvariantCulture) + "%";
    /// <summary>
    /// Position and size become percentages, so the box scales with the stage. A window without a
    /// frame gets a thin dashed outline so it can still be seen and dragged.
    /// </summary>
    private static string WinBox(LayoutWindow w) =>
        $"position:absolute;left:{Pct(w.X, 1920)};top:{Pct(w.Y, 1080)};width:{Pct(w.Width, 1920)};height:{Pct(w.Height, 1080)};box-sizing:border-box;cursor:move;" +
        (w.ShowFrame ? $"border:0.3cqw solid {w.FrameColor}" : "border:0.15cqw dashed #3a4256");
    /// <summary>
    /// The name bar sizes use cqw, so they scale with the stage width the same way the boxes do.
    /// </summary>
    private static string NameBar(LayoutWindow w) =>
        $"position:absolute;left:0;right:0;bottom:0;padding:0.3cqw 0.8cqw;font-size:1.2cqw;font-weight:700;background:{w.NameBarColor};color:{w.NameColor}";
    /// <summary>
    /// The content region is converted like a window, using cfg's ContentX, ContentY, ContentW and
    /// ContentH as 1920×1080 units.
    /// </summary>
    private string RegionStyle =>
        $"position:absolute;left:{Pct(cfg.ContentX, 1920)};top:{Pct(cfg.ContentY, 1080)};width:{Pct(cfg.ContentW, 1920)};height:{Pct(cfg.ContentH, 1080)};border:0.15cqw dashed rgba(47,127,230,.9);background:rgba(47,127,230,.08)";
    /// <summary>Seconds per ticker loop: the text's width over the speed, like the output's own ticker.</summary>
    private int TickerDur => Math.Max(4, (TickerShown.Length * 18 + 1920) / Math.Clamp(cfg.TickerSpeed, 20, 200));
    /// <summary>
    /// Only the display is upper-cased, with Turkish rules. cfg.TickerText keeps the typed case.
    /// </summary>
    private string TickerShown => cfg.TickerUpper ? cfg.TickerText.ToUpper(TrKultur) : cfg.TickerText;
    /// <summary>
    /// True when the scene open on this page is the one on air.
    /// </summary>
    private bool CanliSahne => currentScene is not null && SceneState.ActiveSceneId == currentScene.Id;
    /// <summary>
    /// True when the live scene also has edits waiting. It decides the first case of the preview
    /// footer.
    /// </summary>
    private bool BekleyenCanli => CanliSahne && SceneState.IsPending(currentScene!.Id);
    /// <summary>
    /// Looks the id up in the current window list, so it gives null after a scene change or once
    /// the selected window is deleted.
    /// </summary>
    private LayoutWindow? SelectedWindow => windows.FirstOrDefault(w => w.Id == selWinId);
    private void SelectPreviewWindow(LayoutWindow w) => selWinId = w.Id;

    // ==================== sahneler ====================

    private async Task SelectScene(Scene s)
    {
        // The selection is cleared because window ids belong to the previous scene's list.
        currentScene = s;
        selWinId = null;
        await using var db = await DbFactory.CreateDbContextAsync();
        // Windows are read fresh from the database, so edits saved elsewhere are seen on every
        // switch.
        windows = await WindowsOf(db, s.Id);
    }

    private async Task AddScene()
    {
        // Name and Order come from the count alone, e.g. with 3 scenes the new one is "Sahne 4"
        // with Order 3. Existing names are not consulted.
        var s = await Ekle(scenes, new Scene { Name = $"Sahne {scenes.Count + 1}", Order = scenes.Count });
        // The new scene opens at once, with an empty window list.
        await SelectScene(s);
    }

    private async Task OnSceneName(ChangeEventArgs e)
    {
        var ad = Deger(e).Trim();
        // A blank name is ignored and the stored name stays.
        if (currentScene is null || ad.Length == 0) return;
        currentScene.Name = ad;
        await Kaydet(currentScene);
        // A rename of the live scene marks it pending for the desk.
        IsaretleCanli();
    }

    private async Task OnSceneShort(ChangeEventArgs e)
    {
        if (currentScene is null) return;
        // E.g. " sahne2x " trims and upper-cases to "SAHNE2X", which is cut to "SAHNE2". The input
        // also limits typing to 6 characters.
        var kisa = Deger(e).Trim().ToUpper(TrKultur);
        currentScene.ShortName = kisa.Length > 6 ? kisa[..6] : kisa;
        await Kaydet(currentScene);
    }

    private async Task DeleteScene()
    {
        // Nothing happens without a current scene or with only one scene left, which keeps
        // scenes[0] valid at the end of this method.
        if (currentScene is null || scenes.Count <= 1) return;
        var id = currentScene.Id;
        await using (var db = await DbFactory.CreateDbContextAsync())
        {
            // The scene's windows are removed in the same save as the scene, so no window row is
            // left behind for a missing scene.
            db.LayoutWindows.RemoveRange(db.LayoutWindows.Where(w => w.SceneId == id));
            db.Scenes.Remove(currentScene);
            // Within that same save, the stored live-scene id is cleared when it points to this
            // scene.
            if (await db.SceneConfigs.FindAsync(1) is { } c && c.ActiveSceneId == id) c.ActiveSceneId = null;
            await db.SaveChangesAsync();
        }
        // A deleted live scene leaves the air.
        if (SceneState.ActiveSceneId == id)
        {
            // Live state, the pending mark and the outputs' windows and background are all
            // cleared, so the outputs stop showing the deleted scene.
            SceneState.SetActiveSceneId(null);
            SceneState.ClearPending(id);
            await Broadcaster.SetWindows(Array.Empty<object>());
            await Broadcaster.SetBackground(null!);
        }
        // Keeps the page's cfg copy in line with the row just saved.
        if (cfg.ActiveSceneId == id) cfg.ActiveSceneId = null;
        scenes.Remove(currentScene);
        // The first remaining scene opens next and its windows are loaded.
        await SelectScene(scenes[0]);
    }

    /// <summary>An edit to the live scene waits for the desk: /yayin shows it as pending.</summary>
    private void IsaretleCanli()
    {
        // Only the live scene is marked. Edits to any other scene need no notice.
        if (CanliSahne) SceneState.MarkPending(currentScene!.Id);
    }

    // ==================== pencereler ====================

    private async Task SaveWindow(LayoutWindow w)
    {
        // Window edits that go through here save the row and, for the live scene, set the pending
        // mark.
        await Kaydet(w);
        IsaretleCanli();
    }

    private async Task AddWindow()
    {
        if (currentScene is null) return;
        // n is the count before adding, which gives a staggered start. E.g. with 3 windows the new
        // one is "Pencere 4" with Order 3 at X = 40 + 180 % 1200 = 220 and Y = 40 + 180 % 600 =
        // 220; with 25 windows it starts at X = 340, Y = 340, since 1500 % 1200 and 1500 % 600 are
        // both 300.
        var n = windows.Count;
        var w = await Ekle(windows, new LayoutWindow
        {
            SceneId = currentScene.Id, Name = $"Pencere {n + 1}", Order = n, X = 40 + n * 60 % 1200, Y = 40 + n * 60 % 600,
        });
        // The new window is selected, so its card and preview box are highlighted.
        selWinId = w.Id;
        IsaretleCanli();
    }

    /// <summary>
    /// Two 945×531 boxes with 10-unit gaps: 10 + 945 + 10 + 945 leaves 10 at the right of 1920, and
    /// Y 275 leaves about equal space above and below the 531 height in 1080.
    /// </summary>
    private Task PresetTwo() => Preset([(10, 275, 945, 531), (965, 275, 945, 531)]);
    /// <summary>
    /// Three 627×353 boxes starting at X 10, 647 and 1284, each 637 apart, at Y 364 so the row sits
    /// near the vertical middle.
    /// </summary>
    private Task PresetThree() => Preset([(10, 364, 627, 353), (647, 364, 627, 353), (1284, 364, 627, 353)]);
    /// <summary>
    /// One box that covers the whole 1920×1080 frame.
    /// </summary>
    private Task PresetFullscreen() => Preset([(0, 0, 1920, 1080)]);

    /// <summary>Places the first windows on the given boxes, adding missing ones; the others are hidden.</summary>
    private async Task Preset((int X, int Y, int W, int H)[] boxes)
    {
        if (currentScene is null) return;
        while (windows.Count < boxes.Length) await AddWindow();
        for (var i = 0; i < windows.Count; i++)
        {
            var w = windows[i];
            // Windows past the box count are hidden but keep their coordinates. E.g. PresetTwo
            // over four windows places windows 1 and 2 and hides 3 and 4, and a window hidden
            // before becomes visible again when it gets a box.
            w.Visible = i < boxes.Length;
            if (w.Visible) (w.X, w.Y, w.Width, w.Height) = boxes[i];
            // Each window is written through Kaydet rather than SaveWindow, so the pending mark is
            // set once after the loop.
            await Kaydet(w);
        }
        IsaretleCanli();
    }

    private void SelectWindowCard(LayoutWindow w) => selWinId = w.Id;
    /// <summary>
    /// Changes only memory, on each keystroke. The save happens on change through OnChanged.
    /// </summary>
    private void OnWindowNameInput(LayoutWindow w, ChangeEventArgs e) => w.Name = Deger(e);

    /// <summary>Saves the window whose name was typed.</summary>
    private Task OnChanged(LayoutWindow w) => SaveWindow(w);

    private async Task DeleteWindow(LayoutWindow w)
    {
        await Sil(windows, w);
        // The selection is cleared only when it pointed to the deleted window.
        if (selWinId == w.Id) selWinId = null;
        IsaretleCanli();
    }

    /// <summary>
    /// X and Y are taken as typed, with no range check. Width and height keep the same minimums as
    /// a drag, 16 and 9.
    /// </summary>
    private Task SetWindowX(LayoutWindow w, int v) { w.X = v; return SaveWindow(w); }
    private Task SetWindowY(LayoutWindow w, int v) { w.Y = v; return SaveWindow(w); }
    private Task SetWindowWidth(LayoutWindow w, int v) { w.Width = Math.Max(16, v); return SaveWindow(w); }
    private Task SetWindowHeight(LayoutWindow w, int v) { w.Height = Math.Max(9, v); return SaveWindow(w); }
    /// <summary>
    /// Colour values arrive from a color input as hex text and are stored as given.
    /// </summary>
    private Task SetWindowFrameColor(LayoutWindow w, string v) { w.FrameColor = v; return SaveWindow(w); }
    private Task SetWindowNameBarColor(LayoutWindow w, string v) { w.NameBarColor = v; return SaveWindow(w); }
    private Task SetWindowShowName(LayoutWindow w, bool v) { w.ShowName = v; return SaveWindow(w); }
    /// <summary>
    /// Hiding a window removes it from the preview but keeps its card.
    /// </summary>
    private Task SetWindowVisible(LayoutWindow w, bool v) { w.Visible = v; return SaveWindow(w); }
    private Task SetWindowShowFrame(LayoutWindow w, bool v) { w.ShowFrame = v; return SaveWindow(w); }

    // ==================== pencere ↔ mikser kaynağı ====================

    /// <summary>A stored name the mixer list lacks is put first so it stays visible.</summary>
    private IEnumerable<string> SourceOptionsFor(LayoutWindow w)
    {
        // The name stored on the window for the mixer Mix currently selects.
        var mevcut = MixerControlService.SourceNameOf(Mix, w);
        // E.g. with sources ["Cam1", "Cam2"] and a stored "Old", the options are ["Old", "Cam1",
        // "Cam2"]. A blank stored name or one already in the list leaves the list as it is.
        return string.IsNullOrWhiteSpace(mevcut) || mixerSources.Contains(mevcut) ? mixerSources : mixerSources.Prepend(mevcut);
    }

    /// <summary>
    /// For OBS, the empty option also names this window's default source name in parentheses. For
    /// vMix it shows only the prompt.
    /// </summary>
    private string EmptySourceLabel(LayoutWindow w) =>
        (Mix.IsVmix ? L.T("yayin.vmix_giris_sec") : L.T("yayin.obs_kaynak_sec")) +
        (Mix.IsVmix ? "" : " (" + ObsControlService.DefaultSourceName(w) + ")");

    /// <summary>Only the stored binding changes here; the live scene takes it on the desk.</summary>
    private async Task OnWindowSourceChanged(LayoutWindow w, ChangeEventArgs e)
    {
        // The trimmed value is stored for whichever mixer Mix selects, and an empty value clears
        // the binding.
        MixerControlService.SetSourceName(Mix, w, Deger(e).Trim());
        await SaveWindow(w);
    }

    /// <summary>
    /// This saves through Kaydet directly, so it does not mark the live scene pending. A null value
    /// is stored as an empty string.
    /// </summary>
    private Task SetWindowObsSourceKind(LayoutWindow w, string v) { w.ObsSourceKind = (v ?? "").Trim(); return Kaydet(w); }

    /// <summary>
    /// The empty key is looked up as "kaynaktur.mevcut", and any other key as "kaynaktur." plus the
    /// key, with the kind's Label as the fallback.
    /// </summary>
    private string KaynakTuru(ObsSourceKindDef k) => L.TOr($"kaynaktur.{(k.Key.Length == 0 ? "mevcut" : k.Key)}", k.Label);

    private async Task CardSourceClick()
    {
        // When connected, the sources are fetched. Otherwise the MixerStatus panel is opened, and
        // nothing happens when its reference has not been captured yet.
        if (mixerConnected) await MixerFetchSources();
        else mixerStatus?.Open();
    }

    private async Task MixerFetchSources()
    {
        // Replaces the whole list. An empty result also turns the card selects back into fetch
        // buttons.
        mixerSources = (await Mixer.GetSourceNamesAsync(Mix)).ToList();
        // mixerOk is true only when at least one source came back.
        mixerOk = mixerSources.Count > 0;
        // On success the message lists the names, and on failure it shows the mixer's last error,
        // or the not-found text when there is none.
        mixerMsg = mixerSources.Count > 0 ? string.Join(", ", mixerSources) : (Mixer.LastError(Mix) ?? L.T("yayin.kaynak_bulunamadi"));
    }

    private async Task ObsSceneSetup()
    {
        // A scene with no windows has nothing to set up. The button is disabled in that case as
        // well.
        if (currentScene is null || windows.Count == 0) return;
        obsSceneBusy = true;
        try
        {
            // The output address is built from the page's own base URI and passed to the mixer, so
            // the mixer loads the output from this server.
            var url = ObsControlService.OutputUrlFor(Mix.Obs, new Uri(Nav.BaseUri));
            // The plan carries the trimmed scene name and the current window list, in its current
            // order.
            var r = await Mixer.SetupSceneAsync(Mix, new ObsScenePlan(currentScene.Name.Trim(), windows), url);
            obsSceneOk = r.Ok;
            if (r.Ok)
            {
                // SetupScene writes the source names and kinds it used back onto the windows.
                foreach (var w in windows) await Kaydet(w);
                await MixerFetchSources();
                // The total is created + linked + kept, e.g. 2 created, 1 linked and 0 kept
                // reports 3. Notes are appended only when there are any.
                obsSceneMsg = L.T("obsbind.sonuc_tam", r.Created + r.Linked + r.Kept, r.Created, r.Linked, r.Kept, url)
                    + (r.Notes is { Count: > 0 } n ? L.T("obsbind.sonuc_atlanan", string.Join("; ", n)) : "");
            }
            else obsSceneMsg = r.Error;
        }
        finally { obsSceneBusy = false; }
    }

    private async Task OnMixerStatus(bool connected)
    {
        // Connecting with an empty list fetches sources once. Disconnecting clears them, so the
        // cards show their fetch or connect buttons.
        mixerConnected = connected;
        if (connected && mixerSources.Count == 0) mixerSources = (await Mixer.GetSourceNamesAsync(Mix)).ToList();
        else if (!connected) mixerSources.Clear();
        // The prompt hears about the change only after the capture has run.
        if (obsBind is not null) await obsBind.OnMixerStatusAsync(connected);
        // The page rerenders explicitly so the cards follow the new connection state.
        StateHasChanged();
    }

    /// <summary>The prompt saved the windows' bindings: they and the source list are read again.</summary>
    private async Task OnObsBindApplied(string? sonuc)
    {
        // The prompt's result text is shown in the OBS block as a success, whatever it says.
        obsSceneMsg = sonuc;
        obsSceneOk = true;
        // The source list is read again, because the prompt may have created sources in the mixer.
        mixerSources = (await Mixer.GetSourceNamesAsync(Mix)).ToList();
        if (currentScene is not null)
        {
            await using var db = await DbFactory.CreateDbContextAsync();
            // Windows are reloaded because the prompt saved their bindings, and the in-memory
            // copies would otherwise show the old ones.
            windows = await WindowsOf(db, currentScene.Id);
        }
        // Rerendered explicitly after the reload so the cards show the new bindings.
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
        // With no scene open, the background setters below change nothing and this returns at
        // once.
        if (currentScene is null) return;
        await Kaydet(currentScene);
        // Only the live scene's background is pushed to the outputs. Other scenes are only saved.
        if (CanliSahne) await Broadcaster.SetBackground(SceneMapper.Background(currentScene)!);
    }

    /// <summary>
    /// Each background setter edits the current scene, then saves it and, when it is live, pushes
    /// the new background.
    /// </summary>
    private Task ClearSceneAnimation() { if (currentScene is not null) currentScene.BackgroundAnimation = null; return SaveSceneBackground(); }
    private Task SetSceneAnimation(AnimBg a) { if (currentScene is not null) currentScene.BackgroundAnimation = a.Key; return SaveSceneBackground(); }
    private Task OnSceneBgColor(ChangeEventArgs e) { if (currentScene is not null) currentScene.BackgroundColor = Deger(e); return SaveSceneBackground(); }
    private Task ClearSceneBgColor() { if (currentScene is not null) currentScene.BackgroundColor = null; return SaveSceneBackground(); }

    private async Task OnSceneBgImage(InputFileChangeEventArgs e)
    {
        if (currentScene is null) return;
        // Any old image is replaced only after the new upload succeeds, so a refused or failed
        // upload keeps the current background.
        var (yol, hata) = await GorselKaydet(e.File);
        // Set on every attempt, so a successful upload clears an earlier error.
        bgError = hata;
        if (yol is null) return;
        // The old file is deleted only once the new path exists.
        Media.Delete(currentScene.BackgroundImagePath);
        currentScene.BackgroundImagePath = yol;
        await SaveSceneBackground();
    }

    private async Task ClearSceneBgImage()
    {
        if (currentScene is null) return;
        // The file is deleted before the path is cleared and the scene saved.
        Media.Delete(currentScene.BackgroundImagePath);
        currentScene.BackgroundImagePath = null;
        await SaveSceneBackground();
    }

    // ==================== logo / ticker / kulak ====================

    private async Task OnLogoSelected(InputFileChangeEventArgs e)
    {
        // As with backgrounds, the old logo file is deleted only after the new one has been
        // stored.
        var (yol, hata) = await GorselKaydet(e.File);
        logoError = hata;
        if (yol is null) return;
        Media.Delete(cfg.LogoPath);
        cfg.LogoPath = yol;
        // Routing through OnLogoActiveChanged saves the path and, when the logo is active, shows
        // the new file on air.
        await OnLogoActiveChanged();
    }

    private async Task RemoveLogo()
    {
        // The file is deleted and the path cleared. The active flag stays as it was, so an active
        // logo with no path is sent as a null path.
        Media.Delete(cfg.LogoPath);
        cfg.LogoPath = null;
        await OnLogoActiveChanged();
    }

    private async Task OnLogoActiveChanged()
    {
        // Saved before the push, so the outputs never show a logo state that is not stored.
        await SaveConfig();
        // When the logo is off, null is sent whatever the path is.
        await Broadcaster.SetLogo(cfg.LogoActive ? cfg.LogoPath : null);
    }

    /// <summary>
    /// Ticker text is stored untrimmed, unlike most text fields on this page.
    /// </summary>
    private Task OnTickerText(ChangeEventArgs e) { cfg.TickerText = Deger(e); return ApplyTicker(); }

    private async Task ApplyTicker()
    {
        // Saves first, then sends the ticker mapped from cfg, so the outputs get what is stored.
        await SaveConfig();
        await Broadcaster.SetTicker(SceneMapper.Ticker(cfg));
    }

    /// <summary>
    /// The new message gets Order equal to the count, which places it at the end.
    /// </summary>
    private Task AddTickerMsg() => Ekle(tickerMsgs, new TickerMessage { Order = tickerMsgs.Count });
    private Task OnTickerMsgText(TickerMessage m, ChangeEventArgs e) { m.Text = Deger(e).Trim(); return Kaydet(m); }
    /// <summary>
    /// Short names go through Kisa, the same trimming, upper-casing and cut to 6 as scene short
    /// names.
    /// </summary>
    private Task OnTickerMsgShort(TickerMessage m, ChangeEventArgs e) { m.ShortName = Kisa(Deger(e)); return Kaydet(m); }
    private Task DeleteTickerMsg(TickerMessage m) => Sil(tickerMsgs, m);

    private static string Kisa(string v)
    {
        var k = v.Trim().ToUpper(TrKultur);
        // E.g. "haberler" becomes "HABERLER" and is cut to "HABERL". Text of 6 characters or fewer
        // is kept whole.
        return k.Length > 6 ? k[..6] : k;
    }

    /// <summary>
    /// Every badge setter ends in ApplyKulak, so each change is saved and pushed at once.
    /// </summary>
    private Task OnKulakText(ChangeEventArgs e) { cfg.KulakText = Deger(e).Trim(); return ApplyKulak(); }
    private Task SetKulakCornerH(string corner) { cfg.KulakCorner = corner; return ApplyKulak(); }
    private Task SetKulakStyleH(string style) { cfg.KulakStyle = style; return ApplyKulak(); }

    private async Task ApplyKulak()
    {
        // Saved before the push, in the same order as ApplyTicker.
        await SaveConfig();
        await Broadcaster.SetKulak(SceneMapper.Kulak(cfg));
    }

    // ==================== konuklar / anketler ====================

    private Task AddGuest() => Ekle(guests, new Guest { Order = guests.Count });
    /// <summary>
    /// Guest fields are trimmed and saved on each change, one field at a time.
    /// </summary>
    private Task OnGuestName(Guest g, ChangeEventArgs e) { g.Name = Deger(e).Trim(); return Kaydet(g); }
    private Task OnGuestTitle(Guest g, ChangeEventArgs e) { g.Title = Deger(e).Trim(); return Kaydet(g); }
    private Task DeleteGuest(Guest g) => Sil(guests, g);

    /// <summary>
    /// The new poll gets Order equal to the count and starts with empty fields.
    /// </summary>
    private Task AddPoll() => Ekle(polls, new Poll { Order = polls.Count });
    /// <summary>
    /// Question and options are trimmed and saved on each change.
    /// </summary>
    private Task OnPollQuestion(Poll p, ChangeEventArgs e) { p.Question = Deger(e).Trim(); return Kaydet(p); }
    private Task OnPollOpt1(Poll p, ChangeEventArgs e) { p.Opt1 = Deger(e).Trim(); return Kaydet(p); }
    private Task OnPollOpt2(Poll p, ChangeEventArgs e) { p.Opt2 = Deger(e).Trim(); return Kaydet(p); }
    private Task OnPollOpt3(Poll p, ChangeEventArgs e) { p.Opt3 = Deger(e).Trim(); return Kaydet(p); }
    private Task OnPollOpt4(Poll p, ChangeEventArgs e) { p.Opt4 = Deger(e).Trim(); return Kaydet(p); }
    private Task DeletePoll(Poll p) => Sil(polls, p);

    // ==================== içerik bölgesi / çağrılar / sponsorlar ====================

    private async Task SaveContentRegion()
    {
        // Saved before the push, so the outputs get the stored region.
        await SaveConfig();
        await Broadcaster.SetContentRegion(SceneMapper.ContentRegion(cfg));
    }

    /// <summary>
    /// A new call to action starts with a bell icon and is placed last by its Order.
    /// </summary>
    private Task AddCta() => Ekle(ctas, new CallToAction { Icon = "🔔", Order = ctas.Count });
    private Task OnCtaIcon(CallToAction c, ChangeEventArgs e) { c.Icon = Deger(e).Trim(); return Kaydet(c); }
    private Task OnCtaTitle(CallToAction c, ChangeEventArgs e) { c.Title = Deger(e).Trim(); return Kaydet(c); }
    private Task OnCtaSubtitle(CallToAction c, ChangeEventArgs e) { c.Subtitle = Deger(e).Trim(); return Kaydet(c); }
    /// <summary>
    /// The style value comes from a select with fixed keys, so it is stored untrimmed.
    /// </summary>
    private Task OnCtaStyle(CallToAction c, ChangeEventArgs e) { c.Style = Deger(e); return Kaydet(c); }
    private Task DeleteCta(CallToAction c) => Sil(ctas, c);

    /// <summary>
    /// A new sponsor is placed last and starts with no banner or logo.
    /// </summary>
    private Task AddSponsor() => Ekle(sponsorlar, new Sponsor { Order = sponsorlar.Count });
    private Task OnSponsorName(Sponsor s, ChangeEventArgs e) { s.Name = Deger(e).Trim(); return Kaydet(s); }
    private Task OnSponsorText(Sponsor s, ChangeEventArgs e) { s.Text = Deger(e).Trim(); return Kaydet(s); }

    private async Task OnSponsorBanner(Sponsor s, InputFileChangeEventArgs e)
    {
        // The banner and logo uploads share icerikError, so the last sponsor upload decides the
        // message shown.
        var (yol, hata) = await GorselKaydet(e.File);
        icerikError = hata;
        if (yol is null) return;
        // The old banner file is deleted only after the new one is stored.
        Media.Delete(s.BannerPath);
        s.BannerPath = yol;
        await Kaydet(s);
    }

    private async Task OnSponsorLogo(Sponsor s, InputFileChangeEventArgs e)
    {
        var (yol, hata) = await GorselKaydet(e.File);
        icerikError = hata;
        if (yol is null) return;
        // The old logo file is deleted only after the new one is stored.
        Media.Delete(s.LogoPath);
        s.LogoPath = yol;
        await Kaydet(s);
    }

    private async Task DeleteSponsor(Sponsor s)
    {
        // The row is deleted first. When the save throws, the files below are not touched.
        await Sil(sponsorlar, s);
        Media.Delete(s.BannerPath);
        Media.Delete(s.LogoPath);
    }

    // ==================== mikser ====================

    private async Task SelectMixer(string kind)
    {
        // Switching mixers clears the fetched sources, since they belong to the previous mixer.
        cfg.MixerKind = kind;
        mixerSources.Clear();
        // The connection state is asked again for the newly chosen mixer.
        mixerConnected = Mix.AutoConnect && Mixer.Connected(Mix);
        await SaveConfig();
    }

    /// <summary>The host, port and password edits are memory-only, so they are saved before the test.</summary>
    private async Task MixerTest()
    {
        await SaveConfig();
        // The test uses Mix, rebuilt from the cfg that was just saved.
        var r = await Mixer.TestAsync(Mix);
        // Both flags take the result, so a successful test also switches the card buttons to
        // fetching sources.
        mixerOk = mixerConnected = r.Ok;
        // Without a target scene or input from the test, the plain connected text is used, and
        // with one its name is added.
        mixerMsg = r.Ok
            ? (r.Scene is null ? L.T("mikser.baglandi", Mix.Label) : L.T("mikser.baglandi_hedef", Mix.Label, r.Scene))
            : L.T("mikser.hata", Mix.Label, r.Error ?? "");
    }

    // ==================== tasarım ====================

    private sealed record TplKind(string Kind, string Ad);

    /// <summary>
    /// Display names keyed by template kind. A kind missing here shows its own key in TplKinds.
    /// </summary>
    private static readonly Dictionary<string, string> TplAdlari = new()
    {
        ["Isimlik"] = "İsimlik", ["Bant"] = "Kuşak / Bant", ["Scoreboard"] = "Skor Kuşağı", ["Card"] = "Kart",
        ["Substitution"] = "Oyuncu Değişikliği", ["Info"] = "Duyuru", ["Gol"] = "Gol", ["SporOlay"] = "Maç Olayı",
        ["Lineup"] = "Kadro", ["KadroCift"] = "Çift Kadro", ["Anket"] = "Anket",
    };

    /// <summary>
    /// Built from TemplateService.SupportedKinds on each read, so a newly supported kind appears
    /// even without a display name.
    /// </summary>
    private static IEnumerable<TplKind> TplKinds => TemplateService.SupportedKinds.Select(k => new TplKind(k, TplAdlari.GetValueOrDefault(k, k)));

    /// <summary>
    /// A preset counts as active only when every kind it covers has that preset installed, so one
    /// kind replaced by an upload turns the badge off.
    /// </summary>
    private bool PresetActive(string presetId) => TemplatePresetCatalog.KindsOf(presetId).All(k => Tpl.ActivePreset(k) == presetId);
    private bool IsActivePresetFor(TplKind k, TemplatePreset p) => Tpl.ActivePreset(k.Kind) == p.Id;

    /// <summary>Every template change reaches the outputs at once.</summary>
    private Task PushTemplates() => Broadcaster.SetTemplates(SceneMapper.Templates(Tpl));

    private Task ResetAllTemplates()
    {
        // Every custom template is removed and the message state fully cleared before the outputs
        // get the built-in set.
        Tpl.RemoveAll();
        (tplOk, tplMsg, tplMsgKind) = (null, null, null);
        return PushTemplates();
    }

    private Task ApplyPreset(TemplatePreset p)
    {
        (tplOk, tplMsg) = Tpl.InstallPreset(p.Id);
        // A null kind puts the preset result above the preset cards.
        tplMsgKind = null;
        return PushTemplates();
    }

    private async Task OnTemplateZip(TplKind k, InputFileChangeEventArgs e)
    {
        // The kind is set before the size check, so even a too-large file is reported under its
        // own card.
        tplMsgKind = k.Kind;
        // The same 5 MB cap as images.
        if (e.File.Size > MaxImageBytes) { (tplOk, tplMsg) = (false, L.T("ortak.dosya_buyuk_5")); return; }
        // The upload is copied into memory first, so InstallAsync works on a complete in-memory
        // stream.
        using var ms = new MemoryStream();
        await using (var s = e.File.OpenReadStream(MaxImageBytes)) await s.CopyToAsync(ms);
        // Rewound after the copy. Without this, InstallAsync would start at the end of the stream
        // and read no bytes.
        ms.Position = 0;
        (tplOk, tplMsg) = await Tpl.InstallAsync(k.Kind, ms);
        // The outputs get the template set even after a failed install, in which case the set is
        // unchanged.
        await PushTemplates();
    }

    private Task RevertTemplate(TplKind k)
    {
        // The message is cleared, but the kind stays, so the area under that card stays reserved
        // for it.
        Tpl.Remove(k.Kind);
        (tplOk, tplMsg, tplMsgKind) = (null, null, k.Kind);
        return PushTemplates();
    }

    // ==================== panel nesneleri ====================

    private async Task ApplyProfile()
    {
        // The chosen profile is applied by the service before anything is read back.
        await Profiles.ApplyAsync(profileId);
        await using var db = await DbFactory.CreateDbContextAsync();
        // Only the profile id and the hidden list are read back from row 1 into cfg, and the other
        // cfg fields keep their edits.
        if (await db.SceneConfigs.AsNoTracking().FirstOrDefaultAsync(c => c.Id == 1) is { } c)
            (cfg.BroadcastProfile, cfg.HiddenObjects) = (c.BroadcastProfile, c.HiddenObjects);
        // Reparsed even when the row was missing, so the checkboxes follow cfg.
        hiddenPanelObjs = BroadcastProfileCatalog.Parse(cfg.HiddenObjects);
    }

    /// <summary>
    /// True when the hidden list no longer matches what the selected profile sets, which shows the
    /// custom badge.
    /// </summary>
    private bool ProfileCustomized => BroadcastProfileCatalog.IsCustomized(profileId, cfg.HiddenObjects);
    private string CurrentProfileInfo
    {
        // Text for the selected profile, with its built-in Aciklama as the fallback.
        get { var p = BroadcastProfileCatalog.Find(profileId); return L.TOr(p.AciklamaKey, p.Aciklama); }
    }
    private static IEnumerable<string> PanelObjGroups => SceneObjectCatalog.Groups;
    private static IEnumerable<SceneObject> PanelObjs => SceneObjectCatalog.All;
    /// <summary>
    /// Groups are matched by exact string equality on Grup.
    /// </summary>
    private static bool InGroup(string grup, SceneObject o) => o.Grup == grup;

    /// <summary>The hidden set is written in catalog order, as the desk reads it.</summary>
    private Task TogglePanelObj(SceneObject o)
    {
        // Remove returns false when the key was absent, in which case it is added, so one call
        // flips the object's state.
        if (!hiddenPanelObjs.Remove(o.Key)) hiddenPanelObjs.Add(o.Key);
        // E.g. with hidden {b, a} and catalog keys [a, b, c], the stored value is "a,b". A hidden
        // key not in the catalog is dropped.
        cfg.HiddenObjects = string.Join(",", SceneObjectCatalog.Keys.Where(hiddenPanelObjs.Contains));
        return SaveConfig();
    }

    // ==================== katmanlar ====================

    /// <summary>layerOrder runs back to front; the list shows the front first.</summary>
    private IEnumerable<string> LayerTopDown => Enumerable.Reverse(layerOrder);

    /// <summary>
    /// Up means toward the front, which is a higher index because layerOrder runs back to front.
    /// Down is the reverse.
    /// </summary>
    private Task MoveLayerUp(string key) => SwapLayer(key, +1);
    private Task MoveLayerDown(string key) => SwapLayer(key, -1);

    private Task SwapLayer(string key, int step)
    {
        // IndexOf returns -1 for a key not in the list, which the bound check below refuses.
        var i = layerOrder.IndexOf(key);
        // E.g. with 6 layers only indices 1 to 4 may swap. Index 2 moving up goes to 3, index 4
        // moving up would reach 5 and is refused, and index 1 moving down would reach 0 and is
        // refused.
        var j = i + step;
        // The fixed layers (the first and the last) never move.
        if (i < 1 || j < 1 || i > layerOrder.Count - 2 || j > layerOrder.Count - 2) return Task.CompletedTask;
        (layerOrder[i], layerOrder[j]) = (layerOrder[j], layerOrder[i]);
        // A swap is saved and pushed at once, while a refused move does nothing.
        return SaveLayers();
    }

    /// <summary>
    /// A key with no stored effect gives an empty string.
    /// </summary>
    private string LayerAnim(string key) => SceneLayerCatalog.ParseAnims(cfg.ObjectAnims).GetValueOrDefault(key, "");

    private Task OnLayerAnim(string key, ChangeEventArgs e)
    {
        // Parsed fresh from cfg, changed and rebuilt into the stored string, so no parsed copy is
        // kept between edits.
        var anims = SceneLayerCatalog.ParseAnims(cfg.ObjectAnims);
        // An empty choice removes the key rather than storing an empty value.
        if (Deger(e).Length == 0) anims.Remove(key); else anims[key] = Deger(e);
        cfg.ObjectAnims = SceneLayerCatalog.BuildAnims(anims);
        return SaveLayers();
    }

    private Task ResetLayers()
    {
        // The default order is copied with ToList, so later swaps do not change the catalog's own
        // list.
        layerOrder = SceneLayerCatalog.DefaultOrder.ToList();
        // All layer effects are cleared along with the order.
        cfg.ObjectAnims = "";
        return SaveLayers();
    }

    private async Task SaveLayers()
    {
        // The comma-joined order replaces cfg.LayerOrder before the save, since SaveConfig copies
        // that field.
        cfg.LayerOrder = string.Join(",", layerOrder);
        await SaveConfig();
        // The outputs get the layers mapped from cfg right after the save.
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
    /// <summary>
    /// Badge activation goes through ApplyKulak like the other badge settings.
    /// </summary>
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
    /// <summary>
    /// Both mixer buttons go through SelectMixer, which clears sources and saves.
    /// </summary>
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

    /// <summary>
    /// Inline style strings for repeated parts of the tab bodies. They are used as they are or with
    /// declarations appended after a semicolon, e.g. SectionTitleStyle + ";display:block".
    /// </summary>
    private const string SectionTitleStyle = "font-family:var(--font-ui);font-weight:600;font-size:15px;letter-spacing:1px;color:#aab3c7";
    private const string FieldCapsStyle = "font-size:11px;letter-spacing:1px;color:#8e97ac;font-weight:600";
    private const string HintStyle = "font-size:11px;color:#7d879e;line-height:1.5";
    private const string UploadLabelStyle = "padding:7px 12px;background:#151b29;border:1px solid #262e42;color:#c6cede;border-radius:7px;font-weight:600;font-size:12px;cursor:pointer;white-space:nowrap;cursor:pointer";
    private const string CardLabelStyle = "display:flex;align-items:center;gap:5px;font-size:12px;color:#aab3c7;cursor:pointer";
    private const string ToggleLabelStyle = "display:flex;align-items:center;gap:6px;font-size:13px;color:#c6cede;cursor:pointer";
    private const string MixerLabelStyle = "font-size:11px;color:#8e97ac;letter-spacing:.5px";
    private const string EntryRowStyle = "display:flex;gap:6px;align-items:center";
    private const string SourceCapsStyle = "font-size:10px;letter-spacing:.08em;color:#5f6b7a;font-weight:700";
    private const string AnimNameStyle = "display:block;font-size:11px;padding:4px 0;color:#c6cede";
    private const string BadgeOnStyle = "font-size:11px;font-weight:700;color:#2fd06a";
    private const string TickerTextStyle = "font-family:'Barlow Condensed';font-weight:600;font-size:1.5cqw;letter-spacing:.15cqw;color:#fff;padding-right:6cqw";
    private const string FieldColumnStyle = "display:flex;flex-direction:column;gap:5px";
    private const string IntroTextStyle = "font-size:12px;color:#7d879e;margin:6px 0 12px;line-height:1.5";

    /// <summary>
    /// The sequence numbers passed to the builder must be fixed literals that stay with the same
    /// position in the tree on every render, because Blazor diffs by sequence. The gaps between
    /// them are left for the helper calls, each of which opens its own region.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The page title is passed as a RenderFragment, so PageTitleContent is written into the
        // document head rather than into this tree.
        builder.OpenComponent<PageTitle>(0);
        // The cast turns the method group into a RenderFragment so it can be passed as
        // ChildContent.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)PageTitleContent);
        builder.CloseComponent();

        // Numbers 7 to 28 are used inside RenderTopBar without a region, so they are skipped here.
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "hz2");
        builder.AddAttribute(6, "style", "height:100vh;width:100vw;display:flex;flex-direction:column;background:#0a0c11;color:#e9ecf5;font-family:var(--font-ui);font-size:14px");

        // The top bar writes straight into this tree, sharing its sequence numbers.
        RenderTopBar(builder);

        // The prompt is rendered on every tab. It gets the same cfg object and reports back
        // through OnObsBindApplied.
        builder.OpenComponent<ObsBindPrompt>(30);
        builder.AddComponentParameter(31, "Cfg", cfg);
        builder.AddComponentParameter(32, "OnApplied", EventCallback.Factory.Create<string>(this, OnObsBindApplied));
        builder.AddComponentReferenceCapture(33, CaptureObsBindPrompt);
        builder.CloseComponent();

        // The body column below the top bar. RenderTabBar takes numbers 37 to 78 inside it.
        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "style", "flex:1;min-height:0;display:flex;flex-direction:column;gap:12px;padding:12px");

        RenderTabBar(builder);

        // The row holding the preview and the side panel. RenderPreview uses numbers 81 to 174
        // directly, without a region.
        builder.OpenElement(79, "div");
        builder.AddAttribute(80, "style", "flex:1;min-height:0;display:flex;gap:12px");

        // The flow tab gives the whole row to the editor, so the preview is left out and the side
        // panel below switches from a fixed 452px width to flex:1.
        if (tab != "akis")
            RenderPreview(builder);

        builder.OpenElement(177, "div");
        builder.AddAttribute(178, "style", (tab == "akis" ? "flex:1;min-width:0;" : "width:452px;flex:none;") + "display:flex;flex-direction:column;background:#0c0f16;border:1px solid #1e2534;border-radius:10px;overflow:hidden");
        builder.OpenElement(179, "div");
        builder.AddAttribute(180, "style", "flex:1;min-height:0;overflow-y:auto;overflow-x:hidden;padding:14px");

        // Exactly one tab body is rendered, chosen by the tab key. An unknown key leaves the
        // scroll area empty.
        if (tab == "akis")
        {
            // The flow editor is given no parameters by this page.
            builder.OpenComponent<AkisEditor>(181);
            builder.CloseComponent();
        }
        if (tab == "sahneler") RenderScenesTab(builder);
        if (tab == "logo") RenderLogoTab(builder);
        if (tab == "icerik") RenderContentTab(builder);
        if (tab == "obs") RenderMixerTab(builder);
        if (tab == "tasarim") RenderDesignTab(builder);
        if (tab == "panel") RenderPanelTab(builder);
        if (tab == "katman") RenderLayerTab(builder);

        // These five closes must match the opens, innermost first: the scroll area, the side
        // panel, the row, the body column and the outer page div.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderTopBar(RenderTreeBuilder b)
    {
        // Sequence numbers here continue those of BuildRenderTree, because no region is opened in
        // this method.
        b.OpenElement(7, "div");
        b.AddAttribute(8, "style", ConsoleChrome.Bar);
        // BrandHtml and NavHtml return markup strings that are inserted without escaping.
        b.AddContent(9, new MarkupString(ConsoleChrome.BrandHtml("/yayin")));

        b.OpenElement(11, "div");
        b.AddAttribute(12, "style", ConsoleChrome.NavWrap);
        b.AddContent(13, new MarkupString(ConsoleChrome.NavHtml("hazirlik", L)));
        b.CloseElement();

        b.OpenElement(15, "span");
        b.AddAttribute(16, "style", ConsoleChrome.NavSpacer);
        b.CloseElement();

        b.OpenElement(18, "span");
        b.AddAttribute(19, "style", OutPill);
        // Fixed text followed by OutWord, e.g. "● Output 2" with two outputs connected.
        b.AddMarkupContent(20, "● Output ");
        b.AddContent(21, OutWord);
        b.CloseElement();

        // The language picker is given no parameters.
        b.OpenComponent<DilSecici>(23);
        b.CloseComponent();

        // The captured MixerStatus reference lets other code on this page use the component, and
        // OnMixerStatus receives its connection flag.
        b.OpenComponent<MixerStatus>(25);
        // The same cfg object is passed, so the status component sees the page's unsaved mixer
        // edits as well.
        b.AddComponentParameter(26, "Cfg", cfg);
        b.AddComponentParameter(27, "OnStatusChanged", EventCallback.Factory.Create<bool>(this, OnMixerStatus));
        b.AddComponentReferenceCapture(28, CaptureMixerStatus);
        b.CloseComponent();

        b.CloseElement();
    }

    private void RenderTabBar(RenderTreeBuilder b)
    {
        b.OpenElement(37, "div");
        b.AddAttribute(38, "style", "display:flex;flex:none;flex-wrap:wrap;justify-content:flex-end;gap:4px;padding:6px;background:#0c0f16;border:1px solid #1e2534;border-radius:10px");
        // Each RenderTab opens a region, so the eight calls use numbers 39 to 74 in steps of 5
        // without clashing.
        RenderTab(b, 39, "sahneler", ShowScenesTab, "hazirlik.sekme_sahneler");
        RenderTab(b, 44, "logo", ShowLogoTab, "hazirlik.sekme_logo");
        RenderTab(b, 49, "icerik", ShowContentTab, "hazirlik.sekme_icerik");
        RenderTab(b, 54, "obs", ShowMixerTab, "hazirlik.sekme_mikser");
        RenderTab(b, 59, "tasarim", ShowDesignTab, "hazirlik.sekme_tasarim");
        RenderTab(b, 64, "panel", ShowPanelTab, "hazirlik.sekme_panel");
        RenderTab(b, 69, "katman", ShowLayerTab, "hazirlik.sekme_katman");
        RenderTab(b, 74, "akis", ShowFlowTab, "hazirlik.sekme_akis");
        b.CloseElement();
    }

    /// <summary>
    /// This draws a 16:9 mock of the on-air frame. It uses container-type:size so that the cqw
    /// units inside scale with the stage width.
    /// </summary>
    private void RenderPreview(RenderTreeBuilder b)
    {
        // flex 1.55 gives the preview about three fifths of the row beside the fixed 452px side
        // panel.
        b.OpenElement(81, "div");
        b.AddAttribute(82, "style", "flex:1.55;min-width:0;display:flex;flex-direction:column;background:#0c0f16;border:1px solid #1e2534;border-radius:10px;overflow:hidden");

        b.OpenElement(83, "div");
        b.AddAttribute(84, "style", "padding:10px 14px;border-bottom:1px solid #1e2534;display:flex;align-items:center;gap:10px;flex:none");
        // A pulsing red dot in front of the preview title.
        b.AddMarkupContent(85, "<span style=\"width:9px;height:9px;border-radius:50%;background:#ef2d43;animation:pg-pulse 1.4s infinite\"></span>");
        RenderText(b, 86, "span", "font-family:var(--font-ui);font-weight:700;font-size:15px;letter-spacing:1.5px", L.T("hazirlik.onizleme"));
        RenderText(b, 90, "span", "font-size:12px;color:#8e97ac", L.T("hazirlik.onizleme_ipucu"));
        b.AddMarkupContent(93, "<div style=\"flex:1\"></div>");
        // The current scene's name, or a dash when none is open.
        RenderText(b, 94, "span", "font-family:var(--font-ui);font-size:15px;color:#aab3c7;letter-spacing:.05em", currentScene?.Name ?? "—");
        b.CloseElement();

        b.OpenElement(98, "div");
        // The checkerboard backdrop shows around the stage when the stage does not fill the area.
        b.AddAttribute(99, "style", "flex:1;min-height:0;display:flex;align-items:center;justify-content:center;padding:16px;background:repeating-conic-gradient(#0c0f15 0 25%,#0a0c11 0 50%) 0 0/22px 22px");
        b.OpenElement(100, "div");
        // The aspect ratio keeps the stage at 16:9, matching the 1920×1080 units used by Pct.
        b.AddAttribute(101, "style", "position:relative;width:100%;max-height:100%;aspect-ratio:16/9;background:#06090d;border:2px solid #1e2534;border-radius:6px;overflow:hidden;user-select:none;container-type:size");
        // The stage element is captured so that drag and resize code can measure it. The pv-window
        // elements below carry data-id and data-cid for that code to find.
        b.AddElementReferenceCapture(102, CapturePreviewStage);
        // Two faint lines mark the horizontal and vertical centre of the stage.
        b.AddMarkupContent(103, "<div style=\"position:absolute;left:0;right:0;top:50%;height:1px;background:rgba(47,127,230,.18)\"></div><div style=\"position:absolute;top:0;bottom:0;left:50%;width:1px;background:rgba(47,127,230,.18)\"></div>");

        // An animated background takes precedence. Color and image are applied only when the scene
        // has no animation key.
        if (currentScene is not null && !string.IsNullOrWhiteSpace(currentScene.BackgroundAnimation))
        {
            b.OpenElement(104, "iframe");
            b.AddAttribute(105, "src", "/bg/" + currentScene.BackgroundAnimation + ".html");
            b.AddAttribute(106, "scrolling", "no");
            b.AddAttribute(107, "tabindex", "-1");
            // pointer-events:none keeps the iframe from taking clicks and drags meant for the
            // stage.
            b.AddAttribute(108, "style", "position:absolute;inset:0;width:100%;height:100%;border:0;pointer-events:none");
            b.CloseElement();
        }
        else if (currentScene is not null
                 && (!string.IsNullOrWhiteSpace(currentScene.BackgroundColor) || !string.IsNullOrEmpty(currentScene.BackgroundImagePath)))
        {
            // When only an image is set, the color falls back to transparent so that the image
            // alone shows.
            var color = string.IsNullOrWhiteSpace(currentScene.BackgroundColor) ? "transparent" : currentScene.BackgroundColor;
            var image = string.IsNullOrEmpty(currentScene.BackgroundImagePath)
                ? ""
                : "background-image:url('" + currentScene.BackgroundImagePath + "');background-size:cover;background-position:center;";
            b.OpenElement(109, "div");
            // Both colour and image go into one full-size layer under the windows.
            b.AddAttribute(110, "style", "position:absolute;inset:0;background-color:" + color + ";" + image);
            b.CloseElement();
        }

        if (cfg.LogoActive)
        {
            b.OpenElement(111, "div");
            // The logo box sits near the top left and takes 13% of the stage height at a 1.5:1
            // ratio.
            b.AddAttribute(112, "style", "position:absolute;top:4%;left:2.4%;height:13%;aspect-ratio:1.5/1;border:0.14cqw solid rgba(255,255,255,.35);border-radius:0.6cqw;background:rgba(0,0,0,.5);overflow:hidden;display:flex;align-items:center;justify-content:center");
            if (!string.IsNullOrEmpty(cfg.LogoPath))
            {
                b.OpenElement(113, "img");
                b.AddAttribute(114, "src", cfg.LogoPath);
                b.AddAttribute(115, "style", "width:100%;height:100%;object-fit:cover");
                b.CloseElement();
            }
            else
            {
                // Placeholder text shown when the logo is active but no file is set.
                b.AddMarkupContent(116, "<span style=\"font-size:1.1cqw;font-weight:700;color:#c6cede\">LOGO</span>");
            }
            b.CloseElement();
        }

        // The content region outline appears only in the preview, when the checkbox on the content
        // tab is ticked.
        if (regionVisiblePreview)
        {
            // The region box uses RegionStyle, converted from 1920×1080 units like a window.
            b.OpenElement(117, "div");
            b.AddAttribute(118, "style", RegionStyle);
            // The region's label sits in its top-left corner.
            RenderText(b, 119, "span", "position:absolute;top:0.5cqw;left:0.7cqw;font-family:'Barlow Condensed';font-size:1.1cqw;letter-spacing:.15cqw;color:rgba(47,127,230,.9);font-weight:700", L.T("hazirlik.icerik_bolgesi"));
            b.CloseElement();
        }

        // Windows are keyed by object instance, so each element stays bound to the same window
        // while the list is reordered or edited.
        foreach (var w in windows.Where(ShownInPreview))
        {
            // Compared by id, so the highlight follows the selection.
            bool selected = selWinId == w.Id;
            b.OpenElement(122, "div");
            // pv-sel marks the selected box, and unselected boxes get only the pv-window class.
            b.AddAttribute(123, "class", "pv-window " + (selected ? "pv-sel" : ""));
            // data-id carries the database id that OnWindowDragged receives back.
            b.AddAttribute(124, "data-id", w.Id);
            b.AddAttribute(125, "data-cid", ClientKey(w));
            b.AddAttribute(126, "style", WinBox(w));
            // Clicking a preview window selects it. The resize handle inside it is driven by the
            // data-id and data-cid attributes, not by Blazor events.
            b.AddAttribute(127, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectPreviewWindow(w)));
            // Keyed by the window object, so each element stays bound to the same window instance
            // across renders.
            b.SetKey(w);
            // The small name tag ignores pointer events so it does not block a drag that starts on
            // it.
            RenderText(b, 128, "span", "position:absolute;top:0.4cqw;left:0.4cqw;background:rgba(8,12,18,.7);color:#8e97ac;font-size:0.85cqw;padding:0.15cqw 0.45cqw;border-radius:0.25cqw;pointer-events:none", w.Name);
            // The full-width name bar is drawn only when the window's ShowName is set.
            if (w.ShowName)
                RenderText(b, 131, "div", NameBar(w), w.Name);
            // The pv-resize element is the resize handle in the box's bottom-right corner.
            b.AddMarkupContent(134, "<div class=\"pv-resize\" style=\"position:absolute;right:-1px;bottom:-1px;width:1.4cqw;height:1.4cqw;background:#2f6df6;border-top-left-radius:0.3cqw;cursor:nwse-resize;border:0.1cqw solid #fff\"></div>");
            b.CloseElement();
        }

        // The corner badge is drawn only when it is enabled and its text is not blank. The corner
        // key "tl" puts it on the left, and any other value puts it on the right.
        if (cfg.KulakActive && !string.IsNullOrWhiteSpace(cfg.KulakText))
        {
            b.OpenElement(135, "div");
            // The badge sits 2.6cqw from the top and from the chosen side, in red for the live
            // style or the accent colour for info.
            b.AddAttribute(136, "style", "position:absolute;top:2.6cqw;" + (cfg.KulakCorner == "tl" ? "left" : "right")
                + ":2.6cqw;display:flex;align-items:center;gap:0.6cqw;padding:0.5cqw 1.2cqw;border-radius:0.4cqw;font-family:'Barlow Condensed';font-weight:800;font-size:1.5cqw;letter-spacing:.1cqw;color:#fff;background:"
                + (cfg.KulakStyle == "info" ? Accent : "#c81e3c"));
            // The pulsing dot marks the "live" look. The "info" style leaves it out and uses the
            // accent color instead of red.
            if (cfg.KulakStyle != "info")
                b.AddMarkupContent(137, "<span style=\"width:0.7cqw;height:0.7cqw;border-radius:50%;background:#fff;animation:pg-pulse 1.2s infinite\"></span>");
            // The badge text is added as content, so it is escaped.
            b.AddContent(138, cfg.KulakText);
            b.CloseElement();
        }

        if (cfg.TickerActive)
        {
            b.OpenElement(139, "div");
            // The ticker strip takes 4.3cqw at the bottom of the stage, over the windows.
            b.AddAttribute(140, "style", "position:absolute;left:0;right:0;bottom:0;height:4.3cqw;background:linear-gradient(90deg,#ef2d43,#8e161a);display:flex;align-items:center;overflow:hidden;border-top:0.16cqw solid rgba(255,255,255,.15)");
            b.OpenElement(141, "div");
            b.AddAttribute(142, "style", "flex:1;overflow:hidden;display:flex;align-items:center");
            // With 40 characters at speed 100 the loop lasts (40×18 + 1920) / 100 = 26 seconds by
            // integer division. A speed outside 20–200 is clamped first, and the result never
            // drops below 4.
            b.OpenElement(143, "div");
            // TickerDur sets the length of one loop in seconds, so a larger value scrolls more
            // slowly.
            b.AddAttribute(144, "style", "display:flex;white-space:nowrap;animation:pg-ticker " + TickerDur.ToString() + "s linear infinite");
            // The text is written twice in a single nowrap strip, so that an identical copy
            // follows the first while the animation moves.
            RenderText(b, 145, "span", TickerTextStyle, TickerShown);
            // The second copy uses its own region number, so both spans sit in the same strip.
            RenderText(b, 149, "span", TickerTextStyle, TickerShown);
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
        }

        // Closes the stage and then the checkerboard area around it.
        b.CloseElement();
        b.CloseElement();

        // Footer of the preview column, with the state message on the left and the selected window
        // on the right.
        b.OpenElement(153, "div");
        b.AddAttribute(154, "style", "padding:10px 14px;border-top:1px solid #1e2534;display:flex;align-items:center;gap:12px;flex:none");
        // The footer shows one of three states, checked in this order: pending changes for the
        // live scene, the live scene being the one being edited, or the autosave hint.
        if (BekleyenCanli)
        {
            RenderHtml(b, 155, "span", "display:inline-flex;align-items:center;gap:8px;padding:7px 12px;background:#1e1a12;border-left:3px solid #f4b400;border-radius:6px;font-size:12px;color:#ffd25e;line-height:1.45", L.T("hazirlik.bekleyen_canli"));
            // Links to the desk page with the window selection open, where pending edits are
            // applied.
            b.OpenElement(159, "a");
            b.AddAttribute(160, "href", "/yayin?sel=pencere");
            b.AddAttribute(161, "style", "padding:8px 14px;background:#1fa757;color:#06170e;border-radius:7px;font-weight:700;font-size:12px;text-decoration:none");
            b.AddContent(162, L.T("hazirlik.yayina_git"));
            b.CloseElement();
        }
        else if (CanliSahne)
        {
            RenderText(b, 163, "span", "font-size:12px;color:#6ce8a0", L.T("hazirlik.canli_ayni"));
        }
        else
        {
            RenderHtml(b, 166, "span", "font-size:12px;color:#7d879e", L.T("hazirlik.otomatik_kayit"));
        }
        b.AddMarkupContent(169, "<div style=\"flex:1\"></div>");
        b.OpenElement(170, "span");
        b.AddAttribute(171, "style", "font-size:12px;color:#7d879e");
        b.AddContent(172, L.T("hazirlik.secili_pencere"));
        b.AddContent(173, " ");
        // Shows the selected window's name, or a dash when none is selected.
        RenderText(b, 174, "b", "color:#c6cede", SelectedWindow?.Name ?? "—");
        b.CloseElement();
        b.CloseElement();

        // Closes the whole preview column opened at the start of this method.
        b.CloseElement();
    }

    private void RenderScenesTab(RenderTreeBuilder b)
    {
        // This tab's sequence numbers start at 182, after those used by the surrounding layout.
        RenderText(b, 182, "span", SectionTitleStyle, L.T("hazirlik.sahneler_baslik"));
        RenderText(b, 186, "p", "font-size:12px;color:#7d879e;margin:6px 0 14px;line-height:1.5", L.T("hazirlik.sahneler_metin"));

        b.OpenElement(190, "div");
        b.AddAttribute(191, "style", "display:flex;flex-wrap:wrap;gap:8px;margin-bottom:16px");
        // Scene chips are compared by Id, so the current scene is still highlighted when it is a
        // different instance with the same Id.
        foreach (var s in scenes)
        {
            b.OpenElement(192, "button");
            // Each lambda captures its own s, since foreach gives a fresh variable per iteration.
            b.AddAttribute(193, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectScene(s)));
            b.AddAttribute(194, "style", ChipStyle(currentScene?.Id == s.Id));
            b.AddContent(195, s.Name);
            b.CloseElement();
        }
        // Adding a scene also opens it.
        RenderButton(b, 196, AddScene, BtnGhost, L.T("hazirlik.yeni_sahne"));
        b.CloseElement();

        b.OpenElement(201, "div");
        b.AddAttribute(202, "style", "display:flex;flex-direction:column;gap:6px;margin-bottom:18px");
        RenderText(b, 203, "span", FieldCapsStyle, L.T("hazirlik.sahne_adi"));
        b.OpenElement(207, "div");
        b.AddAttribute(208, "style", "display:flex;gap:8px");
        b.OpenElement(209, "input");
        b.AddAttribute(210, "value", currentScene?.Name);
        // onchange fires when the edit is committed, not on every keystroke, so each name is saved
        // once.
        b.AddAttribute(211, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSceneName));
        b.AddAttribute(212, "style", "flex:1");
        b.CloseElement();
        b.OpenElement(214, "input");
        b.AddAttribute(215, "value", currentScene?.ShortName);
        b.AddAttribute(216, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSceneShort));
        // maxlength limits typing in the browser, and OnSceneShort cuts to 6 as well.
        b.AddAttribute(217, "maxlength", 6);
        // The placeholder shows the short name that KisaAd.Uret produces from the scene name, with
        // "SAHNE" as the fallback. The field keeps at most 6 characters.
        b.AddAttribute(218, "placeholder", KisaAd.Uret(currentScene?.Name, "SAHNE"));
        b.AddAttribute(219, "title", L.T("hazirlik.kisa_ad_ipucu"));
        b.AddAttribute(220, "style", "width:96px;text-align:center;text-transform:uppercase");
        b.CloseElement();
        b.OpenElement(222, "button");
        b.AddAttribute(223, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteScene));
        // Deleting is disabled while only one scene remains, so the page always has a scene to
        // edit.
        b.AddAttribute(224, "disabled", scenes.Count <= 1);
        b.AddAttribute(225, "style", BtnDanger);
        b.AddContent(226, L.T("hazirlik.sahne_sil"));
        b.CloseElement();
        b.CloseElement();
        // The hint is inserted as raw markup.
        RenderHtml(b, 228, "span", HintStyle, L.T("hazirlik.kisa_ad_metin"));
        b.CloseElement();

        b.OpenElement(231, "div");
        b.AddAttribute(232, "style", "display:flex;align-items:center;gap:8px;margin-bottom:12px;padding-top:14px;border-top:1px solid #1e2534");
        // The heading text gets the scene name and the window count as arguments.
        RenderText(b, 233, "span", SectionTitleStyle, L.T("hazirlik.pencereler_baslik", currentScene?.Name ?? "", windows.Count));
        b.CloseElement();

        b.OpenElement(237, "div");
        b.AddAttribute(238, "style", "display:flex;gap:8px;margin-bottom:12px;flex-wrap:wrap");
        // Add and layout buttons for the current scene's windows.
        RenderButton(b, 239, AddWindow, BtnGhost, L.T("hazirlik.pencere_ekle"));
        RenderButton(b, 244, PresetTwo, BtnGhost, L.T("hazirlik.duzen_ikili"));
        RenderButton(b, 249, PresetThree, BtnGhost, L.T("hazirlik.duzen_uclu"));
        RenderButton(b, 254, PresetFullscreen, BtnGhost, L.T("hazirlik.duzen_tam"));
        b.CloseElement();

        if (windows.Count == 0)
        {
            b.OpenElement(258, "p");
            b.AddAttribute(259, "class", "hint mini");
            b.AddAttribute(260, "style", "margin:0 0 12px");
            // This hint is inserted as raw markup, so the localized string may contain HTML.
            b.AddContent(261, new MarkupString(L.T("hazirlik.pencere_yok")));
            b.CloseElement();
        }

        b.OpenElement(262, "div");
        b.AddAttribute(263, "style", "display:flex;flex-direction:column;gap:10px;margin-bottom:8px");
        // One card per window in list order, whether hidden or not.
        foreach (var w in windows)
            RenderWindowCard(b, w);
        b.CloseElement();

        // The OBS scene setup block appears only when the mixer is OBS. vMix has no equivalent
        // here.
        if (!Mix.IsVmix)
        {
            b.OpenElement(422, "div");
            b.AddAttribute(423, "style", "margin:2px 0 14px;padding:12px 14px;background:#0b0e15;border:1px solid #3a2f12;border-left:3px solid #f4b400;border-radius:9px;display:flex;flex-direction:column;gap:8px");
            b.OpenElement(424, "div");
            b.AddAttribute(425, "style", "display:flex;align-items:center;gap:10px;flex-wrap:wrap");
            b.AddMarkupContent(426, "<span style=\"font-size:11px;letter-spacing:1px;color:#ffd25e;font-weight:700\">OBS</span>");
            b.OpenElement(427, "button");
            b.AddAttribute(428, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ObsSceneSetup));
            // Setup is blocked while a run is in progress, so that two runs do not overlap, and
            // also while the scene has no windows to push.
            b.AddAttribute(429, "disabled", obsSceneBusy || windows.Count == 0);
            b.AddAttribute(430, "title", L.T("hazirlik.obs_kur_ipucu"));
            b.AddAttribute(431, "style", "background:#0e121b;color:#ffd25e;border:1px solid #3a2f12;font-weight:700;font-size:12px;padding:7px 12px;border-radius:6px;cursor:pointer;white-space:nowrap");
            // The button text switches to the busy text while setup runs.
            b.AddContent(432, obsSceneBusy ? L.T("hazirlik.obs_kuruluyor") : L.T("hazirlik.obs_kur"));
            b.CloseElement();
            // Refreshing the source list from here uses the same method as the mixer tab.
            RenderButton(b, 434, MixerFetchSources, BtnGhost, L.T("hazirlik.kaynak_yenile"));
            b.CloseElement();
            // The scene name is HTML-encoded because RenderHtml inserts the resulting text as raw
            // markup.
            RenderHtml(b, 439, "span", HintStyle, L.T("hazirlik.obs_kur_metin", System.Net.WebUtility.HtmlEncode(currentScene?.Name ?? "")));
            // obsSceneOk chooses green or red. The message appears only after a setup attempt has
            // set it.
            if (obsSceneMsg != null)
                RenderText(b, 442, "span", "font-size:12px;color:" + (obsSceneOk ? "#6ce8a0" : "#ff7585") + ";line-height:1.5", obsSceneMsg);
            b.CloseElement();
        }

        b.OpenElement(445, "div");
        b.AddAttribute(446, "style", "margin-top:10px;padding-top:14px;border-top:1px solid #1e2534;display:flex;flex-direction:column;gap:8px");
        // The background section follows the windows and OBS blocks.
        RenderText(b, 447, "span", FieldCapsStyle, L.T("hazirlik.arka_plan"));
        RenderText(b, 451, "span", "font-size:11px;color:#7d879e;margin-top:2px", L.T("hazirlik.fon_animasyon"));

        b.OpenElement(455, "div");
        b.AddAttribute(456, "style", "display:grid;grid-template-columns:repeat(3,1fr);gap:8px");
        b.OpenElement(457, "button");
        // Choosing the none thumbnail clears the animation key, which lets the colour or image
        // show in the preview.
        b.AddAttribute(458, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearSceneAnimation));
        // The "none" thumbnail counts as selected when the animation key is null or empty.
        b.AddAttribute(459, "style", AnimThumb(string.IsNullOrEmpty(currentScene?.BackgroundAnimation)));
        RenderText(b, 460, "div", "height:48px;display:flex;align-items:center;justify-content:center;background:#0b0e15;border-radius:5px 5px 0 0;color:#7d879e;font-size:12px", L.T("ortak.yok"));
        RenderText(b, 464, "span", AnimNameStyle, L.T("hazirlik.fon_kapali"));
        b.CloseElement();
        foreach (var a in AnimBgs)
        {
            b.OpenElement(467, "button");
            // Each lambda captures its own a, like the scene chips.
            b.AddAttribute(468, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetSceneAnimation(a)));
            b.AddAttribute(469, "style", AnimThumb(currentScene?.BackgroundAnimation == a.Key));
            b.OpenElement(470, "iframe");
            // Each thumbnail loads a live iframe of the same /bg/{key}.html page that the preview
            // stage uses.
            b.AddAttribute(471, "src", "/bg/" + a.Key + ".html");
            b.AddAttribute(472, "scrolling", "no");
            b.AddAttribute(473, "tabindex", "-1");
            b.AddAttribute(474, "style", "width:100%;height:48px;border:0;pointer-events:none;display:block;border-radius:5px 5px 0 0");
            b.CloseElement();
            // TOr falls back to the catalog name when no translation exists for "fon.{key}".
            RenderText(b, 476, "span", AnimNameStyle, L.TOr("fon." + a.Key, a.Name));
            b.CloseElement();
        }
        b.CloseElement();

        RenderText(b, 480, "span", "font-size:11px;color:#7d879e;margin-top:8px", L.T("hazirlik.fon_duz"));
        b.OpenElement(484, "div");
        b.AddAttribute(485, "style", "display:flex;align-items:center;gap:8px;flex-wrap:wrap");
        b.OpenElement(486, "input");
        b.AddAttribute(487, "type", "color");
        // A color input needs a valid hex value. "#0b1220" is only shown while no color is set,
        // and it is not stored until the user picks a color.
        b.AddAttribute(488, "value", string.IsNullOrWhiteSpace(currentScene?.BackgroundColor) ? "#0b1220" : currentScene!.BackgroundColor);
        // onchange on a color input fires once the pick is committed, which saves the colour and
        // pushes it when the scene is live.
        b.AddAttribute(489, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSceneBgColor));
        b.AddAttribute(490, "title", L.T("hazirlik.fon_renk_ipucu"));
        b.CloseElement();
        // The remove button appears only when a colour is stored.
        if (!string.IsNullOrWhiteSpace(currentScene?.BackgroundColor))
            RenderButton(b, 491, ClearSceneBgColor, BtnGhost, L.T("hazirlik.fon_renk_kaldir"));
        // Uploads go through GorselKaydet with the 5 MB cap, and accept limits the picker to
        // images.
        RenderUploadLabel(b, 495, L.T("ortak.gorsel_yukle"), OnSceneBgImage, "image/*");
        // The thumbnail and remove button appear only when an image path is stored.
        if (!string.IsNullOrEmpty(currentScene?.BackgroundImagePath))
        {
            b.OpenElement(502, "img");
            // The stored path is used directly as the image source.
            b.AddAttribute(503, "src", currentScene.BackgroundImagePath);
            b.AddAttribute(504, "style", "width:52px;height:30px;object-fit:cover;border-radius:4px;border:1px solid #262e42");
            b.CloseElement();
            RenderButton(b, 506, ClearSceneBgImage, BtnDanger, L.T("hazirlik.fon_gorsel_kaldir"));
        }
        b.CloseElement();

        // Shown under the controls after a refused or failed upload.
        if (bgError != null)
            RenderText(b, 510, "span", "font-size:11px;color:#ff7585", bgError);
        RenderHtml(b, 513, "p", "font-size:11px;color:#7d879e;margin:0;line-height:1.5", L.T("hazirlik.fon_metin"));
        b.CloseElement();
    }

    /// <summary>
    /// The card is keyed by window instance, like the preview boxes. Clicking anywhere on the card
    /// selects the window, except on the controls that stop propagation.
    /// </summary>
    private void RenderWindowCard(RenderTreeBuilder b, LayoutWindow w)
    {
        // Compared by id, so the card highlight follows the selection.
        bool selected = selWinId == w.Id;
        b.OpenElement(264, "div");
        // The card border and the badge both depend on the selection.
        b.AddAttribute(265, "style", CardStyle(selected));
        b.AddAttribute(266, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectWindowCard(w)));
        b.SetKey(w);

        b.OpenElement(267, "div");
        b.AddAttribute(268, "style", "display:flex;align-items:center;gap:8px;margin-bottom:9px");
        // The badge shows the name as it is being typed, since oninput updates it on each
        // keystroke.
        RenderText(b, 269, "span", BadgeSm(selected), w.Name);
        b.OpenElement(273, "input");
        b.AddAttribute(274, "value", w.Name);
        // oninput updates the name on each keystroke so that the badge and preview follow the
        // typing. onchange then runs OnChanged once the edit is committed.
        b.AddAttribute(275, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnWindowNameInput(w, e)));
        b.AddAttribute(276, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => OnChanged(w)));
        b.AddAttribute(277, "style", "flex:1;font-weight:600");
        // Propagation is stopped so that clicking into the field does not also fire the card's
        // select handler.
        b.AddEventStopPropagationAttribute(278, "onclick", true);
        b.CloseElement();
        b.OpenElement(280, "button");
        b.AddAttribute(281, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteWindow(w)));
        // Propagation is stopped so the card's own click handler does not also select the window
        // being deleted.
        b.AddEventStopPropagationAttribute(282, "onclick", true);
        b.AddAttribute(283, "style", BtnDanger);
        b.AddContent(284, L.T("ortak.sil"));
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(286, "div");
        // A four-column grid holding label and field pairs for X, Y, width and height.
        b.AddAttribute(287, "style", "display:grid;grid-template-columns:auto 1fr auto 1fr;gap:7px 8px;align-items:center;margin-bottom:9px");
        RenderText(b, 288, "span", "font-size:11px;color:#8e97ac", L.T("ortak.x"));
        // Each number field passes its parsed value to a setter that saves through SaveWindow.
        RenderCardNumber(b, 291, w.X, v => SetWindowX(w, v));
        RenderText(b, 297, "span", "font-size:11px;color:#8e97ac", L.T("ortak.y"));
        RenderCardNumber(b, 300, w.Y, v => SetWindowY(w, v));
        RenderText(b, 306, "span", "font-size:11px;color:#8e97ac", L.T("ortak.g"));
        RenderCardNumber(b, 309, w.Width, v => SetWindowWidth(w, v));
        RenderText(b, 315, "span", "font-size:11px;color:#8e97ac", L.T("ortak.h"));
        RenderCardNumber(b, 318, w.Height, v => SetWindowHeight(w, v));
        b.CloseElement();

        b.OpenElement(324, "div");
        b.AddAttribute(325, "style", "display:flex;align-items:center;gap:12px;flex-wrap:wrap;margin-bottom:9px");
        // Both colours and the three checkboxes save through SaveWindow on change.
        RenderCardColor(b, 326, "hazirlik.cerceve", w.FrameColor, v => SetWindowFrameColor(w, v));
        RenderCardColor(b, 336, "hazirlik.kusak", w.NameBarColor, v => SetWindowNameBarColor(w, v));
        RenderCardCheck(b, 346, "hazirlik.isim", w.ShowName, v => SetWindowShowName(w, v));
        RenderCardCheck(b, 356, "hazirlik.gorunur", w.Visible, v => SetWindowVisible(w, v));
        RenderCardCheck(b, 366, "hazirlik.cerceve", w.ShowFrame, v => SetWindowShowFrame(w, v));
        b.CloseElement();

        b.OpenElement(376, "div");
        b.AddAttribute(377, "style", "display:flex;gap:8px");
        // Clicks inside the source row do not reach the card, so choosing a source does not
        // reselect it.
        b.AddEventStopPropagationAttribute(378, "onclick", true);
        b.OpenElement(379, "div");
        b.AddAttribute(380, "style", "flex:1;min-width:0;display:flex;flex-direction:column;gap:3px");
        // The label names a vMix input or an OBS source, following the chosen mixer.
        RenderText(b, 381, "span", SourceCapsStyle, Mix.IsVmix ? L.T("hazirlik.vmix_girisi") : L.T("hazirlik.obs_kaynagi"));
        // The source dropdown appears only after sources have been fetched. Until then the button
        // asks the user to fetch or connect first.
        if (mixerSources.Count > 0)
        {
            b.OpenElement(384, "select");
            // The select shows the name stored for the current mixer.
            b.AddAttribute(385, "value", MixerControlService.SourceNameOf(Mix, w));
            b.AddAttribute(386, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnWindowSourceChanged(w, e)));
            b.AddAttribute(387, "style", "width:100%");
            b.OpenElement(388, "option");
            // The empty option carries value "", which is how a window is left without a source.
            b.AddAttribute(389, "value");
            b.AddContent(390, EmptySourceLabel(w));
            b.CloseElement();
            // SourceOptionsFor puts a stored name that the mixer lacks first, so the select can
            // still show it.
            foreach (var o in SourceOptionsFor(w))
            {
                b.OpenElement(391, "option");
                b.AddAttribute(392, "value", o);
                b.AddContent(393, o);
                b.CloseElement();
            }
            b.CloseElement();
        }
        else
        {
            b.OpenElement(394, "button");
            b.AddAttribute(395, "type", "button");
            b.AddAttribute(396, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CardSourceClick));
            b.AddAttribute(397, "style", "width:100%;text-align:center;padding:7px 8px;background:#1e1a12;border:1px solid #3a2f12;color:#ffd25e;border-radius:6px;font-size:12px;font-weight:600;cursor:pointer");
            // When connected the button offers to fetch sources, and otherwise to connect to the
            // named mixer.
            b.AddContent(398, mixerConnected ? L.T("hazirlik.kaynak_cek") : L.T("hazirlik.kaynak_bagla", Mix.Label));
            b.CloseElement();
        }
        b.CloseElement();

        // The source kind select exists only for OBS.
        if (!Mix.IsVmix)
        {
            b.OpenElement(399, "div");
            b.AddAttribute(400, "style", "width:170px;flex:none;display:flex;flex-direction:column;gap:3px");
            RenderText(b, 401, "span", SourceCapsStyle, L.T("hazirlik.kaynak_turu"));
            b.OpenElement(405, "select");
            b.AddAttribute(406, "style", "width:100%");
            b.AddAttribute(407, "title", L.T("hazirlik.kaynak_turu_ipucu"));
            // The kind dropdown is two-way bound through CreateBinder and SetUpdatesAttributeName,
            // so the select shows w.ObsSourceKind after each render.
            b.AddAttribute(408, "value", BindConverter.FormatValue(w.ObsSourceKind));
            b.AddAttribute(409, "onchange", EventCallback.Factory.CreateBinder(this, (Func<string, Task>)(v => SetWindowObsSourceKind(w, v)), w.ObsSourceKind));
            b.SetUpdatesAttributeName("value");
            // One option per defined kind, labelled through KaynakTuru.
            foreach (var r in ObsSourceKinds.All)
            {
                b.OpenElement(410, "option");
                b.AddAttribute(411, "value", r.Key);
                b.AddContent(412, KaynakTuru(r));
                b.CloseElement();
            }
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();

        b.OpenElement(414, "div");
        b.AddAttribute(415, "style", "font-size:11px;color:#5f6b7a;margin-top:7px");
        // The position and size line is inserted as raw markup built from the translated string.
        b.AddContent(416, new MarkupString(L.T("hazirlik.konum_boyut", Mix.Label, w.X, w.Y, w.Width, w.Height)));
        // For vMix the card also shows the window's layer number.
        if (Mix.IsVmix)
        {
            b.AddContent(417, L.T("hazirlik.katman_no"));
            b.AddContent(418, " ");
            b.OpenElement(419, "b");
            b.AddAttribute(420, "style", "color:#8e97ac");
            // Order is zero-based, so it is shown plus one. Order 0 appears as layer 1.
            b.AddContent(421, w.Order + 1);
            b.CloseElement();
        }
        b.CloseElement();

        b.CloseElement();
    }

    private void RenderLogoTab(RenderTreeBuilder b)
    {
        // This tab's sequence numbers start at 516.
        RenderText(b, 516, "span", SectionTitleStyle, L.T("hazirlik.logo_baslik"));

        b.OpenElement(520, "div");
        b.AddAttribute(521, "style", "display:flex;align-items:center;gap:14px;margin:12px 0 22px");
        b.OpenElement(522, "div");
        b.AddAttribute(523, "style", "width:66px;height:44px;border:1px solid #262e42;border-radius:6px;overflow:hidden;background:#0b0e15;display:flex;align-items:center;justify-content:center");
        // The small preview shows the stored logo, or the none text when no path is set.
        if (!string.IsNullOrEmpty(cfg.LogoPath))
        {
            b.OpenElement(524, "img");
            b.AddAttribute(525, "src", cfg.LogoPath);
            b.AddAttribute(526, "style", "width:100%;height:100%;object-fit:cover");
            b.CloseElement();
        }
        else
        {
            RenderText(b, 527, "span", "font-size:11px;color:#5f6b7a", L.T("ortak.yok"));
        }
        b.CloseElement();
        // Choosing a file saves it, replaces the old logo and updates the air through
        // OnLogoSelected.
        RenderUploadLabel(b, 531, L.T("ortak.dosya_sec"), OnLogoSelected, "image/*");
        // Removing clears the path and deletes the file.
        RenderButton(b, 539, RemoveLogo, BtnDanger, L.T("ortak.kaldir"));
        b.OpenElement(544, "label");
        b.AddAttribute(545, "style", CardLabelStyle);
        b.AddAttribute(546, "title", L.T("hazirlik.logo_gorunur_ipucu"));
        b.OpenElement(547, "input");
        b.AddAttribute(548, "type", "checkbox");
        // These checkbox bindings follow the same two-way pattern: FormatValue writes the value,
        // CreateBinder parses the change event, and SetUpdatesAttributeName tells the renderer
        // which attribute the browser changes.
        b.AddAttribute(549, "checked", BindConverter.FormatValue(cfg.LogoActive));
        b.AddAttribute(550, "onchange", EventCallback.Factory.CreateBinder(this, SetLogoActive, cfg.LogoActive));
        b.SetUpdatesAttributeName("checked");
        b.CloseElement();
        b.AddContent(551, " ");
        b.AddContent(552, L.T("hazirlik.logo_gorunur"));
        b.CloseElement();
        b.CloseElement();

        // The negative top margin pulls this note up under the logo row.
        RenderHtml(b, 554, "p", "font-size:11.5px;color:#7f8ba3;margin:-14px 0 18px", L.T("hazirlik.logo_metin"));
        // Shown after a refused or failed logo upload.
        if (logoError != null)
            RenderText(b, 557, "p", "color:#ff7585;font-size:12px;margin:0 0 12px", logoError);

        RenderText(b, 560, "span", SectionTitleStyle, L.T("hazirlik.ticker_baslik"));
        b.OpenElement(564, "div");
        b.AddAttribute(565, "style", "display:flex;flex-direction:column;gap:11px;margin-top:12px");
        b.OpenElement(566, "div");
        b.AddAttribute(567, "style", "display:flex;gap:16px;flex-wrap:wrap");
        // Both ticker toggles save and push the ticker at once.
        RenderToggle(b, 568, ToggleLabelStyle, cfg.TickerActive, SetTickerActive, L.T("ortak.aktif"));
        RenderToggle(b, 577, ToggleLabelStyle, cfg.TickerUpper, SetTickerUpper, L.T("hazirlik.ticker_buyuk"));
        b.CloseElement();
        b.OpenElement(586, "input");
        // The ticker text saves and pushes on change, through OnTickerText.
        b.AddAttribute(587, "value", cfg.TickerText);
        b.AddAttribute(588, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnTickerText));
        b.AddAttribute(589, "placeholder", L.T("hazirlik.ticker_metin_ph"));
        b.CloseElement();
        b.OpenElement(591, "div");
        b.AddAttribute(592, "style", FieldColumnStyle);
        // The label text gets the current speed as its argument.
        RenderText(b, 593, "span", FieldCapsStyle, L.T("hazirlik.ticker_hiz", cfg.TickerSpeed));
        b.OpenElement(597, "input");
        b.AddAttribute(598, "type", "range");
        // The speed slider is limited to 20–200 in the browser. The setter receives the parsed
        // int.
        b.AddAttribute(599, "min", "20");
        b.AddAttribute(600, "max", "200");
        b.AddAttribute(601, "value", BindConverter.FormatValue(cfg.TickerSpeed));
        b.AddAttribute(602, "onchange", EventCallback.Factory.CreateBinder(this, SetTickerSpeed, cfg.TickerSpeed));
        b.SetUpdatesAttributeName("value");
        b.CloseElement();
        b.CloseElement();

        // Saved ticker messages, each with an optional short name.
        RenderText(b, 604, "span", FieldCapsStyle + ";margin-top:6px", L.T("hazirlik.ticker_kayitli"));
        b.OpenElement(608, "div");
        b.AddAttribute(609, "style", "display:flex;flex-direction:column;gap:6px");
        foreach (var m in tickerMsgs)
        {
            b.OpenElement(610, "div");
            b.AddAttribute(611, "style", EntryRowStyle);
            // Saved messages, guests, polls, CTAs and sponsors are keyed by Id, so that inputs
            // keep their state when a row above is removed.
            b.SetKey(m.Id);
            b.OpenElement(612, "input");
            b.AddAttribute(613, "value", m.Text);
            b.AddAttribute(614, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnTickerMsgText(m, e)));
            b.AddAttribute(615, "placeholder", L.T("hazirlik.ticker_mesaj_ph"));
            b.AddAttribute(616, "style", "flex:1");
            b.CloseElement();
            b.OpenElement(618, "input");
            b.AddAttribute(619, "value", m.ShortName);
            b.AddAttribute(620, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnTickerMsgShort(m, e)));
            b.AddAttribute(621, "maxlength", 6);
            // The short name placeholder is produced from the message text, with "KISA" as the
            // fallback.
            b.AddAttribute(622, "placeholder", KisaAd.Uret(m.Text, "KISA"));
            b.AddAttribute(623, "title", L.T("hazirlik.ticker_kisa_ipucu"));
            b.AddAttribute(624, "style", "width:84px;text-align:center;text-transform:uppercase");
            b.CloseElement();
            // The delete lambda captures the message m of this iteration.
            RenderButton(b, 626, () => DeleteTickerMsg(m), BtnDanger, L.T("ortak.sil"));
            b.CloseElement();
        }
        // A new message is added at the end of the list.
        RenderButton(b, 630, AddTickerMsg, BtnGhost, L.T("hazirlik.ticker_mesaj_ekle"));
        b.CloseElement();
        RenderHtml(b, 635, "span", HintStyle, L.T("hazirlik.ticker_aciklama"));
        b.CloseElement();

        RenderText(b, 638, "span", SectionTitleStyle + ";display:block;margin-top:22px", L.T("hazirlik.kulak_baslik"));
        b.OpenElement(642, "div");
        b.AddAttribute(643, "style", "display:flex;flex-direction:column;gap:11px;margin-top:12px");
        // Toggling the badge saves and pushes it at once.
        RenderToggle(b, 644, ToggleLabelStyle, cfg.KulakActive, SetKulakActive, L.T("hazirlik.kulak_aktif"));
        b.OpenElement(653, "input");
        b.AddAttribute(654, "value", cfg.KulakText);
        b.AddAttribute(655, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnKulakText));
        // The placeholder uses the same text key as the content page's live label.
        b.AddAttribute(656, "placeholder", L.T("icerik.canli"));
        // The badge text is limited to 18 characters in the browser.
        b.AddAttribute(657, "maxlength", "18");
        b.CloseElement();
        b.OpenElement(659, "div");
        b.AddAttribute(660, "style", "display:flex;gap:8px;flex-wrap:wrap");
        // The corner buttons and the style buttons are two independent pairs. Each chip is
        // highlighted when its stored key matches.
        RenderButton(b, 661, SetKulakTopRight, LabelChip(cfg.KulakCorner == "tr"), L.T("hazirlik.kulak_sag_ust"));
        RenderButton(b, 666, SetKulakTopLeft, LabelChip(cfg.KulakCorner == "tl"), L.T("hazirlik.kulak_sol_ust"));
        RenderButton(b, 671, SetKulakLive, LabelChip(cfg.KulakStyle == "live"), L.T("hazirlik.kulak_canli"));
        RenderButton(b, 676, SetKulakInfo, LabelChip(cfg.KulakStyle == "info"), L.T("hazirlik.kulak_bilgi"));
        b.CloseElement();
        RenderText(b, 681, "span", HintStyle, L.T("hazirlik.kulak_metin"));
        b.CloseElement();

        RenderText(b, 684, "span", SectionTitleStyle + ";display:block;margin-top:22px", L.T("hazirlik.konuk_baslik"));
        b.OpenElement(688, "div");
        b.AddAttribute(689, "style", "display:flex;flex-direction:column;gap:6px;margin-top:12px");
        // One row per guest, keyed by Id like the ticker messages.
        foreach (var g in guests)
        {
            b.OpenElement(690, "div");
            b.AddAttribute(691, "style", EntryRowStyle);
            b.SetKey(g.Id);
            b.OpenElement(692, "input");
            b.AddAttribute(693, "value", g.Name);
            b.AddAttribute(694, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnGuestName(g, e)));
            b.AddAttribute(695, "placeholder", L.T("hazirlik.konuk_ad_ph"));
            b.AddAttribute(696, "style", "flex:1");
            b.CloseElement();
            b.OpenElement(698, "input");
            b.AddAttribute(699, "value", g.Title);
            b.AddAttribute(700, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnGuestTitle(g, e)));
            b.AddAttribute(701, "placeholder", L.T("hazirlik.konuk_unvan_ph"));
            b.AddAttribute(702, "style", "flex:1");
            b.CloseElement();
            RenderButton(b, 704, () => DeleteGuest(g), BtnDanger, L.T("ortak.sil"));
            b.CloseElement();
        }
        RenderButton(b, 708, AddGuest, BtnGhost, L.T("hazirlik.konuk_ekle"));
        RenderHtml(b, 713, "span", HintStyle, L.T("hazirlik.konuk_metin"));
        b.CloseElement();

        RenderText(b, 716, "span", SectionTitleStyle + ";display:block;margin-top:22px", L.T("hazirlik.anket_baslik"));
        b.OpenElement(720, "div");
        b.AddAttribute(721, "style", "display:flex;flex-direction:column;gap:10px;margin-top:12px");
        // One card per poll, keyed by Id, with the question row above an options grid.
        foreach (var p in polls)
        {
            b.OpenElement(722, "div");
            b.AddAttribute(723, "style", "background:#0e121b;border:1px solid #151b29;border-radius:8px;padding:10px;display:flex;flex-direction:column;gap:6px");
            b.SetKey(p.Id);
            b.OpenElement(724, "div");
            b.AddAttribute(725, "style", "display:flex;gap:6px");
            b.OpenElement(726, "input");
            b.AddAttribute(727, "value", p.Question);
            b.AddAttribute(728, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnPollQuestion(p, e)));
            b.AddAttribute(729, "placeholder", L.T("hazirlik.anket_soru_ph"));
            b.AddAttribute(730, "style", "flex:1;font-weight:600");
            b.CloseElement();
            RenderButton(b, 732, () => DeletePoll(p), BtnDanger, L.T("ortak.sil"));
            b.CloseElement();
            b.OpenElement(737, "div");
            b.AddAttribute(738, "style", "display:grid;grid-template-columns:1fr 1fr;gap:6px");
            // Each option field saves its own column on change.
            RenderChangeInput(b, 739, p.Opt1, e => OnPollOpt1(p, e), L.T("hazirlik.anket_sec_ph", 1));
            RenderChangeInput(b, 744, p.Opt2, e => OnPollOpt2(p, e), L.T("hazirlik.anket_sec_ph", 2));
            // Options 3 and 4 use the optional placeholder, and options 1 and 2 use the required
            // one.
            RenderChangeInput(b, 749, p.Opt3, e => OnPollOpt3(p, e), L.T("hazirlik.anket_sec_ops_ph", 3));
            RenderChangeInput(b, 754, p.Opt4, e => OnPollOpt4(p, e), L.T("hazirlik.anket_sec_ops_ph", 4));
            b.CloseElement();
            b.CloseElement();
        }
        RenderButton(b, 758, AddPoll, BtnGhost, L.T("hazirlik.anket_ekle"));
        RenderHtml(b, 763, "span", HintStyle, L.T("hazirlik.anket_metin"));
        b.CloseElement();
    }

    private void RenderContentTab(RenderTreeBuilder b)
    {
        RenderText(b, 766, "span", SectionTitleStyle, L.T("hazirlik.icerik_baslik"));
        RenderText(b, 770, "p", "font-size:12px;color:#7d879e;margin:6px 0 16px;line-height:1.5", L.T("hazirlik.icerik_metin"));

        // This checkbox sets only the preview flag, and nothing is saved.
        b.OpenElement(774, "label");
        b.AddAttribute(775, "style", ToggleLabelStyle + ";margin-bottom:14px");
        b.OpenElement(776, "input");
        b.AddAttribute(777, "type", "checkbox");
        b.AddAttribute(778, "checked", BindConverter.FormatValue(regionVisiblePreview));
        b.AddAttribute(779, "onchange", EventCallback.Factory.CreateBinder(this, SetRegionPreview, regionVisiblePreview));
        b.SetUpdatesAttributeName("checked");
        b.CloseElement();
        b.AddContent(780, " ");
        b.AddContent(781, L.T("hazirlik.icerik_onizleme"));
        b.CloseElement();

        b.OpenElement(783, "div");
        // A four-column grid for the content region's X, Y, width and height, each saving the
        // whole region on change.
        b.AddAttribute(784, "style", "display:grid;grid-template-columns:auto 1fr auto 1fr;gap:10px 10px;align-items:center;max-width:320px");
        RenderText(b, 785, "span", "font-size:12px;color:#8e97ac", L.T("ortak.x"));
        RenderContentNumber(b, 788, cfg.ContentX, SetContentX);
        RenderText(b, 793, "span", "font-size:12px;color:#8e97ac", L.T("ortak.y"));
        RenderContentNumber(b, 796, cfg.ContentY, SetContentY);
        RenderText(b, 801, "span", "font-size:12px;color:#8e97ac", L.T("ortak.g"));
        RenderContentNumber(b, 804, cfg.ContentW, SetContentW);
        RenderText(b, 809, "span", "font-size:12px;color:#8e97ac", L.T("ortak.h"));
        RenderContentNumber(b, 812, cfg.ContentH, SetContentH);
        b.CloseElement();

        RenderText(b, 816, "span", SectionTitleStyle + ";display:block;margin-top:26px", L.T("hazirlik.cagri_baslik"));
        RenderHtml(b, 820, "p", IntroTextStyle, L.T("hazirlik.cagri_metin"));
        b.OpenElement(824, "div");
        b.AddAttribute(825, "style", "display:flex;flex-direction:column;gap:7px");
        // One row per call to action, keyed by Id.
        foreach (var c in ctas)
        {
            b.OpenElement(826, "div");
            b.AddAttribute(827, "style", EntryRowStyle);
            b.SetKey(c.Id);
            b.OpenElement(828, "input");
            b.AddAttribute(829, "value", c.Icon);
            b.AddAttribute(830, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnCtaIcon(c, e)));
            // The bell glyph as placeholder matches the default icon AddCta sets.
            b.AddAttribute(831, "placeholder", "🔔");
            b.AddAttribute(832, "style", "width:52px;flex:none;text-align:center");
            b.AddAttribute(833, "title", L.T("hazirlik.cagri_simge_ipucu"));
            b.CloseElement();
            b.OpenElement(835, "input");
            b.AddAttribute(836, "value", c.Title);
            b.AddAttribute(837, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnCtaTitle(c, e)));
            b.AddAttribute(838, "placeholder", "ABONE OL");
            b.AddAttribute(839, "style", "flex:1;min-width:0");
            b.CloseElement();
            b.OpenElement(841, "input");
            b.AddAttribute(842, "value", c.Subtitle);
            b.AddAttribute(843, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnCtaSubtitle(c, e)));
            b.AddAttribute(844, "placeholder", L.T("hazirlik.cagri_alt_ph"));
            b.AddAttribute(845, "style", "flex:1;min-width:0");
            b.CloseElement();
            // The style select shows the stored key and saves a new one on change.
            b.OpenElement(847, "select");
            // The stored style keys are fixed ("abone", "begen", "takip", "bilgi"). The labels
            // only name their colors.
            b.AddAttribute(848, "value", c.Style);
            b.AddAttribute(849, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnCtaStyle(c, e)));
            b.AddAttribute(850, "style", "width:104px;flex:none;font-size:12px");
            RenderOption(b, 851, "abone", L.T("hazirlik.renk_kirmizi"));
            RenderOption(b, 855, "begen", L.T("hazirlik.renk_mavi"));
            RenderOption(b, 859, "takip", L.T("hazirlik.renk_mor"));
            RenderOption(b, 863, "bilgi", L.T("hazirlik.renk_tema"));
            b.CloseElement();
            RenderButton(b, 867, () => DeleteCta(c), BtnDanger, L.T("ortak.sil"));
            b.CloseElement();
        }
        RenderButton(b, 871, AddCta, BtnGhost, L.T("hazirlik.cagri_ekle"));
        b.CloseElement();

        RenderText(b, 875, "span", SectionTitleStyle + ";display:block;margin-top:26px", L.T("hazirlik.sponsor_baslik"));
        RenderHtml(b, 879, "p", IntroTextStyle, L.T("hazirlik.sponsor_metin"));
        b.OpenElement(883, "div");
        b.AddAttribute(884, "style", "display:flex;flex-direction:column;gap:7px");
        // One row per sponsor, keyed by Id.
        foreach (var sp in sponsorlar)
        {
            b.OpenElement(885, "div");
            b.AddAttribute(886, "style", EntryRowStyle);
            b.SetKey(sp.Id);
            b.OpenElement(887, "span");
            b.AddAttribute(888, "style", "font-size:11px;color:#5f6b7a;font-family:var(--font-mono);flex:none;width:26px");
            b.AddContent(889, "#");
            // The sponsor's id is shown after a hash sign, e.g. #12.
            b.AddContent(890, sp.Id);
            b.CloseElement();
            // Without a banner a dashed placeholder is shown instead of the image.
            if (!string.IsNullOrEmpty(sp.BannerPath))
            {
                b.OpenElement(891, "img");
                b.AddAttribute(892, "src", sp.BannerPath);
                b.AddAttribute(893, "title", L.T("hazirlik.sponsor_kusak_ipucu"));
                b.AddAttribute(894, "style", "width:96px;height:30px;object-fit:contain;flex:none;background:#0b0e15;border-radius:4px;border:1px solid #2f6df6");
                b.CloseElement();
            }
            else
            {
                b.OpenElement(895, "span");
                b.AddAttribute(896, "title", L.T("hazirlik.sponsor_kusak_yok_ipucu"));
                b.AddAttribute(897, "style", "width:96px;height:30px;flex:none;display:flex;align-items:center;justify-content:center;font-size:10px;color:#8a7330;background:#0b0e15;border-radius:4px;border:1px dashed #6b5a24");
                b.AddContent(898, L.T("hazirlik.sponsor_kusak_yok"));
                b.CloseElement();
            }
            // The sponsor logo thumbnail appears only when a logo path is stored.
            if (!string.IsNullOrEmpty(sp.LogoPath))
            {
                b.OpenElement(899, "img");
                b.AddAttribute(900, "src", sp.LogoPath);
                b.AddAttribute(901, "title", L.T("hazirlik.sponsor_logo_ipucu"));
                b.AddAttribute(902, "style", "width:44px;height:30px;object-fit:contain;flex:none;background:#0b0e15;border-radius:4px;border:1px solid #262e42");
                b.CloseElement();
            }
            b.OpenElement(903, "input");
            b.AddAttribute(904, "value", sp.Name);
            b.AddAttribute(905, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnSponsorName(sp, e)));
            b.AddAttribute(906, "placeholder", L.T("hazirlik.sponsor_ad_ph"));
            b.AddAttribute(907, "style", "flex:1;min-width:0");
            b.CloseElement();
            b.OpenElement(909, "input");
            b.AddAttribute(910, "value", sp.Text);
            b.AddAttribute(911, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnSponsorText(sp, e)));
            b.AddAttribute(912, "placeholder", L.T("hazirlik.sponsor_metin_ph"));
            b.AddAttribute(913, "style", "flex:1;min-width:0");
            b.CloseElement();
            // Banner and logo uploads each go to their own handler for this sponsor.
            RenderUploadLabel(b, 915, L.T("hazirlik.sponsor_kusak"), e => OnSponsorBanner(sp, e), "image/*");
            RenderUploadLabel(b, 923, L.T("hazirlik.sponsor_logo"), e => OnSponsorLogo(sp, e), "image/*");
            // Deleting removes the row first and then both image files.
            RenderButton(b, 931, () => DeleteSponsor(sp), BtnDanger, L.T("ortak.sil"));
            b.CloseElement();
        }
        RenderButton(b, 935, AddSponsor, BtnGhost, L.T("hazirlik.sponsor_ekle"));
        b.CloseElement();

        // Shown after a refused or failed sponsor upload.
        if (icerikError != null)
            RenderText(b, 939, "p", "color:#ff7585;font-size:12px;margin:10px 0 0", icerikError);
    }

    private void RenderMixerTab(RenderTreeBuilder b)
    {
        RenderText(b, 942, "span", SectionTitleStyle, L.T("hazirlik.mikser_baslik"));
        RenderHtml(b, 946, "p", "font-size:12px;color:#7d879e;margin:6px 0 14px;line-height:1.55", L.T("hazirlik.mikser_metin"));

        b.OpenElement(949, "div");
        b.AddAttribute(950, "style", "display:flex;gap:8px;margin-bottom:14px");
        b.OpenElement(951, "button");
        b.AddAttribute(952, "type", "button");
        // The OBS chip is highlighted whenever the mixer is not vMix.
        b.AddAttribute(953, "style", LabelChip(!Mix.IsVmix));
        b.AddAttribute(954, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UseObsMixer));
        b.AddContent(955, "OBS");
        b.CloseElement();
        b.OpenElement(957, "button");
        b.AddAttribute(958, "type", "button");
        b.AddAttribute(959, "style", LabelChip(Mix.IsVmix));
        b.AddAttribute(960, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UseVmixMixer));
        b.AddContent(961, "vMix");
        b.CloseElement();
        b.CloseElement();

        // Only the chosen mixer's fields are rendered, OBS here and vMix in the else branch.
        if (!Mix.IsVmix)
        {
            RenderText(b, 962, "p", "font-size:12px;color:#7d879e;margin:0 0 12px;line-height:1.55", L.T("hazirlik.mikser_obs_ipucu"));
            // The auto-connect toggle saves at once, unlike the host and port fields below.
            RenderToggle(b, 966, ToggleLabelStyle + ";margin-bottom:14px", cfg.ObsAutoConnect, SetObsAutoConnect, L.T("ortak.aktif"));
            b.OpenElement(975, "div");
            b.AddAttribute(976, "style", "display:flex;flex-direction:column;gap:11px;max-width:380px");
            b.OpenElement(977, "div");
            b.AddAttribute(978, "style", "display:flex;gap:10px");
            // Host and port edits stay in memory until a save such as MixerTest.
            RenderTextField(b, 979, FieldColumnStyle + ";flex:2", "mikser.host", null, null, cfg.ObsHost, SetObsHost);
            RenderIntField(b, 988, FieldColumnStyle + ";flex:1", "mikser.port", cfg.ObsPort, SetObsPort);
            b.CloseElement();
            // The password field renders as type password.
            RenderTextField(b, 997, FieldColumnStyle, "mikser.parola", "password", null, cfg.ObsPassword, SetObsPassword);
            // The scene name field has a placeholder and stays in memory like the host.
            RenderTextField(b, 1007, FieldColumnStyle, "mikser.sahne", null, L.T("mikser.sahne_ph"), cfg.ObsSceneName, SetObsSceneName);
            b.OpenElement(1017, "label");
            b.AddAttribute(1018, "style", "display:flex;align-items:flex-start;gap:6px;font-size:12px;color:#c6cede;cursor:pointer;line-height:1.45");
            b.OpenElement(1019, "input");
            b.AddAttribute(1020, "type", "checkbox");
            b.AddAttribute(1021, "style", "margin-top:2px");
            b.AddAttribute(1022, "checked", BindConverter.FormatValue(cfg.ObsHideUnassigned));
            // Hide-unassigned saves at once through SetObsHideUnassigned.
            b.AddAttribute(1023, "onchange", EventCallback.Factory.CreateBinder(this, SetObsHideUnassigned, cfg.ObsHideUnassigned));
            b.SetUpdatesAttributeName("checked");
            b.CloseElement();
            b.OpenElement(1025, "span");
            // The checkbox label is inserted as raw markup.
            b.AddContent(1026, new MarkupString(L.T("mikser.gizle_kisa")));
            b.CloseElement();
            b.CloseElement();
            RenderHtml(b, 1028, "p", "font-size:11px;color:#5f6b7a;margin:0;line-height:1.5", L.T("hazirlik.mikser_obs_not"));
            b.CloseElement();
        }
        else
        {
            RenderHtml(b, 1031, "p", "font-size:12px;color:#7d879e;margin:0 0 12px;line-height:1.55", L.T("hazirlik.mikser_vmix_ipucu"));
            // vMix auto-connect saves at once, like the OBS toggle.
            RenderToggle(b, 1035, ToggleLabelStyle + ";margin-bottom:14px", cfg.VmixAutoConnect, SetVmixAutoConnect, L.T("ortak.aktif"));
            b.OpenElement(1044, "div");
            b.AddAttribute(1045, "style", "display:flex;flex-direction:column;gap:11px;max-width:380px");
            b.OpenElement(1046, "div");
            b.AddAttribute(1047, "style", "display:flex;gap:10px");
            // The vMix host, port, user, password and input fields change cfg only.
            RenderTextField(b, 1048, FieldColumnStyle + ";flex:2", "mikser.host", null, null, cfg.VmixHost, SetVmixHost);
            RenderIntField(b, 1057, FieldColumnStyle + ";flex:1", "mikser.port", cfg.VmixPort, SetVmixPort);
            b.CloseElement();
            b.OpenElement(1066, "div");
            b.AddAttribute(1067, "style", "display:flex;gap:10px");
            RenderTextField(b, 1068, FieldColumnStyle + ";flex:1", "mikser.kullanici", null, L.T("mikser.kullanici_ph"), cfg.VmixUser, SetVmixUser);
            RenderTextField(b, 1078, FieldColumnStyle + ";flex:1", "mikser.parola", "password", null, cfg.VmixPassword, SetVmixPassword);
            b.CloseElement();
            RenderTextField(b, 1088, FieldColumnStyle, "mikser.hedef_giris", null, L.T("mikser.hedef_giris_ph"), cfg.VmixInputName, SetVmixInputName);
            b.CloseElement();
            RenderHtml(b, 1098, "p", "font-size:11px;color:#5f6b7a;margin:12px 0 0;line-height:1.5", L.T("hazirlik.mikser_vmix_not"));
        }

        b.OpenElement(1101, "div");
        b.AddAttribute(1102, "style", "display:flex;gap:8px;margin-top:16px");
        // The test saves all mixer fields first, then connects.
        RenderButton(b, 1103, MixerTest, "padding:9px 16px;background:#2f6df6;color:#fff;border:none;border-radius:7px;font-weight:700;font-size:13px;cursor:pointer", L.T("hazirlik.mikser_test"));
        // Fetching sources does not save the mixer fields.
        RenderButton(b, 1108, MixerFetchSources, BtnGhost, L.T("hazirlik.mikser_kaynak_cek"));
        b.CloseElement();
        // A null mixerOk, meaning no test has run yet, is treated as not OK and shown in amber.
        RenderText(b, 1113, "div", "font-size:12px;color:" + (mixerOk.GetValueOrDefault() ? "#6ce8a0" : "#f4b400") + ";margin-top:12px", mixerMsg);
    }

    private void RenderDesignTab(RenderTreeBuilder b)
    {
        // This tab's sequence numbers start at 1116.
        RenderText(b, 1116, "span", SectionTitleStyle, L.T("hazirlik.tasarim_hazir"));
        RenderHtml(b, 1120, "p", IntroTextStyle, L.T("hazirlik.tasarim_hazir_metin"));
        // A template message with no kind belongs to the preset row and is shown here. Messages
        // tied to a kind are shown under that kind's card further down.
        if (tplMsg != null && tplMsgKind == null)
            RenderText(b, 1123, "div", "font-size:12px;color:" + (tplOk.GetValueOrDefault() ? "#6ce8a0" : "#ff7585") + ";margin:0 0 10px", tplMsg);

        // The built-in design counts as in use only when none of the supported kinds has a custom
        // template.
        bool defaultInUse = !TemplateService.SupportedKinds.Any(HasCustomTemplate);
        // Cards are 252px wide, and auto-fill fits as many per row as the panel allows.
        b.OpenElement(1126, "div");
        b.AddAttribute(1127, "style", "display:grid;grid-template-columns:repeat(auto-fill,252px);gap:10px");

        b.OpenElement(1128, "div");
        // The default card gets a green border while the built-in design is in use.
        b.AddAttribute(1129, "style", "background:#0e121b;border:1px solid " + (defaultInUse ? "#1c8a4d" : "#151b29") + ";border-radius:8px;padding:12px;display:flex;flex-direction:column;gap:8px");
        RenderHtml(b, 1130, "div", "width:228px;height:128px;border-radius:6px;background:linear-gradient(160deg,#151b29,#0b0f16);display:flex;align-items:center;justify-content:center;font-size:11px;color:#7d879e;text-align:center;padding:0 14px", L.T("hazirlik.tasarim_gomulu"));
        b.OpenElement(1134, "div");
        b.AddAttribute(1135, "style", "display:flex;align-items:center;gap:8px");
        RenderText(b, 1136, "span", "font-size:13px;font-weight:700;color:#c6cede", L.T("hazirlik.tasarim_varsayilan"));
        if (defaultInUse)
            RenderText(b, 1139, "span", BadgeOnStyle, L.T("hazirlik.tasarim_kullaniliyor"));
        b.CloseElement();
        RenderText(b, 1143, "span", "font-size:11px;color:#7d879e;line-height:1.4", L.T("hazirlik.tasarim_varsayilan_metin"));
        // The use button appears only when some kind has a custom template, and it removes them
        // all.
        if (!defaultInUse)
            RenderButton(b, 1146, ResetAllTemplates, BtnGhost, L.T("ortak.kullan"));
        b.CloseElement();

        // One card per catalog preset, keyed by preset id.
        foreach (var p in TemplatePresetCatalog.All)
        {
            bool active = PresetActive(p.Id);
            b.OpenElement(1150, "div");
            b.AddAttribute(1151, "style", "background:#0e121b;border:1px solid " + (active ? "#1c8a4d" : "#151b29") + ";border-radius:8px;padding:12px;display:flex;flex-direction:column;gap:8px");
            b.SetKey(p.Id);
            b.OpenElement(1152, "div");
            b.AddAttribute(1153, "style", "width:228px;height:128px;border-radius:6px;overflow:hidden;position:relative;background:#000");
            b.OpenElement(1154, "iframe");
            // The preview frame loads the preset's preview page from the server's template API.
            b.AddAttribute(1155, "src", "/api/template/preset/" + p.Id + "/preview");
            b.AddAttribute(1156, "scrolling", "no");
            b.AddAttribute(1157, "tabindex", "-1");
            // Lazy loading avoids fetching every preset preview at once when the tab opens.
            b.AddAttribute(1158, "loading", "lazy");
            // The preview renders at 1920×1080 and is scaled by 0.11875 to 228×128.25. That fills
            // the 228×128 box, and the extra fraction is clipped by overflow:hidden.
            b.AddAttribute(1159, "style", "width:1920px;height:1080px;border:none;transform:scale(0.11875);transform-origin:top left;position:absolute;left:0;top:0;pointer-events:none");
            b.CloseElement();
            b.CloseElement();
            b.OpenElement(1161, "div");
            b.AddAttribute(1162, "style", "display:flex;align-items:center;gap:8px");
            // The preset name with its built-in Ad as the fallback.
            RenderText(b, 1163, "span", "font-size:13px;font-weight:700;color:#c6cede", L.TOr("tasarim." + p.Id + ".ad", p.Ad));
            if (active)
                RenderText(b, 1166, "span", BadgeOnStyle, L.T("hazirlik.tasarim_kullaniliyor"));
            b.CloseElement();
            RenderText(b, 1170, "span", "font-size:11px;color:#7d879e;line-height:1.4", L.TOr("tasarim." + p.Id + ".aciklama", p.Aciklama));
            if (!active)
                RenderButton(b, 1173, () => ApplyPreset(p), BtnGhost, L.T("ortak.kullan"));
            b.CloseElement();
        }
        b.CloseElement();

        RenderText(b, 1177, "span", SectionTitleStyle + ";display:block;margin-top:20px", L.T("hazirlik.tasarim_ozel"));
        RenderHtml(b, 1181, "p", "font-size:12px;color:#7d879e;margin:6px 0 14px;line-height:1.5", L.T("hazirlik.tasarim_ozel_metin"));

        b.OpenElement(1184, "div");
        b.AddAttribute(1185, "style", "display:flex;flex-direction:column;gap:10px");
        // One card per supported template kind, keyed by kind.
        foreach (var k in TplKinds)
        {
            // True when a custom template file exists for this kind, whether uploaded or installed
            // by a preset.
            bool custom = Tpl.Exists(k.Kind);
            // A preset badge outranks the generic custom badge. A kind that matches an active
            // preset shows that preset's name.
            string? presetName = TemplatePresetCatalog.All.FirstOrDefault(p => IsActivePresetFor(k, p))?.Ad;
            b.OpenElement(1186, "div");
            // The border turns green while a custom template is in use.
            b.AddAttribute(1187, "style", "background:#0e121b;border:1px solid " + (custom ? "#1c8a4d" : "#151b29") + ";border-radius:8px;padding:12px;display:flex;flex-direction:column;gap:10px");
            b.SetKey(k.Kind);
            b.OpenElement(1188, "div");
            b.AddAttribute(1189, "style", "display:flex;align-items:center;gap:8px");
            RenderText(b, 1190, "span", "font-size:13px;font-weight:700;color:#c6cede", L.TOr("tpl." + k.Kind, k.Ad));
            if (presetName != null)
                RenderText(b, 1193, "span", BadgeOnStyle, L.T("hazirlik.tasarim_hazir_rozet", presetName.ToUpperInvariant()));
            else if (custom)
                RenderText(b, 1196, "span", BadgeOnStyle, L.T("hazirlik.tasarim_ozel_aktif"));
            else
                RenderText(b, 1199, "span", "font-size:11px;color:#7d879e", L.T("hazirlik.tasarim_varsayilan_rozet"));
            b.CloseElement();
            b.OpenElement(1203, "div");
            b.AddAttribute(1204, "style", "display:flex;gap:8px;flex-wrap:wrap");
            b.OpenElement(1205, "a");
            // Downloads an example package for this kind from the template API, opening in a new
            // tab.
            b.AddAttribute(1206, "href", "/api/template/" + k.Kind + "/example");
            b.AddAttribute(1207, "target", "_blank");
            b.AddAttribute(1208, "style", "padding:7px 12px;background:#151b29;border:1px solid #262e42;color:#c6cede;border-radius:7px;font-weight:600;font-size:12px;cursor:pointer;white-space:nowrap;text-decoration:none;display:inline-block");
            b.AddContent(1209, L.T("hazirlik.tasarim_ornek_indir"));
            b.CloseElement();
            // Only .zip files are offered by the picker, and the upload goes through
            // OnTemplateZip.
            RenderUploadLabel(b, 1211, L.T("hazirlik.tasarim_zip_yukle"), e => OnTemplateZip(k, e), ".zip");
            if (custom)
                RenderButton(b, 1218, () => RevertTemplate(k), BtnDanger, L.T("hazirlik.tasarim_geri_don"));
            b.CloseElement();
            // Shows tplMsg here only when it belongs to this kind.
            if (tplMsg != null && tplMsgKind == k.Kind)
                RenderText(b, 1222, "div", "font-size:12px;color:" + (tplOk.GetValueOrDefault() ? "#6ce8a0" : "#ff7585"), tplMsg);
            b.CloseElement();
        }
        b.CloseElement();

        RenderHtml(b, 1225, "p", "font-size:11px;color:#7d879e;margin-top:14px;line-height:1.5", L.T("hazirlik.tasarim_zip_metin"));
    }

    private void RenderPanelTab(RenderTreeBuilder b)
    {
        // This tab's sequence numbers start at 1228.
        RenderText(b, 1228, "span", SectionTitleStyle, L.T("hazirlik.yayin_turu"));
        RenderHtml(b, 1232, "p", "font-size:12px;color:#7d879e;margin:6px 0 10px;line-height:1.5", L.T("hazirlik.yayin_turu_metin"));

        b.OpenElement(1236, "div");
        b.AddAttribute(1237, "style", "display:flex;align-items:center;gap:9px;margin-bottom:8px");
        b.OpenElement(1238, "select");
        b.AddAttribute(1239, "style", "flex:1;min-width:0");
        // The profile dropdown uses the same two-way binding. ProfileCustomized adds a badge when
        // the settings no longer match the chosen profile.
        b.AddAttribute(1240, "value", BindConverter.FormatValue(profileId));
        // Choosing a profile applies it and reloads the hidden list.
        b.AddAttribute(1241, "onchange", EventCallback.Factory.CreateBinder(this, (Func<string, Task>)SetProfile, profileId));
        b.SetUpdatesAttributeName("value");
        foreach (var bp in BroadcastProfileCatalog.All)
        {
            b.OpenElement(1242, "option");
            b.AddAttribute(1243, "value", bp.Id);
            // Each option shows the profile's icon, a space and its name.
            b.AddContent(1244, bp.Ikon);
            b.AddContent(1245, " ");
            b.AddContent(1246, L.TOr(bp.AdKey, bp.Ad));
            b.CloseElement();
        }
        b.CloseElement();
        if (ProfileCustomized)
            RenderText(b, 1247, "span", "font-size:10px;font-weight:700;letter-spacing:.5px;color:#f4b400;border:1px solid #5c4a1e;background:#1e1a12;border-radius:5px;padding:3px 7px;white-space:nowrap", L.T("hazirlik.ozel_rozet"));
        b.CloseElement();

        // Describes the selected profile.
        RenderText(b, 1251, "p", "font-size:11px;color:#7d879e;margin:0 0 16px;line-height:1.5", CurrentProfileInfo);
        RenderText(b, 1254, "span", SectionTitleStyle, L.T("hazirlik.panel_nesneleri"));
        RenderHtml(b, 1258, "p", "font-size:12px;color:#7d879e;margin:6px 0 14px;line-height:1.5", L.T("hazirlik.panel_nesneleri_metin"));

        // Objects are listed group by group, with each group's objects filtered from the full
        // catalog.
        foreach (var grup in PanelObjGroups)
        {
            RenderText(b, 1261, "span", FieldCapsStyle + ";display:block;margin:12px 0 6px", L.TOr(SceneObjectCatalog.GrupKey(grup), grup));
            b.OpenElement(1265, "div");
            b.AddAttribute(1266, "style", "display:flex;flex-direction:column;gap:6px");
            foreach (var o in PanelObjs.Where(o => InGroup(grup, o)))
            {
                // The checkbox shows visibility, so its checked state is the inverse of membership
                // in hiddenPanelObjs.
                bool hidden = hiddenPanelObjs.Contains(o.Key);
                b.OpenElement(1267, "label");
                // Hidden objects get a lighter border so they stand out from the visible ones.
                b.AddAttribute(1268, "style", "display:flex;align-items:center;gap:8px;font-size:13px;color:#c6cede;cursor:pointer;padding:8px 10px;background:#0e121b;border:1px solid " + (hidden ? "#262e42" : "#151b29") + ";border-radius:7px");
                b.OpenElement(1269, "input");
                b.AddAttribute(1270, "type", "checkbox");
                b.AddAttribute(1271, "checked", !hidden);
                // This is a plain change callback rather than a binder, so TogglePanelObj flips
                // the state itself and ignores the event value.
                b.AddAttribute(1272, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => TogglePanelObj(o)));
                b.CloseElement();
                // Hidden objects are dimmed and marked on the right.
                RenderText(b, 1274, "span", hidden ? "color:#7d879e" : "", L.TOr(o.AdKey, o.Ad));
                if (hidden)
                    RenderText(b, 1277, "span", "margin-left:auto;font-size:11px;color:#f4b400", L.T("ortak.gizli"));
                b.CloseElement();
            }
            b.CloseElement();
        }

        // Closing note for the panel tab.
        RenderText(b, 1280, "p", "font-size:11px;color:#7d879e;margin-top:14px;line-height:1.5", L.T("hazirlik.panel_kayit_metin"));
    }

    private void RenderLayerTab(RenderTreeBuilder b)
    {
        // This tab's sequence numbers start at 1283.
        RenderText(b, 1283, "span", SectionTitleStyle, L.T("hazirlik.katman_baslik"));
        RenderHtml(b, 1287, "p", IntroTextStyle, L.T("hazirlik.katman_metin"));

        b.OpenElement(1291, "div");
        b.AddAttribute(1292, "style", FieldColumnStyle);
        // Rows are listed top-down, while the indices come from layerOrder.
        foreach (var key in LayerTopDown)
        {
            // Catalog entry for the key, which gives the name and the Kilitli and Efektli flags.
            var layer = SceneLayerCatalog.Find(key);
            // A key missing from layerOrder gives -1, which disables both arrows.
            int index = layerOrder.IndexOf(key);
            // The first position and the last two positions never move. With 6 layers, up is
            // allowed at indices 1–3 and down at indices 2–4, so a move never swaps into the first
            // or the last slot. Locked layers never move.
            bool canUp = !layer.Kilitli && index >= 1 && index < layerOrder.Count - 2;
            bool canDown = !layer.Kilitli && index > 1 && !(index > layerOrder.Count - 2);

            b.OpenElement(1293, "div");
            // Locked layers get a lighter border.
            b.AddAttribute(1294, "style", "display:flex;align-items:center;gap:8px;padding:7px 9px;background:#0e121b;border:1px solid " + (layer.Kilitli ? "#262e42" : "#151b29") + ";border-radius:7px");
            b.OpenElement(1295, "div");
            b.AddAttribute(1296, "style", "display:flex;flex-direction:column;gap:2px");
            // The arrows call SwapLayer, which checks the bounds again on its own.
            RenderLayerArrow(b, 1297, canUp, () => MoveLayerUp(key), L.T("ortak.yukari"), "▲");
            RenderLayerArrow(b, 1304, canDown, () => MoveLayerDown(key), L.T("ortak.asagi"), "▼");
            b.CloseElement();
            RenderText(b, 1311, "span", "flex:1;min-width:0;font-size:13px;color:" + (layer.Kilitli ? "#7d879e" : "#c6cede"), L.TOr(layer.AdKey, layer.Ad));
            if (layer.Kilitli)
            {
                RenderText(b, 1314, "span", "font-size:10px;font-weight:700;letter-spacing:.5px;color:#7d879e;white-space:nowrap;width:132px;text-align:center", L.T("hazirlik.katman_sabit"));
            }
            else if (layer.Efektli)
            {
                // Layers with effects get a select whose value is the stored effect for that
                // layer.
                b.OpenElement(1317, "select");
                b.AddAttribute(1318, "value", LayerAnim(key));
                b.AddAttribute(1319, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnLayerAnim(key, e)));
                b.AddAttribute(1320, "style", "width:132px;flex:none;font-size:12px");
                // Each effect pair gives an option value and a fallback name.
                foreach (var (effectId, effectName) in SceneLayerCatalog.Efektler)
                {
                    b.OpenElement(1321, "option");
                    b.AddAttribute(1322, "value", effectId);
                    b.AddContent(1323, L.TOr(SceneLayerCatalog.EfektKey(effectId), effectName));
                    b.CloseElement();
                }
                b.CloseElement();
            }
            else
            {
                RenderText(b, 1324, "span", "font-size:10px;color:#5f6980;white-space:nowrap;width:132px;text-align:center", L.T("hazirlik.katman_efekt_yok"));
            }
            b.CloseElement();
        }
        b.CloseElement();

        b.OpenElement(1328, "div");
        b.AddAttribute(1329, "style", "display:flex;gap:8px;margin-top:12px");
        // Reset restores the default order and clears all effects.
        RenderButton(b, 1330, ResetLayers, BtnGhost, L.T("hazirlik.katman_sifirla"));
        b.CloseElement();
        RenderHtml(b, 1335, "p", "font-size:11px;color:#7d879e;margin-top:14px;line-height:1.5", L.T("hazirlik.katman_alt_metin"));
    }

    /// <summary>
    /// Each helper opens a region at the caller's sequence number. Inside a region numbering
    /// restarts at 0, which lets one helper be called many times without sequence clashes.
    /// </summary>
    private static void RenderText(RenderTreeBuilder b, int seq, string tag, string style, string? text)
    {
        b.OpenRegion(seq);
        b.OpenElement(0, tag);
        b.AddAttribute(1, "style", style);
        // AddContent escapes the text. RenderHtml below inserts its string as raw markup instead.
        b.AddContent(2, text);
        b.CloseElement();
        b.CloseRegion();
    }

    /// <summary>
    /// Inserts html as raw markup without escaping, so callers pass strings whose markup is meant
    /// to render.
    /// </summary>
    private static void RenderHtml(RenderTreeBuilder b, int seq, string tag, string style, string html)
    {
        b.OpenRegion(seq);
        b.OpenElement(0, tag);
        b.AddAttribute(1, "style", style);
        b.AddContent(2, new MarkupString(html));
        b.CloseElement();
        b.CloseRegion();
    }

    /// <summary>
    /// A single select option with escaped text.
    /// </summary>
    private static void RenderOption(RenderTreeBuilder b, int seq, string value, string text)
    {
        b.OpenRegion(seq);
        b.OpenElement(0, "option");
        b.AddAttribute(1, "value", value);
        b.AddContent(2, text);
        b.CloseElement();
        b.CloseRegion();
    }

    /// <summary>
    /// A tab button whose style depends on whether key is the active tab.
    /// </summary>
    private void RenderTab(RenderTreeBuilder b, int seq, string key, Action onClick, string labelKey)
    {
        b.OpenRegion(seq);
        b.OpenElement(0, "div");
        b.AddAttribute(1, "style", TabStyle(key));
        // An Action handler completes synchronously, and the rerender follows the click.
        b.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        b.AddContent(3, L.T(labelKey));
        b.CloseElement();
        b.CloseRegion();
    }

    /// <summary>
    /// The EventCallback awaits the returned task, so the page rerenders after the async handler
    /// finishes.
    /// </summary>
    private void RenderButton(RenderTreeBuilder b, int seq, Func<Task> onClick, string style, string text)
    {
        b.OpenRegion(seq);
        b.OpenElement(0, "button");
        b.AddAttribute(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        b.AddAttribute(2, "style", style);
        b.AddContent(3, text);
        b.CloseElement();
        b.CloseRegion();
    }

    private void RenderLayerArrow(RenderTreeBuilder b, int seq, bool enabled, Func<Task> onClick, string title, string arrow)
    {
        b.OpenRegion(seq);
        b.OpenElement(0, "button");
        // The disabled attribute blocks clicks in the browser, and LayerBtn gives the button the
        // matching dimmed look.
        b.AddAttribute(1, "disabled", !enabled);
        b.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        b.AddAttribute(3, "style", LayerBtn(enabled));
        b.AddAttribute(4, "title", title);
        // The arrow glyph is added as markup, so only fixed strings should be passed here.
        b.AddMarkupContent(5, arrow);
        b.CloseElement();
        b.CloseRegion();
    }

    /// <summary>
    /// A plain text input that saves through onChange when the edit is committed.
    /// </summary>
    private void RenderChangeInput(RenderTreeBuilder b, int seq, string? value, Func<ChangeEventArgs, Task> onChange, string placeholder)
    {
        b.OpenRegion(seq);
        b.OpenElement(0, "input");
        b.AddAttribute(1, "value", value);
        b.AddAttribute(2, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, onChange));
        b.AddAttribute(3, "placeholder", placeholder);
        b.CloseElement();
        b.CloseRegion();
    }

    /// <summary>
    /// A label containing a hidden InputFile whose OnChange calls the given handler.
    /// </summary>
    private void RenderUploadLabel(RenderTreeBuilder b, int seq, string text, Func<InputFileChangeEventArgs, Task> onChange, string accept)
    {
        b.OpenRegion(seq);
        b.OpenElement(0, "label");
        b.AddAttribute(1, "style", UploadLabelStyle);
        b.AddContent(2, text);
        // The file input is hidden inside the label, so a click anywhere on the label opens the
        // picker.
        b.OpenComponent<InputFile>(3);
        b.AddComponentParameter(4, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, onChange));
        b.AddComponentParameter(5, "accept", accept);
        b.AddComponentParameter(6, "style", "display:none");
        b.CloseComponent();
        b.CloseElement();
        b.CloseRegion();
    }

    /// <summary>
    /// A labelled checkbox bound two-way, whose setter saves or pushes as the caller chooses.
    /// </summary>
    private void RenderToggle(RenderTreeBuilder b, int seq, string style, bool value, Func<bool, Task> setter, string text)
    {
        b.OpenRegion(seq);
        b.OpenElement(0, "label");
        b.AddAttribute(1, "style", style);
        b.OpenElement(2, "input");
        b.AddAttribute(3, "type", "checkbox");
        b.AddAttribute(4, "checked", BindConverter.FormatValue(value));
        b.AddAttribute(5, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
        b.SetUpdatesAttributeName("checked");
        b.CloseElement();
        b.AddContent(6, " ");
        b.AddContent(7, text);
        b.CloseElement();
        b.CloseRegion();
    }

    /// <summary>
    /// A number input on a window card, bound two-way and parsed as int.
    /// </summary>
    private void RenderCardNumber(RenderTreeBuilder b, int seq, int value, Func<int, Task> setter)
    {
        b.OpenRegion(seq);
        b.OpenElement(0, "input");
        b.AddAttribute(1, "class", "num");
        // The number, color and checkbox inputs on a card stop click propagation so that editing
        // them does not reselect the card.
        b.AddEventStopPropagationAttribute(2, "onclick", true);
        b.AddAttribute(3, "value", BindConverter.FormatValue(value));
        b.AddAttribute(4, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
        b.SetUpdatesAttributeName("value");
        b.CloseElement();
        b.CloseRegion();
    }

    /// <summary>
    /// A labelled color input on a window card, bound two-way as text.
    /// </summary>
    private void RenderCardColor(RenderTreeBuilder b, int seq, string labelKey, string value, Func<string, Task> setter)
    {
        b.OpenRegion(seq);
        b.OpenElement(0, "label");
        b.AddAttribute(1, "style", CardLabelStyle);
        b.AddContent(2, L.T(labelKey));
        b.AddContent(3, " ");
        b.OpenElement(4, "input");
        b.AddAttribute(5, "type", "color");
        b.AddEventStopPropagationAttribute(6, "onclick", true);
        b.AddAttribute(7, "value", BindConverter.FormatValue(value));
        b.AddAttribute(8, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
        b.SetUpdatesAttributeName("value");
        b.CloseElement();
        b.CloseElement();
        b.CloseRegion();
    }

    /// <summary>
    /// A labelled checkbox on a window card, bound two-way as bool.
    /// </summary>
    private void RenderCardCheck(RenderTreeBuilder b, int seq, string labelKey, bool value, Func<bool, Task> setter)
    {
        b.OpenRegion(seq);
        b.OpenElement(0, "label");
        b.AddAttribute(1, "style", CardLabelStyle);
        b.OpenElement(2, "input");
        b.AddAttribute(3, "type", "checkbox");
        b.AddEventStopPropagationAttribute(4, "onclick", true);
        b.AddAttribute(5, "checked", BindConverter.FormatValue(value));
        b.AddAttribute(6, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
        b.SetUpdatesAttributeName("checked");
        b.CloseElement();
        b.AddContent(7, " ");
        b.AddContent(8, L.T(labelKey));
        b.CloseElement();
        b.CloseRegion();
    }

    /// <summary>
    /// A number input for the content region, bound two-way as int, with no propagation stop since
    /// it is not on a card.
    /// </summary>
    private void RenderContentNumber(RenderTreeBuilder b, int seq, int value, Func<int, Task> setter)
    {
        b.OpenRegion(seq);
        b.OpenElement(0, "input");
        b.AddAttribute(1, "class", "num");
        b.AddAttribute(2, "value", BindConverter.FormatValue(value));
        b.AddAttribute(3, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
        b.SetUpdatesAttributeName("value");
        b.CloseElement();
        b.CloseRegion();
    }

    /// <summary>
    /// A labelled text input bound two-way, used by the mixer fields. The setter is synchronous, so
    /// nothing is saved from here.
    /// </summary>
    private void RenderTextField(RenderTreeBuilder b, int seq, string style, string labelKey, string? type, string? placeholder, string value, Action<string> setter)
    {
        b.OpenRegion(seq);
        b.OpenElement(0, "div");
        b.AddAttribute(1, "style", style);
        b.OpenElement(2, "span");
        b.AddAttribute(3, "style", MixerLabelStyle);
        b.AddContent(4, L.T(labelKey));
        b.CloseElement();
        b.OpenElement(5, "input");
        // The type and placeholder attributes are added only when given. Their sequence numbers
        // stay fixed whether or not they are emitted.
        if (type != null)
            b.AddAttribute(6, "type", type);
        if (placeholder != null)
            b.AddAttribute(7, "placeholder", placeholder);
        b.AddAttribute(8, "value", BindConverter.FormatValue(value));
        b.AddAttribute(9, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
        b.SetUpdatesAttributeName("value");
        b.CloseElement();
        b.CloseElement();
        b.CloseRegion();
    }

    /// <summary>
    /// The port field is a plain input bound as int. The binder parses the typed text, and text
    /// that does not parse does not reach the setter.
    /// </summary>
    private void RenderIntField(RenderTreeBuilder b, int seq, string style, string labelKey, int value, Action<int> setter)
    {
        // Laid out like RenderTextField, but parsed as int and with no type or placeholder.
        b.OpenRegion(seq);
        b.OpenElement(0, "div");
        b.AddAttribute(1, "style", style);
        b.OpenElement(2, "span");
        b.AddAttribute(3, "style", MixerLabelStyle);
        b.AddContent(4, L.T(labelKey));
        b.CloseElement();
        b.OpenElement(5, "input");
        b.AddAttribute(6, "value", BindConverter.FormatValue(value));
        b.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
        b.SetUpdatesAttributeName("value");
        b.CloseElement();
        b.CloseElement();
        b.CloseRegion();
    }
}

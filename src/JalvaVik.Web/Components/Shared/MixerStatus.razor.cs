/*
 * Renders a badge for the video mixer connection (OBS or vMix) and, when the badge is clicked, a
 * modal for editing the connection fields of the bound SceneConfig. The badge follows a connected
 * flag. That flag is first set after the initial render and then refreshed by a five-second ping
 * loop, which re-renders and raises OnStatusChanged only when the result changes. Connect copies
 * the visible tab into the mixer kind and auto-connect flags, saves through SaveAsync, then tests
 * the connection. Disconnect clears both auto-connect flags and saves. Dispose unhooks the culture
 * handler and cancels the loop.
 */
namespace JalvaVik.Web.Components.Shared;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using JalvaVik.Domain;
using JalvaVik.Infrastructure.Data;
using JalvaVik.Infrastructure.Services;
using JalvaVik.Web.Services;
using static JalvaVik.Web.ConsoleChrome;

/// <summary>
/// Builds its markup by hand in BuildRenderTree. It owns one background task, the heartbeat loop,
/// and Dispose must run to stop it.
/// </summary>
public class MixerStatus : ComponentBase, IDisposable
{
    /// <summary>
    /// The modal's input binders write straight into this object, so the parent's instance changes
    /// as the user types. Nothing reaches the database until Connect or Disconnect calls SaveAsync.
    /// </summary>
    [Parameter, EditorRequired]
    public SceneConfig Cfg { get; set; } = default!;

    /// <summary>
    /// Raised with the new connected state after Connect, with false after Disconnect, and by Tick
    /// only when a ping flips the state.
    /// </summary>
    [Parameter]
    public EventCallback<bool> OnStatusChanged { get; set; }

    [Inject]
    private IDbContextFactory<JalvaVikDbContext> DbFactory { get; set; } = default!;

    [Inject]
    private MixerControlService Mixer { get; set; } = default!;

    [Inject]
    private ILocalization L { get; set; } = default!;

    /// <summary>
    /// Whether the modal is rendered. The badge is rendered either way.
    /// </summary>
    private bool open;
    /// <summary>
    /// True while Connect or Disconnect runs. It disables both buttons so the two cannot overlap.
    /// </summary>
    private bool busy;
    private bool connected;
    /// <summary>
    /// Colours the feedback message. It is green only when true, so both null and false give red.
    /// </summary>
    private bool? ok;
    /// <summary>
    /// Feedback line under the form. It is shown only when non-null and cleared by Open and
    /// Connect.
    /// </summary>
    private string? msg;
    /// <summary>
    /// Created by HeartbeatLoop after the first render and cancelled in Dispose. It stays null
    /// until then.
    /// </summary>
    private CancellationTokenSource? hbCts;

    /// <summary>
    /// Which pane is shown, "obs" or "vmix". It is separate from Cfg.MixerKind until Connect copies
    /// it in.
    /// </summary>
    private string tab = "obs";

    private const string Field = "display:flex;flex-direction:column;gap:5px";
    private const string Lbl = "font-size:11px;color:#8e97ac;letter-spacing:.5px";
    private string TabLabel => tab == "vmix" ? "vMix" : "OBS";

    private const string Ghost = "padding:9px 16px;background:#131722;color:#c6cede;"
        + "border:1px solid #262e42;border-radius:7px;font-weight:600;"
        + "font-size:13px;cursor:pointer";

    /// <summary>
    /// The saved mixer kind, not the visible tab. It decides which tab carries SelectedMark.
    /// </summary>
    private bool IsVmix => MixerControlService.IsVmix(Cfg.MixerKind);

    private const string SelectedMark = "•";

    /// <summary>
    /// Rebuilt from Cfg on every access, so edits made in the modal are seen at once.
    /// </summary>
    private MixerSettings Settings => MixerSettings.From(Cfg);

    /// <summary>
    /// Three states. Connected gives mikser.bagli. Not connected but with auto-connect on gives
    /// mikser.bekleniyor. Anything else gives mikser.kapali.
    /// </summary>
    private string PillText =>
        connected ? L.T("mikser.bagli", Settings.Label)
        : Settings.AutoConnect ? L.T("mikser.bekleniyor", Settings.Label)
        : L.T("mikser.kapali");

    /// <summary>
    /// The active tab takes the panel background, a bottom border in that same colour and
    /// margin-bottom:-1px. It therefore covers the strip's bottom line and appears joined to the
    /// panel.
    /// </summary>
    private string TabStyle(string key) =>
        "padding:8px 14px;font-size:13px;font-weight:600;cursor:pointer;"
        + "border-radius:7px 7px 0 0;margin-bottom:-1px;"
        + (tab == key
            ? "background:#0e121b;border:1px solid #1e2534;"
              + "border-bottom-color:#0e121b;color:#e9ecf5"
            : "border:1px solid transparent;color:#8e97ac");

    /// <summary>
    /// Sequence numbers are fixed per source position so the renderer can match elements across
    /// renders. The OBS and vMix branches use separate ranges, and gaps between numbers do no harm.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Üst çubuktaki rozet
        builder.OpenElement(0, "span");
        // A null attribute value is left out of the output, so the class appears only while
        // connected.
        builder.AddAttribute(1, "class", connected ? "obs-live" : null);
        builder.AddAttribute(2, "style", MixerPill(connected));
        builder.AddAttribute(3, "title", L.T("mikser.rozet_ipucu"));
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Open));
        builder.AddContent(5, connected ? "●" : "○");
        builder.AddContent(6, " ");
        builder.AddContent(7, PillText);
        builder.CloseElement();

        // When the modal is closed, only the badge is emitted.
        if (!open) return;

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "hz2-modal-back");
        // A click on the backdrop closes the modal.
        builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "hz2-modal");
        // Stops clicks inside the dialog from bubbling up to the backdrop's close handler.
        builder.AddEventStopPropagationAttribute(13, "onclick", true);

        builder.OpenElement(14, "h3");
        builder.AddAttribute(15, "style", "font-family:var(--font-ui);font-weight:700;font-size:19px;letter-spacing:.5px;margin:0 0 6px;color:#e9ecf5");
        builder.AddContent(16, L.T("mikser.modal_baslik"));
        builder.CloseElement();

        builder.OpenElement(18, "p");
        builder.AddAttribute(19, "style", "font-size:12px;color:#8e97ac;margin:0 0 14px;line-height:1.5");
        // MarkupString inserts the localized text as raw HTML, so these strings may carry markup.
        builder.AddContent(20, new MarkupString(L.T("mikser.modal_metin")));
        builder.CloseElement();

        // Sekmeler
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "style", "display:flex;gap:2px;border-bottom:1px solid #1e2534;margin-bottom:14px");
        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "style", TabStyle("obs"));
        // Switching tabs changes only the view. Cfg.MixerKind is left alone until Connect.
        builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { tab = "obs"; }));
        builder.AddContent(27, "OBS ");
        // The mark follows the saved kind, so it can sit on the tab that is not being viewed.
        builder.AddContent(28, IsVmix ? "" : SelectedMark);
        builder.CloseElement();
        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "style", TabStyle("vmix"));
        builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { tab = "vmix"; }));
        builder.AddContent(33, "vMix ");
        builder.AddContent(34, IsVmix ? SelectedMark : "");
        builder.CloseElement();
        builder.CloseElement();

        if (tab == "obs")
        {
            builder.OpenElement(35, "p");
            builder.AddAttribute(36, "style", "font-size:12px;color:#7d879e;margin:0 0 12px;line-height:1.5");
            builder.AddContent(37, new MarkupString(L.T("mikser.obs_ipucu")));
            builder.CloseElement();

            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "style", "display:flex;gap:10px;margin-bottom:11px");
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "style", Field + ";flex:2");
            builder.OpenElement(43, "span");
            builder.AddAttribute(44, "style", Lbl);
            builder.AddContent(45, L.T("mikser.host"));
            builder.CloseElement();
            builder.OpenElement(46, "input");
            builder.AddAttribute(47, "placeholder", "127.0.0.1");
            // Two-way binding by hand. The value is formatted from Cfg, the onchange binder writes
            // back, and SetUpdatesAttributeName tells the renderer that the browser owns "value".
            builder.AddAttribute(48, "value", BindConverter.FormatValue(Cfg.ObsHost));
            builder.AddAttribute(49, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => Cfg.ObsHost = v, Cfg.ObsHost));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "style", Field + ";flex:1");
            builder.OpenElement(53, "span");
            builder.AddAttribute(54, "style", Lbl);
            builder.AddContent(55, L.T("mikser.port"));
            builder.CloseElement();
            builder.OpenElement(56, "input");
            builder.AddAttribute(57, "value", BindConverter.FormatValue(Cfg.ObsPort));
            // The int binder converts the typed text before it is stored in ObsPort.
            builder.AddAttribute(58, "onchange", EventCallback.Factory.CreateBinder(this, (int v) => Cfg.ObsPort = v, Cfg.ObsPort));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "style", Field + ";margin-bottom:11px");
            builder.OpenElement(62, "span");
            builder.AddAttribute(63, "style", Lbl);
            builder.AddContent(64, L.T("mikser.parola"));
            builder.CloseElement();
            builder.OpenElement(65, "input");
            builder.AddAttribute(66, "type", "password");
            builder.AddAttribute(67, "placeholder", L.T("mikser.parola_ph"));
            builder.AddAttribute(68, "value", BindConverter.FormatValue(Cfg.ObsPassword));
            builder.AddAttribute(69, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => Cfg.ObsPassword = v, Cfg.ObsPassword));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(71, "div");
            builder.AddAttribute(72, "style", Field + ";margin-bottom:11px");
            builder.OpenElement(73, "span");
            builder.AddAttribute(74, "style", Lbl);
            builder.AddContent(75, L.T("mikser.sahne"));
            builder.CloseElement();
            builder.OpenElement(76, "input");
            builder.AddAttribute(77, "placeholder", L.T("mikser.sahne_ph"));
            builder.AddAttribute(78, "value", BindConverter.FormatValue(Cfg.ObsSceneName));
            builder.AddAttribute(79, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => Cfg.ObsSceneName = v, Cfg.ObsSceneName));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(81, "label");
            builder.AddAttribute(82, "style", "display:flex;align-items:flex-start;gap:7px;font-size:12px;color:#c6cede;cursor:pointer;margin-bottom:11px;line-height:1.45");
            builder.OpenElement(83, "input");
            builder.AddAttribute(84, "type", "checkbox");
            builder.AddAttribute(85, "style", "margin-top:2px");
            // A checkbox binds through "checked" rather than "value", so the updated attribute
            // name differs here.
            builder.AddAttribute(86, "checked", BindConverter.FormatValue(Cfg.ObsHideUnassigned));
            builder.AddAttribute(87, "onchange", EventCallback.Factory.CreateBinder(this, (bool v) => Cfg.ObsHideUnassigned = v, Cfg.ObsHideUnassigned));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.OpenElement(89, "span");
            builder.AddContent(90, new MarkupString(L.T("mikser.gizle")));
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(91, "p");
            builder.AddAttribute(92, "style", "font-size:12px;color:#7d879e;margin:0 0 12px;line-height:1.5");
            builder.AddContent(93, new MarkupString(L.T("mikser.vmix_ipucu")));
            builder.CloseElement();

            builder.OpenElement(95, "div");
            builder.AddAttribute(96, "style", "display:flex;gap:10px;margin-bottom:11px");
            builder.OpenElement(97, "div");
            builder.AddAttribute(98, "style", Field + ";flex:2");
            builder.OpenElement(99, "span");
            builder.AddAttribute(100, "style", Lbl);
            builder.AddContent(101, L.T("mikser.host"));
            builder.CloseElement();
            builder.OpenElement(102, "input");
            builder.AddAttribute(103, "placeholder", "127.0.0.1");
            builder.AddAttribute(104, "value", BindConverter.FormatValue(Cfg.VmixHost));
            builder.AddAttribute(105, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => Cfg.VmixHost = v, Cfg.VmixHost));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(107, "div");
            builder.AddAttribute(108, "style", Field + ";flex:1");
            builder.OpenElement(109, "span");
            builder.AddAttribute(110, "style", Lbl);
            builder.AddContent(111, L.T("mikser.port"));
            builder.CloseElement();
            builder.OpenElement(112, "input");
            builder.AddAttribute(113, "value", BindConverter.FormatValue(Cfg.VmixPort));
            builder.AddAttribute(114, "onchange", EventCallback.Factory.CreateBinder(this, (int v) => Cfg.VmixPort = v, Cfg.VmixPort));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(116, "div");
            builder.AddAttribute(117, "style", "display:flex;gap:10px;margin-bottom:11px");
            builder.OpenElement(118, "div");
            builder.AddAttribute(119, "style", Field + ";flex:1");
            builder.OpenElement(120, "span");
            builder.AddAttribute(121, "style", Lbl);
            builder.AddContent(122, L.T("mikser.kullanici"));
            builder.CloseElement();
            builder.OpenElement(123, "input");
            builder.AddAttribute(124, "placeholder", L.T("mikser.kullanici_ph"));
            builder.AddAttribute(125, "value", BindConverter.FormatValue(Cfg.VmixUser));
            builder.AddAttribute(126, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => Cfg.VmixUser = v, Cfg.VmixUser));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(128, "div");
            builder.AddAttribute(129, "style", Field + ";flex:1");
            builder.OpenElement(130, "span");
            builder.AddAttribute(131, "style", Lbl);
            builder.AddContent(132, L.T("mikser.parola"));
            builder.CloseElement();
            builder.OpenElement(133, "input");
            builder.AddAttribute(134, "type", "password");
            builder.AddAttribute(135, "value", BindConverter.FormatValue(Cfg.VmixPassword));
            builder.AddAttribute(136, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => Cfg.VmixPassword = v, Cfg.VmixPassword));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(138, "div");
            builder.AddAttribute(139, "style", Field + ";margin-bottom:11px");
            builder.OpenElement(140, "span");
            builder.AddAttribute(141, "style", Lbl);
            builder.AddContent(142, L.T("mikser.hedef_giris"));
            builder.CloseElement();
            builder.OpenElement(143, "input");
            builder.AddAttribute(144, "placeholder", L.T("mikser.hedef_giris_ph"));
            builder.AddAttribute(145, "value", BindConverter.FormatValue(Cfg.VmixInputName));
            builder.AddAttribute(146, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => Cfg.VmixInputName = v, Cfg.VmixInputName));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
        }

        // After Disconnect, ok is null, so the closing message also takes the red colour.
        if (msg != null)
        {
            builder.OpenElement(147, "div");
            builder.AddAttribute(148, "style", "font-size:12px;margin-top:2px;color:" + (ok == true ? "#6ce8a0" : "#ff7585"));
            builder.AddContent(149, msg);
            builder.CloseElement();
        }

        // Düğmeler
        builder.OpenElement(150, "div");
        builder.AddAttribute(151, "style", "display:flex;gap:8px;margin-top:16px;flex-wrap:wrap");
        builder.OpenElement(152, "button");
        builder.AddAttribute(153, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Connect));
        builder.AddAttribute(154, "disabled", busy);
        builder.AddAttribute(155, "style", "padding:9px 16px;background:#2f6df6;color:#fff;border:none;border-radius:7px;font-weight:700;font-size:13px;cursor:pointer");
        // TabLabel names the visible tab, which is the mixer Connect will save and test.
        builder.AddContent(156, busy ? L.T("mikser.baglaniyor") : L.T("mikser.bagla", TabLabel));
        builder.CloseElement();
        // Disconnect is offered only while the settings report auto-connect as on.
        if (Settings.AutoConnect)
        {
            builder.OpenElement(157, "button");
            builder.AddAttribute(158, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Disconnect));
            builder.AddAttribute(159, "disabled", busy);
            builder.AddAttribute(160, "style", Ghost);
            builder.AddContent(161, L.T("mikser.baglanti_kapat"));
            builder.CloseElement();
        }
        builder.OpenElement(162, "button");
        // Close only hides the modal. Edits already written into Cfg stay unsaved unless Connect
        // or Disconnect runs.
        builder.AddAttribute(163, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        builder.AddAttribute(164, "style", Ghost);
        builder.AddContent(165, L.T("ortak.kapat"));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Public so a parent can open the modal as well as the badge. StateHasChanged covers calls
    /// that do not come from this component's own events.
    /// </summary>
    public void Open()
    {
        // Modal, şimdi hangisi çalışıyorsa onunla açılıyor.
        tab = IsVmix ? "vmix" : "obs";
        msg = null;
        ok = null;
        open = true;
        StateHasChanged();
    }

    /// <summary>
    /// No StateHasChanged call is needed, because each caller is a UI event callback that
    /// re-renders afterwards.
    /// </summary>
    private void Close()
    {
        open = false;
    }

    protected override void OnInitialized()
    {
        // Paired with the unsubscribe in Dispose.
        L.CultureChanged += DilDegisti;
    }

    /// <summary>
    /// InvokeAsync moves the re-render onto the renderer's context, since the event may fire on
    /// another thread.
    /// </summary>
    private void DilDegisti() => InvokeAsync(StateHasChanged);

    /// <summary>
    /// OnAfterRenderAsync is not called during prerendering, so the status check and the loop start
    /// only once the component is live.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender) return;
        // The mixer is consulted only when auto-connect is on. Otherwise the badge starts as
        // disconnected.
        connected = Settings.AutoConnect && Mixer.Connected(Settings);
        StateHasChanged();
        // Fire-and-forget. The loop runs until Dispose cancels its token.
        _ = HeartbeatLoop();
    }

    /// <summary>
    /// Trace for the "vmix" tab: MixerKind becomes "vmix", VmixAutoConnect true and ObsAutoConnect
    /// false. The save happens before the test, so the choice is kept even if the test fails.
    /// </summary>
    private async Task Connect()
    {
        busy = true;
        msg = null;
        try
        {
            var vmix = tab == "vmix";
            Cfg.MixerKind = vmix ? "vmix" : "obs";
            Cfg.VmixAutoConnect = vmix;
            Cfg.ObsAutoConnect = !vmix;
            await SaveAsync();
            // Settings is read after the save, so the test uses the kind just chosen.
            var res = await Mixer.TestAsync(Settings);
            ok = res.Ok;
            connected = res.Ok;
            // Three outcomes: an error message with the reason, plain success, or success naming
            // the scene the test returned.
            msg = !res.Ok
                ? L.T("mikser.hata", Settings.Label, res.Error)
                : string.IsNullOrEmpty(res.Scene)
                    ? L.T("mikser.baglandi", Settings.Label)
                    : L.T("mikser.baglandi_hedef", Settings.Label, res.Scene);
            await OnStatusChanged.InvokeAsync(connected);
            // On failure the modal stays open, showing the error, so the user can correct the
            // fields.
            if (res.Ok) open = false;
        }
        finally { busy = false; }
    }

    /// <summary>
    /// Only turns off both auto-connect flags, saves them and updates local state. No call is made
    /// to the mixer service here.
    /// </summary>
    private async Task Disconnect()
    {
        busy = true;
        try
        {
            Cfg.ObsAutoConnect = false;
            Cfg.VmixAutoConnect = false;
            await SaveAsync();
            connected = false;
            ok = null;
            msg = L.T("mikser.kapatildi");
            await OnStatusChanged.InvokeAsync(false);
        }
        finally { busy = false; }
    }

    /// <summary>
    /// Uses a short-lived context from the factory for each call, so no context is shared between
    /// component events. If no SceneConfig row exists, it returns without saving and without an
    /// error.
    /// </summary>
    private async Task SaveAsync()
    {
        await using var db = await DbFactory.CreateDbContextAsync();
        // FirstOrDefaultAsync with no ordering treats the table as a single settings row.
        var row = await db.SceneConfigs.FirstOrDefaultAsync();
        if (row == null) return;
        // Copies every field the modal edits, plus the kind and both auto-connect flags.
        row.MixerKind = Cfg.MixerKind;
        row.ObsAutoConnect = Cfg.ObsAutoConnect;
        row.ObsHost = Cfg.ObsHost;
        row.ObsPort = Cfg.ObsPort;
        row.ObsPassword = Cfg.ObsPassword;
        row.ObsSceneName = Cfg.ObsSceneName;
        row.ObsHideUnassigned = Cfg.ObsHideUnassigned;
        row.VmixAutoConnect = Cfg.VmixAutoConnect;
        row.VmixHost = Cfg.VmixHost;
        row.VmixPort = Cfg.VmixPort;
        row.VmixUser = Cfg.VmixUser;
        row.VmixPassword = Cfg.VmixPassword;
        row.VmixInputName = Cfg.VmixInputName;
        await db.SaveChangesAsync();
    }

    /// <summary>
    /// Pings once straight away and then every five seconds. Cancellation makes
    /// WaitForNextTickAsync throw OperationCanceledException, which ends the loop quietly, and the
    /// timer is then disposed.
    /// </summary>
    private async Task HeartbeatLoop()
    {
        hbCts = new CancellationTokenSource();
        // Read once: a ping still in flight at Dispose then meets a cancelled token, not a
        // disposed source.
        var token = hbCts.Token;
        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(5));
        try
        {
            // The first tick runs before any wait, so the badge updates without a five-second
            // delay.
            await Tick();
            while (await timer.WaitForNextTickAsync(token))
                await Tick();
        }
        catch (OperationCanceledException) { }
    }

    /// <summary>
    /// Example: connected is false and the ping returns true, so connected becomes true, the
    /// component re-renders and the parent gets true. A later ping that also returns true returns
    /// early.
    /// </summary>
    private async Task Tick()
    {
        var now = await Mixer.PingAsync(Settings);
        // Re-render and notify the parent only when the state flips, not on every 5-second ping,
        // and not once the component is disposed.
        if (now == connected || hbCts?.IsCancellationRequested == true) return;
        connected = now;
        // InvokeAsync runs the re-render and the parent callback on the renderer's context.
        await InvokeAsync(async () =>
        {
            StateHasChanged();
            await OnStatusChanged.InvokeAsync(now);
        });
    }

    /// <summary>
    /// Cancel comes before Dispose. The loop holds the token it read earlier, so a pending wait
    /// ends with cancellation.
    /// </summary>
    public void Dispose()
    {
        L.CultureChanged -= DilDegisti;
        hbCts?.Cancel();
        hbCts?.Dispose();
    }
}

/*
 * Renders a license management page as a hand-built Blazor render tree and routes its buttons to
 * an injected LicenseService. A single LicenseStatus in durum drives every conditional block. It
 * is loaded by RefreshAsync at initialization and replaced by the result of each activate, trial
 * or remove call. The token text, the notification badge and a busy flag are the only other state;
 * handlers change them and rely on the automatic re-render after an EventCallback completes. A
 * culture-change subscription is added in OnInitializedAsync and removed in Dispose, so both must
 * stay paired.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using JalvaVik.Infrastructure.Services;
using JalvaVik.Web.Services;

namespace JalvaVik.Web.Components.Pages
{
    /// <summary>
    /// Served at /lisans. The nested attribute applied below sets the render mode to interactive
    /// server, which is what lets the onclick and onchange callbacks reach these handlers.
    /// </summary>
    [Route("/lisans")]
    [License.InteractiveServerRenderMode]
    public class License : ComponentBase, IDisposable
    {
        [Inject] private ILocalization L { get; set; } = default!;
        [Inject] private IJSRuntime JS { get; set; } = default!;

        /// <summary>
        /// Every LicenseStatus shown on the page comes from this service: RefreshAsync at start,
        /// then ActivateAsync, StartTrialAsync or RemoveAsync. The fingerprint, component list,
        /// activation URL and ExtraKids are read directly from it on every render.
        /// </summary>
        [Inject] private LicenseService Lisans { get; set; } = default!;

        /// <summary>
        /// Current status snapshot. It is replaced wholesale, never mutated, and every branch in
        /// BuildRenderTree reads from it.
        /// </summary>
        private LicenseStatus durum = default!;
        /// <summary>
        /// Token text shared by the paste textarea and the file picker. It is cleared only after a
        /// successful activation or a removal, so a failed attempt keeps the text for correction.
        /// </summary>
        private string jeton = "";
        /// <summary>
        /// Message for the badge beside the buttons. While it is null no badge is rendered, and
        /// each handler overwrites it with its own outcome.
        /// </summary>
        private string? bildirim;
        private bool bildirimOk;
        /// <summary>
        /// True only while a service call is awaited. It disables the verify, remove and trial
        /// buttons and switches the verify label, so a second click cannot start an overlapping
        /// call.
        /// </summary>
        private bool calisiyor;

        /// <summary>
        /// Builds a lookup key by prefixing the raw status code, for example a Durum of X gives
        /// lisans.durum.X. The raw Durum value is passed as the second argument.
        /// </summary>
        private string DurumAd => L.TOr("lisans.durum." + durum.Durum, durum.Durum);

        /// <summary>
        /// Sequence numbers are fixed per source position and increase through the method, which
        /// Blazor's diff relies on. Each branch uses its own numbers so switching branches is seen
        /// as different content, while numbers repeated inside the foreach are fine because each
        /// iteration has the same shape.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenComponent<PageTitle>(0);
            b.AddAttribute(1, "ChildContent", (RenderFragment)(t => t.AddContent(2, L.T("lisans.sayfa_basligi"))));
            b.CloseComponent();
            b.AddMarkupContent(3, "\n\n");

            // Başlık ve durum rozeti
            b.OpenElement(4, "div");
            b.AddAttribute(5, "class", "status-row");
            b.OpenElement(6, "h1");
            b.AddContent(7, L.T("nav.lisans"));
            b.CloseElement();
            b.AddMarkupContent(8, "\n    <span class=\"spacer\"></span>\n    ");
            b.OpenElement(9, "span");
            // Demo status gets the off badge style, and every other status gets ok.
            b.AddAttribute(10, "class", "badge " + (durum.Demo ? "off" : "ok"));
            b.AddContent(11, DurumAd);
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(12, "\n\n");

            b.OpenElement(13, "p");
            b.AddAttribute(14, "class", "hint");
            b.AddContent(15, durum.Mesaj);
            // Demo takes precedence, so at most one of the two notes appears even if both flags
            // are set. Both notes are emitted as raw markup, so tags inside the localized text
            // render as HTML.
            if (durum.Demo)
                b.AddContent(16, new MarkupString(L.T("lisans.demo_not")));
            else if (durum.Trial)
                b.AddContent(17, new MarkupString(L.T("lisans.deneme_not")));
            b.CloseElement();

            // A non-null ValidUntil shows holder, tier and expiry date. With no expiry but
            // Licensed, the else branch shows the same row with the no-expiry text. If neither
            // holds, no detail row is rendered.
            if (durum.ValidUntil is { } bitis)
            {
                b.OpenElement(18, "p");
                b.AddAttribute(19, "class", "hint mini");
                b.AddContent(20, L.T("lisans.sahip"));
                b.AddContent(21, " ");
                b.OpenElement(22, "b");
                // A null, empty or whitespace-only holder shows an em dash. Tier below only falls
                // back on null, so an empty tier renders as blank.
                b.AddContent(23, string.IsNullOrWhiteSpace(durum.Holder) ? "—" : durum.Holder);
                b.CloseElement();
                b.AddMarkupContent(24, " ·\n        ");
                b.AddContent(25, L.T("lisans.tur"));
                b.AddContent(26, " ");
                b.OpenElement(27, "b");
                b.AddContent(28, durum.Tier ?? "—");
                b.CloseElement();
                b.AddMarkupContent(29, " ·\n        ");
                b.AddContent(30, L.T("lisans.bitis"));
                b.AddContent(31, " ");
                b.OpenElement(32, "b");
                // Converted to local time and printed as two-digit day, two-digit month and
                // four-digit year, separated by dots.
                b.AddContent(33, bitis.LocalDateTime.ToString("dd.MM.yyyy"));
                b.CloseElement();
                // The remaining-days suffix appears only when KalanGun has a value, which is
                // passed as the format argument of lisans.gun.
                if (durum.KalanGun is int kalan)
                {
                    b.AddContent(34, " (");
                    b.AddContent(35, L.T("lisans.gun", kalan));
                    b.AddContent(36, ")");
                }
                b.CloseElement();
            }
            else if (durum.Licensed)
            {
                b.OpenElement(37, "p");
                b.AddAttribute(38, "class", "hint mini");
                b.AddContent(39, L.T("lisans.sahip"));
                b.AddContent(40, " ");
                b.OpenElement(41, "b");
                b.AddContent(42, string.IsNullOrWhiteSpace(durum.Holder) ? "—" : durum.Holder);
                b.CloseElement();
                b.AddMarkupContent(43, " ·\n        ");
                b.AddContent(44, L.T("lisans.tur"));
                b.AddContent(45, " ");
                b.OpenElement(46, "b");
                b.AddContent(47, durum.Tier ?? "—");
                b.CloseElement();
                b.AddMarkupContent(48, " · ");
                b.AddContent(49, L.T("lisans.bitis"));
                b.AddContent(50, " ");
                b.OpenElement(51, "b");
                b.AddContent(52, L.T("lisans.suresiz"));
                b.CloseElement();
                b.CloseElement();
            }

            // 1: makine kimliği
            b.OpenElement(53, "section");
            b.AddAttribute(54, "class", "card");
            b.OpenElement(55, "h2");
            b.AddContent(56, L.T("lisans.b1"));
            b.CloseElement();
            b.AddMarkupContent(57, "\n    ");
            b.OpenElement(58, "p");
            b.AddContent(59, L.T("lisans.makine_kimligi"));
            b.AddMarkupContent(60, "\n        <br>");
            b.OpenElement(61, "span");
            b.AddAttribute(62, "class", "mono");
            b.AddAttribute(63, "style", "font-size:18px;letter-spacing:2px");
            b.AddContent(64, Lisans.FingerprintDisplay());
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(65, "\n    ");
            b.OpenElement(66, "p");
            b.AddAttribute(67, "class", "hint mini");
            b.AddContent(68, new MarkupString(L.T("lisans.gizlilik")));
            b.CloseElement();
            // Extra warning paragraph shown only when the service reports no hardware identity.
            if (!Lisans.HasHardwareIdentity)
            {
                b.OpenElement(69, "p");
                b.AddAttribute(70, "class", "hint");
                b.AddAttribute(71, "style", "color:#ff7585");
                b.AddContent(72, new MarkupString(L.T("lisans.donanim_uyari")));
                b.CloseElement();
            }
            b.OpenElement(73, "details");
            b.OpenElement(74, "summary");
            b.AddAttribute(75, "class", "hint mini");
            b.AddAttribute(76, "style", "cursor:pointer");
            b.AddContent(77, L.T("lisans.bilesenler"));
            b.CloseElement();
            b.AddMarkupContent(78, "\n        ");
            b.OpenElement(79, "ul");
            b.AddAttribute(80, "class", "troubleshoot");
            // One list item per fingerprint component. The label key is lisans.bilesen. plus the
            // source, and MachineIdSource.Ad(source) is passed with it. Components flagged by
            // MachineIdSource.IsWeak get an extra off-style badge.
            foreach (var bilesen in Lisans.Components())
            {
                b.OpenElement(81, "li");
                b.OpenElement(82, "b");
                b.AddContent(83, L.TOr("lisans.bilesen." + bilesen.Source, MachineIdSource.Ad(bilesen.Source)));
                b.CloseElement();
                b.AddMarkupContent(84, "\n                    ");
                b.OpenElement(85, "span");
                b.AddAttribute(86, "class", "mono");
                b.AddAttribute(87, "style", "font-size:12px");
                b.AddContent(88, bilesen.Fingerprint);
                b.CloseElement();
                if (MachineIdSource.IsWeak(bilesen.Source))
                {
                    b.OpenElement(89, "span");
                    b.AddAttribute(90, "class", "badge off");
                    b.AddAttribute(91, "style", "margin-left:6px");
                    b.AddContent(92, L.T("lisans.zayif"));
                    b.CloseElement();
                }
                b.CloseElement();
            }
            b.CloseElement();
            b.AddMarkupContent(93, "\n        ");
            b.OpenElement(94, "p");
            b.AddAttribute(95, "class", "hint mini");
            b.AddContent(96, new MarkupString(L.T("lisans.bilesen_not")));
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(97, "\n\n");

            // 2: aktivasyon bağlantısı
            b.OpenElement(98, "section");
            b.AddAttribute(99, "class", "card");
            b.OpenElement(100, "h2");
            b.AddContent(101, L.T("lisans.b2"));
            b.CloseElement();
            b.AddMarkupContent(102, "\n    ");
            b.OpenElement(103, "p");
            b.AddAttribute(104, "class", "hint");
            b.AddContent(105, new MarkupString(L.T("lisans.al_metin")));
            b.CloseElement();
            b.AddMarkupContent(106, "\n    ");
            b.OpenElement(107, "div");
            b.AddAttribute(108, "class", "kadro-top");
            b.OpenElement(109, "a");
            b.AddAttribute(110, "class", "btn small");
            // The same ActivationUrl feeds the link, the read-only textarea below and the
            // clipboard copy, so all three always agree within one render.
            b.AddAttribute(111, "href", Lisans.ActivationUrl);
            b.AddAttribute(112, "target", "_blank");
            b.AddAttribute(113, "rel", "noopener");
            b.AddContent(114, L.T("lisans.aktivasyon_ac"));
            b.CloseElement();
            b.AddMarkupContent(115, "\n        ");
            b.OpenElement(116, "button");
            b.AddAttribute(117, "class", "btn small");
            // Created with this as receiver, so Blazor re-renders the component after BagiKopyala
            // finishes. That is why the handlers never call StateHasChanged themselves.
            b.AddAttribute(118, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BagiKopyala));
            b.AddContent(119, L.T("lisans.bagi_kopyala"));
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(120, "\n    ");
            b.OpenElement(121, "textarea");
            b.AddAttribute(122, "rows", "3");
            b.AddAttribute(123, "class", "mono");
            b.AddAttribute(124, "readonly");
            b.AddAttribute(125, "style", "font-size:12px;width:100%;max-width:900px");
            b.AddContent(126, Lisans.ActivationUrl);
            b.CloseElement();
            b.AddMarkupContent(127, "\n    ");
            b.OpenElement(128, "p");
            b.AddAttribute(129, "class", "hint mini");
            b.AddContent(130, new MarkupString(L.T("lisans.bag_not")));
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(131, "\n\n");

            // 3: lisans jetonu
            b.OpenElement(132, "section");
            b.AddAttribute(133, "class", "card");
            b.OpenElement(134, "h2");
            b.AddContent(135, L.T("lisans.b3"));
            b.CloseElement();
            b.AddMarkupContent(136, "\n    ");
            b.OpenElement(137, "div");
            b.AddAttribute(138, "style", "display:flex;flex-direction:column;gap:10px;max-width:900px");
            b.OpenElement(139, "label");
            b.AddAttribute(140, "class", "hint mini");
            b.AddAttribute(141, "style", "margin:0");
            b.OpenComponent<InputFile>(142);
            // Selecting a file only fills jeton through DosyaSecildi. Activation still needs the
            // verify button. The accept value only filters the browser's file dialog.
            b.AddComponentParameter(143, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, DosyaSecildi));
            b.AddComponentParameter(144, "accept", ".lic,.txt");
            b.CloseComponent();
            b.AddMarkupContent(145, "\n            &nbsp;");
            b.AddContent(146, new MarkupString(L.T("lisans.dosya_sec")));
            b.CloseElement();
            b.AddMarkupContent(147, "\n        ");
            b.OpenElement(148, "textarea");
            b.AddAttribute(149, "rows", "4");
            b.AddAttribute(150, "class", "mono");
            b.AddAttribute(151, "placeholder", L.T("lisans.yapistir_ph"));
            // Hand-written equivalent of a bind on change: the value comes from jeton and the
            // change event writes back through the binder. SetUpdatesAttributeName tells the
            // renderer that this event updates value, so its diff does not fight the user's edit.
            b.AddAttribute(152, "value", BindConverter.FormatValue(jeton));
            b.AddAttribute(153, "onchange", EventCallback.Factory.CreateBinder(this, (string deger) => jeton = deger, jeton));
            b.SetUpdatesAttributeName("value");
            b.CloseElement();
            b.AddMarkupContent(154, "\n        ");
            b.OpenElement(155, "div");
            b.AddAttribute(156, "class", "kadro-top");
            b.OpenElement(157, "button");
            b.AddAttribute(158, "class", "btn");
            b.AddAttribute(159, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Aktive));
            // A false bool attribute is omitted by Blazor, so the button is enabled whenever
            // calisiyor is false.
            b.AddAttribute(160, "disabled", calisiyor);
            b.AddContent(161, calisiyor ? L.T("lisans.dogrulaniyor") : L.T("lisans.dogrula"));
            b.CloseElement();
            // Removal is offered only while a license or a trial is active.
            if (durum.Licensed || durum.Trial)
            {
                b.OpenElement(162, "button");
                b.AddAttribute(163, "class", "btn small clear");
                b.AddAttribute(164, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Kaldir));
                b.AddAttribute(165, "disabled", calisiyor);
                b.AddContent(166, L.T("lisans.kaldir"));
                b.CloseElement();
            }
            if (bildirim != null)
            {
                b.OpenElement(167, "span");
                b.AddAttribute(168, "class", "badge " + (bildirimOk ? "ok" : "off"));
                b.AddContent(169, bildirim);
                b.CloseElement();
            }
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(170, "\n\n");

            // 4: deneme süresi
            b.OpenElement(171, "section");
            b.AddAttribute(172, "class", "card");
            b.OpenElement(173, "h2");
            // Passes the fixed value 30 as the format argument of the heading text, not a value
            // taken from durum.
            b.AddContent(174, L.T("lisans.b4", 30));
            b.CloseElement();
            // Checked in priority order: licensed, then active trial, then trial already used.
            // Only the final case shows the start-trial button.
            if (durum.Licensed)
            {
                b.OpenElement(175, "p");
                b.AddAttribute(176, "class", "hint");
                b.AddContent(177, L.T("lisans.deneme_gereksiz"));
                b.CloseElement();
            }
            else if (durum.Trial)
            {
                b.OpenElement(178, "p");
                b.AddAttribute(179, "class", "hint");
                b.AddContent(180, new MarkupString(L.T("lisans.deneme_etkin")));
                b.CloseElement();
            }
            else if (durum.TrialUsed)
            {
                b.OpenElement(181, "p");
                b.AddAttribute(182, "class", "hint");
                b.AddContent(183, new MarkupString(L.T("lisans.deneme_kullanilmis")));
                b.CloseElement();
            }
            else
            {
                b.OpenElement(184, "p");
                b.AddAttribute(185, "class", "hint");
                b.AddContent(186, new MarkupString(L.T("lisans.deneme_metin")));
                b.CloseElement();
                b.AddMarkupContent(187, "\n        ");
                b.OpenElement(188, "button");
                b.AddAttribute(189, "class", "btn");
                b.AddAttribute(190, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DenemeBaslat));
                b.AddAttribute(191, "disabled", calisiyor);
                b.AddContent(192, L.T("lisans.deneme_baslat"));
                b.CloseElement();
            }
            b.CloseElement();
            b.AddMarkupContent(193, "\n\n");

            // Nasıl çalışır
            b.OpenElement(194, "section");
            b.AddAttribute(195, "class", "card");
            b.OpenElement(196, "h2");
            b.AddContent(197, L.T("lisans.nasil"));
            b.CloseElement();
            b.AddMarkupContent(198, "\n    ");
            b.OpenElement(199, "ul");
            b.AddAttribute(200, "class", "troubleshoot");
            b.OpenElement(201, "li");
            b.AddContent(202, new MarkupString(L.T("lisans.nasil1")));
            b.CloseElement();
            b.AddMarkupContent(203, "\n        ");
            b.OpenElement(204, "li");
            b.AddContent(205, new MarkupString(L.T("lisans.nasil2")));
            b.CloseElement();
            b.AddMarkupContent(206, "\n        ");
            b.OpenElement(207, "li");
            b.AddContent(208, new MarkupString(L.T("lisans.nasil3")));
            b.CloseElement();
            b.AddMarkupContent(209, "\n        ");
            b.OpenElement(210, "li");
            b.AddContent(211, new MarkupString(L.T("lisans.nasil4")));
            b.CloseElement();
            b.AddMarkupContent(212, "\n        ");
            b.OpenElement(213, "li");
            b.AddContent(214, new MarkupString(L.T("lisans.nasil5")));
            b.CloseElement();
            b.CloseElement();
            // Shown only when ExtraKids is non-empty. The entries are joined with a comma and
            // space, so a list of a and b gives "a, b" as the format argument.
            if (Lisans.ExtraKids.Count > 0)
            {
                b.OpenElement(215, "p");
                b.AddAttribute(216, "class", "hint");
                b.AddAttribute(217, "style", "color:#e3b341");
                b.AddContent(218, new MarkupString(L.T("lisans.dev_uyari", string.Join(", ", Lisans.ExtraKids))));
                b.CloseElement();
            }
            b.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            // Subscribed before the await so a culture change during the refresh still triggers a
            // re-render.
            L.CultureChanged += DilDegisti;
            durum = await Lisans.RefreshAsync();
        }

        /// <summary>
        /// InvokeAsync queues StateHasChanged on the component's dispatcher, which it requires when
        /// the event is raised outside that context. The returned task is discarded so the event
        /// handler returns at once.
        /// </summary>
        private void DilDegisti() => _ = InvokeAsync(StateHasChanged);
        /// <summary>
        /// Unsubscribing stops the event source from holding and calling into a disposed component.
        /// </summary>
        public void Dispose() => L.CultureChanged -= DilDegisti;

        /// <summary>
        /// Blazor renders once when the handler first yields, which shows the verifying label and
        /// disabled buttons, and again on completion. Success means the returned status is either
        /// licensed or in trial. There is no catch, so a thrown exception propagates, but finally
        /// still clears the busy flag.
        /// </summary>
        private async Task Aktive()
        {
            calisiyor = true;
            try
            {
                durum = await Lisans.ActivateAsync(jeton);
                bildirimOk = durum.Licensed || durum.Trial;
                bildirim = bildirimOk ? L.T("lisans.etkinlestirildi") : L.T("lisans.etkinlestirilemedi");
                if (bildirimOk) jeton = "";
            }
            finally { calisiyor = false; }
        }

        /// <summary>
        /// Here success is judged by the Trial flag alone, and the badge shows the service's own
        /// Mesaj rather than a localized key.
        /// </summary>
        private async Task DenemeBaslat()
        {
            calisiyor = true;
            try
            {
                durum = await Lisans.StartTrialAsync();
                bildirimOk = durum.Trial;
                bildirim = durum.Mesaj;
            }
            finally { calisiyor = false; }
        }

        /// <summary>
        /// Always reported as success, whatever status comes back, and the token field is emptied
        /// along with it.
        /// </summary>
        private async Task Kaldir()
        {
            calisiyor = true;
            try
            {
                durum = await Lisans.RemoveAsync();
                bildirimOk = true;
                bildirim = L.T("lisans.kaldirildi");
                jeton = "";
            }
            finally { calisiyor = false; }
        }

        /// <summary>
        /// Lisans dosyası (.lic/.txt) seçilince içeriği okuyup tokene koyar.
        /// </summary>
        private async Task DosyaSecildi(InputFileChangeEventArgs e)
        {
            // Any failure, including a file larger than the read limit, is caught and shown as an
            // off badge containing the exception message. Jeton is left unchanged in that case.
            try
            {
                // The argument is the maximum allowed size in bytes, 8192 here. Reading a larger
                // file throws, which lands in the catch below.
                await using var s = e.File.OpenReadStream(8192);
                using var r = new StreamReader(s);
                // Trim removes surrounding whitespace and line breaks, so a token saved with a
                // trailing newline is stored without it.
                jeton = (await r.ReadToEndAsync()).Trim();
                bildirimOk = true;
                bildirim = L.T("lisans.dosya_okundu", e.File.Name);
            }
            catch (Exception ex)
            {
                bildirimOk = false;
                bildirim = L.T("takim.dosya_okunamadi", ex.Message);
            }
        }

        private async Task BagiKopyala()
        {
            try
            {
                // Calls the browser Clipboard API through JS interop with the activation URL.
                await JS.InvokeVoidAsync("navigator.clipboard.writeText", Lisans.ActivationUrl);
                bildirimOk = true;
                bildirim = L.T("lisans.kopyalandi");
            }
            catch
            {
                bildirimOk = false;
                bildirim = L.T("lisans.kopyalanamadi");
            }
        }

        /// <summary>
        /// Nested RenderModeAttribute applied to the class above. Returning InteractiveServer makes
        /// the page run over a server circuit, which the event handlers and the JS interop call
        /// need.
        /// </summary>
        private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
        {
            public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
        }
    }
}

/*
 * Runs the theme settings page. On start it loads the teams and the stored theme from the first
 * SceneConfig row into fields. The page renders colour pickers, a team picker, a font list,
 * transition buttons and a live preview built from those fields. Every edit changes a field and
 * then calls Apply. Apply waits until edits pause, writes all six theme values back to the row and
 * sends the mapped theme through GraphicsBroadcaster. Handlers run in this order: change the
 * field, await Apply, then set the toast text, so the handler's own message replaces Apply's
 * "saved" message.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using System.Text.RegularExpressions;
namespace JalvaVik.Web.Components.Pages;

/// <summary>
/// Tema merkezi: renkler, yazı tipi ve geçiş stili SceneConfig.Theme* alanlarına yazılır ve
/// GraphicsBroadcaster.SetTheme ile canlı grafiğe uygulanır.
/// Her veritabanı çağrısı kendi bağlamını açıyor.
/// </summary>
[Route("/tema")]
[ThemeSetup.InteractiveServerRenderMode]
public class ThemeSetup : ComponentBase, IDisposable
{
    /// <summary>
    /// Supplies every visible string through T. Its CultureChanged event is subscribed in
    /// OnInitializedAsync and removed in Dispose.
    /// </summary>
    [Inject] private Services.ILocalization L { get; set; } = default!;
    [Inject] private Hubs.GraphicsBroadcaster Broadcaster { get; set; } = default!;
    [Inject] private IDbContextFactory<Infrastructure.Data.JalvaVikDbContext> DbFactory { get; set; } = default!;

    /// <summary>
    /// Geçiş tipi ("kayarak"/"solarak"/"yukaridan"/"yok").
    /// </summary>
    private string anim = "kayarak";
    /// <summary>
    /// Teams sorted by name. The list fills the team picker, and its first two entries name the
    /// sides in the preview scoreboard.
    /// </summary>
    private List<Domain.Team> takimlar = new();

    /// <summary>
    /// The four colour fields are #RRGGBB strings while being edited. Values loaded from the
    /// database are copied without checking.
    /// </summary>
    private string accent = DefAccent;
    private string panel = DefPanel;
    private string text = DefText;
    private string muted = DefMuted;
    /// <summary>
    /// An empty string, or any value not listed in OnizlemeFont, previews as Inter.
    /// </summary>
    private string font = "";

    /// <summary>
    /// Render key of the preview strap. Raising it makes the renderer drop the strap element and
    /// build a new one, so its entry transition plays again.
    /// </summary>
    private int kusakTur;
    /// <summary>
    /// Selected team id. Zero is the "choose team" option, which matches no team, so TakimdanUret
    /// does nothing for it.
    /// </summary>
    private int temaTakimId;

    /// <summary>
    /// The initial colours above; ResetDefaults restores them.
    /// </summary>
    private const string DefAccent = "#e11d1d";
    private const string DefPanel = "#0e1726";
    private const string DefText = "#ffffff";
    private const string DefMuted = "#9fb3cc";

    /// <summary>
    /// Toast text. Null hides the toast. No code here sets it back to null, so a message stays
    /// until another replaces it.
    /// </summary>
    private string? msg;

    /// <summary>
    /// The order of this array is the order of the buttons. Each value also forms the key
    /// tema.animk.{value} for its label.
    /// </summary>
    private static readonly string[] AnimSecenekleri = { "kayarak", "solarak", "yukaridan", "yok" };

    // ------------------------------------------------------------------ görünüm

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        // Sequence numbers are fixed literals. Blazor uses them to match frames between renders,
        // so loops reuse the same numbers on every pass.
        b.OpenComponent<PageTitle>(0);
        b.AddAttribute(1, "ChildContent", (RenderFragment)(icerik => icerik.AddContent(2, L.T("tema.sayfa_basligi"))));
        b.CloseComponent();
        b.AddMarkupContent(3, "\n\n");

        b.OpenElement(4, "div");
        b.AddAttribute(5, "class", "lt");

        // başlık + bildirim
        b.OpenElement(6, "div");
        b.AddAttribute(7, "class", "lt-title");
        b.OpenElement(8, "h1");
        b.AddContent(9, L.T("tema.baslik"));
        b.CloseElement();
        b.AddMarkupContent(10, "\n");
        b.OpenElement(11, "p");
        b.AddAttribute(12, "class", "lt-lead");
        // The cast renders the translated text as markup, so any tags in the translation take
        // effect.
        b.AddContent(13, (MarkupString)L.T("tema.giris2"));
        b.CloseElement();
        if (msg != null)
        {
            b.OpenElement(14, "span");
            b.AddAttribute(15, "class", "lt-toast");
            b.AddContent(16, msg);
            b.CloseElement();
        }
        b.CloseElement();
        b.AddMarkupContent(17, "\n\n");

        b.OpenElement(18, "div");
        b.AddAttribute(19, "class", "lt-theme");
        b.OpenElement(20, "div");
        b.AddAttribute(21, "class", "lt-stack");

        // renkler kartı
        b.OpenElement(22, "section");
        b.AddAttribute(23, "class", "lt-card");
        b.OpenElement(24, "div");
        b.AddAttribute(25, "class", "lt-card-head");
        b.OpenElement(26, "div");
        b.AddAttribute(27, "class", "lt-card-title");
        b.AddContent(28, L.T("tema.renkler"));
        b.CloseElement();
        b.AddMarkupContent(29, "\n");
        b.OpenElement(30, "label");
        b.AddAttribute(31, "class", "lt-from");
        b.AddAttribute(32, "title", L.T("tema.takimdan_metin"));
        b.AddContent(33, L.T("tema.takimdan2"));
        b.AddMarkupContent(34, "\n");
        b.OpenElement(35, "select");
        b.AddAttribute(36, "class", "lt-select sm");
        // Two-way binding: the value goes out formatted, the binder parses the selected option
        // back to int, and SetUpdatesAttributeName marks "value" as the attribute the event
        // updates.
        b.AddAttribute(37, "value", BindConverter.FormatValue(temaTakimId));
        b.AddAttribute(38, "onchange", EventCallback.Factory.CreateBinder<int>(this, async secilen =>
        {
            temaTakimId = secilen;
            await TakimdanUret();
        }, temaTakimId));
        b.SetUpdatesAttributeName("value");
        b.OpenElement(39, "option");
        b.AddAttribute(40, "value", "0");
        b.AddContent(41, L.T("tema.takim_sec"));
        b.CloseElement();
        foreach (var takim in takimlar)
        {
            b.OpenElement(42, "option");
            // Option values are team ids. The binder on the select turns the chosen one back into
            // temaTakimId.
            b.AddAttribute(43, "value", takim.Id);
            b.AddContent(44, takim.Name);
            b.CloseElement();
        }
        b.CloseElement();   // select
        b.CloseElement();   // label
        b.CloseElement();   // lt-card-head

        foreach (var satir in RenkSatirlari())
        {
            b.OpenElement(45, "div");
            b.AddAttribute(46, "class", "lt-color");
            // The key ties each row to its colour name, so rows keep their identity across
            // renders.
            b.SetKey(satir.Anahtar);
            b.OpenElement(47, "input");
            b.AddAttribute(48, "type", "color");
            b.AddAttribute(49, "value", satir.Deger);
            // Each lambda captures its own row, so the handler knows which of the four fields to
            // change.
            b.AddAttribute(50, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => RenkDegisti(satir.Anahtar, e)));
            b.AddAttribute(51, "aria-label", satir.Ad);
            b.CloseElement();
            b.AddMarkupContent(52, "\n");
            b.OpenElement(53, "div");
            b.AddAttribute(54, "style", "min-width:0");
            b.OpenElement(55, "div");
            b.AddAttribute(56, "class", "lt-color-name");
            b.AddContent(57, satir.Ad);
            b.CloseElement();
            b.AddMarkupContent(58, "\n");
            b.OpenElement(59, "div");
            b.AddAttribute(60, "class", "lt-color-hint");
            b.AddContent(61, satir.Ipucu);
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(62, "\n");
            b.OpenElement(63, "div");
            b.AddAttribute(64, "class", "lt-hex");
            b.AddContent(65, satir.Deger);
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();   // renkler kartı
        b.AddMarkupContent(66, "\n\n");

        // yazı tipi + animasyon kartı
        b.OpenElement(67, "section");
        b.AddAttribute(68, "class", "lt-card lt-sec-card");
        b.OpenElement(69, "div");
        b.AddAttribute(70, "class", "lt-sec");
        b.OpenElement(71, "div");
        b.AddAttribute(72, "class", "lt-card-title");
        b.AddContent(73, L.T("tema.yazi_tipi"));
        b.CloseElement();
        b.AddMarkupContent(74, "\n");
        b.OpenElement(75, "select");
        b.AddAttribute(76, "class", "lt-select");
        b.AddAttribute(77, "aria-label", L.T("tema.grafik_fontu"));
        b.AddAttribute(78, "value", BindConverter.FormatValue(font));
        // Binding the font works like the team picker: store the chosen value, then save through
        // Apply.
        b.AddAttribute(79, "onchange", EventCallback.Factory.CreateBinder<string>(this, async secilen =>
        {
            font = secilen;
            await Apply();
        }, font));
        b.SetUpdatesAttributeName("value");
        b.OpenElement(80, "option");
        b.AddAttribute(81, "value");
        b.AddContent(82, L.T("tema.font_inter"));
        b.CloseElement();
        b.AddMarkupContent(83, "\n");
        b.OpenElement(84, "option");
        b.AddAttribute(85, "value", "barlow");
        b.AddContent(86, L.T("tema.font_barlow"));
        b.CloseElement();
        b.AddMarkupContent(87, "\n");
        b.OpenElement(88, "option");
        b.AddAttribute(89, "value", "system");
        b.AddContent(90, L.T("tema.font_sistem"));
        b.CloseElement();
        b.AddMarkupContent(91, "\n");
        b.OpenElement(92, "option");
        b.AddAttribute(93, "value", "mono");
        b.AddContent(94, L.T("tema.font_mono"));
        b.CloseElement();
        b.CloseElement();   // select
        b.AddMarkupContent(95, "\n");
        b.OpenElement(96, "div");
        b.AddAttribute(97, "class", "lt-hint");
        b.AddContent(98, L.T("tema.font_metin2"));
        b.CloseElement();
        b.CloseElement();   // lt-sec
        b.AddMarkupContent(99, "\n");

        b.OpenElement(100, "div");
        b.AddAttribute(101, "class", "lt-sec");
        b.OpenElement(102, "div");
        b.AddAttribute(103, "class", "lt-card-title");
        b.AddContent(104, L.T("tema.animasyon"));
        b.CloseElement();
        b.AddMarkupContent(105, "\n");
        b.OpenElement(106, "div");
        b.AddAttribute(107, "class", "lt-seg");
        foreach (var deger in AnimSecenekleri)
        {
            b.OpenElement(108, "button");
            // The button whose value equals the current anim gets the "on" class.
            b.AddAttribute(109, "class", anim == deger ? "on" : "");
            // AnimSec both stores the style and replays the strap, so a click shows the new
            // transition right away.
            b.AddAttribute(110, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AnimSec(deger)));
            b.AddContent(111, L.T($"tema.animk.{deger}"));
            b.CloseElement();
        }
        b.CloseElement();   // lt-seg
        b.AddMarkupContent(112, "\n");
        b.OpenElement(113, "div");
        b.AddAttribute(114, "class", "lt-hint");
        b.AddContent(115, (MarkupString)L.T("tema.anim_not2"));
        b.CloseElement();
        b.CloseElement();   // lt-sec
        b.CloseElement();   // section
        b.AddMarkupContent(116, "\n\n");

        b.OpenElement(117, "button");
        b.AddAttribute(118, "class", "lt-link-btn");
        // ResetDefaults saves the restored values too, so the reset also reaches the live graphic.
        b.AddAttribute(119, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetDefaults));
        b.AddContent(120, L.T("tema.varsayilana_don"));
        b.CloseElement();
        b.CloseElement();   // lt-stack
        b.AddMarkupContent(121, "\n\n");

        // önizleme kartı
        b.OpenElement(122, "section");
        b.AddAttribute(123, "class", "lt-card lt-preview");
        b.OpenElement(124, "div");
        b.AddAttribute(125, "class", "lt-prev-head");
        b.AddMarkupContent(126, "<span class=\"lt-pulse\"></span>\n");
        b.OpenElement(127, "span");
        b.AddAttribute(128, "class", "lt-card-title");
        b.AddContent(129, L.T("tema.onizleme2"));
        b.CloseElement();
        b.AddMarkupContent(130, "\n");
        b.OpenElement(131, "button");
        b.AddAttribute(132, "class", "lt-btn-primary");
        b.AddAttribute(133, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowSample));
        b.AddContent(134, L.T("tema.ornek_goster2"));
        b.CloseElement();
        b.CloseElement();   // lt-prev-head
        b.AddMarkupContent(135, "\n");

        b.OpenElement(136, "div");
        b.AddAttribute(137, "class", "lt-prev-body");
        b.OpenElement(138, "div");
        b.AddAttribute(139, "class", "lt-stage");
        // Maps the stored font key to a CSS font stack, so the preview uses the same choice as the
        // live graphic.
        b.AddAttribute(140, "style", "font-family:" + OnizlemeFont);

        // skor çubuğu
        b.OpenElement(141, "div");
        b.AddAttribute(142, "class", "lt-sb");
        b.OpenElement(143, "div");
        // Inline styles are built from the colour fields. Every edit re-renders the preview with
        // the new colours before Apply has finished saving.
        b.AddAttribute(144, "style", "background:" + panel + ";color:" + text);
        b.AddContent(145, EvAd);
        b.CloseElement();
        b.AddMarkupContent(146, "\n");
        b.OpenElement(147, "div");
        b.AddAttribute(148, "class", "sc");
        b.AddAttribute(149, "style", "background:" + accent + ";color:" + text);
        b.AddContent(150, "2");
        b.AddMarkupContent(151, "<span style=\"opacity:.6\">–</span>1");
        b.CloseElement();
        b.AddMarkupContent(152, "\n");
        b.OpenElement(153, "div");
        b.AddAttribute(154, "style", "background:" + panel + ";color:" + text);
        b.AddContent(155, DepAd);
        b.CloseElement();
        b.AddMarkupContent(156, "\n");
        b.OpenElement(157, "div");
        b.AddAttribute(158, "class", "per");
        b.AddAttribute(159, "style", "background:" + panel + ";color:" + muted);
        b.AddContent(160, L.T("tema.mock_devre"));
        b.CloseElement();
        b.CloseElement();   // lt-sb
        b.AddMarkupContent(161, "\n");

        // alt yazı kuşağı — anahtar değişince yeniden kurulur, geçiş baştan oynar
        b.OpenElement(162, "div");
        // The class name follows the style, for example "a-yukaridan". The key on the next line
        // makes the element new whenever kusakTur changes.
        b.AddAttribute(163, "class", "lt-strap a-" + anim);
        b.SetKey(kusakTur);
        b.OpenElement(164, "div");
        b.AddAttribute(165, "class", "bar");
        b.AddAttribute(166, "style", "background:" + accent);
        b.CloseElement();
        b.AddMarkupContent(167, "\n");
        b.OpenElement(168, "div");
        b.AddAttribute(169, "class", "body");
        b.AddAttribute(170, "style", "background:" + panel);
        b.OpenElement(171, "div");
        b.AddAttribute(172, "class", "t1");
        b.AddAttribute(173, "style", "color:" + text);
        b.AddContent(174, L.T("tema.mock_ad"));
        b.CloseElement();
        b.AddMarkupContent(175, "\n");
        b.OpenElement(176, "div");
        b.AddAttribute(177, "class", "t2");
        b.AddAttribute(178, "style", "color:" + muted);
        b.AddContent(179, L.T("tema.mock_unvan"));
        b.CloseElement();
        b.CloseElement();   // body
        b.CloseElement();   // lt-strap
        b.AddMarkupContent(180, "\n");

        // saat
        b.OpenElement(181, "div");
        b.AddAttribute(182, "class", "lt-clock");
        b.AddAttribute(183, "style", "background:" + panel + ";color:" + text);
        b.AddContent(184, "67:04");
        b.CloseElement();
        b.AddMarkupContent(185, "\n");

        // kayan yazı
        b.OpenElement(186, "div");
        b.AddAttribute(187, "class", "lt-tick");
        b.AddAttribute(188, "style", "background:" + panel + ";border-top-color:" + accent);
        b.OpenElement(189, "div");
        b.AddAttribute(190, "style", "color:" + text);
        // Writes four copies of the sample ticker text. A separator follows each copy, and the
        // last separator has no trailing space.
        for (var i = 0; i < 4; i++)
        {
            b.AddContent(191, TickerMetni);
            b.AddMarkupContent(192, i < 3 ? " &nbsp;·&nbsp; " : " &nbsp;·&nbsp;");
        }
        b.CloseElement();
        b.CloseElement();   // lt-tick
        b.CloseElement();   // lt-stage
        b.AddMarkupContent(199, "\n");

        b.OpenElement(200, "div");
        b.AddAttribute(201, "class", "lt-prev-note");
        b.AddContent(202, (MarkupString)L.T("tema.onizleme_not2"));
        b.CloseElement();
        b.CloseElement();   // lt-prev-body
        b.CloseElement();   // önizleme kartı
        b.CloseElement();   // lt-theme
        b.CloseElement();   // lt
    }

    /// <summary>
    /// Increments kusakTur before the save so the preview replays at once, without waiting for the
    /// 300 ms delay in Apply.
    /// </summary>
    private async Task AnimSec(string deger)
    {
        anim = deger;
        kusakTur++;              // kuşağı yeniden kur ki seçilen stil EL ALTINDA görünsün
        await Apply();
        msg = L.T("tema.anim_secildi", L.T($"tema.animk.{deger}"));
    }

    // --------------------------------------------------------- renk satırları

    private record RenkSatiri(string Anahtar, string Ad, string Ipucu, string Deger);

    /// <summary>
    /// The row order sets the display order. Each row pairs a key used by RenkDegisti with the
    /// field's current value.
    /// </summary>
    private IEnumerable<RenkSatiri> RenkSatirlari() => new[]
    {
        new RenkSatiri("accent", L.T("tema.ana_renk"),    L.T("tema.ana_renk_metin"),    accent),
        new RenkSatiri("panel",  L.T("tema.koyu_zemin"),  L.T("tema.koyu_zemin_metin"),  panel),
        new RenkSatiri("text",   L.T("tema.metin"),       L.T("tema.metin_metin"),       text),
        new RenkSatiri("muted",  L.T("tema.ikincil"),     L.T("tema.ikincil_metin"),     muted),
    };

    /// <summary>
    /// Gecerli is given an empty fallback, so a value that is not #RRGGBB returns early and leaves
    /// every field and the database untouched. An unknown key changes no field but still reaches
    /// Apply.
    /// </summary>
    private async Task RenkDegisti(string anahtar, ChangeEventArgs e)
    {
        var deger = Gecerli(e.Value?.ToString(), "");
        if (deger.Length == 0) return;
        switch (anahtar)
        {
            case "accent": accent = deger; break;
            case "panel":  panel = deger;  break;
            case "text":   text = deger;   break;
            case "muted":  muted = deger;  break;
        }
        await Apply();
    }

    // ---------------------------------------------------------------- önizleme

    private string OnizlemeFont => font switch
    {
        "barlow"  => "'Barlow Condensed', system-ui, sans-serif",
        "system"  => "system-ui, 'Segoe UI', sans-serif",
        "mono"    => "'JetBrains Mono', monospace",
        _         => "'Inter', system-ui, sans-serif",
    };

    /// <summary>
    /// With teams ["Ada", "Bor"] this gives "Ada" for home and "Bor" for away. With fewer than two
    /// teams, the missing name comes from a localized placeholder.
    /// </summary>
    private string EvAd
        => takimlar.Count > 0 ? takimlar[0].Name : L.T("tema.mock_ev");

    private string DepAd
        => takimlar.Count > 1 ? takimlar[1].Name : L.T("tema.mock_dep");

    private string TickerMetni => L.T("tema.mock_ticker");

    // -------------------------------------------------------------------- takım

    private async Task TakimdanUret()
    {
        // Looks the team up in the already loaded list, so no database read happens here.
        var t = takimlar.FirstOrDefault(x => x.Id == temaTakimId);
        if (t is null) return;
        // Team Color1 becomes the accent and Color2 the text colour. An invalid team colour keeps
        // the current value, and the panel and muted colours are never touched.
        accent = Gecerli(t.Color1, accent);
        text = Gecerli(t.Color2, text);
        await Apply();
        msg = L.T("tema.takim_uygulandi", t.Name);
    }

    /// <summary>Renk değeri geçerli mi (#RRGGBB)? Değilse varsayılan döner.</summary>
    private static string Gecerli(string? renk, string varsayilan)
        => string.IsNullOrWhiteSpace(renk) || !Regex.IsMatch(renk, "^#[0-9a-fA-F]{6}$")
            ? varsayilan : renk;

    protected override async Task OnInitializedAsync()
    {
        // Subscribes before the awaits, so a language switch during loading still causes a redraw.
        L.CultureChanged += DilDegisti;       // degisince satirlar, sekmeler, onizleme YENIDEN CIZILIR

        await using var db0 = await DbFactory.CreateDbContextAsync();
        // The teams come from their own context, which is disposed when the method ends.
        takimlar = await db0.Teams.OrderBy(t => t.Name).ToListAsync();

        await using var db = await DbFactory.CreateDbContextAsync();
        // The row is read without tracking because it is only copied into fields. With no row, the
        // initial defaults stay.
        if (await db.SceneConfigs.AsNoTracking().FirstOrDefaultAsync() is { } cfg)
        {
            accent = cfg.ThemeAccent;
            panel = cfg.ThemePanel;
            text = cfg.ThemeText;
            muted = cfg.ThemeMuted;
            font = cfg.ThemeFont;
            // An empty or null stored style falls back to "kayarak", matching the field's initial
            // value.
            anim = string.IsNullOrEmpty(cfg.AnimStyle) ? "kayarak" : cfg.AnimStyle;
        }
    }

    /// <summary>Kaydetme ve yayın SON DEĞİŞİKLİKTEN 300 ms SONRA TEK SEFER yapılır: ara değerler
    /// yayınlanmaz, önceki bekleyen uygulama iptal edilir ve kullanıcının SON seçtiği değer uygulanır.</summary>
    private CancellationTokenSource? applyCts;

    /// <summary>
    /// Debounce. Each call cancels the previous token and then waits 300 ms on its own new token.
    /// Three quick edits at 0, 100 and 200 ms lead to a single save at about 500 ms, and it holds
    /// the last values. A cancelled call returns early, but its caller still goes on to set its own
    /// message.
    /// </summary>
    private async Task Apply()
    {
        applyCts?.Cancel();
        var cts = applyCts = new CancellationTokenSource();
        try { await Task.Delay(300, cts.Token); }
        catch (TaskCanceledException) { return; }
        // Catches a cancellation that arrives after the delay has finished but before this method
        // continues.
        if (cts.IsCancellationRequested) return;

        await using var db = await DbFactory.CreateDbContextAsync();
        // Loaded with tracking, so SaveChangesAsync writes the changed properties. With no
        // SceneConfig row, nothing is saved, nothing is broadcast and no message is shown.
        var cfg = await db.SceneConfigs.FirstOrDefaultAsync();
        if (cfg is null) return;
        cfg.ThemeAccent = accent;
        cfg.ThemePanel = panel;
        cfg.ThemeText = text;
        cfg.ThemeMuted = muted;
        cfg.ThemeFont = font;
        cfg.AnimStyle = anim;
        await db.SaveChangesAsync();

        // Broadcasts only after the save succeeds, and maps from the saved entity, so the graphic
        // gets what the database holds.
        await Broadcaster.SetTheme(Hubs.SceneMapper.Theme(cfg));
        msg = L.T("tema.kaydedildi");
    }

    /// <summary>
    /// Restores the same values the fields start with, including the empty font and the "kayarak"
    /// style.
    /// </summary>
    private async Task ResetDefaults()
    {
        accent = DefAccent;
        panel = DefPanel;
        text = DefText;
        muted = DefMuted;
        font = "";
        anim = "kayarak";
        await Apply();
        msg = L.T("tema.varsayilana_donuldu");
    }

    /// <summary>
    /// Only changes the strap key, so the sample transition replays without saving anything.
    /// </summary>
    private void ShowSample() => kusakTur++;   // yeniden doğacak, geçiş baştan

    /// <summary>
    /// InvokeAsync runs StateHasChanged on the component's dispatcher, whichever thread raises
    /// CultureChanged.
    /// </summary>
    private void DilDegisti() => InvokeAsync(StateHasChanged);

    /// <summary>
    /// Unsubscribes so the localization service no longer calls this disposed page. Cancelling the
    /// token stops an Apply that is still in its delay from saving afterwards.
    /// </summary>
    public void Dispose()
    {
        L.CultureChanged -= DilDegisti;
        applyCts?.Cancel();
    }

    /// <summary>
    /// Applied to the class itself, this attribute makes the page render in interactive server
    /// mode, so its event handlers run on the server.
    /// </summary>
    private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
    }
}

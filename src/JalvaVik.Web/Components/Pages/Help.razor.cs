/*
 * Renders a help page whose topic comes from the route, falling back to the first topic when it is
 * missing or unknown. The page has a collapsible navigation tree, a header with breadcrumb and
 * previous/next links, and a content area picked by the `Icerik` switch. All text comes from
 * `ILocalization` keys. `H` turns anchors like `#name` inside that text into topic routes, and `N`
 * strips leading heading numbers. Screenshots get marker boxes and a legend from
 * `docs/shots.json`, read once into a static cache. The component subscribes to `CultureChanged`
 * in `OnInitialized` and unsubscribes in `Dispose`, so it re-renders when the language changes.
 */
using System.Globalization;
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using JalvaVik.Web.Services;

namespace JalvaVik.Web.Components.Pages;

/// <summary>
/// Both routes render the same component; a `Konu` that is not in `Sira` is not an error and simply
/// shows the first topic.
/// </summary>
[Route("/yardim")]
[Route("/yardim/{Konu}")]
public class Help : ComponentBase, IDisposable
{
    /// <summary>
    /// Used only to reach the web root file provider that `Isaretler` reads `docs/shots.json` from.
    /// </summary>
    [Inject] private IWebHostEnvironment Env { get; set; } = default!;
    /// <summary>
    /// Supplies every visible string through `T(key)` and raises `CultureChanged`, which drives
    /// re-rendering.
    /// </summary>
    [Inject] private ILocalization L { get; set; } = default!;

    /// <summary>
    /// `Id` forms the `yardim.g.` label key and is the entry stored in `Kapali` when the group is
    /// collapsed.
    /// </summary>
    private record Grup(string Id, string[] Konular);

    /// <summary>
    /// Order here is the order of the tree and of previous/next navigation. If a topic were listed
    /// in two groups, `GrupOf` would report the first one.
    /// </summary>
    private static readonly Grup[] Gruplar =
    [
        new("basla",    ["hizli", "nasil", "obs"]),
        new("hazirlik", ["takimlar", "kadro", "sahneler", "mikser", "tasarim", "tema", "katman", "akis", "icerik"]),
        new("yayin",    ["masa", "mac", "nesneler"]),
        new("sistem",   ["yedek", "lisans", "dil", "sorun"]),
    ];

    /// Düz gelir sırası (önceki/sonraki kontrolleri burada).
    private static readonly string[] Sira = Gruplar.SelectMany(g => g.Konular).ToArray();

    /// <summary>
    /// Topics shown as the numbered step list on the `hizli` page; each needs `.t` and `.ozet`
    /// localization keys.
    /// </summary>
    private static readonly string[] HizliSira = ["obs", "takimlar", "kadro", "sahneler", "tasarim", "masa", "yedek"];

    [Parameter] public string? Konu { get; set; }

    /// <summary>
    /// Matching is exact and case-sensitive, so `/yardim/OBS` or a null `Konu` resolves to
    /// `Sira[0]`, which is `hizli`.
    /// </summary>
    private string Aktif => Konu is not null && Sira.Contains(Konu) ? Konu : Sira[0];
    /// <summary>
    /// Crosses group boundaries: for `takimlar` (index 3) this gives `obs` (index 2). At index 0 it
    /// is null and no previous link is drawn.
    /// </summary>
    private string? Onceki { get { var i = Array.IndexOf(Sira, Aktif); return i > 0 ? Sira[i - 1] : null; } }
    /// <summary>
    /// For `obs` (index 2) this gives `takimlar`. For the last topic, `sorun` at index 18 of 19, it
    /// is null, which hides both next links.
    /// </summary>
    private string? Sonraki { get { var i = Array.IndexOf(Sira, Aktif); return i < Sira.Length - 1 ? Sira[i + 1] : null; } }

    /// <summary>
    /// `Aktif` is always in some group, so `First` finds a match for it.
    /// </summary>
    private static string GrupOf(string konu) => Gruplar.First(g => g.Konular.Contains(konu)).Id;

    /// Katlanmış grupların kimlikleri.
    private readonly HashSet<string> Kapali = [];
    /// <summary>
    /// Starts empty, so every group is open on first render. The set lives only as long as this
    /// component instance.
    /// </summary>
    private void GrupAcKapa(string id)
    {
        // `Remove` returns false when the id was absent, so one call toggles: collapsed groups
        // open, open groups collapse.
        if (!Kapali.Remove(id)) Kapali.Add(id);
    }

    /// <summary>Metindeki yalın #anahtar referanslarını gerçek sayfa bağlantılarına çevirir.</summary>
    private MarkupString H(string key)
        => (MarkupString)CapaRx.Replace(L.T(key), m =>
        {
            // Group 1 is the lowercase name after `#`, e.g. `cagri` from `<a href="#cagri">…</a>`.
            var sayfa = m.Groups[1].Value;
            // Bilinmeyen çapa olduğu gibi geçilir.
            if (!EskiCapa.TryGetValue(sayfa, out var yeni)) return m.Value;
            // The match becomes a route link such as `/yardim/icerik`. The original link text is
            // replaced by the target topic's title, which is HTML-encoded because the result is
            // emitted as raw markup.
            return $"<a href=\"/yardim/{yeni}\">{WebUtility.HtmlEncode(L.T("yardim.k." + yeni + ".t"))}</a>";
        });

    /// <summary>Başlığın başındaki numarayı kaldırır.</summary>
    private MarkupString N(string key)
        => (MarkupString)NoRx.Replace(L.T(key), "");

    /// <summary>
    /// Matches only anchors whose href is `#` plus lowercase ASCII letters and whose inner text
    /// contains no `&lt;`; other anchors pass through unchanged.
    /// </summary>
    private static readonly Regex CapaRx = new("<a href=\"#([a-z]+)\">[^<]*</a>", RegexOptions.Compiled);
    /// <summary>
    /// `"2.1 · Sahneler"` becomes `"Sahneler"`, and `"3. Başlık"` becomes `"Başlık"`. At least one
    /// whitespace must follow the number, so `"3.Başlık"` stays unchanged.
    /// </summary>
    private static readonly Regex NoRx = new(@"^\s*\d+(\.\d+)*\s*[·.]?\s+", RegexOptions.Compiled);
    /// <summary>
    /// Maps anchor names found in localized text to topic ids; several map to themselves, and
    /// others are renamed, e.g. `pencereler` to `sahneler`.
    /// </summary>
    private static readonly Dictionary<string, string> EskiCapa = new()
    {
        ["baslangic"] = "tasarim", ["nasil"] = "nasil", ["obs"] = "obs",
        ["pencereler"] = "sahneler", ["mikser"] = "mikser", ["masa"] = "masa",
        ["mac"] = "mac", ["akis"] = "akis", ["nesneler"] = "nesneler",
        ["katman"] = "katman", ["cagri"] = "icerik",
        ["veri"] = "takimlar", ["sorun"] = "sorun", ["lisans"] = "lisans", ["dil"] = "dil",
    };

    /// <summary>
    /// Sequence numbers are fixed literals per call site so the renderer can match frames between
    /// renders. The helper methods use their own local numbering starting at 0.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // `PageTitle` takes its text as a `ChildContent` render fragment rather than a plain
        // attribute.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(t => t.AddContent(2, L.T("yardim.sayfa_basligi"))));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "yd-page");

        // Sol gezinme ağacı
        builder.OpenElement(5, "nav");
        builder.AddAttribute(6, "class", "yd-tree");
        Oge(builder, "div", L.T("nav.yardim"), "yd-tree-head");
        foreach (var g in Gruplar)
        {
            var acik = !Kapali.Contains(g.Id);
            builder.OpenElement(7, "button");
            builder.AddAttribute(8, "type", "button");
            // Yields `"yd-grp open"` or `"yd-grp "`; only the `open` class differs.
            builder.AddAttribute(9, "class", "yd-grp " + (acik ? "open" : ""));
            // The foreach variable is fresh per iteration, so each button's lambda toggles its own
            // group.
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GrupAcKapa(g.Id)));
            builder.AddMarkupContent(11, "<span class=\"yd-chev\">▸</span>");
            builder.AddContent(12, L.T("yardim.g." + g.Id));
            builder.CloseElement();
            // A collapsed group keeps its header button but renders no topic links.
            if (!acik) continue;
            foreach (var k in g.Konular)
            {
                builder.OpenElement(13, "a");
                builder.AddAttribute(14, "href", "/yardim/" + k);
                // Marks the current topic's leaf with `on`.
                builder.AddAttribute(15, "class", "yd-leaf " + (k == Aktif ? "on" : ""));
                builder.AddContent(16, L.T("yardim.k." + k + ".t"));
                builder.CloseElement();
            }
        }
        builder.CloseElement();

        builder.OpenElement(17, "section");
        builder.AddAttribute(18, "class", "yd-main");

        builder.OpenElement(19, "header");
        builder.AddAttribute(20, "class", "yd-head");
        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "yd-crumb");
        builder.AddContent(23, L.T("nav.yardim"));
        builder.AddMarkupContent(24, " › ");
        // The breadcrumb shows the group of the resolved topic, not of the raw `Konu` value.
        builder.AddContent(25, L.T("yardim.g." + GrupOf(Aktif)));
        builder.CloseElement();
        Oge(builder, "h1", L.T("yardim.k." + Aktif + ".t"));
        builder.AddMarkupContent(26, "<span class=\"spacer\"></span>");
        // The previous link appears only when `Aktif` is not the first topic; its tooltip is that
        // topic's title.
        if (Onceki is { } onceki)
        {
            builder.OpenElement(27, "a");
            builder.AddAttribute(28, "class", "yd-nav");
            builder.AddAttribute(29, "href", "/yardim/" + onceki);
            builder.AddAttribute(30, "title", L.T("yardim.k." + onceki + ".t"));
            builder.AddMarkupContent(31, "‹ ");
            builder.AddContent(32, L.T("yardim.onceki"));
            builder.CloseElement();
        }
        if (Sonraki is { } sonraki)
        {
            builder.OpenElement(33, "a");
            builder.AddAttribute(34, "class", "yd-nav");
            builder.AddAttribute(35, "href", "/yardim/" + sonraki);
            builder.AddAttribute(36, "title", L.T("yardim.k." + sonraki + ".t"));
            builder.AddContent(37, L.T("yardim.sonraki"));
            builder.AddMarkupContent(38, " ›");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(39, "div");
        builder.AddAttribute(40, "class", "yd-scroll");
        // Keying the scroll container by topic makes the renderer replace the element rather than
        // patch it when the topic changes; a new element starts scrolled to the top.
        builder.SetKey(Aktif);
        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "yd-konu");
        builder.OpenElement(43, "div");
        builder.AddAttribute(44, "class", "yd-neden");
        Oge(builder, "div", L.T("yardim.neden_baslik"), "yd-neden-h");
        // The "why" text goes through `H`, so its in-text anchors become working topic links.
        Oge(builder, "p", H("yardim.k." + Aktif + ".neden"));
        builder.CloseElement();

        Icerik(builder);

        // Okuyan sonunda "sırada ne var"ı aramadan açar.
        if (Sonraki is { } sn)
        {
            builder.OpenElement(45, "a");
            builder.AddAttribute(46, "class", "yd-next");
            builder.AddAttribute(47, "href", "/yardim/" + sn);
            Oge(builder, "span", L.T("yardim.sonraki"));
            // The raw newline puts a whitespace text node between the label and the bold title.
            builder.AddMarkupContent(48, "\n");
            builder.OpenElement(49, "b");
            builder.AddContent(50, L.T("yardim.k." + sn + ".t"));
            builder.AddMarkupContent(51, " ›");
            builder.CloseElement();
            builder.CloseElement();
        }

        // Closes, in order, the `yd-konu` div, the `yd-scroll` div, the section and the page div;
        // the header was already closed above.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>Etkin konunun içeriği.</summary>
    private void Icerik(RenderTreeBuilder b)
    {
        // Every topic in `Sira` has a case here. A topic added to `Gruplar` without one would show
        // only the header, the "why" box and the next link.
        switch (Aktif)
        {
            // ── Hızlı Başlangıç ──────────────────────────────────────────────
            case "hizli":
                // Headings go through `N` to drop their number. Paragraphs go through `H`, so they
                // are raw HTML with rewritten links; plain `L.T` text is escaped.
                Oge(b, "h3", N("yardim.b1.s1.h"));
                Oge(b, "p", H("yardim.b1.s1.p1"));
                Oge(b, "p", H("yardim.b1.s1.p2"), "hint");
                Oge(b, "h3", L.T("yardim.hizli.sira"));
                // Each step is a link to its topic followed by that topic's one-line summary.
                b.OpenElement(10, "ol");
                b.AddAttribute(11, "class", "yd-adimlar");
                foreach (var k in HizliSira)
                {
                    b.OpenElement(12, "li");
                    b.OpenElement(13, "a");
                    b.AddAttribute(14, "href", "/yardim/" + k);
                    b.AddContent(15, L.T("yardim.k." + k + ".t"));
                    b.CloseElement();
                    Oge(b, "span", L.T("yardim.k." + k + ".ozet"));
                    b.CloseElement();
                }
                b.CloseElement();
                break;

            case "nasil":
                Oge(b, "p", H("yardim.b2.p1"));
                // Plain `L.T` inside `pre` keeps the diagram's spacing and shows its text escaped,
                // not as markup.
                Oge(b, "pre", L.T("yardim.sema.katman"), "layer-diagram");
                Oge(b, "h3", L.T("yardim.b2.s1.h"));
                Liste(b, "ul", "yd-list", "yardim.b2.s1.l1", "yardim.b2.s1.l2");
                Oge(b, "p", H("yardim.b2.s1.p1"), "hint");
                break;

            case "obs":
                b.OpenElement(16, "ol");
                b.AddAttribute(17, "class", "yd-list num");
                // The list is built by hand rather than with `Liste` because item 4 carries a
                // nested sublist.
                Oge(b, "li", H("yardim.b3.l1"));
                Oge(b, "li", H("yardim.b3.l2"));
                Oge(b, "li", H("yardim.b3.l3"));
                b.OpenElement(18, "li");
                // This item's lead text is added as plain text, so no link rewriting happens for
                // it.
                b.AddContent(19, L.T("yardim.b3.l4"));
                Liste(b, "ul", null, "yardim.b3.l4a", "yardim.b3.l4b", "yardim.b3.l4c");
                b.CloseElement();
                Oge(b, "li", H("yardim.b3.l5"));
                Oge(b, "li", H("yardim.b3.l6"));
                b.CloseElement();
                Oge(b, "p", H("yardim.b3.uyari"), "warn");
                Oge(b, "h3", L.T("yardim.b3.s1.h"));
                Oge(b, "p", H("yardim.b3.s1.p1"));
                Liste(b, "ul", "yd-list", "yardim.b3.s1.l1", "yardim.b3.s1.l2", "yardim.b3.s1.l3");
                Oge(b, "p", H("yardim.b3.s1.p2"), "hint");
                break;

            // ── Hazırlık ─────────────────────────────────────────────────────
            case "takimlar":
                // `Shot` returns a render fragment, which is inserted as content at this position.
                b.AddContent(20, Shot("takimlar"));
                // The second tuple value becomes the item's `data-n`, matching the numbered marker
                // and legend entry that `Shot` draws for this screenshot.
                Liste(b, "ul", "yd-list", ("yardim.b1.s3.l1", "1"), ("yardim.b1.s3.l2", "1"), ("yardim.b1.s3.l3", "2"));
                Oge(b, "h3", L.T("yardim.k.takimlar.csv"));
                Oge(b, "p", H("yardim.b12.p1"));
                Liste(b, "ul", "yd-list", "yardim.b12.l1", "yardim.b12.l2", "yardim.b12.l3", "yardim.b12.l4", "yardim.b12.l5");
                Oge(b, "p", H("yardim.b12.p2"), "hint");
                break;

            case "kadro":
                b.AddContent(21, Shot("kadro"));
                Oge(b, "p", H("yardim.b1.s4.p1"));
                // Reuses two `b12` keys from the `takimlar` page, but tags them with marker 3 of
                // this page's screenshot.
                Liste(b, "ul", "yd-list", ("yardim.b12.l2", "3"), ("yardim.b12.l5", "3"));
                break;

            case "sahneler":
                b.AddContent(22, Shot("sahneler"));
                Liste(b, "ul", "yd-list", ("yardim.b1.s5.l1", "2"), ("yardim.b1.s5.l2", "1"), ("yardim.b1.s5.l3", null), ("yardim.b1.s5.l4", null));
                Oge(b, "h3", L.T("yardim.b4.h"));
                Oge(b, "p", H("yardim.b4.p1"));
                Oge(b, "pre", L.T("yardim.sema.kaynak"), "layer-diagram");
                b.OpenElement(23, "ol");
                b.AddAttribute(24, "class", "yd-list num");
                Oge(b, "li", H("yardim.b4.l1"));
                b.OpenElement(25, "li");
                b.AddContent(26, L.T("yardim.b4.l2"));
                Liste(b, "ul", null, "yardim.b4.l2a", "yardim.b4.l2b", "yardim.b4.l2c");
                b.CloseElement();
                Oge(b, "li", H("yardim.b4.l3"));
                Oge(b, "li", H("yardim.b4.l4"));
                b.CloseElement();
                Oge(b, "p", H("yardim.b4.uyari"), "warn");
                Oge(b, "p", H("yardim.b4.ipucu"), "hint");
                Oge(b, "h3", L.T("yardim.b4.s1.h"));
                Liste(b, "ol", "yd-list num", "yardim.b4.s1.l1", "yardim.b4.s1.l2", "yardim.b4.s1.l3", "yardim.b4.s1.l4");
                Oge(b, "p", H("yardim.b4.s1.p1"), "hint");
                break;

            case "mikser":
                b.AddContent(27, Shot("mikser"));
                Oge(b, "p", H("yardim.b5.p1"));
                Oge(b, "p", H("yardim.b5.p2"), "hint");
                // The product names are fixed markup and are not localized.
                b.AddMarkupContent(28, "<h3>OBS</h3>");
                Liste(b, "ol", "yd-list num", "yardim.b5.obs1", "yardim.b5.obs2", "yardim.b5.obs3");
                b.AddMarkupContent(29, "<h3>vMix</h3>");
                Liste(b, "ol", "yd-list num", "yardim.b5.vmix1", "yardim.b5.vmix2", "yardim.b5.vmix3", "yardim.b5.vmix4");
                Oge(b, "p", H("yardim.b5.uyari"), "warn");
                Oge(b, "h3", L.T("yardim.b5.h2"));
                Oge(b, "p", H("yardim.b5.s2.p1"));
                Liste(b, "ul", "yd-list", "yardim.b5.s2.l1", "yardim.b5.s2.l2", "yardim.b5.s2.l3");
                Oge(b, "p", H("yardim.b5.s2.p2"), "hint");
                break;

            case "tasarim":
                b.AddContent(30, Shot("tasarim"));
                Oge(b, "p", H("yardim.b1.s6.p1"));
                Oge(b, "p", H("yardim.b1.s6.p2"), "hint");
                break;

            case "tema":
                b.AddContent(31, Shot("tema"));
                Oge(b, "p", H("yardim.k.tema.p1"));
                Liste(b, "ul", "yd-list", ("yardim.k.tema.l1", "1"), ("yardim.k.tema.l2", "2"), ("yardim.k.tema.l3", "3"));
                // The hint paragraph carries `data-n` 4, tying it to marker 4.
                Oge(b, "p", H("yardim.k.tema.p2"), "hint", "4");
                break;

            case "katman":
                b.AddContent(32, Shot("katman"));
                Oge(b, "p", H("yardim.b10.p1"));
                Liste(b, "ul", "yd-list", ("yardim.b10.l1", "2"), ("yardim.b10.l2", "3"), ("yardim.b10.l3", "4"), ("yardim.b10.l4", null));
                break;

            case "akis":
                Oge(b, "p", H("yardim.b8.p1"));
                Oge(b, "h3", L.T("yardim.k.akis.hazirla"));
                b.AddContent(33, Shot("akis"));
                Oge(b, "p", H("yardim.b8.p2"));
                Oge(b, "h3", L.T("yardim.k.akis.oynat"));
                // The topic has two screenshots, each followed by its own explanation.
                b.AddContent(34, Shot("akis-yayin"));
                Oge(b, "p", H("yardim.b8.p3"));
                Liste(b, "ul", "yd-list", "yardim.b8.l1", "yardim.b8.l2", "yardim.b8.l3");
                Oge(b, "p", H("yardim.b8.p4"), "hint");
                break;

            // ── Envanter ────────────────────────────────────────────────────
            case "icerik":
                b.AddContent(35, Shot("icerik"));
                Oge(b, "p", H("yardim.b11.p1"));
                Liste(b, "ul", "yd-list",
                    ("yardim.b11.l1", "1"), ("yardim.b11.l2", null), ("yardim.b11.l3", null), ("yardim.b11.l4", null),
                    ("yardim.b11.l5", "3"), ("yardim.b11.l6", null), ("yardim.b11.l7", null));
                break;

            // ── Yayın ────────────────────────────────────────────────────────
            case "masa":
                b.AddContent(36, Shot("masa"));
                Liste(b, "ul", "yd-list", ("yardim.b1.s7.l1", "1"), ("yardim.b1.s7.l2", "2"), ("yardim.b1.s7.l5", "8"));
                Oge(b, "h3", L.T("yardim.b6.s1.h"));
                Oge(b, "p", H("yardim.b6.s1.p1"), n: "1");
                Liste(b, "ul", "yd-list", "yardim.b6.s1.l1", "yardim.b6.s1.l2", "yardim.b6.s1.l3", "yardim.b6.s1.l4", "yardim.b6.s1.l5");
                Oge(b, "p", H("yardim.b6.s1.p2"));
                Oge(b, "p", H("yardim.b6.s1.p3"), "hint");
                Oge(b, "h3", N("yardim.b6.s2.h"));
                Oge(b, "p", H("yardim.b6.s2.p1"), n: "6");
                Liste(b, "ul", "yd-list", ("yardim.b6.s2.l1", null), ("yardim.b6.s2.l2", null), ("yardim.b6.s2.l3", "7"));
                Oge(b, "p", H("yardim.b6.s2.p2"));
                Oge(b, "p", H("yardim.b6.s2.p3"), n: "4");
                Oge(b, "p", H("yardim.b6.s2.p4"));
                Oge(b, "h3", L.T("yardim.b6.kbd.h"));
                // Shown as plain text, so any markup in this string is escaped.
                Oge(b, "p", L.T("yardim.b6.kbd.giris"), "hint");
                b.OpenElement(37, "table");
                b.AddAttribute(38, "class", "yd-kbd");
                b.OpenElement(39, "thead");
                b.OpenElement(40, "tr");
                b.AddMarkupContent(41, "<th></th>");
                Oge(b, "th", L.T("yardim.b6.kbd.baglam"));
                Oge(b, "th", L.T("yardim.b6.kbd.eylem"));
                b.CloseElement();
                b.CloseElement();
                b.OpenElement(42, "tbody");
                // The first argument is raw key-cap markup; the second builds keys such as
                // `yardim.b6.kbd.e.baglam`.
                KisayolSatiri(b, "<kbd>E</kbd>", "e");
                KisayolSatiri(b, "<kbd>K</kbd>", "k");
                KisayolSatiri(b, "<kbd>S</kbd>", "s");
                KisayolSatiri(b, "<kbd>1</kbd>–<kbd>6</kbd>", "rakam");
                KisayolSatiri(b, "<kbd>Enter</kbd>", "enter");
                b.CloseElement();
                b.CloseElement();
                Oge(b, "p", L.T("yardim.b6.kbd.not"), "hint");
                break;

            case "mac":
                b.AddContent(43, Shot("mac"));
                Oge(b, "p", H("yardim.b7.p1"));
                Liste(b, "ul", "yd-list",
                    ("yardim.b7.l1", "3"), ("yardim.b7.l2", "3"), ("yardim.b7.l3", "3"),
                    ("yardim.b7.l4", null), ("yardim.b7.l5", "2"), ("yardim.b7.l6", "4"));
                Oge(b, "p", H("yardim.b7.p2"));
                Oge(b, "p", H("yardim.b7.p3"));
                Oge(b, "p", H("yardim.b7.p4"), "hint");
                break;

            case "nesneler":
                b.AddContent(44, Shot("cikis"));
                Oge(b, "p", H("yardim.b1.s8.p1"), "hint");
                Oge(b, "p", H("yardim.b9.p1"));
                // Produces keys `yardim.b9.l1` through `yardim.b9.l17`. As a `string[]`, it binds
                // to the overload without marker numbers.
                Liste(b, "ul", "yd-list", Enumerable.Range(1, 17).Select(i => $"yardim.b9.l{i}").ToArray());
                Oge(b, "pre", L.T("yardim.sema.haber"), "layer-diagram");
                Oge(b, "h3", L.T("yardim.b9.s1.h"));
                Liste(b, "ul", "yd-list", "yardim.b9.s1.l1", "yardim.b9.s1.l2", "yardim.b9.s1.l3");
                break;

            // ── Yedek ────────────────────────────────────────────────────────
            case "yedek":
                b.AddContent(45, Shot("yedek"));
                Oge(b, "p", H("yardim.b1.s9.p1"));
                break;

            // ── Sistem ───────────────────────────────────────────────────────
            case "lisans":
                b.AddContent(46, Shot("lisans"));
                Oge(b, "p", H("yardim.b14.p1"));
                Liste(b, "ul", "yd-list",
                    ("yardim.b14.l1", "1"), ("yardim.b14.l2", "2"), ("yardim.b14.l3", "3"),
                    ("yardim.b14.l4", null), ("yardim.b14.l5", null));
                Oge(b, "p", H("yardim.b14.p2"), "hint");
                break;

            case "dil":
                Oge(b, "p", H("yardim.k.dil.p1"));
                Oge(b, "p", H("yardim.k.dil.p2"), "hint");
                break;

            case "sorun":
                // Keys `yardim.b13.l1` through `yardim.b13.l8`.
                Liste(b, "ul", "yd-list", Enumerable.Range(1, 8).Select(i => $"yardim.b13.l{i}").ToArray());
                break;
        }
    }

    /// Metin içerikli tek öğe; <see cref="MarkupString"/> ham HTML olarak yazılır.
    private static void Oge(RenderTreeBuilder b, string tag, object? icerik, string? cls = null, string? n = null)
    {
        // Optional `class` and `data-n` attributes are emitted only when given, so null leaves
        // them off entirely.
        b.OpenElement(0, tag);
        if (cls is not null) b.AddAttribute(1, "class", cls);
        if (n is not null) b.AddAttribute(2, "data-n", n);
        // The type test selects the `MarkupString` overload. Passed as `object`, the markup would
        // go through `ToString` and be rendered as escaped text.
        if (icerik is MarkupString m) b.AddContent(3, m);
        else b.AddContent(3, icerik);
        b.CloseElement();
    }

    /// Her satırı <c>H</c> ile çevrilen bir liste.
    private void Liste(RenderTreeBuilder b, string tag, string? cls, params string[] anahtarlar)
        => Liste(b, tag, cls, anahtarlar.Select(k => (k, (string?)null)).ToArray());

    /// <summary>
    /// Each row goes through `H`, so list items are raw HTML with rewritten links. A null `N` adds
    /// no `data-n`.
    /// </summary>
    private void Liste(RenderTreeBuilder b, string tag, string? cls, params (string Anahtar, string? N)[] satirlar)
    {
        b.OpenElement(0, tag);
        if (cls is not null) b.AddAttribute(1, "class", cls);
        foreach (var (anahtar, n) in satirlar)
            Oge(b, "li", H(anahtar), n: n);
        b.CloseElement();
    }

    private void KisayolSatiri(RenderTreeBuilder b, string tus, string anahtar)
    {
        b.OpenElement(0, "tr");
        // `tus` is inserted unescaped, so callers pass ready `<kbd>` markup.
        b.AddMarkupContent(1, "<td>" + tus + "</td>");
        Oge(b, "td", L.T("yardim.b6.kbd." + anahtar + ".baglam"));
        Oge(b, "td", L.T("yardim.b6.kbd." + anahtar + ".eylem"));
        b.CloseElement();
    }

    /// <summary>docs/shots.json – görüntü → numaralı imler.</summary>
    private Dictionary<string, Isaret[]> Isaretler
    {
        // The first access reads and parses the file, and later accesses return the cached
        // dictionary. The cache is static, so it is shared by all instances and not reloaded while
        // the process runs.
        get
        {
            if (_isaretler is not null) return _isaretler;
            lock (_kilit)
            {
                try
                {
                    // A missing file throws from `CreateReadStream` and lands in the catch below.
                    var fi = Env.WebRootFileProvider.GetFileInfo("docs/shots.json");
                    using var s = fi.CreateReadStream();
                    // A JSON `null` document also yields an empty dictionary.
                    _isaretler = JsonSerializer.Deserialize<Dictionary<string, Isaret[]>>(s)
                                 ?? new();
                }
                catch { _isaretler = new(); }
                // After any failure the dictionary is empty, so screenshots render without markers
                // or legend.
                return _isaretler;
            }
        }
    }
    /// <summary>
    /// Shared across all component instances; guarded by `_kilit` while it is being loaded.
    /// </summary>
    private static Dictionary<string, Isaret[]>? _isaretler;
    private static readonly object _kilit = new();

    /// Bir <c>shots.json</c> öğesi.
    private record Isaret(int n, double x, double y, double w, double h);

    /// Masaüstü ekran görüntüsünü çerçeve ve, ölçülmüşse, numaralı imlerle çizer.
    private RenderFragment Shot(string id) => b =>
    {
        // A screenshot id absent from the file gets no markers and no legend.
        var imler = Isaretler.TryGetValue(id, out var d) ? d : [];
        // Legend entries are the distinct marker numbers, sorted. Markers numbered 2, 1 and 2 draw
        // three boxes but only two legend items, 1 and 2.
        var grup = imler.Select(x => x.n).Distinct().OrderBy(n => n).ToArray();
        b.OpenElement(0, "figure");
        b.AddAttribute(1, "class", "yd-shot");
        b.OpenElement(2, "div");
        b.AddAttribute(3, "class", "yd-shot-img");
        b.OpenElement(4, "img");
        // The image path is derived from the id; the alt text is the current topic's title.
        b.AddAttribute(5, "src", "/docs/" + id + ".png?v=3");
        b.AddAttribute(6, "alt", L.T("yardim.k." + Aktif + ".t"));
        b.AddAttribute(7, "loading", "lazy");
        b.CloseElement();
        foreach (var it in imler)
        {
            b.OpenElement(8, "span");
            b.AddAttribute(9, "class", "yd-mark");
            // `data-n` is how markers line up with the `data-n` on legend entries and list items.
            b.AddAttribute(10, "data-n", it.n);
            // Positions and sizes are percentages of the image box; e.g. `x` = 12.5 gives
            // `left:12.5%`.
            b.AddAttribute(11, "style", "left:" + P(it.x) + ";top:" + P(it.y) + ";width:" + P(it.w) + ";height:" + P(it.h));
            b.OpenElement(12, "i");
            b.AddContent(13, it.n);
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();
        // The figcaption is omitted when there are no markers.
        if (grup.Length > 0)
        {
            b.OpenElement(14, "figcaption");
            b.OpenElement(15, "ol");
            b.AddAttribute(16, "class", "yd-legend");
            foreach (var n in grup)
            {
                b.OpenElement(17, "li");
                b.AddAttribute(18, "data-n", n);
                // Legend text keys take the form `yardim.lg.{id}.{n}`, for example
                // `yardim.lg.masa.1`.
                b.AddContent(19, L.T($"yardim.lg.{id}.{n}"));
                b.CloseElement();
            }
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();
    };

    /// <summary>
    /// The invariant culture keeps a `.` decimal separator in CSS even when the current culture
    /// uses a comma; `0.##` keeps at most two decimals, e.g. 40 gives `40%`.
    /// </summary>
    private static string P(double v) => v.ToString("0.##", CultureInfo.InvariantCulture) + "%";

    /// <summary>
    /// Subscribing here pairs with the unsubscribe in `Dispose`.
    /// </summary>
    protected override void OnInitialized()
        => L.CultureChanged += DilDegisti;

    /// <summary>
    /// `InvokeAsync` queues the re-render on the component's dispatcher, since the event may be
    /// raised from outside the render context.
    /// </summary>
    private void DilDegisti() => InvokeAsync(StateHasChanged);

    /// <summary>
    /// Unsubscribing stops the localization service from holding this instance and calling it after
    /// disposal.
    /// </summary>
    public void Dispose()
        => L.CultureChanged -= DilDegisti;
}

/*
 * Builds the shared top bar of the management console as inline CSS strings and raw HTML
 * fragments, so every tab renders an identical header without a stylesheet. The constants hold
 * style declarations, and the small methods pick colours from a flag (active tab, connected
 * output, OBS or mixer). NavHtml and BrandHtml return finished markup that callers place inside an
 * element styled with Bar, NavWrap and the other constants.
 */
namespace JalvaVik.Web;

/// <summary>
/// Yönetim konsolunun ortak kabuğu — masaüstünde OBS chat dock'una konabil-
/// sin diye her sekmeye (Yayın, Hazırlık, Yedek, Tema, Takımlar) aynı üst
/// bar basılır. Marka → CueFinch monogramı + "CueFinch".
/// </summary>
public static class ConsoleChrome
{
    /// <summary>
    /// Font is interpolated into Bar below; because both are const strings, Bar stays a
    /// compile-time constant.
    /// </summary>
    private const string Font = "'Saira',system-ui,-apple-system,'Segoe UI',Arial,sans-serif";
    private const string Mono = "'JetBrains Mono',ui-monospace,Consolas,monospace";

    /// <summary>
    /// Accent is also the background of the active tab in NavStyle, so changing it recolours both.
    /// </summary>
    public const string Accent = "#2f6df6";
    public const string Bar =
        $"flex:none;display:flex;align-items:center;gap:12px;row-gap:6px;flex-wrap:wrap;padding:9px 18px;background:#0c0f16;" +
        $"border-bottom:1px solid #1a2030;color:#e9ecf5;font-family:{Font};font-size:14px";
    public const string BrandWrap = "display:flex;align-items:center;gap:7px";
    /// <summary>CueFinch monogramı — arc + ok + nokta.</summary>
    public const string BrandMarkSvg =
        "<svg viewBox=\"11 13 82 74\" width=\"24\" height=\"22\" aria-hidden=\"true\" " +
        "style=\"flex:none;display:block;overflow:visible\">" +
        "<path d=\"M72.27,67.63A30,30 0 1,1 72.27,32.37\" fill=\"none\" stroke=\"#52DB9C\" stroke-width=\"13\" stroke-linecap=\"round\"/>" +
        $"<polygon points=\"67,44.5 67,55.5 90,50\" fill=\"#52DB9C\" stroke=\"#52DB9C\" stroke-width=\"3.5\" stroke-linejoin=\"round\"/>" +
        $"<circle cx=\"55\" cy=\"39\" r=\"4.8\" fill=\"#52DB9C\"/>" +
        "</svg>";
    public const string BrandName =
        "font-family:'Albert Sans','Saira',system-ui,-apple-system,'Segoe UI',Arial,sans-serif;font-size:19px;font-weight:700;letter-spacing:-.03em;color:#F3F5F8;" +
        "text-decoration:none;white-space:nowrap;line-height:1";
    public const string NavWrap = "display:flex;align-items:center;gap:2px;font-size:12.5px;font-weight:600;flex-wrap:wrap;min-width:0";
    public const string NavSpacer = "flex:1";
    /// <summary>
    /// Pill has no border or colours; each pill method appends its own after a ";" separator.
    /// </summary>
    private const string Pill = "font-size:11px;font-weight:700;padding:6px 12px;border-radius:99px;white-space:nowrap";
    /// <summary>Saat hapı — mono rakam.</summary>
    public const string ClockPill =
        "font-family:'JetBrains Mono',ui-monospace,Consolas,monospace;font-size:10.5px;font-weight:700;color:#8e97ac;background:#131722;" +
        "border:1px solid #222a3c;padding:6px 10px;border-radius:99px;font-variant-numeric:tabular-nums";

    public static string NavStyle(bool active) =>
        "padding:6px 11px;border-radius:8px;font-weight:600;font-size:12.5px;cursor:pointer;text-decoration:none;white-space:nowrap;" +
        $"color:{(active ? "#fff" : "#98a2b8")};background:{(active ? Accent : "transparent")}";

    /// <summary>
    /// Disconnected output shows red, while a disconnected OBS pill (and the mixer pill built from
    /// it) stays neutral grey; connected states share the same green.
    /// </summary>
    public static string OutputPill(bool connected) => connected
        ? Pill + ";border:1px solid rgba(47,208,106,.5);background:rgba(47,208,106,.1);color:#6ce8a0"
        : Pill + ";border:1px solid rgba(239,45,67,.5);background:rgba(239,45,67,.1);color:#ff7585";

    public static string ObsPill(bool connected) => connected
        ? Pill + ";border:1px solid rgba(47,208,106,.5);background:rgba(47,208,106,.1);color:#6ce8a0"
        : Pill + ";border:1px solid #222a3c;background:#131722;color:#8e97ac";

    /// <summary>Mikser hapı — OBS hapının görünümü, tıklanabilir.</summary>
    public static string MixerPill(bool connected) => ObsPill(connected) + ";cursor:pointer;user-select:none";

    /// <summary>Ortak üst bar sekme bağlantıları (Yayın, Hazırlık, Takımlar, Tema, Yedek, Yardım).
    /// <paramref name="active"/> Yardım/Lisans aktifse Yardım ▾ ailesi seçili sayılır. <paramref name="L"/>
    /// verilirse her sekmenin etiketi `nav.<sekme>` anahtarıyla çözülür; eksikse Türkçe etiket kullanılır.
    /// Etiketler HTML-encode edilir.</summary>
    public static string NavHtml(string active, Services.ILocalization? L = null)
    {
        // The label is looked up as "nav." plus the key (e.g. "nav.tema"); a null localizer or a
        // null lookup result falls back to the Turkish label, and the result is always
        // HTML-encoded.
        string Etiket(string key, string label) => System.Net.WebUtility.HtmlEncode(L?.TOr("nav." + key, label) ?? label);
        (string Href, string Label, string Key)[] items =
        {
            ("/yayin", "Yayın", "yayin"),
            ("/hazirlik", "Hazırlık", "hazirlik"),
            ("/takimlar", "Takımlar", "takimlar"),
            ("/tema", "Tema", "tema"),
            ("/yedek", "Yedek", "yedek"),
        };
        var sb = new System.Text.StringBuilder();
        // A tab is highlighted only when its key equals active exactly (case-sensitive); with
        // active "tema" the Tema link gets the Accent background, and "yardim" or "lisans"
        // highlights none of these five.
        foreach (var it in items)
            sb.Append($"<a href=\"{it.Href}\" style=\"{NavStyle(it.Key == active)}\">{Etiket(it.Key, it.Label)}</a>");
        // Yardım — ▾ hap, hover balonu (Yardım + Lisans).
        bool yardimFamily = active == "yardim" || active == "lisans";
        // The /yardim trigger is highlighted for both "yardim" and "lisans", while each menu entry
        // gets class "on" only for its own exact key.
        sb.Append("<span class=\"pg-navdd\">")
            .Append($"<a href=\"/yardim\" style=\"{NavStyle(yardimFamily)}\">{Etiket("yardim", "Yardım")} <span style=\"font-size:9px;opacity:.7\">▾</span></a>")
            .Append("<span class=\"pg-navdd-menu\">")
            .Append($"<a href=\"/yardim\" class=\"{(active == "yardim" ? "on" : "")}\">{Etiket("yardim", "Yardım")}</a>")
            .Append($"<a href=\"/lisans\" class=\"{(active == "lisans" ? "on" : "")}\">{Etiket("lisans", "Lisans")}</a>")
            .Append("</span></span>");
        // Returns only the anchors and dropdown span, without a wrapping element.
        return sb.ToString();
    }

    /// <summary>CueFinch markası — monogram + "CueFinch".</summary>
    public static string BrandHtml(string href = "/yayin") =>
        $"<a href=\"{href}\" style=\"{BrandWrap};text-decoration:none\" title=\"CueFinch\">" +
        BrandMarkSvg +
        $"<span style=\"{BrandName}\">CueFinch</span></a>";
}

/*
 * Turns domain entities and scene configuration into the anonymous objects and records that are
 * broadcast to clients, replacing blank or invalid inputs with defaults along the way. Every
 * method is a static mapping with no shared state, so the methods can be called in any order.
 * Theme uses Hex to validate colors and Shade to derive darker or lighter variants. Templates asks
 * the template service for each supported kind and includes only the kinds that load.
 */
using JalvaVik.Domain;
using JalvaVik.Infrastructure.Services;
using JalvaVik.Web.Services;
using System.Globalization;

namespace JalvaVik.Web.Hubs;

/// <summary>
/// Entity nesneleri → yayın (broadcast) şekilleri. JSON camelCase:
/// { id, name, x, y, width, height, frameColor, nameBarColor, nameColor, showName, showFrame }.
/// </summary>
public static class SceneMapper
{
    /// <summary>
    /// Windows that are not visible are dropped and the rest are sorted by Order. Each window is
    /// cast to object so that the anonymous shapes fit into an object array. An empty input gives
    /// an empty array.
    /// </summary>
    public static object[] Windows(IEnumerable<LayoutWindow> windows) =>
        windows.Where(w => w.Visible).OrderBy(w => w.Order)
               .Select(w => (object)new { w.Id, w.Name, w.X, w.Y, w.Width, w.Height,
                   w.FrameColor, w.NameBarColor, w.NameColor, w.ShowName, w.ShowFrame })
               .ToArray();

    /// <summary>Animli katman kompozisyonu;
    /// z-sırası (önden arkaya) + her nesnenin canlı animasyonu.</summary>
    public static object Layers(SceneConfig cfg) =>
        new
        {
            layerOrder = SceneLayerCatalog.Normalize(cfg.LayerOrder),
            anims = SceneLayerCatalog.ParseAnims(cfg.ObjectAnims),
        };

    /// <summary>
    /// Ticker settings are passed through exactly as they are stored, with no defaults applied.
    /// </summary>
    public static object Ticker(SceneConfig cfg) =>
        new { text = cfg.TickerText, speed = cfg.TickerSpeed, active = cfg.TickerActive, upper = cfg.TickerUpper };

    public static object Kulak(SceneConfig cfg) =>
        new { active = cfg.KulakActive, text = cfg.KulakText, corner = cfg.KulakCorner, style = cfg.KulakStyle };

    /// <summary>
    /// Any style other than "normal" or "sade" gets the "SON DAKİKA" label, and so do unknown
    /// values.
    /// </summary>
    public static object Bant(string title, string subtitle, string style, string layout = "left",
        string? image = null) =>
        new
        {
            title, subtitle, style, layout, image,
            // Bant üstündeki rozet metni — Klasik "SON DURUM", Sade hiç.
            label = style switch { "normal" => "SON DURUM", "sade" => "", _ => "SON DAKİKA" },
        };

    /// <summary>
    /// Manuel çağrı objesi (kalıcı Bant yerine); renk şeması style'dan,
    /// boşsa "bilgi".
    /// </summary>
    public static CagriPayload Cagri(string icon, string title, string subtitle, string style, int durationMs) =>
        new(icon, title, subtitle, string.IsNullOrWhiteSpace(style) ? "bilgi" : style, durationMs);

    // Tam ekran reklam / bant.
    public static ReklamPayload Reklam(string layout, string label, string title, string subtitle, string logo,
        long untilMs, IReadOnlyList<ReklamItem>? items = null, int rotateMs = 0) =>
        new(layout == "bant" ? "bant" : "tam", label, title, subtitle, logo, untilMs,
            items ?? Array.Empty<ReklamItem>(), rotateMs);

    /// <summary>
    /// Positional record parameters become properties with the same lowercase names, so the payload
    /// shape matches the parameter list.
    /// </summary>
    public sealed record CagriPayload(string icon, string title, string subtitle, string style, int durationMs);

    public sealed record ReklamItem(string gorsel, string ad, string metin);

    /// <summary>
    /// When a ReklamPayload is built through Reklam, layout is always either "bant" or "tam", and
    /// items is never null.
    /// </summary>
    public sealed record ReklamPayload(string layout, string label, string title, string subtitle, string logo,
        long untilMs, IReadOnlyList<ReklamItem> items, int rotateMs);

    // Alıntı / Sıradaki — manuel çağrı objesi. Style/ikon yok.
    public sealed record AlintiPayload(string author, string text);
    public sealed record SiradakiPayload(string text);
    public static AlintiPayload Alinti(string author, string text) => new(author, text);
    public static SiradakiPayload Siradaki(string text) => new(text);

    // İsimlik
    public sealed record IsimlikPayload(string name, string title, string variant = "blok");
    /// <summary>
    /// The record's default only applies when the argument is omitted; this method also replaces
    /// blank values, so " " becomes "blok".
    /// </summary>
    public static IsimlikPayload Isimlik(string name, string title, string variant = "blok") =>
        new(name, title, string.IsNullOrWhiteSpace(variant) ? "blok" : variant);

    // Saat — Köşe
    public static object Clock(SceneConfig cfg) =>
        new
        {
            active = cfg.ClockActive,
            corner = cfg.ClockCorner,
            showDate = cfg.ClockShowDate,
            showSeconds = cfg.ClockShowSeconds,
        };

    // Geri sayım
    public sealed record GeriSayimPayload(string title, long targetMs, string doneText);
    /// <summary>
    /// A null or whitespace doneText is replaced with "BAŞLIYOR!", and the target time is passed
    /// through unchanged.
    /// </summary>
    public static GeriSayimPayload GeriSayim(string title, long targetMs, string doneText) =>
        new(title, targetMs, string.IsNullOrWhiteSpace(doneText) ? "BAŞLIYOR!" : doneText);

    // Anket / Oyla
    public sealed record AnketOpt(string text, int votes);
    public sealed record AnketPayload(string question, AnketOpt[] options);
    /// <summary>
    /// The tuples are copied into an AnketOpt array in their original order, with vote counts left
    /// unchanged.
    /// </summary>
    public static AnketPayload Anket(string question, IEnumerable<(string text, int votes)> options) =>
        new(question, options.Select(o => new AnketOpt(o.text, o.votes)).ToArray());

    // İçerik-1 — içerik bölgesi + görsel, kaydırma ve yakınlaştırma.
    public static object ContentRegion(SceneConfig cfg) =>
        new { x = cfg.ContentX, y = cfg.ContentY, w = cfg.ContentW, h = cfg.ContentH };
    public sealed record ContentPayload(string id, string? image, int offsetX, int offsetY, double zoom);
    /// <summary>
    /// The id is always "content-1"; image, offsets and zoom are passed through without checks.
    /// </summary>
    public static ContentPayload Content(string? image, int offsetX, int offsetY, double zoom) =>
        new("content-1", image, offsetX, offsetY, zoom);

    /// <summary>Özel şablon gövdeleri; yerel sunum buna göre önbelleğini tazeler.</summary>
    public static object Templates(TemplateService tpl)
    {
        // The dictionary is keyed by template kind.
        var t = new Dictionary<string, object>();
        foreach (var kind in TemplateService.SupportedKinds)
        {
            var b = tpl.Load(kind);
            // Kinds for which Load returns null are left out, so if none load, the result is an
            // empty dictionary.
            if (b is not null) t[kind] = new { html = b.Value.Html, css = b.Value.Css };
        }
        return t;
    }

    /// <summary>
    /// The result is null only when color, image and animation are all empty. The image is checked
    /// with IsNullOrEmpty, so a whitespace-only path counts as present and is sent unchanged, while
    /// blank color and animation values are sent as null.
    /// </summary>
    public static object Background(Scene s) =>
        // Arka Plan Nesnesi: renk ve/veya görsel, ikisi birlikte;
        // + animasyonlu arka plan.
        (string.IsNullOrWhiteSpace(s.BackgroundColor) && string.IsNullOrEmpty(s.BackgroundImagePath)
         && string.IsNullOrWhiteSpace(s.BackgroundAnimation))
            ? null
            : new
            {
                color = string.IsNullOrWhiteSpace(s.BackgroundColor) ? null : s.BackgroundColor,
                image = s.BackgroundImagePath,
                animation = string.IsNullOrWhiteSpace(s.BackgroundAnimation) ? null : s.BackgroundAnimation,
            };

    /// <summary>Tema yayını: renkler + yazı ailesi + animasyon stili.
    /// Geçersiz renkler varsayılana düşer; accent2/panel2/panel3 ana renklerden türetilir.
    /// </summary>
    public static object Theme(SceneConfig cfg)
    {
        // When accent equals the default (ignoring case), accent2 uses the fixed "#b41212".
        // Otherwise it is shaded by 0.78, so "#808080" becomes 128×0.78=99.84, which rounds to
        // 100, giving "#646464".
        var accent = Hex(cfg.ThemeAccent, "#e11d1d");
        // panel3 lightens the panel by 1.75, so "#404040" becomes 64×1.75=112, giving "#707070".
        // The default panel uses its fixed companion colors instead.
        var panel = Hex(cfg.ThemePanel, "#0e1726");
        return new
        {
            accent,
            accent2 = string.Equals(accent, "#e11d1d", StringComparison.OrdinalIgnoreCase)
                      ? "#b41212" : Shade(accent, 0.78),
            panel,
            panel2 = string.Equals(panel, "#0e1726", StringComparison.OrdinalIgnoreCase)
                     ? "#0b1220" : Shade(panel, 0.78),
            panel3 = string.Equals(panel, "#0e1726", StringComparison.OrdinalIgnoreCase)
                     ? "#1b2740" : Shade(panel, 1.75),
            text = Hex(cfg.ThemeText, "#ffffff"),
            muted = Hex(cfg.ThemeMuted, "#9fb3cc"),
            font = FontStack(cfg.ThemeFont),
            anim = string.IsNullOrEmpty(cfg.AnimStyle) ? "kayarak" : cfg.AnimStyle,
        };
    }

    /// <summary>
    /// Only a '#' followed by exactly six hex digits in either case is accepted, and it is returned
    /// with its case unchanged. Values such as "#fff", "red" or null fall back.
    /// </summary>
    private static string Hex(string? value, string fallback) =>
        value is { Length: 7 } && value[0] == '#' && value.Skip(1).All(Uri.IsHexDigit) ? value : fallback;

    /// <summary>
    /// A null or unknown key gets the Inter-based stack.
    /// </summary>
    public static string FontStack(string? key) =>
        key switch
        {
            "barlow" => "'Barlow Condensed', 'Arial Narrow', Arial, sans-serif",
            "system" => "system-ui, 'Segoe UI', Arial, sans-serif",
            "mono" => "'JetBrains Mono', ui-monospace, Consolas, monospace",
            _ => "'Inter', system-ui, -apple-system, 'Segoe UI', Arial, sans-serif",
        };

    /// <summary>Hex rengi f ile koyulaştırır/açar — panel katmanlarını (panel2/panel3) üretir.</summary>
    private static string Shade(string hex, double f)
    {
        // A value without the seven-character '#' form is returned unchanged.
        if (hex is not { Length: 7 } || hex[0] != '#') return hex;
        // Each channel is scaled, rounded with Math.Round's default to-even mode, and clamped to
        // 0–255. Factors above 1 can therefore saturate: 200×1.75=350 becomes 255.
        static int C(int x, double k) => Math.Clamp((int)Math.Round(x * k), 0, 255);
        // If the six digits after '#' fail to parse as hex, the input is returned unchanged.
        if (!int.TryParse(hex.AsSpan(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var rgb)) return hex;
        // Shifts bind tighter than &, so each term extracts one channel (R, G, then B). The result
        // is written as lowercase two-digit hex.
        return $"#{C(rgb >> 16 & 0xff, f):x2}{C(rgb >> 8 & 0xff, f):x2}{C(rgb & 0xff, f):x2}";
    }
}

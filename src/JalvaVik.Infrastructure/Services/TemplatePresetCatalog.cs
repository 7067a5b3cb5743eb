/*
 * A static lookup from a preset id to a graphic kind to an (Html, Css) pair, each Css being the
 * shared Css block followed by rules for that kind. The markup marks its slots with data-pg
 * attributes: text in data-pg, image sources in data-pg-src, repeated rows in data-pg-list, bar
 * widths in data-pg-width. All is the list shown to users, while Has, Get and KindsOf read only
 * Files, so the two must use the same ids. The shared block hides each child of .pg-tpl, shifted
 * 30px down, until the class "in" is added, which fades and slides it into place.
 */
namespace JalvaVik.Infrastructure.Services;

/// <summary>
/// Hazır tasarımlar: her biri bazı grafik türleri için data-pg kurallarıyla yazılmış
/// template.html + template.css verir (TemplateService.InstallPreset bunları kurar).
/// </summary>
public static class TemplatePresetCatalog
{
    /// <summary>
    /// Outer key is the preset id, inner key the graphic kind. Css is a const, so using it before
    /// its declaration works; a static readonly field would still be null here and drop the shared
    /// rules. The rules hide empty number and minute spans and images without src, so missing data
    /// leaves no gaps. Where the block has data-pg-vars="color", the accent falls back to red when
    /// --pg-color is unset. The Anket bar value is a bare number: ::after appends the "%".
    /// </summary>
    private static readonly Dictionary<string, Dictionary<string, (string Html, string Css)>> Files = new()
    {
        ["haber"] = new()
        {
            ["SporOlay"] = ("""
                <div class="hb-olay" data-pg-vars="color">
                    <div class="hb-olay-ikon" data-pg="icon"></div>
                    <div class="hb-olay-govde">
                        <div class="hb-olay-etiket" data-pg="label"></div>
                        <div class="hb-olay-ad"><span class="no" data-pg="number"></span> <span data-pg="player"></span> <span class="dk" data-pg="minute"></span></div>
                    </div>
                </div>
                """, Css + """
                .hb-olay { position: absolute; left: 60px; bottom: 150px; display: flex; background: #0e1726; color: #fff; border-left: 8px solid var(--pg-color, #e11d1d); }
                .hb-olay-ikon { font-size: 40px; padding: 10px 18px; }
                .hb-olay-govde { padding: 10px 26px 10px 0; }
                .hb-olay-etiket { font-size: 16px; font-weight: 800; letter-spacing: 2px; color: #9fb3cc; text-transform: uppercase; }
                .hb-olay-ad { font-size: 30px; font-weight: 800; }
                .hb-olay .no:empty, .hb-olay .dk:empty { display: none; }
                """),
            ["Lineup"] = ("""
                <div class="hb-kadro" data-pg-vars="color">
                    <div class="hb-bas"><img data-pg-src="team.logo"><span data-pg="team.name"></span> <small data-pg="title"></small></div>
                    <ol data-pg-list="players"><li><b data-pg="number"></b> <span data-pg="name"></span> <i data-pg="position"></i></li></ol>
                </div>
                """, Css + """
                .hb-kadro { position: absolute; right: 80px; top: 120px; width: 560px; background: #0e1726; color: #fff; }
                .hb-bas { display: flex; align-items: center; gap: 12px; padding: 14px 20px; background: var(--pg-color, #e11d1d); font-size: 28px; font-weight: 800; }
                .hb-bas img { width: 48px; height: 48px; object-fit: contain; }
                .hb-bas img:not([src]) { display: none; }
                .hb-bas small { font-size: 16px; opacity: .8; }
                .hb-kadro ol { list-style: none; margin: 0; padding: 8px 20px 14px; }
                .hb-kadro li { display: flex; gap: 14px; font-size: 24px; padding: 5px 0; border-bottom: 1px solid rgba(255,255,255,.08); }
                .hb-kadro li b { width: 40px; text-align: right; color: #9fb3cc; }
                .hb-kadro li i { margin-left: auto; color: #9fb3cc; font-style: normal; }
                """),
            ["KadroCift"] = ("""
                <div class="hb-cift">
                    <div class="hb-cift-bas" data-pg="title"></div>
                    <div class="hb-cift-ic">
                        <div class="hb-taraf"><div class="hb-tad"><img data-pg-src="home.logo"><span data-pg="home.name"></span></div>
                            <ol data-pg-list="home.lineup"><li><b data-pg="number"></b> <span data-pg="name"></span></li></ol></div>
                        <div class="hb-taraf"><div class="hb-tad"><img data-pg-src="away.logo"><span data-pg="away.name"></span></div>
                            <ol data-pg-list="away.lineup"><li><b data-pg="number"></b> <span data-pg="name"></span></li></ol></div>
                    </div>
                </div>
                """, Css + """
                .hb-cift { position: absolute; left: 50%; top: 100px; width: 1200px; margin-left: -600px; background: #0e1726; color: #fff; }
                .hb-cift-bas { padding: 12px 24px; background: #e11d1d; font-size: 28px; font-weight: 800; text-transform: uppercase; }
                .hb-cift-ic { display: flex; }
                .hb-taraf { flex: 1; padding: 12px 24px; }
                .hb-tad { display: flex; align-items: center; gap: 10px; font-size: 26px; font-weight: 800; margin-bottom: 8px; }
                .hb-tad img { width: 40px; height: 40px; object-fit: contain; }
                .hb-tad img:not([src]) { display: none; }
                .hb-taraf ol { list-style: none; margin: 0; padding: 0; }
                .hb-taraf li { font-size: 22px; padding: 4px 0; }
                .hb-taraf li b { display: inline-block; width: 40px; color: #9fb3cc; }
                """),
            ["Anket"] = ("""
                <div class="hb-anket">
                    <div class="hb-soru" data-pg="question"></div>
                    <div data-pg-list="options"><div class="hb-sec"><span class="t" data-pg="text"></span><span class="cubuk"><span data-pg-width="percent"></span></span><span class="y" data-pg="percent"></span></div></div>
                </div>
                """, Css + """
                .hb-anket { position: absolute; right: 80px; bottom: 160px; width: 640px; background: #0e1726; color: #fff; padding: 18px 24px; border-top: 6px solid #e11d1d; }
                .hb-soru { font-size: 28px; font-weight: 800; margin-bottom: 12px; }
                .hb-sec { display: flex; align-items: center; gap: 12px; font-size: 22px; padding: 5px 0; }
                .hb-sec .t { width: 200px; }
                .hb-sec .cubuk { flex: 1; height: 14px; background: rgba(255,255,255,.1); }
                .hb-sec .cubuk span { display: block; height: 100%; background: #e11d1d; }
                .hb-sec .y { width: 60px; text-align: right; }
                .hb-sec .y::after { content: "%"; }
                """),
        },
    };

    /// <summary>Her tasarımın ortak giriş animasyonu ve yazı tipi.</summary>
    private const string Css = """
        .pg-tpl > * { font-family: 'Inter', system-ui, sans-serif; opacity: 0; transform: translateY(30px); transition: opacity .4s ease, transform .45s cubic-bezier(.22, 1, .36, 1); }
        .pg-tpl.in > * { opacity: 1; transform: none; }

        """;

    /// <summary>
    /// Each id here must also be a key of Files, or Has reports it missing and Get returns null for
    /// every kind.
    /// </summary>
    public static IReadOnlyList<TemplatePreset> All { get; } =
    [
        new("haber", "Haber", "Sade koyu kutular, kırmızı vurgu: olay, kadro, iki kadro ve anket."),
    ];

    /// <summary>
    /// Checks Files, not All, so it reports whether markup exists for the id.
    /// </summary>
    public static bool Has(string presetId) => Files.ContainsKey(presetId);

    /// <summary>
    /// Null when the preset or kind is unknown. Keys compare case-sensitively: ("haber", "Anket")
    /// gives a pair, while "anket" gives null.
    /// </summary>
    public static (string Html, string Css)? Get(string presetId, string kind) =>
        Files.TryGetValue(presetId, out var kinds) && kinds.TryGetValue(kind, out var f) ? f : null;

    /// <summary>
    /// An unknown preset gives an empty sequence rather than null, so callers can loop without a
    /// check.
    /// </summary>
    public static IEnumerable<string> KindsOf(string presetId) =>
        Files.TryGetValue(presetId, out var kinds) ? kinds.Keys : [];
}

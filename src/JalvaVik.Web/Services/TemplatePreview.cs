/*
 * Builds a standalone HTML page that previews every graphic of one template preset. For each kind,
 * TemplatePresetCatalog supplies the HTML and CSS, and a take with sample data (where one exists)
 * is added. Both go into a single JSON object assigned to window.PG_PREVIEW. The page loads
 * /output.js with defer, so that script runs only after PG_PREVIEW is set.
 */
using System.Text.Json;
using JalvaVik.Infrastructure.Services;

namespace JalvaVik.Web.Services;

/// <summary>
/// Hazır tasarım önizleme sayfası: tasarımın her grafiğini örnek veriyle, çıkış sayfasının
/// çizim kodu (output.js) üzerinden 1920x1080 sahnede gösterir.
/// </summary>
public static class TemplatePreview
{
    /// <summary>
    /// Sample data per kind. Any kind missing here gets null data through GetValueOrDefault. Keys
    /// are matched with the default ordinal comparer, so they must equal the catalog's kind names
    /// exactly.
    /// </summary>
    private static readonly Dictionary<string, object> Samples = new()
    {
        ["SporOlay"] = new { icon = "🚩", label = "KORNER", player = "Dries Mertens", number = "10", colorHome = "#a90432", minute = "55'" },
        ["Lineup"] = new
        {
            title = "İLK 11", team = new { name = "Galatasaray", colorHome = "#a90432" },
            players = new[] { new { number = 1, name = "Muslera", position = "K" }, new { number = 6, name = "Sanchez", position = "D" }, new { number = 9, name = "Icardi", position = "F" } },
        },
        ["KadroCift"] = new
        {
            title = "İLK 11'LER",
            home = new { name = "Galatasaray", c1 = "#a90432", lineup = new[] { new { number = 1, name = "Muslera" }, new { number = 9, name = "Icardi" } } },
            away = new { name = "Fenerbahçe", c1 = "#163962", lineup = new[] { new { number = 40, name = "Livakovic" }, new { number = 9, name = "Dzeko" } } },
        },
        ["Anket"] = new { question = "Maçı kim kazanır?", options = new[] { new { text = "Galatasaray", votes = 42 }, new { text = "Fenerbahçe", votes = 35 }, new { text = "Berabere", votes = 23 } } },
    };

    /// <summary>The page for a known preset, else null.</summary>
    public static string? Page(string presetId)
    {
        // Checked first because Get below is dereferenced with ! for every kind that KindsOf
        // returns.
        if (!TemplatePresetCatalog.Has(presetId)) return null;
        // The kinds are materialized once. ToDictionary below throws if the same kind appears
        // twice.
        var kinds = TemplatePresetCatalog.KindsOf(presetId).ToList();
        // takes is a lazy Select, run only when the object is serialized. Each take's instanceId
        // joins a prefix and its kind, e.g. preview-Anket.
        var preview = new
        {
            templates = kinds.ToDictionary(k => k, k => { var f = TemplatePresetCatalog.Get(presetId, k)!.Value; return new { html = f.Html, css = f.Css }; }),
            takes = kinds.Select(k => new { instanceId = "preview-" + k, kind = k, data = Samples.GetValueOrDefault(k), animateIn = false }),
        };
        // The default encoder escapes < and >, so the JSON cannot close the script element.
        var json = JsonSerializer.Serialize(preview);
        // The raw literal keeps the attribute quotes as they are and drops the shared indentation.
        // {json} is its only interpolation hole.
        return $"""
            <!DOCTYPE html>
            <html><head><meta charset="utf-8"><link rel="stylesheet" href="/fonts/fonts.css"><link rel="stylesheet" href="/output.css">
            <script>window.PG_PREVIEW = {json};</script><script src="/output.js" defer></script></head>
            <body class="monitor"><div id="stage"></div><div id="demo" hidden>DEMO</div></body></html>
            """;
    }
}

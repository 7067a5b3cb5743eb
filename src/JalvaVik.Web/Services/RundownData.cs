using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using JalvaVik.Domain;
using JalvaVik.Infrastructure.Data;

namespace JalvaVik.Web.Services;

/// <summary>
/// Akış grafik öğelerinin ayarları (RundownElement.DataJson): her tür için bir kayıt, JSON okuma/yazma,
/// yeni öğe varsayılanları ve listelerde görünen tek satırlık özet.
/// </summary>
public static class RundownData
{
    public sealed record Kusak(string Title = "", string Subtitle = "", string Style = "breaking", string Layout = "left");
    public sealed record Isimlik(string Name = "", string Title = "", string Variant = "blok");
    public sealed record Ticker(string Text = "");
    public sealed record Kulak(string Text = "", string Style = "live", string Corner = "tr");
    public sealed record Saat(string Corner = "br", bool ShowSeconds = false, bool ShowDate = false);
    public sealed record Anket(string Question = "", string[]? Options = null);
    public sealed record Alinti(string Author = "", string Text = "");
    public sealed record Siradaki(string Text = "");
    public sealed record Cagri(string Icon = "🔔", string Title = "", string Subtitle = "", string Style = "abone", int DurationSec = 8);
    /// <param name="SponsorIds">Comma-separated Sponsor ids, e.g. "1,3".</param>
    public sealed record Reklam(string Layout = "bant", string Label = "MOLA", string Title = "", string Subtitle = "",
        int Minutes = 0, string SponsorIds = "", int RotateSec = 8);
    public sealed record GeriSayim(int Minutes = 5, string Title = "", string DoneText = "BAŞLIYOR!");
    public sealed record Skor(string Status = "");
    public sealed record Kadro(int TeamId = 0);
    /// <param name="Type">"info", "card" or "sub".</param>
    /// <param name="Side">0 home, 1 away.</param>
    /// <param name="Text">For a card "yellow" or "red"; for info the headline.</param>
    public sealed record Olay(string Type = "info", int Side = 0, string Player = "", string Number = "", string PlayerIn = "",
        string NumberIn = "", string PlayerOut = "", string NumberOut = "", string Minute = "", string Text = "",
        string Subtitle = "", int DurationSec = 6);

    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    /// <summary>The kinds the element form offers, in SceneObjectCatalog order; those without fields are taken as they are.</summary>
    public static IEnumerable<string> ElementKinds =>
        ["Skor", "Olay", "Kadro", "KadroCift", "Kusak", "Isimlik", "Ticker", "Kulak", "Saat", "GeriSayim", "Anket", "Alinti",
         "Siradaki", "Cagri", "Reklam", "Gorsel", "Gecis"];

    /// <summary>Null for JSON that does not parse; properties the JSON lacks take the record's defaults.</summary>
    public static T? Read<T>(string json) where T : class
    {
        try { return JsonSerializer.Deserialize<T>(string.IsNullOrWhiteSpace(json) ? "{}" : json, Json); }
        catch (JsonException) { return null; }
    }

    public static string Write<T>(T value) => JsonSerializer.Serialize(value, Json);

    /// <summary>
    /// A rundown's rows and each row's elements, both in their stored order; the editor shows and
    /// the desk runs them in this one order. Rows with no elements get no dictionary key.
    /// </summary>
    public static async Task<(List<RundownItem> Rows, Dictionary<int, List<RundownElement>> Elements)> LoadRowsAsync(
        JalvaVikDbContext db, int rundownId)
    {
        var rows = await db.RundownItems.Where(i => i.RundownId == rundownId)
            .OrderBy(i => i.Order).ThenBy(i => i.Id).AsNoTracking().ToListAsync();
        var ids = rows.Select(s => s.Id).ToList();
        // Skips the query when there are no rows.
        var elements = ids.Count == 0
            ? new()
            : await db.RundownElements.Where(e => ids.Contains(e.ItemId))
                .OrderBy(e => e.Order).ThenBy(e => e.Id).AsNoTracking().ToListAsync();
        return (rows, elements.GroupBy(e => e.ItemId).ToDictionary(g => g.Key, g => g.ToList()));
    }

    /// <summary>The settings a new element of the kind starts with; "{}" for a kind without settings.</summary>
    public static string DefaultJson(string kind) => kind switch
    {
        "Kusak" => Write(new Kusak()),
        "Isimlik" => Write(new Isimlik()),
        "Ticker" => Write(new Ticker()),
        "Kulak" => Write(new Kulak("CANLI")),
        "Saat" => Write(new Saat()),
        "Anket" => Write(new Anket(Options: [])),
        "Alinti" => Write(new Alinti()),
        "Siradaki" => Write(new Siradaki()),
        "Cagri" => Write(new Cagri()),
        "Reklam" => Write(new Reklam()),
        "GeriSayim" => Write(new GeriSayim(5, "YAYIN BAŞLIYOR")),
        "Skor" => Write(new Skor()),
        "Kadro" => Write(new Kadro()),
        "Olay" => Write(new Olay()),
        _ => "{}",
    };

    /// <summary>A row's window mode as the rundown editor and the desk show it.</summary>
    public static string PencereMetni(RundownItem it, List<Scene> scenes, ILocalization L) => it.WindowMode switch
    {
        "sahne" => L.T("akis.pencereler_sahne") + " " + (scenes.FirstOrDefault(s => s.Id == it.SceneId)?.Name ?? L.T("akis.sahne_secilmedi")),
        "kaldir" => L.T("akis.pencereler_kalkar"),
        _ => L.T("akis.pencereler_korunur"),
    };

    /// <summary>An element's name as the rundown editor and the desk show it; a kind missing from the catalog shows as it is.</summary>
    public static string ElemanAdi(string kind, ILocalization L) =>
        SceneObjectCatalog.Find(kind) is { } so ? L.TOr(so.TagKey, so.Tag) : kind;

    /// <summary>One line describing the element's settings, for the row list and tooltips.</summary>
    public static string Summary(string kind, string json, ILocalization L)
    {
        static string Join(params string?[] parts) => string.Join(" · ", parts.Where(p => !string.IsNullOrWhiteSpace(p)));
        var s = kind switch
        {
            "Kusak" => Read<Kusak>(json) is { } k ? Join(k.Title, k.Subtitle) : "",
            "Isimlik" => Read<Isimlik>(json) is { } i ? Join(i.Name, i.Title) : "",
            "Ticker" => Read<Ticker>(json)?.Text,
            "Kulak" => Read<Kulak>(json)?.Text,
            "Saat" => Read<Saat>(json) is { } c ? (c.ShowSeconds ? "12:34:56" : "12:34") + (c.ShowDate ? " · 1.1." : "") : "",
            "Anket" => Read<Anket>(json) is { } a ? Join(a.Question, string.Join(" / ", a.Options ?? [])) : "",
            "Alinti" => Read<Alinti>(json) is { } q ? Join(q.Text, q.Author) : "",
            "Siradaki" => Read<Siradaki>(json)?.Text,
            "Cagri" => Read<Cagri>(json) is { } g ? Join(g.Icon + " " + g.Title, g.Subtitle, g.DurationSec + L.T("akis.sure_birim")) : "",
            "Reklam" => Read<Reklam>(json) is { } r ? Join(r.Label, r.Title, r.Minutes > 0 ? r.Minutes + "'" : null) : "",
            "GeriSayim" => Read<GeriSayim>(json) is { } d ? Join(d.Title, d.Minutes + "'", d.DoneText) : "",
            "Skor" => Read<Skor>(json)?.Status,
            "Kadro" => Read<Kadro>(json) is { TeamId: > 0 } t ? "#" + t.TeamId : L.T("akis.takim_secilmedi"),
            "Olay" => Read<Olay>(json) is { } o ? o.Type switch
            {
                "card" => Join(L.T(o.Text == "red" ? "akis.opt.kirmizi" : "akis.opt.sari"), o.Player, o.Minute),
                "sub" => Join("▲ " + o.PlayerIn, "▼ " + o.PlayerOut, o.Minute),
                _ => Join(o.Text, o.Subtitle),
            } : "",
            _ => "",
        };
        return string.IsNullOrWhiteSpace(s) ? L.T("akis.icerik_yok") : s;
    }
}

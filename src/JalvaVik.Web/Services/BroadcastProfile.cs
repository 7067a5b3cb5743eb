/*
 * Defines broadcast profiles as presets that decide which scene objects stay visible and which
 * sport the match uses. The catalog turns a profile into a CSV of hidden object keys by
 * subtracting its visible keys from SceneObjectCatalog.Keys, and IsCustomized compares a stored
 * CSV against that expected set. BroadcastProfileService persists a chosen profile into the single
 * SceneConfig row and, for sport profiles, the single Match row.
 */
using Microsoft.EntityFrameworkCore;
using JalvaVik.Domain;
using JalvaVik.Infrastructure.Data;

namespace JalvaVik.Web.Services;

/// <summary>Yayın profili — operatöre önerilen programa göre sayfayı sadeleştiren ön ayar.</summary>
/// <param name="Ikon">Profilin ikonu (emoji).</param>
/// <param name="Objects">Bu profilde görünür olan sahne nesneleri (değişmez anahtarlar; <see cref="SceneObjectCatalog.Keys"/> ile KESIŞIM alınır — bilinmeyen anahtar sessizce düşer).</param>
public sealed record BroadcastProfile(
    string Id, string Ad, string Ikon, string Aciklama,
    Sport? Sport, bool UsesRundown, bool UsesMatchDesk, string[] Objects)
{
    /// <summary>
    /// An empty Id maps to "serbest", so the Serbest profile resolves to "profil.serbest.ad" and
    /// "futbol" to "profil.futbol.aciklama".
    /// </summary>
    private string KeyBase => "profil." + (string.IsNullOrEmpty(Id) ? "serbest" : Id);
    public string AdKey => KeyBase + ".ad";
    public string AciklamaKey => KeyBase + ".aciklama";
}

public static class BroadcastProfileCatalog
{
    // Maç profilleri ortak nesne setini paylaşır.
    private static readonly string[] MacObjeleri =
        ["Skor", "Olay", "Kadro", "KadroCift", "Kusak", "Ticker", "Kulak", "Pencere", "Gorsel", "Gecis", "Cagri", "Reklam"];

    /// <summary>
    /// The first entry must remain at index 0 because Serbest reads All[0]; its Objects are all
    /// catalog keys, so its hidden CSV is empty.
    /// </summary>
    public static readonly BroadcastProfile[] All =
    [
        new("", "Serbest (tümü)", "✳️", "Bütün nesneler görünür — bugünkü davranış.",
            null, true, true, [.. SceneObjectCatalog.Keys]),
        new("futbol", "Maç Anlatımı — Futbol", "⚽", "Skor, kart/gol, kadro; akış yok, Maç Masası açık.",
            Sport.Futbol, false, true, MacObjeleri),
        new("basketbol", "Maç Anlatımı — Basketbol", "🏀", "Çeyrek presetleri; skor, olay, kadro.",
            Sport.Basketbol, false, true, MacObjeleri),
        new("voleybol", "Maç Anlatımı — Voleybol", "🏐", "Set presetleri; skor, olay, kadro.",
            Sport.Voleybol, false, true, MacObjeleri),
        new("aktuel", "Aktüel / Sohbet Programı", "🎙️", "Konuk isimliği, kuşak, anket, alıntı — akış ile sırayla.",
            null, true, false, ["Kusak", "Isimlik", "Ticker", "Kulak", "Saat", "Anket", "Alinti", "Siradaki", "Pencere", "Gorsel", "Gecis", "Cagri", "Reklam"]),
        new("haber", "Haber Bülteni", "📰", "Kuşak, ticker, kulak, saat — haber düzeni.",
            null, true, false, ["Kusak", "Ticker", "Kulak", "Saat", "Isimlik", "Siradaki", "Pencere", "Gorsel", "Gecis", "Cagri", "Reklam"]),
        new("oyun", "Oyun Yayını", "🎮", "Geri sayım, anket, izleyici mesajı — sohbet ağırlıklı yayın.",
            null, true, false, ["Kulak", "GeriSayim", "Anket", "Alinti", "Ticker", "Isimlik", "Gecis", "Cagri", "Reklam"]),
    ];

    public static BroadcastProfile Serbest => All[0];
    /// <summary>
    /// Matching is case-insensitive and null is treated as "", so "FUTBOL" finds futbol, while
    /// null, "" or an unknown id all return Serbest.
    /// </summary>
    public static BroadcastProfile Find(string? id) => All.FirstOrDefault(p => string.Equals(p.Id, id ?? "", StringComparison.OrdinalIgnoreCase)) ?? Serbest;

    /// <summary>Profilin izin verdiği nesneler dışında her şey gizli kümesine (CSV) yazılır.</summary>
    public static string HiddenCsvFor(BroadcastProfile p)
    {
        // Output follows the order of SceneObjectCatalog.Keys; profile keys absent from the
        // catalog never appear, since only catalog keys are iterated.
        var gorunur = new HashSet<string>(p.Objects, StringComparer.OrdinalIgnoreCase);
        return string.Join(",", SceneObjectCatalog.Keys.Where(k => !gorunur.Contains(k)));
    }

    /// <summary>Gizli küme, profilin beklediği kümeyle AYNI değilse operatör kendisi dokunmuş demektir.</summary>
    public static bool IsCustomized(string profileId, string hiddenCsv)
    {
        // Comparison is by set, so order, letter case and surrounding spaces in hiddenCsv don't
        // count; an unknown profileId is checked against Serbest's expected empty set.
        var beklenen = Parse(HiddenCsvFor(Find(profileId)));
        var mevcut = Parse(hiddenCsv);
        return !beklenen.SetEquals(mevcut);
    }

    /// <summary>A CSV of object keys as a case-insensitive set; spaces and empty entries are dropped.</summary>
    public static HashSet<string> Parse(string? csv) =>
        new((csv ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries), StringComparer.OrdinalIgnoreCase);
}

/// <summary>Profili kalıcı olarak uygular — sahne nesne gizlilerini sahne ayarına, sporu
/// maç kaydına yazar.</summary>
public class BroadcastProfileService
{
    /// <summary>
    /// Each ApplyAsync call creates and disposes its own context, so the service holds no tracked
    /// entities between calls.
    /// </summary>
    private readonly IDbContextFactory<JalvaVikDbContext> _factory;
    public BroadcastProfileService(IDbContextFactory<JalvaVikDbContext> factory) => _factory = factory;

    public async Task<BroadcastProfile> ApplyAsync(string? profileId, CancellationToken ct = default)
    {
        var profile = BroadcastProfileCatalog.Find(profileId);
        await using var db = await _factory.CreateDbContextAsync(ct);
        // Scene settings live in a single row with Id 1, which is created on first use.
        var cfg = await db.SceneConfigs.FindAsync([1], ct);
        if (cfg is null)
        {
            cfg = new SceneConfig { Id = 1 };
            db.SceneConfigs.Add(cfg);
        }
        cfg.BroadcastProfile = profile.Id;
        // The hidden set is rewritten from the profile, so any operator changes to it are
        // replaced.
        cfg.HiddenObjects = BroadcastProfileCatalog.HiddenCsvFor(profile);
        // Profiles with a null Sport leave the match record untouched.
        if (profile.Sport is { } sport)
        {
            var match = await db.Matches.FindAsync([1], ct);
            // UpdatedAt is stamped only when an existing match actually changes sport.
            if (match is null) { match = new Match { Id = 1, Sport = sport }; db.Matches.Add(match); }
            else if (match.Sport != sport) { match.Sport = sport; match.UpdatedAt = DateTimeOffset.UtcNow; }
        }
        // Both the scene and match changes are saved in one SaveChangesAsync call.
        await db.SaveChangesAsync(ct);
        // Returns the resolved profile, which is Serbest when the id was unknown.
        return profile;
    }
}

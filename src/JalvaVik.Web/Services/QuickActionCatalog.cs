namespace JalvaVik.Web.Services;

/// <summary>Hızlı çubukta bir nesnenin kısayolu: Key çubuk ayarındaki anahtar, ObjeKey katalog/masa nesnesi.</summary>
public sealed record QuickAction(string Key, string ObjeKey, string Ad);

/// <summary>
/// Yayın masasının hızlı çubuğu: sabit öğeler (skor, maç saati, olay, bant, ticker, pencere) ve nesne
/// kısayolları; seçim SceneConfig.QuickItems'ta CSV olarak, yalnız varsayılandan farklıysa saklanır.
/// </summary>
public static class QuickActionCatalog
{
    /// <summary>The fixed quick items, in bar order.</summary>
    public static readonly string[] Sabitler = ["Skor", "MacSaati", "Olay", "Bant", "Ticker", "Pencere"];

    /// <summary>One shortcut per desk object; keys carry a prefix so they never clash with the fixed items.</summary>
    public static IReadOnlyList<QuickAction> NesneKisayollari { get; } =
        SceneObjectCatalog.All.Select(o => new QuickAction("obj:" + o.Key, o.Key, o.Ad)).ToList();

    /// <summary>A match shows the match items; other programmes the broadcast ones.</summary>
    public static string DefaultCsv(bool matchDesk) =>
        matchDesk ? "Skor,MacSaati,Olay,Bant,Ticker,Pencere" : "Bant,Ticker,Pencere,obj:Isimlik,obj:Kulak";

    /// <summary>A new set each call, so callers may change it.</summary>
    public static HashSet<string> Parse(string? csv) =>
        new((csv ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries), StringComparer.Ordinal);

    /// <summary>Fixed items first, then the object shortcuts, each in catalog order; unknown keys are dropped.</summary>
    public static string ToCsv(IEnumerable<string> keys)
    {
        var set = new HashSet<string>(keys, StringComparer.Ordinal);
        return string.Join(",", Sabitler.Concat(NesneKisayollari.Select(q => q.Key)).Where(set.Contains));
    }
}

/*
 * Holds the fixed scene layer list in default order, with each layer's locked and effect flags,
 * and converts two comma-separated settings strings. Normalize turns a layer order string into a
 * complete, de-duplicated list of catalog keys. ParseAnims and BuildAnims convert between a
 * per-layer effect string and a dictionary. Names are resolved through Find, so input casing is
 * ignored and output uses the catalog's own Key spelling.
 */
namespace JalvaVik.Web.Services;

/// <summary>Sahne katmanı.</summary>
public sealed record SceneLayer(string Key, string Ad, bool Kilitli = false, bool Efektli = true)
{
  /// <summary>
  /// Built from Key with its casing kept, e.g. "katman.GeriSayim".
  /// </summary>
  public string AdKey => "katman." + Key;
}

/// <summary>
/// Katman listesi + CSV ayrıştırma/birleştirme.
/// </summary>
public static class SceneLayerCatalog
{
  /// <summary>
  /// This order is what Normalize returns for empty input; ArkaPlan is first and Gecis last, the
  /// only locked entries, so it already meets the locked-layer rule.
  /// </summary>
  public static readonly SceneLayer[] All =
  [
    new("ArkaPlan", "Arka Plan (stüdyo fonu)", Kilitli: true, Efektli: false),
    new("Pencere",  "Sunucu Pencereleri", Efektli: false),
    new("Gorsel",   "Merkez Görsel", Efektli: false),
    new("Logo",     "Kanal Logosu", Efektli: false),
    new("Ticker",   "Alt Ticker", Efektli: false),
    new("Kadro",    "Kadro / İlk 11"),
    new("KadroCift","Çift Kadro (İlk 11'ler)"),
    new("Anket",    "Anket / Oylama"),
    new("Alinti",   "Alıntı / Mesaj Kartı"),
    new("Siradaki", "Sıradaki (Program Akışı)"),
    new("GeriSayim","Geri Sayım"),
    new("Skor",     "Skor Kuşağı"),
    new("Kusak",    "Kuşak / Bant"),
    new("Isimlik",  "İsimlik (Konuk)"),
    new("Olay",     "Olay Kuşağı"),
    new("Cagri",    "Çağrı (Abone · Beğen)"),
    new("Saat",     "Saat (Köşe)", Efektli: false),
    new("Kulak",    "Kulak (Köşe Rozeti)", Efektli: false),
    new("Reklam",   "Reklam Kuşağı"),
    new("Gecis",    "Geçiş (Bumper)", Kilitli: true, Efektli: false),
  ];

  /// <summary>"anims" CSV'sindeki Key:efekt değerleri; anahtarı "efekt.&lt;değer&gt;" (bkz. EfektKey).</summary>
  public static readonly (string efekt, string ad)[] Efektler =
  [
    ("", "Sahne geneli"),
    ("kayarak", "Kayarak"),
    ("solarak", "Solarak"),
    ("yukaridan", "Yukarıdan"),
    ("yok", "Yok (anında)")
  ];

  /// <summary>
  /// Null or empty gives "efekt.sahne"; any other value is appended as given, e.g. "kayarak" gives
  /// "efekt.kayarak".
  /// </summary>
  public static string EfektKey(string deger) => "efekt." + (string.IsNullOrEmpty(deger) ? "sahne" : deger);

  public static System.Collections.Generic.IEnumerable<string> DefaultOrder => All.Select(l => l.Key);

  public static SceneLayer? Find(string key) => All.FirstOrDefault(l =>
    string.Equals(l.Key, key, System.StringComparison.OrdinalIgnoreCase));

  /// <summary>
  /// Ham layerOrder CSV'sini bilinen katmanlarla tamamlanmış sıraya çevirir. Bilinmeyen ve tekrar eden
  /// adlar atılır; liste boşsa varsayılan sıra döner. Listede olmayan her katman, katalog sırasında
  /// kendinden önce gelen ve listede bulunan en yakın katmanın hemen arkasına, yoksa en başa eklenir.
  /// Kilitli katmanlardan ArkaPlan en başa, diğerleri en sona taşınır.
  /// </summary>
  public static System.Collections.Generic.List<string> Normalize(string? csv)
  {
    var bilinen = All.Select(l => l.Key).ToList();
    // Unknown names drop out as null, and known ones are rewritten to catalog spelling before
    // Distinct, so "skor,SKOR" keeps a single Skor.
    var gelen = (csv ?? "").Split(',', System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries)
      .Select(k => Find(k)?.Key)
      .Where(k => k is not null)
      .Select(k => k!)
      .Distinct(System.StringComparer.Ordinal)
      .ToList();
    if (gelen.Count == 0) return bilinen;

    var sonuc = new System.Collections.Generic.List<string>(gelen);
    foreach (var key in bilinen.Where(k => !gelen.Contains(k, System.StringComparer.Ordinal)))
    {
      // For "Skor,Logo": ArkaPlan has no listed predecessor and goes to index 0, Pencere lands
      // after ArkaPlan, Gorsel after Pencere, Ticker right after Logo; listed layers keep their
      // given relative order.
      var onceki = bilinen.TakeWhile(k => k != key).Reverse()
        .FirstOrDefault(k => sonuc.Contains(k, System.StringComparer.Ordinal));
      sonuc.Insert(onceki is null ? 0 : sonuc.IndexOf(onceki) + 1, key);
    }
    foreach (var l in All.Where(l => l.Kilitli))
    {
      // Removing and reinserting moves the layer even if the caller placed it elsewhere.
      sonuc.Remove(l.Key);
      if (l.Key == "ArkaPlan") sonuc.Insert(0, l.Key); else sonuc.Add(l.Key);
    }
    return sonuc;
  }

  public static System.Collections.Generic.Dictionary<string, string> ParseAnims(string? csv)
  {
    var dict = new System.Collections.Generic.Dictionary<string, string>(System.StringComparer.Ordinal);
    foreach (var parca in (csv ?? "").Split(',', System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries))
    {
      var iki = parca.IndexOf(':');
      // Skips entries with no colon, an empty name before it, or nothing after it.
      if (iki <= 0 || iki == parca.Length - 1) continue;
      var key = Find(parca[..iki].Trim())?.Key;
      var efekt = parca[(iki + 1)..].Trim().ToLowerInvariant();
      // The empty scene-wide effect is never stored, so a missing entry means scene-wide; a
      // repeated layer keeps its last valid effect.
      if (key is null || string.IsNullOrEmpty(efekt) || !Efektler.Any(e => e.efekt == efekt)) continue;
      dict[key] = efekt;
    }
    return dict;
  }

  /// <summary>
  /// Emits pairs in catalog order, e.g. {Skor: kayarak, Logo: yok} gives "Logo:yok,Skor:kayarak";
  /// blank values and keys not found under a catalog Key are dropped, and values are not checked
  /// against Efektler.
  /// </summary>
  public static string BuildAnims(System.Collections.Generic.IReadOnlyDictionary<string, string> anims)
    => string.Join(",", All.Where(l => anims.TryGetValue(l.Key, out var v) && !string.IsNullOrWhiteSpace(v))
      .Select(l => l.Key + ":" + anims[l.Key]));
}

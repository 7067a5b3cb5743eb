/*
 * Lists the graphic objects that can be fired live, each with a group, a short tag label, a
 * background color and a text color. It offers lookup by key and by group, plus localization keys
 * for names, tags and group headings. Every object key here is also a layer key in
 * SceneLayerCatalog.
 */
namespace JalvaVik.Web.Services;

/// <summary>
/// Canlıda tetiklenebilen grafik nesnesi.
/// </summary>
public sealed record SceneObject(string Key, string Grup, string Tag, string Color, string Ad, string Fg = "#fff")
{
  /// <summary>
  /// Keeps Key's casing, e.g. "obje.KadroCift".
  /// </summary>
  public string AdKey => "obje." + Key;

  /// <summary>Etiket anahtarı (ör. etiket.Skor).</summary>
  public string TagKey => "etiket." + Key;
}

/// <summary>Canlıda tetiklenebilen nesnelerin kataloğu ve grupları.</summary>
public static class SceneObjectCatalog
{
  /// <summary>
  /// Every entry in All uses one of these three values; InGroup and GrupKey compare exactly, so
  /// case and the Ü in DÜZEN must match.
  /// </summary>
  public static readonly string[] Groups = ["SPOR", "YAYIN", "DÜZEN"];

  /// <summary>
  /// Kulak and Reklam set Fg to "#161616"; all others use "#fff".
  /// </summary>
  public static readonly SceneObject[] All =
  [
    new("Skor", "SPOR", "SKOR", "#2f6df6", "Skor Kuşağı", "#fff"),
    new("Olay", "SPOR", "OLAY", "#ef2d43", "Olay Kuşağı", "#fff"),
    new("Kadro", "SPOR", "KADRO", "#1d9e5f", "Kadro / İlk 11", "#fff"),
    new("KadroCift", "SPOR", "11'LER", "#0f5132", "Çift Kadro (İlk 11'ler)", "#fff"),
    new("Kusak", "YAYIN", "KUŞAK", "#c81e3c", "Kuşak / Bant", "#fff"),
    new("Isimlik", "YAYIN", "İSİMLİK", "#8b5cf6", "İsimlik (Konuk)", "#fff"),
    new("Ticker", "YAYIN", "TICKER", "#ef2d43", "Alt Ticker", "#fff"),
    new("Kulak", "YAYIN", "KULAK", "#f4b400", "Kulak (Köşe Rozeti)", "#161616"),
    new("Saat", "YAYIN", "SAAT", "#0d94b0", "Saat (Köşe)", "#fff"),
    new("GeriSayim", "YAYIN", "SAYIM", "#e0821b", "Geri Sayım", "#fff"),
    new("Anket", "YAYIN", "ANKET", "#12a37d", "Anket / Oylama", "#fff"),
    new("Alinti", "YAYIN", "ALINTI", "#0ea5b7", "Alıntı / Mesaj Kartı", "#fff"),
    new("Siradaki", "YAYIN", "SIRADAKİ", "#6366f1", "Sıradaki (Program Akışı)", "#fff"),
    new("Cagri", "YAYIN", "ÇAĞRI", "#e0245e", "Çağrı (Abone · Beğen)", "#fff"),
    new("Reklam", "YAYIN", "REKLAM", "#d97706", "Reklam Kuşağı", "#161616"),
    new("Pencere", "DÜZEN", "PENCERE", "#7c4ddc", "Sunucu Pencereleri", "#fff"),
    new("Gorsel", "DÜZEN", "GÖRSEL", "#0f8f7a", "Merkez Görsel", "#fff"),
    new("Gecis", "DÜZEN", "GEÇİŞ", "#3a4256", "Geçiş (Bumper)", "#fff"),
  ];

  /// <summary>
  /// Case-insensitive; returns null for an unknown key, otherwise the record with catalog spelling.
  /// </summary>
  public static SceneObject? Find(string key) => All.FirstOrDefault(o =>
    string.Equals(o.Key, key, System.StringComparison.OrdinalIgnoreCase));

  public static System.Collections.Generic.IEnumerable<string> Keys => All.Select(o => o.Key);

  /// <summary>
  /// Exact ordinal match in catalog order; an unknown group yields an empty sequence.
  /// </summary>
  public static System.Collections.Generic.IEnumerable<SceneObject> InGroup(string grup)
    => All.Where(o => o.Grup == grup);

  /// <summary>Grup başlığı anahtarı (ör. SPOR→obje.grup.spor, DÜZEN→obje.grup.duzen).</summary>
  public static string GrupKey(string grup) => grup switch
  {
    "SPOR" => "obje.grup.spor",
    "YAYIN" => "obje.grup.yayin",
    "DÜZEN" => "obje.grup.duzen",
    _ => "obje.grup." + grup.ToLowerInvariant(),
  };
}

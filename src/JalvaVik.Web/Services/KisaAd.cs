using System.Globalization;

namespace JalvaVik.Web.Services;

/// <summary>
/// Takım kısa adı — "ARS", "BJK". Bu sınıf:
/// (a) ShortName doluysa kırpılmış halini kullanır, (b) boşsa LongName'in ilk kelimesinden türetir.
/// Baş kelime 3 karakterden kısaysa ("De Graafschap") 2. kelime de eklenir.
/// </summary>
public static class KisaAd
{
    public const int MaxUzunluk = 6;
    private const int UretimUzunlugu = 5;
    private static readonly CultureInfo Tr = CultureInfo.GetCultureInfo("tr-TR");

    /// <summary>Kayıtlı KısaAd varsa (kırpılmış) onu verir; yoksa ya da boşsa LongName'den türetir.</summary>
    public static string Coz(string? kisaAd, string? uzunAd, string yedek) =>
        string.IsNullOrWhiteSpace(kisaAd) ? Uret(uzunAd, yedek) : Kirp(kisaAd, MaxUzunluk);

    /// <summary>"Arsenal"→"ARSEN", "Bodo/Glimt"→"BODOG", "LOSC Lille"→"LOSC", "De Graafschap"→"DEGRA".</summary>
    public static string Uret(string? uzunAd, string yedek)
    {
        // Words split only on spaces. Punctuation is stripped inside a word, so "Bodo/Glimt" stays
        // one word, "BodoGlimt". Words left empty are dropped.
        var kelimeler = (uzunAd ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(Sadelestir)
            .Where(k => k.Length > 0)
            .ToArray();
        if (kelimeler.Length == 0) return yedek;
        var ad = kelimeler[0];
        // Baş kelime çok kısaysa ("De Graafschap") bir kelime daha ekle.
        if (ad.Length < 3 && kelimeler.Length > 1) ad += kelimeler[1];
        return Kirp(ad, UretimUzunlugu);
    }

    private static string Sadelestir(string kelime) =>
        new string(kelime.Where(char.IsLetterOrDigit).ToArray());

    private static string Kirp(string s, int enFazla)
    {
        s = s.Trim();
        if (s.Length > enFazla) s = s[..enFazla];
        // Cut before uppercasing with tr-TR, so "istanbul" becomes "İSTAN".
        return s.ToUpper(Tr);
    }
}

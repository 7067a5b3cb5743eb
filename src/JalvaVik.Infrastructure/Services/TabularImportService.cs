/*
 * Parses team or player lists from pasted text, either JSON or delimited CSV, into ImportedTeam
 * and ImportedPlayer records wrapped in an ImportResult that also carries a skipped-row count and
 * a note. Each public parser first cleans the text with Temizle, then branches on the first
 * character: JSON goes through DiziKoku and JStr, and CSV goes through CsvOku, KolonHarita and Al.
 * CsvOku picks the separator from the first line, splits lines with quote handling and decides
 * whether that first line is a header. KolonHarita turns header names into column indexes, and Al
 * reads a field by index, falling back to fixed positions when there is no header. Shared value
 * helpers normalise colours (Renk) and starter flags (Bool), so both input formats produce the
 * same defaults.
 */
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace JalvaVik.Infrastructure.Services;

/// <summary>
/// Herhangi bir şablon bağımlılığı olmadan CSV'den takım/oyuncu okutma.
/// İlk satır başlıksa Türkçe/İngilizce kolon adlarıyla; ayraç
/// otomatik (; \t ,). JSON da kabul edilir.
/// </summary>
public static class TabularImportService
{
    public record ImportedTeam(string Name, string ShortName, string Color1, string Color2);

    public record ImportedPlayer(string Name, int Number, string Position, bool IsStarter);

    /// <summary>
    /// Skipped counts only rows dropped for having no name; blank CSV lines are removed before
    /// counting and are not included.
    /// </summary>
    public record ImportResult<T>(List<T> Rows, int Skipped, string Note);

    /// <summary>
    /// Compared against the trimmed, lower-cased cells of the first line. A number cell never
    /// marks a header, so a headerless roster whose first player wears 11 keeps that player; "11"
    /// still names the starter column once another cell has marked the header.
    /// </summary>
    private static readonly HashSet<string> BilinenBasliklar = new(StringComparer.OrdinalIgnoreCase)
    {
        "ad", "name", "takim", "takım", "team", "oyuncu", "isim", "player",
        "kisa", "kısa", "short", "kod", "code", "renk1", "renk2", "color1", "color2", "renk", "color",
        "no", "number", "numara", "forma", "mevki", "position", "poz", "pos", "ilk11", "ilk 11",
        "starter", "isstarter", "onbir", "11"
    };

    /// <summary>
    /// Never throws for malformed CSV: short lines just yield empty fields, and unrecognised
    /// columns fall back to defaults.
    /// </summary>
    public static ImportResult<ImportedTeam> ParseTeams(string content)
    {
        content = Temizle(content);
        if (JsonMu(content))
            return JsonTakimlar(content);

        var (basliklar, satirlar, ayrac) = CsvOku(content);
        var idx = KolonHarita(basliklar,
            new[] { "ad", "name", "takim", "takım", "team" },
            new[] { "kisa", "kısa", "short", "kod", "code" },
            new[] { "renk1", "color1", "renk", "color" },
            new[] { "renk2", "color2" });

        var ok = new List<ImportedTeam>();
        var atlanan = 0;
        foreach (var a in satirlar)
        {
            // Without a header every index is -1, so the name is read from column 0, the short
            // name from column 1 and the colours from columns 2 and 3.
            var ad = Al(a, idx[0], 0);
            if (string.IsNullOrWhiteSpace(ad)) { atlanan++; continue; }
            ok.Add(new ImportedTeam(
                ad.Trim(),
                Al(a, idx[1], 1).Trim(),
                Renk(Al(a, idx[2], 2), "#1f2937"),
                Renk(Al(a, idx[3], 3), "#ffffff")));
        }
        // The note reports the chosen separator and whether a header line was detected.
        return new ImportResult<ImportedTeam>(ok, atlanan, $"CSV okundu (ayraç '{ayrac}', {(basliklar == null ? "başlıksız" : "başlıklı")}).");
    }

    private static ImportResult<ImportedTeam> JsonTakimlar(string content)
    {
        try
        {
            // A parse failure lands in the catch below, which returns no rows, zero skipped and
            // the exception message in the note.
            using var doc = JsonDocument.Parse(content);
            var ok = new List<ImportedTeam>();
            var atlanan = 0;
            foreach (var e in DiziKoku(doc.RootElement))
            {
                // JStr returns the first property, in document order, whose name matches any alias
                // case-insensitively, so alias order does not set priority.
                var ad = JStr(e, "name", "ad", "takim", "takım", "team");
                if (string.IsNullOrWhiteSpace(ad)) { atlanan++; continue; }
                ok.Add(new ImportedTeam(
                    ad.Trim(),
                    (JStr(e, "shortName", "kisa", "kısa", "short", "kod") ?? "").Trim(),
                    Renk(JStr(e, "color1", "renk1", "renk"), "#1f2937"),
                    Renk(JStr(e, "color2", "renk2"), "#ffffff")));
            }
            return new ImportResult<ImportedTeam>(ok, atlanan, "JSON okundu.");
        }
        catch (Exception ex)
        {
            return new ImportResult<ImportedTeam>(new List<ImportedTeam>(), 0, "JSON okunamadı: " + ex.Message);
        }
    }

    /// <summary>
    /// Player columns default to number first and name second, the reverse of the team layout's
    /// name-first order.
    /// </summary>
    public static ImportResult<ImportedPlayer> ParsePlayers(string content)
    {
        content = Temizle(content);
        if (JsonMu(content))
            return JsonOyuncular(content);

        var (basliklar, satirlar, ayrac) = CsvOku(content);
        var idx = KolonHarita(basliklar,
            new[] { "no", "number", "numara", "forma" },
            new[] { "ad", "name", "oyuncu", "isim", "player" },
            new[] { "mevki", "position", "poz", "pos" },
            new[] { "ilk11", "ilk 11", "starter", "isstarter", "onbir", "11" });

        var ok = new List<ImportedPlayer>();
        var atlanan = 0;
        foreach (var a in satirlar)
        {
            string? ad = Al(a, idx[1], 1);   // varsayılan: 2. kolon = ad
            string? no = Al(a, idx[0], 0);    // varsayılan: 1. kolon = no
            // Ad kolonu boşsa ve ilk kolon sayı değilse → ilk kolon ad'dır (kolonsuz CSV).
            if (string.IsNullOrWhiteSpace(ad) && !int.TryParse(no, out _))
            {
                ad = no;
                // Al with -1 reads column 1 by position even when a header exists. For a
                // single-field line with no header, that column is missing, so the number becomes
                // 0.
                no = Al(a, -1, 1);
            }
            if (string.IsNullOrWhiteSpace(ad)) { atlanan++; continue; }
            ok.Add(new ImportedPlayer(
                ad.Trim(),
                int.TryParse(no?.Trim(), out var n) ? Math.Clamp(n, 0, 999) : 0,
                Al(a, idx[2], 2).Trim(),
                Bool(Al(a, idx[3], 3))));
        }
        return new ImportResult<ImportedPlayer>(ok, atlanan, $"CSV okundu (ayraç '{ayrac}', {(basliklar == null ? "başlıksız" : "başlıklı")}).");
    }

    private static ImportResult<ImportedPlayer> JsonOyuncular(string content)
    {
        try
        {
            // Unlike the CSV path, a JSON player without a number alias always gets 0; there is no
            // positional fallback.
            using var doc = JsonDocument.Parse(content);
            var ok = new List<ImportedPlayer>();
            var atlanan = 0;
            foreach (var e in DiziKoku(doc.RootElement))
            {
                var ad = JStr(e, "name", "ad", "oyuncu", "isim", "player");
                if (string.IsNullOrWhiteSpace(ad)) { atlanan++; continue; }
                var noTxt = JStr(e, "number", "no", "numara", "forma");
                ok.Add(new ImportedPlayer(
                    ad.Trim(),
                    int.TryParse(noTxt, out var n) ? Math.Clamp(n, 0, 999) : 0,
                    (JStr(e, "position", "mevki", "poz") ?? "").Trim(),
                    Bool(JStr(e, "isStarter", "ilk11", "starter"))));
            }
            return new ImportResult<ImportedPlayer>(ok, atlanan, "JSON okundu.");
        }
        catch (Exception ex)
        {
            return new ImportResult<ImportedPlayer>(new List<ImportedPlayer>(), 0, "JSON okunamadı: " + ex.Message);
        }
    }

    // ---- yardımcılar

    private static string Temizle(string? s) => (s ?? "").TrimStart('\uFEFF').Trim();

    /// <summary>
    /// Called only after Temizle, so leading whitespace and a byte-order mark cannot hide the
    /// opening bracket.
    /// </summary>
    private static bool JsonMu(string s) => s.StartsWith('[') || s.StartsWith('{');

    /// <summary>
    /// Accepts either a bare array or an object wrapping one. For an object, the first array-valued
    /// property is used and any later arrays are ignored. Any other root yields no rows.
    /// </summary>
    private static IEnumerable<JsonElement> DiziKoku(JsonElement root)
    {
        if (root.ValueKind == JsonValueKind.Array) return root.EnumerateArray();
        if (root.ValueKind == JsonValueKind.Object)
            foreach (var p in root.EnumerateObject())
                if (p.Value.ValueKind == JsonValueKind.Array) return p.Value.EnumerateArray();
        return Array.Empty<JsonElement>();
    }

    private static string? JStr(JsonElement e, params string[] adlar)
    {
        // A bare string element is returned as-is for any alias list, which lets an array of plain
        // strings serve as names.
        if (e.ValueKind != JsonValueKind.Object)
            return e.ValueKind == JsonValueKind.String ? e.GetString() : null;
        foreach (var p in e.EnumerateObject())
            foreach (var ad in adlar)
                if (string.Equals(p.Name, ad, StringComparison.OrdinalIgnoreCase))
                    return p.Value.ValueKind switch
                    {
                        JsonValueKind.String => p.Value.GetString(),
                        JsonValueKind.Number => p.Value.ToString(),
                        JsonValueKind.True => "evet",
                        JsonValueKind.False => "hayır",
                        _ => null
                    };
        return null;
    }

    private static (string[]? basliklar, List<string[]> satirlar, char ayrac) CsvOku(string content)
    {
        // Blank and whitespace-only lines are dropped here, so they never reach the skipped count.
        var lines = content.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n')
            .Where(l => !string.IsNullOrWhiteSpace(l)).ToList();
        // Empty input gives no header, no rows and ';' as the reported separator.
        if (lines.Count == 0) return (null, new List<string[]>(), ';');
        var ayrac = AyracSec(lines[0]);
        var kolonlar = lines.Select(l => SatirBol(l, ayrac)).ToList();
        // Trimming matters because the header set holds bare words; lower-casing makes the header
        // array match the set directly.
        var ilk = kolonlar[0].Select(c => c.Trim().ToLowerInvariant()).ToArray();
        bool baslikli = ilk.Any(c => BilinenBasliklar.Contains(c) && !int.TryParse(c, out _))
                        && !ilk.All(c => int.TryParse(c, out _));
        return baslikli
            ? (ilk, kolonlar.Skip(1).ToList(), ayrac)
            : (null, kolonlar, ayrac);
    }

    private static char AyracSec(string satir)
    {
        // The first candidate found on the first line wins. For example, "ad,kisa;renk" picks ';'
        // even though it also contains a comma. Later lines are not consulted.
        foreach (var a in new[] { ';', '\t', ',' })
            if (satir.Contains(a)) return a;
        return ';';
    }

    private static string[] SatirBol(string satir, char ayrac)
    {
        var s = new List<string>();
        var sb = new StringBuilder();
        bool tirnak = false;
        for (int i = 0; i < satir.Length; i++)
        {
            char c = satir[i];
            // Quote characters are never copied into the field except as an escaped pair, and
            // separators inside quotes are kept as text.
            if (c == '"')
            {
                // Inside quotes, a doubled quote produces one literal quote, and the index skips
                // the second one.
                if (tirnak && i + 1 < satir.Length && satir[i + 1] == '"') { sb.Append('"'); i++; }
                else tirnak = !tirnak;
            }
            else if (c == ayrac && !tirnak) { s.Add(sb.ToString()); sb.Clear(); }
            else sb.Append(c);
        }
        // Flushes the final field, so a trailing separator yields an empty last column and an
        // empty line would yield one empty field.
        s.Add(sb.ToString());
        return s.ToArray();
    }

    /// <summary>Her alan için adaylarından birine uyan TAM başlık indeksi (-1 = başlıksız dosya; başlıkta yoksa int.MaxValue = boş).</summary>
    private static int[] KolonHarita(string[]? basliklar, params string[][] adKumeleri)
    {
        var res = new int[adKumeleri.Length];
        for (int i = 0; i < adKumeleri.Length; i++)
        {
            res[i] = basliklar == null ? -1 : int.MaxValue;
            if (basliklar == null) continue;
            // Scans columns left to right and stops at the first match, so a duplicate header name
            // maps to its first occurrence.
            for (int k = 0; k < basliklar.Length; k++)
                if (adKumeleri[i].Any(a => string.Equals(basliklar[k], a, StringComparison.OrdinalIgnoreCase)))
                { res[i] = k; break; }
        }
        return res;
    }

    private static string Al(string[] alanlar, int idx, int varsayilan)
    {
        // An index of -1 means the file has no header, so the positional default is used. Lines
        // too short for the index give an empty string, as does a field the header leaves out.
        var i = idx >= 0 ? idx : varsayilan;
        return i >= 0 && i < alanlar.Length ? alanlar[i] : "";
    }

    private static bool Bool(string? s)
    {
        s = (s ?? "").Trim().ToLowerInvariant();
        // Only these exact tokens count as true; anything else, including "hayır", "no" or an
        // empty cell, is false.
        return s is "evet" or "true" or "var" or "yes" or "ilk11" or "1" or "e" or "x" or "y";
    }

    private static string Renk(string? s, string varsayilan)
    {
        s = (s ?? "").Trim();
        if (s.Length == 0) return varsayilan;
        // A missing '#' is added before validation. For example, "a90432" becomes "#A90432", while
        // "red" or a three-digit short form falls back to the default.
        if (!s.StartsWith('#')) s = "#" + s;
        return Regex.IsMatch(s, "^#[0-9a-fA-F]{6}$") ? s.ToUpperInvariant() : varsayilan;
    }

    /// <summary>
    /// Sample input showing the expected team header layout with ';' separators.
    /// </summary>
    public const string OrnekTakimCsv =
        "ad;kisa;renk1;renk2\n" +
        "Galatasaray;GAL;#A90432;#FDB912\n" +
        "Fenerbahçe;FEN;#1F3A93;#F5D000\n" +
        "Beşiktaş;BJK;#000000;#FFFFFF\n";

    /// <summary>
    /// Sample roster input whose header names match the player column aliases used in ParsePlayers.
    /// </summary>
    public const string OrnekKadroCsv =
        "no;ad;mevki;ilk11\n" +
        "1;Muslera;K;evet\n" +
        "10;Arda;O;evet\n" +
        "22;Kerem;F;hayır\n";
}

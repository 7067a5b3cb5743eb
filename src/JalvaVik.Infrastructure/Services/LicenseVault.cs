using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace JalvaVik.Infrastructure.Services;

/// <summary>Lisans kasası kaydı: token, deneme başlangıcı ve lisans sahibi adı.</summary>
public sealed record LicenseVaultRecord(string? Token, long TrialStartedAt, string? Holder);

/// <summary>Taşınabilir lisans kasası: her parmak izi için HMAC-SHA256 imzalı kayıt satırı; birden fazla konuma yazılır, okumada tümü birleştirilir.</summary>
public sealed class LicenseVault : ILicenseVault
{
    private const string Seed = "<VAULT_HMAC_KEY>";
    private const string FileName = ".pglic";

    // Birden fazla yazma konumu: makine başına ortak (ProgramData) + yerel + dolaşan — okumada BİRLEŞTİRİLİR; çözülemeyen ya da boş klasör atlanır.
    private static IEnumerable<string> Paths()
    {
        var folders = new[]
        {
            Environment.SpecialFolder.CommonApplicationData,
            Environment.SpecialFolder.LocalApplicationData,
            Environment.SpecialFolder.ApplicationData,
        };
        foreach (var folder in folders)
        {
            string root;
            try { root = Environment.GetFolderPath(folder); }
            catch { continue; }
            if (!string.IsNullOrEmpty(root))
                yield return Path.Combine(root, "JalvaVik", FileName);
        }
    }

    /// <summary>Her parmak izi için kayıt satırı yazar (kayıt JSON → base64; imza HMAC). Kayıt null ya da ne token ne deneme başlangıcı varsa kasayı siler.</summary>
    public void Save(LicenseVaultRecord? record, IReadOnlyCollection<string> fingerprints)
    {
        // A record with no token and no positive trial start counts as empty and deletes every
        // copy instead of being written.
        if (record is null || (string.IsNullOrEmpty(record.Token) && record.TrialStartedAt <= 0))
        {
            Clear();
            return;
        }
        string payload = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(record)));
        var lines = new List<string>();
        // One line per distinct normalized fingerprint, each signed over its own fingerprint, so
        // the record still loads if only one of them matches later.
        foreach (string fp in Normalize(fingerprints))
            lines.Add($"{fp}|{payload}|{Sign(fp, payload)}");
        // With no usable fingerprint nothing is written and existing files are left untouched.
        if (lines.Count == 0) return;
        string text = string.Join("\n", lines);
        foreach (string p in Paths())                                                // tüm konumlara aynı içerik (Load birleştirir)
        {
            try { Directory.CreateDirectory(Path.GetDirectoryName(p)!); File.WriteAllText(p, text); }
            catch { /* sessiz: bir konuma yazılamazsa diğerleri yeterli */ }
        }
    }

    /// <summary>Bu makinenin parmak izlerinden biriyle eşleşen, imzası geçerli ve çözülebilir kayıtları tüm konumlardan okuyup birleştirir; yoksa null.</summary>
    public LicenseVaultRecord? Load(IReadOnlyCollection<string> fingerprints)
    {
        // Fingerprints are trimmed and uppercased the same way as in Save, so lookups agree with
        // what was signed.
        HashSet<string> set = Normalize(fingerprints).ToHashSet(StringComparer.OrdinalIgnoreCase);
        if (set.Count == 0) return null;
        LicenseVaultRecord? best = null;
        foreach (string path in Paths())
        try
        {
            if (!File.Exists(path)) continue;
            foreach (string line in File.ReadAllLines(path))
            {
                string[] parts = line.Split('|');
                if (parts.Length != 3) continue;
                string fp = parts[0].Trim(), payload = parts[1].Trim(), mac = parts[2].Trim();
                // Lines for other machines' fingerprints are skipped, so one file can carry
                // records for several fingerprints.
                if (!set.Contains(fp)) continue;
                // sabit-zamanlı imza denetimi
                if (!CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(Sign(fp, payload)), Encoding.ASCII.GetBytes(mac))) continue;
                var rec = JsonSerializer.Deserialize<LicenseVaultRecord>(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
                if (rec is not null) best = Merge(best, rec);
            }
        }
        catch { /* sessiz */ }
        return best;
    }

    // Geçerli kayıtların BİRLEŞİMİ: ilk dolu token + en erken deneme başlangıcı + ilk dolu sahip adı.
    private static LicenseVaultRecord? Merge(LicenseVaultRecord? a, LicenseVaultRecord b)
    {
        if (a is null) return b;
        // The first non-empty token read wins, so the order of Paths decides which token survives
        // when the files disagree.
        string? token = !string.IsNullOrEmpty(a.Token) ? a.Token : b.Token;
        // The earliest positive trial start wins; when one side is zero or negative the larger
        // value is kept, so an unset start never hides a real one.
        long ts = a.TrialStartedAt > 0 && b.TrialStartedAt > 0 ? Math.Min(a.TrialStartedAt, b.TrialStartedAt)
                  : Math.Max(a.TrialStartedAt, b.TrialStartedAt);
        string? holder = a.Holder ?? b.Holder;
        return new LicenseVaultRecord(token, ts, holder);
    }

    /// <summary>Tüm konumlardaki kasa dosyalarını siler; silinemeyen atlanır.</summary>
    public void Clear()
    {
        foreach (string p in Paths())
            try { if (File.Exists(p)) File.Delete(p); } catch { }
    }

    private static IEnumerable<string> Normalize(IReadOnlyCollection<string> fingerprints) =>
        fingerprints.Where(f => !string.IsNullOrWhiteSpace(f)).Select(f => f.Trim().ToUpperInvariant()).Distinct();

    private static string Sign(string fingerprint, string payload)
    {
        using var h = new HMACSHA256(Encoding.UTF8.GetBytes(Seed));
        byte[] dig = h.ComputeHash(Encoding.UTF8.GetBytes(fingerprint + "|" + payload));
        return Convert.ToHexString(dig).ToLowerInvariant();
    }
}

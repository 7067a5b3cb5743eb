using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace JalvaVik.Infrastructure.Services;

/// <summary>Lisans token doğrulama sonucu (kullanıcıya gösterilecek açıklamayla).</summary>
public sealed record TokenResult(TokenStatus Status, LicenseTokenPayload? Payload)
{
    /// <summary>Lisans geçerli mi?</summary>
    public bool Ok => Status == TokenStatus.Valid;

    /// <summary>Kullanıcıya gösterilecek durum açıklaması.</summary>
    public string Aciklama => Status switch
    {
        TokenStatus.Valid => "Lisans geçerli.",
        TokenStatus.BadFormat => "Lisans dosyası okunamadı (biçim bozuk).",
        TokenStatus.BadSignature => "Lisans imzası geçersiz — dosya değiştirilmiş olabilir.",
        TokenStatus.WrongMachine => "Bu lisans BAŞKA bir bilgisayar için üretilmiş.",
        TokenStatus.Expired => "Lisans süresi dolmuş.",
        TokenStatus.UnsupportedVersion => "Lisans sürümü bu uygulama tarafından desteklenmiyor.",
        TokenStatus.UnknownKey => "Lisansı imzalayan anahtar tanınmıyor (uygulamayı güncelleyin).",
        TokenStatus.WrongApp => "Bu lisans BAŞKA bir ürün için üretilmiş (JalvaVik lisansı değil).",
        _ => "Lisans doğrulanamadı.",
    };
}

/// <summary>
/// Lisans token'ı (sürüm 1) doğrulama.
/// Biçim: base64url(payload-json) + "." + base64url(imza). İmza: PAYLOAD metni ASCII baytları üzerinde ECDSA P-256 / SHA-256.
/// İstemci genel anahtarla yalnız DOĞRULAR (imzalayamaz).
/// Doğrulama fail-closed'dur: yanlış biçim/imza/sürüm/ürün/makine, süresi dolmuş ya da bilinmeyen anahtar asla Valid DÖNMEZ.
/// </summary>
public static class LicenseToken
{
    /// <summary>Token biçimi sürümü (payload.v). Yük base64 JSON'dur — şifrelenmiş DEĞİL; yalnız imzalanır/doğrulanır.</summary>
    public const int Version = 1;

    /// <summary>Token'ı doğrular: biçim → sürüm → anahtar → imza → ürün (app) → makine (fp) → son kullanma (exp). İlk başarısız kontrol döner.</summary>
    /// <param name="token">Lisans token metni ("payloadB64.imzaB64").</param>
    /// <param name="fingerprints">Bu makinenin olası parmak izleri — herhangi biriyle eşleşirse bu makineye üretilmiş kabul edilir.</param>
    /// <param name="publicKeysByKid">Anahtar kimliği (kid) → genel anahtar.</param>
    /// <param name="now">O anki zaman.</param>
    public static TokenResult Verify(
        string token,
        IReadOnlyCollection<string> fingerprints,
        IReadOnlyDictionary<string, ECDsa> publicKeysByKid,
        DateTimeOffset now)
    {
        if (string.IsNullOrWhiteSpace(token)) return new TokenResult(TokenStatus.BadFormat, null);

        int dot = token.IndexOf('.');
        // The dot must have at least one character on each side; a leading or trailing dot, or no
        // dot at all, is a format error.
        if (dot <= 0 || dot >= token.Length - 1) return new TokenResult(TokenStatus.BadFormat, null);

        string payloadB64 = token[..dot];
        LicenseTokenPayload? payload;
        try
        {
            payload = JsonSerializer.Deserialize<LicenseTokenPayload>(B64UrlDecode(payloadB64));
        }
        catch
        {
            return new TokenResult(TokenStatus.BadFormat, null);
        }

        if (payload is null) return new TokenResult(TokenStatus.BadFormat, null);
        // Version and key are checked before the signature, so these two results can come from an
        // unsigned payload.
        if (payload.v != Version) return new TokenResult(TokenStatus.UnsupportedVersion, payload);
        if (string.IsNullOrEmpty(payload.kid) || !publicKeysByKid.TryGetValue(payload.kid, out ECDsa? pub))
            return new TokenResult(TokenStatus.UnknownKey, payload);

        byte[] sig;
        try
        {
            sig = B64UrlDecode(token[(dot + 1)..]);
        }
        catch
        {
            return new TokenResult(TokenStatus.BadFormat, payload);
        }

        // İmza biçimi IEEE P1363 (r||s sabit uzunluk).
        bool good;
        try
        {
            // The signature covers the base64url payload text as sent, not the decoded JSON, so
            // re-encoding the payload before verifying would break every token.
            good = pub.VerifyData(
                Encoding.ASCII.GetBytes(payloadB64),                 // imza PAYLOAD metni üzerinde
                sig,
                HashAlgorithmName.SHA256,
                DSASignatureFormat.IeeeP1363FixedFieldConcatenation);
        }
        catch
        {
            // A malformed signature that makes VerifyData throw is reported as BadSignature, the
            // same as a clean mismatch.
            return new TokenResult(TokenStatus.BadSignature, payload);
        }
        if (!good) return new TokenResult(TokenStatus.BadSignature, payload);

        // The product check runs only after the signature passes, so an unsigned payload can never
        // steer which error the user sees beyond format, version or key.
        if (!string.Equals(LicenseApps.Normalize(payload.app), "pg", StringComparison.Ordinal))
            return new TokenResult(TokenStatus.WrongApp, payload);
        // The token matches if any candidate fingerprint equals fp ignoring case; an empty
        // candidate list always gives WrongMachine.
        if (!fingerprints.Any(f => string.Equals(payload.fp, f, StringComparison.OrdinalIgnoreCase)))
            return new TokenResult(TokenStatus.WrongMachine, payload);
        // A token without exp never expires; one whose exp equals now is still valid, since only a
        // strictly earlier time counts as expired.
        if (payload.exp is long exp && DateTimeOffset.FromUnixTimeSeconds(exp) < now)
            return new TokenResult(TokenStatus.Expired, payload);
        return new TokenResult(TokenStatus.Valid, payload);
    }

    /// <summary>Tek parmak izli kısayol.</summary>
    public static TokenResult Verify(string token, string fingerprint,
        IReadOnlyDictionary<string, ECDsa> publicKeysByKid, DateTimeOffset now) =>
        Verify(token, new[] { fingerprint }, publicKeysByKid, now);

    /// <summary>İmzayı DOĞRULAMADAN yükü (fp/exp/app) okur. Geçerli/geçersiz/süresi dolmuş fark etmez; yük okunamazsa null. ASLA doğrulama için kullanılmaz.</summary>
    public static LicenseTokenPayload? PeekPayload(string? token)
    {
        if (string.IsNullOrWhiteSpace(token)) return null;
        int dot = token.IndexOf('.');
        // Unlike Verify, a token with nothing after the dot still yields a payload here.
        if (dot <= 0) return null;
        try { return JsonSerializer.Deserialize<LicenseTokenPayload>(B64UrlDecode(token[..dot])); }
        catch { return null; }
    }

    // ---- bayt temelinde base64url çözme ----

    private static byte[] B64UrlDecode(string s)
    {
        s = s.Replace('-', '+').Replace('_', '/');
        // Restores the padding base64url drops: a 6-character input gets two "=" to reach 8, and a
        // length already divisible by 4 gets none.
        s = s.PadRight(s.Length + ((4 - s.Length % 4) % 4), '=');
        return Convert.FromBase64String(s);
    }
}

using System.Security.Cryptography;

namespace JalvaVik.Infrastructure.Services;

/// <summary>
/// Lisans imzalarını doğrulayan genel anahtarlar (kid → ECDSA P-256). Programın kurduğu halka
/// hiçbir anahtar taşımaz ve ayar, dosya ya da ortam değişkeninden anahtar okumaz; bu yüzden her
/// token reddedilir. <see cref="ExtraKids"/> yerleşik olmayan anahtarları adlandırır (sayfa uyarır).
/// </summary>
public sealed class LicenseKeyRing
{
    public LicenseKeyRing() : this(new Dictionary<string, ECDsa>(), []) { }

    public LicenseKeyRing(IReadOnlyDictionary<string, ECDsa> keys, IReadOnlyList<string> extraKids)
    {
        Keys = keys;
        ExtraKids = extraKids;
    }

    public IReadOnlyDictionary<string, ECDsa> Keys { get; }

    public IReadOnlyList<string> ExtraKids { get; }
}

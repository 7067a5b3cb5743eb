namespace JalvaVik.Infrastructure.Services;

/// <summary>
/// Lisans durum raporu.
/// </summary>
public sealed record LicenseStatus(
    bool Licensed, bool Trial, bool Demo, string Durum, string Mesaj,
    string? Holder = null, string? Tier = null,
    DateTimeOffset? ValidUntil = null, DateTimeOffset? IssuedAt = null,
    string? Kid = null, bool TrialUsed = false)
{
    /// <summary>Geçerlilik bitimine kalan tam gün (geçerlilik yoksa null).</summary>
    public int? KalanGun => ValidUntil is { } v
        ? Math.Max(0, (int)Math.Ceiling((v - DateTimeOffset.UtcNow).TotalDays)) : null;
}

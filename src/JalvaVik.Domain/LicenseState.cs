/*
 * Holds local license details: the key, a machine fingerprint, holder, tier, owner and Kid fields,
 * and timestamps for issue, trial start, validity end and the last check.
 */
namespace JalvaVik.Domain;

/// <summary>
/// Yerel lisans durumu (tek satir, Id = 1).
/// </summary>
public class LicenseState
{
    public int Id { get; set; } = 1;

    public string LicenseKey { get; set; } = "";

    public string MachineFingerprint { get; set; } = "";

    /// <summary>
    /// IsLicensed and Trial are separate flags, and nothing here keeps them consistent with each
    /// other.
    /// </summary>
    public bool IsLicensed { get; set; }

    public string Holder { get; set; } = "";

    public string Tier { get; set; } = "";

    public string Kid { get; set; } = "";

    /// <summary>
    /// Each timestamp is nullable, so a null value means that point in time has not been set.
    /// </summary>
    public DateTimeOffset? IssuedAt { get; set; }

    public string Owner { get; set; } = "";

    public bool Trial { get; set; }

    public DateTimeOffset? TrialStartedAt { get; set; }

    public DateTimeOffset? ValidUntil { get; set; }

    public DateTimeOffset? CheckedAt { get; set; }
}

/*
 * Machine identity contract: fingerprints, their components and seal, plus an identity strength
 * scale.
 */
namespace JalvaVik.Infrastructure.Services;

public enum MachineIdStrength
{
    Weak = 1,
    Install = 2,
    Hardware = 3,
}

public interface IMachineFingerprintService
{
    string GetFingerprint();
    MachineIdComponent SealComponent { get; }
    bool HasHardwareIdentity { get; }
    IReadOnlyList<string> GetAcceptableFingerprints();
    IReadOnlyList<MachineIdComponent> GetComponents();
    string GetBundle();
    string FingerprintDisplay();
}

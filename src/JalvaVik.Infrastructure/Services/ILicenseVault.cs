/*
 * Saves, loads and clears a license record bound to machine fingerprints.
 */
namespace JalvaVik.Infrastructure.Services;

public interface ILicenseVault
{
    void Save(LicenseVaultRecord record, IReadOnlyCollection<string> fingerprints);
    LicenseVaultRecord? Load(IReadOnlyCollection<string> fingerprints);
    void Clear();
}

/*
 * Ranks the five source keys into strength tiers and gives each a display name; any unknown key
 * counts as weak and is shown by the key itself.
 */
namespace JalvaVik.Infrastructure.Services;

/// <summary>
/// Makine kimliği kaynak anahtarları: adları ve güçleri. Sayfa bileşeni
/// <c>lisans.bilesen.&lt;kaynak&gt;</c> ile adlandırır; çeviri yoksa <see cref="Ad"/> kullanılır.
/// </summary>
public static class MachineIdSource
{
    public const string DmiUuid = "dmi_uuid";
    public const string MachineId = "machine_id";
    public const string MachineGuid = "machine_guid";
    public const string HostName = "hostname";
    public const string Mac = "mac";

    /// <summary>
    /// Only dmi_uuid is Hardware; hostname, mac and any unrecognised key fall to Weak.
    /// </summary>
    public static MachineIdStrength Strength(string source) => source switch
    {
        DmiUuid => MachineIdStrength.Hardware,
        MachineId or MachineGuid => MachineIdStrength.Install,
        _ => MachineIdStrength.Weak,
    };

    /// <summary>
    /// Weak sources are left out of the acceptable fingerprints in MachineFingerprintService.
    /// </summary>
    public static bool IsWeak(string source) => Strength(source) == MachineIdStrength.Weak;

    public static string Ad(string source) => source switch
    {
        DmiUuid => "Anakart UUID",
        MachineId => "Sistem kimliği (machine-id)",
        MachineGuid => "Windows MachineGuid",
        HostName => "Bilgisayar adı",
        Mac => "Ağ kartı (MAC)",
        _ => source,
    };
}

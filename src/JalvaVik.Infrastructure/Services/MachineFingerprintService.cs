using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace JalvaVik.Infrastructure.Services;

/// <summary>
/// Bu makinenin kimlik kaynaklarını okur (Linux: DMI ürün UUID'si, /etc/machine-id; Windows:
/// MachineGuid; her yerde bilgisayar adı ve MAC) ve her birinden karma bir parmak izi üretir.
/// Ham seri numaraları hiçbir yerde gösterilmez; yalnız karmaları kullanılır.
/// </summary>
public sealed class MachineFingerprintService : IMachineFingerprintService
{
    private readonly IReadOnlyList<MachineIdComponent> _components;
    private readonly string _fingerprint;

    public MachineFingerprintService()
    {
        var list = new List<MachineIdComponent>();
        void Add(string source, string? raw)
        {
            if (!string.IsNullOrWhiteSpace(raw)) list.Add(new(source, Hash(source + "|" + raw.Trim().ToUpperInvariant())));
        }
        if (OperatingSystem.IsLinux())
        {
            Add(MachineIdSource.DmiUuid, ReadFile("/sys/class/dmi/id/product_uuid"));
            Add(MachineIdSource.MachineId, ReadFile("/etc/machine-id"));
        }
        if (OperatingSystem.IsWindows())
            Add(MachineIdSource.MachineGuid, Microsoft.Win32.Registry.GetValue(
                @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography", "MachineGuid", null) as string);
        Add(MachineIdSource.HostName, Environment.MachineName);
        Add(MachineIdSource.Mac, FirstMac());
        _components = list.OrderByDescending(c => MachineIdSource.Strength(c.Source)).ToList();
        // The strongest source seals the machine; with no source at all, the host name still gives
        // a stable, non-empty fingerprint.
        SealComponent = _components.FirstOrDefault() ?? new(MachineIdSource.HostName, Hash("host|" + Environment.MachineName));
        _fingerprint = SealComponent.Fingerprint;
    }

    public MachineIdComponent SealComponent { get; }

    public bool HasHardwareIdentity => _components.Any(c => MachineIdSource.Strength(c.Source) == MachineIdStrength.Hardware);

    public string GetFingerprint() => _fingerprint;

    /// <summary>The primary fingerprint plus every non-weak component's, so a token bound to one of them survives a change of another.</summary>
    public IReadOnlyList<string> GetAcceptableFingerprints() =>
        new[] { _fingerprint }.Concat(_components.Where(c => !MachineIdSource.IsWeak(c.Source)).Select(c => c.Fingerprint))
            .Distinct().ToList();

    public IReadOnlyList<MachineIdComponent> GetComponents() => _components;

    public string GetBundle() => string.Join(",", _components.Select(c => c.Source + ":" + c.Fingerprint));

    public string FingerprintDisplay() => string.Join("-", _fingerprint.Chunk(4).Select(c => new string(c)));

    private static string? ReadFile(string path)
    {
        try { return File.Exists(path) ? File.ReadAllText(path) : null; }
        catch { return null; }
    }

    private static string? FirstMac()
    {
        try
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().ToString())
                .Where(m => m.Length > 0 && m.Any(ch => ch != '0'))
                .OrderBy(m => m, StringComparer.Ordinal)
                .FirstOrDefault();
        }
        catch { return null; }
    }

    /// <summary>SHA-256 of the text, as 20 characters of base32 ([A-Z2-7]).</summary>
    private static string Hash(string text)
    {
        const string alfabe = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";
        var h = SHA256.HashData(Encoding.UTF8.GetBytes("pg-mid|" + text));
        var sb = new StringBuilder();
        for (int i = 0; i < 20; i++) sb.Append(alfabe[h[i] & 31]);
        return sb.ToString();
    }
}

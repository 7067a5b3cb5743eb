using JalvaVik.Domain;

namespace JalvaVik.Infrastructure.Services;

/// <summary>
/// Etkin mikser ve iki mikserin bağlantı ayarları — SceneConfig satırının mikser sütunlarından her
/// okumada yeniden kurulur, kendisi saklanmaz.
/// </summary>
public sealed record MixerSettings(string Kind, ObsSettings Obs, VmixSettings Vmix)
{
    public bool IsVmix => MixerControlService.IsVmix(Kind);

    /// <summary>The auto-connect flag of the active mixer.</summary>
    public bool AutoConnect => IsVmix ? Vmix.AutoConnect : Obs.AutoConnect;

    public string Label => IsVmix ? "vMix" : "OBS";

    /// <summary>A blank host means this machine and a port of 0 or less the mixer's default port.</summary>
    public static MixerSettings From(SceneConfig? c)
    {
        c ??= new SceneConfig();
        static string Host(string? h) => string.IsNullOrWhiteSpace(h) ? "127.0.0.1" : h.Trim();
        return new(MixerControlService.IsVmix(c.MixerKind) ? "vmix" : "obs",
            new ObsSettings(c.ObsAutoConnect, Host(c.ObsHost), c.ObsPort > 0 ? c.ObsPort : 4455, c.ObsPassword ?? "",
                c.ObsSceneName ?? "", c.ObsHideUnassigned),
            new VmixSettings(c.VmixAutoConnect, Host(c.VmixHost), c.VmixPort > 0 ? c.VmixPort : 8088, c.VmixUser ?? "",
                c.VmixPassword ?? "", c.VmixInputName ?? ""));
    }
}

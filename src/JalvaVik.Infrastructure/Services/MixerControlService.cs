using JalvaVik.Domain;

namespace JalvaVik.Infrastructure.Services;

/// <summary>
/// Miksere göre yönlendirme: etkin tip OBS ise mevcut <see cref="ObsControlService"/>,
/// vMix ise <see cref="VmixControlService"/> kullanılır. UI tek bir arayüzle konuşur.
/// </summary>
public sealed class MixerControlService
{
    /// <summary>
    /// Both services are held together so each call can pick one per request from the settings it
    /// is given; switching mixers needs no new instance.
    /// </summary>
    private readonly ObsControlService _obs;
    private readonly VmixControlService _vmix;

    public MixerControlService(ObsControlService obs, VmixControlService vmix)
    {
        _obs = obs;
        _vmix = vmix;
    }

    /// <summary>
    /// Null or blank counts as not vMix, so any kind other than "vmix" (case and surrounding spaces
    /// ignored) routes to OBS.
    /// </summary>
    public static bool IsVmix(string? kind) =>
        string.Equals((kind ?? "").Trim(), "vmix", StringComparison.OrdinalIgnoreCase);

    /// <summary>Etkin miksere bağlı mı.</summary>
    public bool Connected(MixerSettings s) => s.IsVmix ? _vmix.Connected : _obs.Connected;

    /// <summary>Etkin mikserin son hatası.</summary>
    public string LastError(MixerSettings s) => s.IsVmix ? _vmix.LastError : _obs.LastError;

    /// <summary>
    /// sceneName and live reach only OBS; the vMix path ignores them and works from the windows
    /// alone.
    /// </summary>
    public Task<ObsApplyResult> ApplyWindowsAsync(MixerSettings s, IReadOnlyList<LayoutWindow> windows,
        string? sceneName = null, bool live = false, CancellationToken ct = default) =>
        s.IsVmix
            ? _vmix.ApplyWindowsAsync(s.Vmix, windows, ct)
            : _obs.ApplyWindowsAsync(s.Obs, windows, sceneName, live, ct);

    /// <summary>Pencere girdilerini mikserden gizler.</summary>
    public Task<ObsApplyResult> HideWindowsAsync(MixerSettings s, IReadOnlyList<LayoutWindow> windows,
        string? sceneName = null, CancellationToken ct = default) =>
        s.IsVmix
            ? _vmix.HideWindowsAsync(s.Vmix, windows, ct)
            : _obs.HideWindowsAsync(s.Obs, windows, sceneName, ct);

    /// <summary>OBS sahne kurulumu — vMix için anlamsız (kaynaklar otomatik oluşmaz).</summary>
    public Task<ObsSetupResult> RebuildScenesAsync(MixerSettings s, IReadOnlyList<ObsScenePlan> plan,
        string outputUrl, CancellationToken ct = default) =>
        s.IsVmix
            ? Task.FromResult(new ObsSetupResult(false, 0, 0, "Sahne kurulumu yalnız OBS'te desteklenir (vMix'te kaynak oluşturulmaz).", Array.Empty<string>()))
            : _obs.RebuildScenesAsync(s.Obs, plan, outputUrl, ct);

    /// <summary>Tek sahne için kurulum — vMix'te desteklenmez.</summary>
    public Task<ObsSceneSetupResult> SetupSceneAsync(MixerSettings s, ObsScenePlan plan,
        string outputUrl, bool assignNames = true, CancellationToken ct = default) =>
        s.IsVmix
            ? Task.FromResult(ObsSceneSetupResult.Fail("Kaynak oluşturma yalnız OBS'te desteklenir (vMix'te kaynak oluşturulmaz)."))
            : _obs.SetupSceneAsync(s.Obs, plan, outputUrl, assignNames, ct);

    /// <summary>Etkin mikserle bağla-ve-sına.</summary>
    public Task<ObsApplyResult> TestAsync(MixerSettings s, CancellationToken ct = default) =>
        s.IsVmix ? _vmix.TestAsync(s.Vmix, ct) : _obs.TestAsync(s.Obs, ct);

    /// <summary>Etkin mikserin API'sine ulaşılabiliyor mu?</summary>
    public Task<bool> PingAsync(MixerSettings s, CancellationToken ct = default) =>
        s.IsVmix ? _vmix.PingAsync(s.Vmix, ct) : _obs.PingAsync(s.Obs, ct);

    /// <summary>
    /// For vMix nothing is refreshed and 0 is returned, so callers cannot tell "no browsers" from
    /// "not applicable".
    /// </summary>
    public Task<int> RefreshOutputBrowsersAsync(MixerSettings s, CancellationToken ct = default) =>
        s.IsVmix ? Task.FromResult(0) : _obs.RefreshOutputBrowsersAsync(s.Obs, ct);

    /// <summary>Sahnelerdeki / girdilerdeki kullanılabilir kaynak adları (OBS inputs / vMix inputs).</summary>
    public Task<IReadOnlyList<string>> GetSourceNamesAsync(MixerSettings s, CancellationToken ct = default) =>
        s.IsVmix ? _vmix.GetSourceNamesAsync(s.Vmix, ct) : _obs.GetSourceNamesAsync(s.Obs, ct);

    /// <summary>Etkin miksere gönderilecek pencere başına kaynak adı (tersi SetSourceName).</summary>
    public static string SourceNameOf(MixerSettings s, LayoutWindow w) =>
        s.IsVmix ? (w.VmixSourceName ?? "") : (w.ObsSourceName ?? "");

    /// <summary>
    /// A null value is stored as an empty string, so SourceNameOf reads back "" rather than null
    /// after a clear.
    /// </summary>
    public static void SetSourceName(MixerSettings s, LayoutWindow w, string value)
    {
        // Only the active mixer's name is written; the other mixer's stored name on the window is
        // left untouched.
        if (s.IsVmix) w.VmixSourceName = value ?? "";
        else w.ObsSourceName = value ?? "";
    }
}

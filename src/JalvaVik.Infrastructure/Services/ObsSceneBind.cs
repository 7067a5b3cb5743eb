using JalvaVik.Domain;

namespace JalvaVik.Infrastructure.Services;

/// <summary>
/// OBS sahne kurulumu sonucu. Ok=false → Error dolu, Notes boş.
/// </summary>
public sealed record ObsSceneSetupResult(
    bool Ok,
    string? Scene = null,
    bool SceneCreated = false,
    int Created = 0,
    int Linked = 0,
    int Kept = 0,
    string? Error = null,
    IReadOnlyList<string>? Notes = null)
{
    /// <summary>
    /// Failure always carries an empty Notes array rather than null, so callers can enumerate Notes
    /// without a null check after a failed setup.
    /// </summary>
    public static ObsSceneSetupResult Fail(string error) =>
        new(Ok: false, Error: error, Notes: Array.Empty<string>());
}

/// <summary>
/// Pencere ↔ OBS kaynağı bağlantısı: pencere, bağlanma durumu ve kaynak adı.
/// </summary>
public sealed record ObsWindowBind(LayoutWindow Window, ObsBindState State, string SourceName);

/// <summary>
/// Bir OBS sahnesi + pencerelerin bağlanma durumu.
/// </summary>
public sealed record ObsSceneBind(
    int SceneId, string SceneName, IReadOnlyList<ObsWindowBind> Windows)
{
    /// <summary>
    /// Each window falls in exactly one state, so the three counts always add up to Windows.Count.
    /// </summary>
    public int BoundCount   => Windows.Count(w => w.State == ObsBindState.Bound);
    public int MatchCount   => Windows.Count(w => w.State == ObsBindState.Match);
    public int MissingCount => Windows.Count(w => w.State == ObsBindState.Missing);
}

/// <summary>Bağlantı planı: sahnelerin bağlantı durumu.</summary>
public sealed record ObsBindPlan(IReadOnlyList<ObsSceneBind> Scenes)
{
    /// <summary>
    /// Plan totals are recomputed from every scene on each read; nothing is cached.
    /// </summary>
    public int Bound   => Scenes.Sum(s => s.BoundCount);
    public int Match   => Scenes.Sum(s => s.MatchCount);
    public int Missing => Scenes.Sum(s => s.MissingCount);
    public int Total   => Bound + Match + Missing;
    /// <summary>
    /// True when at least one window has a known source, bound or matched; a plan with only missing
    /// windows gives false.
    /// </summary>
    public bool HasKnown => Bound + Match > 0;
}

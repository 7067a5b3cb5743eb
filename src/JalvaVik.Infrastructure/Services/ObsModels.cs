/*
 * Records holding OBS connection settings and the results of applying window layouts or setting up
 * scenes, with factory helpers for the three apply outcomes.
 */
using JalvaVik.Domain;

namespace JalvaVik.Infrastructure.Services;

public sealed record ObsSettings(
    bool AutoConnect,
    string Host,
    int Port,
    string Password,
    string SceneName,
    bool HideUnassigned = true);

public sealed record ObsApplyResult(bool Ok, bool Disabled, int Applied, string? Scene, string? Error)
{
    public static ObsApplyResult Success(int applied, string scene) => new(true, false, applied, scene, null);
    public static ObsApplyResult Fail(string error) => new(false, false, 0, null, error);
    /// <summary>
    /// Off sets Disabled with no error, so a turned-off integration is told apart from Fail, which
    /// leaves Disabled false and carries the error text.
    /// </summary>
    public static ObsApplyResult Off() => new(false, true, 0, null, null);
}

public sealed record ObsSetupResult(bool Ok, int Scenes, int Sources, string? Error, IReadOnlyList<string> Notes);
public sealed record ObsScenePlan(string SceneName, IReadOnlyList<LayoutWindow> Windows);

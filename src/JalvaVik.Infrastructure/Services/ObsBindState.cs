namespace JalvaVik.Infrastructure.Services;

/// <summary>
/// Three states numbered in declaration order; Exists and Adopted are the bind prompt's names for
/// Bound and Match.
/// </summary>
public enum ObsBindState
{
    Bound,
    Match,
    Missing,
    Exists = Bound,
    Adopted = Match,
}

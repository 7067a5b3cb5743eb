/*
 * Three possible binding outcomes: bound, match, or missing.
 */
namespace JalvaVik.Infrastructure.Services;

public enum ObsBindState
{
    Bound,
    Match,
    Missing,
}

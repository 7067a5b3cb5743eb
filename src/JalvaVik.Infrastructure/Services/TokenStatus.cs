/*
 * Result of checking a token: valid, or one reason it failed.
 */
namespace JalvaVik.Infrastructure.Services;

public enum TokenStatus
{
    Valid,
    BadFormat,
    BadSignature,
    WrongMachine,
    Expired,
    UnsupportedVersion,
    UnknownKey,
    WrongApp
}

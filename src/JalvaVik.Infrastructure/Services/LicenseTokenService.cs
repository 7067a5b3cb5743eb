/*
 * Defines the fields of a license token payload and normalises app codes, mapping null, empty or
 * unknown codes to LedPlayMeter.
 */
using System.Security.Cryptography;
using System.Text.Json;

namespace JalvaVik.Infrastructure.Services;

public sealed record LicenseTokenPayload(
    int v,
    string fp,
    string tier,
    bool trial,
    string holder,
    long iat,
    long? exp,
    string kid,
    string? app = null);

public static class LicenseApps
{
    public const string LedPlayMeter = "ldpm";
    public const string JalvaVik = "pg";

    public static string Normalize(string? raw)
    {
        var a = (raw ?? "").Trim().ToLowerInvariant();
        // Example: " PG " becomes "pg", while "xyz" becomes "ldpm".
        return a is LedPlayMeter or JalvaVik ? a : LedPlayMeter;
    }
}

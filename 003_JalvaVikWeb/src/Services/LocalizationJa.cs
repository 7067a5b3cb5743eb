namespace JalvaVik.Web.Services;

/// <summary>
/// Empty for now: Localization falls back to English for every key.
/// </summary>
public static class LocalizationJa
{
    public static readonly Dictionary<string, string> Strings = new();
}

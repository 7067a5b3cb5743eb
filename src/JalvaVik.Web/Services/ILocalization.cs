/*
 * Supplies localized texts by key and the current culture's details, and raises CultureChanged so
 * subscribers such as ProgramMonitor can redraw, since their texts are read at render time.
 */
namespace JalvaVik.Web.Services;

public interface ILocalization
{
    string CurrentCulture { get; }
    bool IsRtl { get; }
    string Dir { get; }

    /// <summary>
    /// Texts are read at render time.
    /// </summary>
    string T(string key);
    string T(string key, params object[] args);
    string TOr(string key, string fallback);
    void SetCulture(string code);
    event Action? CultureChanged;
    IReadOnlyList<(string Code, string Ad, string Bayrak)> AvailableCultures { get; }
}

/*
 * Holds per-culture string catalogs and resolves keys against the current culture of each
 * instance. On first access to Strings, Build uses reflection to gather each culture's private
 * static dictionary by a field name derived from its code, and keeps only the non-empty ones.
 * SetCulture changes the instance's culture and raises CultureChanged only on an actual change. T
 * and TOr both go through Lookup. The static MissingKeys and KeyReport compare each catalog with
 * the union of the Turkish and English keys.
 */
namespace JalvaVik.Web.Services;

/// <summary>
/// Runtime localization registry. Strings are held per culture in static
/// dictionaries. The lookup pipeline is: requested culture → English
/// (default) → Turkish.
/// </summary>
public partial class Localization : ILocalization
{
    /// <summary>Supported cultures in menu order: language code → display name → native name → flag.</summary>
    public static readonly (string Code, string DisplayName, string NativeName, string Flag)[] CultureList =
    [
        ("en", "English", "English", "🇬🇧"),
        ("tr", "Turkish", "Türkçe", "🇹🇷"),
        ("ar", "Arabic", "العربية", "🇸🇦"),
        ("fr", "French", "Français", "🇫🇷"),
        ("de", "German", "Deutsch", "🇩🇪"),
        ("es", "Spanish", "Español", "🇪🇸"),
        ("it", "Italian", "Italiano", "🇮🇹"),
        ("ja", "Japanese", "日本語", "🇯🇵"),
        ("ru", "Russian", "Русский", "🇷🇺"),
    ];

    public const string DefaultCulture = "en";

    private string _current = DefaultCulture;

    /// <summary>
    /// Build is deferred until Strings is first read. By then, the per-culture fields declared
    /// further down have already been assigned by the static initializers, so reflection does not
    /// read null values. The default Lazy mode also runs Build only once across threads.
    /// </summary>
    private static readonly System.Lazy<Dictionary<string, Dictionary<string, string>>> _stringsLazy =
        new(Build);

    public Localization() { }

    // CultureList[i].Code → static field name (e.g. "en" → EnStrings).
    private static Dictionary<string, Dictionary<string, string>> Build()
    {
        // Case-insensitive keys let MissingKeys accept a culture such as "EN". Lookup already
        // passes lowercase codes.
        var map = new Dictionary<string, Dictionary<string, string>>(System.StringComparer.OrdinalIgnoreCase);
        foreach (var c in CultureList)
        {
            // code "en" → field "EnStrings"
            string fieldName = char.ToUpperInvariant(c.Code[0]) + c.Code[1..].ToLowerInvariant() + "Strings";
            var field = typeof(Localization).GetField(fieldName,
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            // A missing field or an empty dictionary leaves that culture out of the map. Lookup
            // then falls straight through to the fallbacks, and MissingKeys reports every master
            // key for it.
            if (field?.GetValue(null) is Dictionary<string, string> dict && dict.Count > 0)
                map[c.Code] = dict;
        }
        return map;
    }

    public IReadOnlyList<(string Code, string Ad, string Bayrak)> AvailableCultures { get; } =
        CultureList.Select(c => (c.Code, c.NativeName, c.Flag)).ToList();

    public string CurrentCulture => _current;

    /// <summary>
    /// Arabic is the only right-to-left culture in the list.
    /// </summary>
    public bool IsRtl => _current == "ar";

    public string Dir => IsRtl ? "rtl" : "ltr";

    public event System.Action? CultureChanged;

    public void SetCulture(string code)
    {
        if (string.IsNullOrWhiteSpace(code)) return;
        // Input is normalized before the ordinal match against the lowercase codes, so " TR "
        // becomes "tr" and is accepted.
        code = code.Trim().ToLowerInvariant();
        // Only accept supported cultures.
        if (!CultureList.Any(c => c.Code == code)) return;
        // Returning early here keeps subscribers from re-rendering when the culture has not
        // changed.
        if (code == _current) return;
        _current = code;
        CultureChanged?.Invoke();
    }

    public string T(string key) => Lookup(key) ?? key;

    public string T(string key, params object[] args)
    {
        var s = T(key);
        // With no arguments, braces in the text are returned as they are, with no Format call.
        if (args is null || args.Length == 0) return s;
        // A template whose placeholders do not fit the arguments, such as "{2}" with one argument,
        // yields the raw text instead of throwing.
        try { return string.Format(s, args); }
        catch (System.FormatException) { return s; }
    }

    /// <summary>
    /// Unlike T, a miss returns the caller's fallback rather than the key itself.
    /// </summary>
    public string TOr(string key, string fallback) => Lookup(key) ?? fallback;

    private string? Lookup(string key)
    {
        // A null or empty key counts as a miss, so T returns the key unchanged and TOr returns the
        // fallback.
        if (string.IsNullOrEmpty(key)) return null;
        var dict = Strings;
        // For example, with "fr" current and a key present only in the Turkish catalog, this step
        // misses, the English step misses, and the Turkish step returns the value.
        if (dict.TryGetValue(_current, out var curDict) && curDict.TryGetValue(key, out var val)) return val;
        // The culture guard skips a second English lookup when English is already current.
        if (_current != DefaultCulture && dict.TryGetValue(DefaultCulture, out var enDict) && enDict.TryGetValue(key, out var enVal)) return enVal;
        if (_current != "tr" && dict.TryGetValue("tr", out var trDict) && trDict.TryGetValue(key, out var trVal)) return trVal;
        return null;
    }

    // ------------------------------------------------------------------
    //  Per-culture dictionaries.
    // ------------------------------------------------------------------

    private static readonly Dictionary<string, string> EnStrings = LocalizationEn.Strings;
    private static readonly Dictionary<string, string> TrStrings = LocalizationTr.Strings;
    private static readonly Dictionary<string, string> ArStrings = LocalizationAr.Strings;
    private static readonly Dictionary<string, string> FrStrings = LocalizationFr.Strings;
    private static readonly Dictionary<string, string> DeStrings = LocalizationDe.Strings;
    private static readonly Dictionary<string, string> EsStrings = LocalizationEs.Strings;
    private static readonly Dictionary<string, string> ItStrings = LocalizationIt.Strings;
    private static readonly Dictionary<string, string> JaStrings = LocalizationJa.Strings;
    private static readonly Dictionary<string, string> RuStrings = LocalizationRu.Strings;

    // Aggregate of all cultures, built lazily.
    private static Dictionary<string, Dictionary<string, string>> Strings => _stringsLazy.Value;

    /// <summary>
    /// Returns the set of keys present in the Turkish or English catalog but
    /// missing in the requested culture.
    /// </summary>
    public static IReadOnlyList<string> MissingKeys(string culture)
    {
        var dict = Strings;
        var masterSet = new HashSet<string>(System.StringComparer.Ordinal);
        if (dict.TryGetValue("tr", out var tr)) masterSet.UnionWith(tr.Keys);
        if (dict.TryGetValue(DefaultCulture, out var en)) masterSet.UnionWith(en.Keys);
        // An unknown or empty culture is missing every master key.
        if (!dict.TryGetValue(culture, out var cur))
            return masterSet.OrderBy(k => k, System.StringComparer.Ordinal).ToList();
        return masterSet.Where(k => !cur.ContainsKey(k))
                       .OrderBy(k => k, System.StringComparer.Ordinal)
                       .ToList();
    }

    /// <summary>Coverage summary per culture.</summary>
    public static IReadOnlyList<(string Culture, int Total, int Missing)> KeyReport()
        => CultureList.Select(c => (
            c.Code,
            Strings.TryGetValue(c.Code, out var d) ? d.Count : 0,
            MissingKeys(c.Code).Count))
            .ToList();
}

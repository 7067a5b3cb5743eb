/*
 * Queries TheSportsDB's JSON API for a country's leagues, a league's teams and a team's roster,
 * and maps the results into domain records wrapped in IngestResult. Each query builds its URL from
 * Root, fetches and parses it with GetJsonAsync, locates the result array with FirstArray and
 * reads trimmed string fields with Str, skipping entries that have no name. A roster needs two
 * requests in order: a team search that yields the team id, then the player lookup for that id.
 * Exceptions inside each query are logged and turned into a readable message by FriendlyError
 * instead of being rethrown.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using JalvaVik.Domain;

namespace JalvaVik.Infrastructure.Services;

/// <summary>
/// Every failure path below passes an empty list as Data rather than null, so callers can enumerate
/// Data without checking Ok first.
/// </summary>
public record IngestResult<T>(bool Ok, T Data, string? Error);

/// <summary>
/// TheSportsDB (v1 JSON, anahtar "3" ucretsiz) istemcisi: ulke → ligler, lig → takimlar, takim → kadro.
/// Liste tek cagrida geliyor.
/// </summary>
public class TheSportsDbClient
{
    private readonly HttpClient _http;
    private readonly TheSportsDbOptions _opts;
    private readonly ILogger<TheSportsDbClient> _log;

    public TheSportsDbClient(HttpClient http, IOptions<TheSportsDbOptions> opts, ILogger<TheSportsDbClient> log)
    {
        _http = http;
        _opts = opts.Value;
        _log = log;
    }

    /// <summary>
    /// TrimEnd keeps a trailing slash in BaseUrl from doubling, so a base ending in "/json/" with
    /// key K still gives ".../json/K", and endpoint names are appended after it.
    /// </summary>
    private string Root => _opts.BaseUrl.TrimEnd('/') + "/" + _opts.ApiKey;

    /// <summary>Bizim spor enumi → TheSportsDB'nin <c>s=</c> parametresi (Basketball/Soccer/Volleyball).</summary>
    public static string SportApiName(Sport sport) => sport switch
    {
        Sport.Basketbol => "Basketball",
        Sport.Voleybol => "Volleyball",
        _ => "Soccer"
    };

    /// <summary>Ülkenin altındaki ligleri (<c>s</c> filtresiyle spora sınırlar).</summary>
    public async Task<IngestResult<List<SportsDbLeague>>> SearchLeaguesAsync(string country, Sport sport, CancellationToken ct = default)
    {
        var empty = new List<SportsDbLeague>();
        if (string.IsNullOrWhiteSpace(country)) return new(false, empty, "Ülke boş.");
        // Both the trimmed country and the sport name are escaped so spaces or ampersands in them
        // cannot break the query string.
        var url = $"{Root}/search_all_leagues.php?c={Uri.EscapeDataString(country.Trim())}&s={Uri.EscapeDataString(SportApiName(sport))}";
        try
        {
            using var doc = await GetJsonAsync(url, ct);
            // The result array is searched for under several key names in the given order, and the
            // first array found wins; if none is present the loop runs zero times and the call
            // still succeeds with an empty list.
            var items = FirstArray(doc.RootElement, "countries", "countrys", "leagues");
            var list = new List<SportsDbLeague>();
            foreach (var el in items)
            {
                var id = Str(el, "idLeague");
                var name = Str(el, "strLeague");
                // Leagues without a name are dropped, while a missing id or sport becomes an empty
                // string.
                if (string.IsNullOrWhiteSpace(name)) continue;
                list.Add(new SportsDbLeague(id ?? "", name!, Str(el, "strSport") ?? ""));
            }

            return new(true, list, null);
        }
        catch (Exception ex)
        {
            _log.LogWarning(ex, "TheSportsDB lig sorgusu başarısız: {Url}", url);
            return new(false, empty, FriendlyError(ex));
        }
    }

    /// <summary>Ligdeki takımlar.</summary>
    public async Task<IngestResult<List<SportsDbTeam>>> GetTeamsByLeagueAsync(string leagueName, CancellationToken ct = default)
    {
        var empty = new List<SportsDbTeam>();
        if (string.IsNullOrWhiteSpace(leagueName)) return new(false, empty, "Lig seçilmedi.");
        var url = Root + "/search_all_teams.php?l=" + Uri.EscapeDataString(leagueName.Trim());
        try
        {
            using var doc = await GetJsonAsync(url, ct);
            var items = FirstArray(doc.RootElement, "teams");
            var list = new List<SportsDbTeam>();
            foreach (var el in items)
            {
                var name = Str(el, "strTeam");
                if (string.IsNullOrWhiteSpace(name)) continue;
                // The badge tries strBadge before strTeamBadge; badge, colour and country stay
                // null when absent, whereas id and short name default to empty strings.
                list.Add(new SportsDbTeam(
                    Str(el, "idTeam") ?? "",
                    name!,
                    Str(el, "strTeamShort") ?? "",
                    Str(el, "strBadge", "strTeamBadge"),
                    Str(el, "strColour1"),
                    Str(el, "strCountry")));
            }

            return new(true, list, null);
        }
        catch (Exception ex)
        {
            _log.LogWarning(ex, "TheSportsDB takım sorgusu başarısız: {Url}", url);
            return new(false, empty, FriendlyError(ex));
        }
    }

    /// <summary>Takım adından kadro — önce takım id'sini (searchteams) bulup lookup_all_players ile kadroyu çeker.</summary>
    public async Task<IngestResult<List<SportsDbPlayer>>> GetPlayersByTeamNameAsync(string teamName, CancellationToken ct = default)
    {
        var empty = new List<SportsDbPlayer>();
        if (string.IsNullOrWhiteSpace(teamName)) return new(false, empty, "Takım adı boş.");
        try
        {
            var sUrl = Root + "/searchteams.php?t=" + Uri.EscapeDataString(teamName.Trim());
            string? teamId = null;
            // The scoped using disposes the search document before the player request starts; the
            // loop takes the first team element that carries an idTeam and passes over ones that
            // lack it.
            using (var sDoc = await GetJsonAsync(sUrl, ct))
                foreach (var el in FirstArray(sDoc.RootElement, "teams"))
                {
                    teamId = Str(el, "idTeam");
                    if (teamId != null) break;
                }

            // When no team matches, the method returns here without making the player request.
            if (string.IsNullOrEmpty(teamId)) return new(false, empty, $"\"{teamName}\" TheSportsDB'de bulunamadı.");

            var lUrl = Root + "/lookup_all_players.php?id=" + Uri.EscapeDataString(teamId);
            using var lDoc = await GetJsonAsync(lUrl, ct);
            var list = new List<SportsDbPlayer>();
            foreach (var el in FirstArray(lDoc.RootElement, "player"))
            {
                var name = Str(el, "strPlayer");
                if (string.IsNullOrWhiteSpace(name)) continue;
                // A missing or non-numeric shirt number leaves num at 0.
                _ = int.TryParse(Str(el, "strNumber"), out var num);
                list.Add(new SportsDbPlayer(name!, num, PosShort(Str(el, "strPosition"))));
            }

            // Unlike the league and team queries, an empty roster is reported as a failure.
            if (list.Count == 0) return new(false, empty, "Kadro boş döndü (ücretsiz API kadro ucunu kısıtlıyor olabilir).");
            return new(true, list, null);
        }
        catch (Exception ex)
        {
            _log.LogWarning(ex, "TheSportsDB kadro sorgusu başarısız: {Team}", teamName);
            return new(false, empty, FriendlyError(ex));
        }
    }

    private static string? PosShort(string? pos)
    {
        var p = (pos ?? "").ToLowerInvariant();
        // Checks run in this order, so "Left Back" becomes D and "Defensive Midfield", which does
        // not contain "defend", becomes O; anything unmatched, including null, gives an empty string.
        if (p.Contains("goalkeeper") || p.Contains("keeper")) return "K";
        if (p.Contains("defend") || p.Contains("back")) return "D";
        if (p.Contains("midfield")) return "O";
        if (p.Contains("forward") || p.Contains("wing") || p.Contains("strik") || p.Contains("attack")) return "F";
        return "";
    }

    /// <summary>Takım armasını indirir (bellekte önbelleklemek çağıranın işi).</summary>
    public async Task<byte[]?> DownloadImageAsync(string? url, CancellationToken ct = default)
    {
        // A blank URL and a failed download both return null, so callers cannot tell the two cases
        // apart.
        if (string.IsNullOrWhiteSpace(url)) return null;
        try
        {
            return await _http.GetByteArrayAsync(url, ct);
        }
        catch (Exception ex)
        {
            _log.LogWarning(ex, "Arma indirilemedi: {Url}", url);
            return null;
        }
    }

    // ---- helpers ----

    private async Task<JsonDocument> GetJsonAsync(string url, CancellationToken ct)
    {
        // EnsureSuccessStatusCode throws HttpRequestException for non-success codes, which the
        // public methods map through FriendlyError; the response can be disposed afterwards
        // because ParseAsync reads the whole stream first.
        using var resp = await _http.GetAsync(url, ct);
        resp.EnsureSuccessStatusCode();
        await using var stream = await resp.Content.ReadAsStreamAsync(ct);
        return await JsonDocument.ParseAsync(stream, cancellationToken: ct);
    }

    /// <summary>Extracts the first array found under any of the given keys directly on the root object.</summary>
    private static JsonElement.ArrayEnumerator FirstArray(JsonElement root, params string[] keys)
    {
        // Enumerators returned here belong to the caller's JsonDocument and must be consumed
        // before that document is disposed.
        if (root.ValueKind == JsonValueKind.Object)
            foreach (var key in keys)
                if (root.TryGetProperty(key, out var el) && el.ValueKind == JsonValueKind.Array)
                    return el.EnumerateArray();
        // A default JsonElement has the Undefined kind, so this yields an enumerator over the
        // shared empty array.
        return JsonElementExtensions.EnumerateArrayOrEmpty(default);
    }

    private static string? Str(JsonElement el, params string[] keys)
    {
        // Values that are not JSON strings, such as numbers or null, are ignored, and blank
        // strings fall through to the next key.
        if (el.ValueKind != JsonValueKind.Object) return null;
        foreach (var k in keys)
            if (el.TryGetProperty(k, out var v) && v.ValueKind == JsonValueKind.String)
            {
                var s = v.GetString();
                if (!string.IsNullOrWhiteSpace(s)) return s?.Trim();
            }

        return null;
    }

    /// <summary>
    /// HttpClient timeouts surface as TaskCanceledException and get the timeout text; unmapped
    /// exception types expose their own message after the prefix.
    /// </summary>
    private static string FriendlyError(Exception ex) => ex switch
    {
        TaskCanceledException => "Zaman aşımı — internet erişimi yok ya da yavaş.",
        HttpRequestException => "Bağlantı hatası — internet erişimi yok veya servis yanıt vermiyor.",
        _ => "Veri çekilemedi: " + ex.Message
    };
}

internal static class JsonElementExtensions
{
    /// <summary>
    /// Clone detaches the element from its parsed document, so this static copy stays valid without
    /// keeping a disposable document alive.
    /// </summary>
    private static readonly JsonElement EmptyArray = JsonDocument.Parse("[]").RootElement.Clone();

    public static JsonElement.ArrayEnumerator EnumerateArrayOrEmpty(this JsonElement el)
        => el.ValueKind != JsonValueKind.Array ? EmptyArray.EnumerateArray() : el.EnumerateArray();
}

/// <summary>
/// Bound through IOptions in the constructor; Root joins BaseUrl and ApiKey for every request.
/// </summary>
public class TheSportsDbOptions
{
    public string BaseUrl { get; set; } = "https://www.thesportsdb.com/api/v1/json";
    public string ApiKey { get; set; } = "3";
    public int TimeoutSeconds { get; set; } = 20;
}

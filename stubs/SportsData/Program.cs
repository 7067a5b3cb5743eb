// Stand-in for the sports-data web service that TheSportsDbClient calls (the real one cannot be
// reached here). It answers the four requests the client makes under {BaseUrl}/{ApiKey}/ by
// filtering data.json, and draws each team's badge as an SVG at an absolute URL on this host.
// Start: dotnet run --project stubs/SportsData   (listens on http://127.0.0.1:5281)
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SportsDataStub;

public class Program
{
    public static void Main(string[] args) => Build(args).Run();

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.WebHost.UseUrls(builder.Configuration["Urls"] ?? "http://127.0.0.1:5281");
        var app = builder.Build();
        var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")))!;
        var leagues = data["leagues"]!.AsArray();
        var teams = data["teams"]!.AsArray();

        static bool Same(JsonNode? a, string? b) => string.Equals((string?)a, b?.Trim(), StringComparison.OrdinalIgnoreCase);
        static JsonArray? OrNull(IEnumerable<JsonNode> items) { var a = new JsonArray(items.ToArray()); return a.Count == 0 ? null : a; }
        // A team carries only these six fields, with the badge drawn on this host. The real
        // service returns many more fields per team and serves badge images from its own media
        // host.
        JsonObject TeamJson(JsonNode t, HttpRequest req) => new()
        {
            ["idTeam"] = (string?)t["id"],
            ["strTeam"] = (string?)t["name"],
            ["strTeamShort"] = (string?)t["short"],
            ["strBadge"] = $"{req.Scheme}://{req.Host}/badges/{(string?)t["id"]}.svg",
            ["strColour1"] = (string?)t["color"],
            ["strCountry"] = (string?)leagues.First(l => Same(l!["name"], (string?)t["league"]))!["country"],
        };

        var api = app.MapGroup("/api/v1/json/{key}");
        api.MapGet("/search_all_leagues.php", (string? c, string? s) => Results.Json(new JsonObject
        {
            ["countries"] = OrNull(leagues.Where(l => Same(l!["country"], c) && (s is null || Same(l!["sport"], s)))
                .Select(l => (JsonNode)new JsonObject { ["idLeague"] = (string?)l!["id"], ["strLeague"] = (string?)l["name"], ["strSport"] = (string?)l["sport"] })),
        }));
        api.MapGet("/search_all_teams.php", (string? l, HttpRequest req) => Results.Json(new JsonObject
        {
            ["teams"] = OrNull(teams.Where(t => Same(t!["league"], l)).Select(t => (JsonNode)TeamJson(t!, req))),
        }));
        api.MapGet("/searchteams.php", (string? t, HttpRequest req) => Results.Json(new JsonObject
        {
            ["teams"] = OrNull(teams.Where(x => Same(x!["name"], t)).Select(x => (JsonNode)TeamJson(x!, req))),
        }));
        // Each player has only name, number and position, whereas the real lookup returns many
        // more fields per player.
        api.MapGet("/lookup_all_players.php", (string? id) => Results.Json(new JsonObject
        {
            ["player"] = OrNull((teams.FirstOrDefault(t => Same(t!["id"], id))?["players"]?.AsArray() ?? [])
                .Select(p => (JsonNode)new JsonObject { ["strPlayer"] = (string?)p!["name"], ["strNumber"] = (string?)p["number"], ["strPosition"] = (string?)p["position"] })),
        }));
        app.MapGet("/badges/{id}.svg", (string id) =>
        {
            var t = teams.FirstOrDefault(x => Same(x!["id"], id));
            if (t is null) return Results.NotFound();
            var text = System.Net.WebUtility.HtmlEncode((string?)t["short"] ?? "");
            var svg = $"<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 100 100\"><circle cx=\"50\" cy=\"50\" r=\"46\" fill=\"{(string?)t["color"]}\" stroke=\"#fff\" stroke-width=\"6\"/>" +
                      $"<text x=\"50\" y=\"60\" font-family=\"Arial\" font-size=\"26\" font-weight=\"700\" text-anchor=\"middle\" fill=\"#fff\">{text}</text></svg>";
            return Results.Text(svg, "image/svg+xml");
        });
        return app;
    }
}

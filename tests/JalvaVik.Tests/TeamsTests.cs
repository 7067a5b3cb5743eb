/*
 * Drives the Teams page with bUnit and checks the results in the database, the media folder and
 * over HTTP. Context builds the component context on an AppFactory with media storage and a
 * sports-data client, either the app's own client or one a test passes in. Open sets the URL
 * before rendering so that sekme and takim choose the tab and team. Click waits for a matching
 * button to appear and then presses it. The tests cover creating a team with a logo and editing a
 * squad. They also cover two-step deletion, round trips through the sample CSVs, import from an
 * in-process sports-data stub, the Kadro redirect, and the parser's separator and header rules.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using JalvaVik.Domain;
using JalvaVik.Infrastructure.Data;
using JalvaVik.Infrastructure.Services;
using JalvaVik.Web.Components.Pages;
using JalvaVik.Web.Services;

namespace JalvaVik.Tests;

public class TeamsTests
{
    /// <summary>
    /// Image bytes used wherever a test needs a logo, uploaded or saved as "image/png".
    /// </summary>
    private static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");

    /// <summary>
    /// Passing a client lets a test point the page at a stub server; null falls back to the client
    /// the app registered.
    /// </summary>
    private static BunitContext Context(AppFactory app, TheSportsDbClient? sports = null)
    {
        var ctx = app.Components(typeof(MediaStorageService));
        ctx.Services.AddSingleton(sports ?? app.Services.GetRequiredService<TheSportsDbClient>());
        return ctx;
    }

    /// <summary>
    /// Navigating first means the query string is already in place when Teams renders.
    /// </summary>
    private static IRenderedComponent<Teams> Open(BunitContext ctx, string url = "/takimlar")
    {
        ctx.Services.GetRequiredService<NavigationManager>().NavigateTo(url);
        return ctx.Render<Teams>();
    }

    /// <summary>Clicks the button whose text starts so, once the page shows it.</summary>
    private static void Click(IRenderedComponent<Teams> page, string text)
    {
        // Buttons can appear only after asynchronous rendering, hence the wait; StartsWith on
        // trimmed text matches labels with extra trailing text, and First takes the earliest when
        // several match.
        page.WaitForState(() => page.FindAll("button").Any(b => b.TextContent.Trim().StartsWith(text)));
        page.FindAll("button").First(b => b.TextContent.Trim().StartsWith(text)).Click();
    }

    [Fact]
    public async Task New_team_gets_a_code_from_its_name_and_a_served_logo()
    {
        await using var app = new AppFactory();
        await using var ctx = Context(app);
        var page = Open(ctx);
        Click(page, "+ New team");
        page.Find("input[placeholder='e.g. Galatasaray']").Input("Rovers FC");
        // The code is derived while typing: "Rovers FC" gives "ROV".
        Assert.Equal("ROV", page.Find("input.code").GetAttribute("value"));
        page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(Png, "logo.png", contentType: "image/png"));
        Click(page, "Save");

        await using var db = app.Db();
        var team = await db.Teams.SingleAsync();
        Assert.Equal(("Rovers FC", "ROV"), (team.Name, team.ShortName));
        // The logo is stored under /media/, its file name exists in the app's media folder, and
        // the app serves that path successfully.
        Assert.StartsWith("/media/", team.LogoPath);
        Assert.True(File.Exists(Path.Combine(app.MediaDir, Path.GetFileName(team.LogoPath!))));
        var served = await app.CreateClient().GetAsync(team.LogoPath);
        Assert.True(served.IsSuccessStatusCode);
    }

    [Fact]
    public async Task Squad_save_keeps_named_rows_in_order_and_skips_blank_names()
    {
        await using var app = new AppFactory();
        await using (var db = app.Db()) { db.Teams.Add(new Team { Name = "Ev", ShortName = "EV" }); await db.SaveChangesAsync(); }
        await using var ctx = Context(app);
        var page = Open(ctx, "/takimlar?sekme=kadro");
        Click(page, "Edit squad");
        // Three rows are added and the middle one (index 1) is left without a name.
        Click(page, "+ Add player");
        Click(page, "+ Add player");
        Click(page, "+ Add player");
        page.FindAll("input[placeholder='Player name']")[0].Input("Ali");
        // "7x" is saved as 7. Veli is given no number and gets 0, and Order is renumbered after
        // skipping the blank row, so Veli becomes 1 rather than 2.
        page.FindAll("input[placeholder='#']")[0].Input("7x");
        page.FindAll("input[placeholder='Player name']")[2].Input("Veli");
        Click(page, "Save");

        await using var check = app.Db();
        var players = await check.Players.OrderBy(p => p.Order).ToListAsync();
        Assert.Equal(["Ali", "Veli"], players.Select(p => p.Name));
        Assert.Equal([7, 0], players.Select(p => p.Number));
        Assert.Equal([0, 1], players.Select(p => p.Order));
    }

    [Fact]
    public async Task Deleting_a_team_takes_two_clicks_and_removes_players_logo_and_match_side()
    {
        await using var app = new AppFactory();
        var media = app.Services.GetRequiredService<MediaStorageService>();
        // The logo goes through the real media service so its removal can be checked with Exists
        // at the end.
        var logo = await media.SaveAsync(new MemoryStream(Png), "l.png");
        await using (var db = app.Db())
        {
            var t = new Team { Name = "Ev", ShortName = "EV", LogoPath = logo };
            db.Teams.Add(t);
            await db.SaveChangesAsync();
            db.Players.Add(new Player { TeamId = t.Id, Name = "Ali" });
            db.Matches.Add(new Match { HomeTeamId = t.Id });
            await db.SaveChangesAsync();
        }
        await using var ctx = Context(app);
        var page = Open(ctx, "/takimlar?sekme=kadro");
        Click(page, "Edit squad");
        // The first click only asks for confirmation; the count check below proves the team is
        // still stored.
        Click(page, "Delete team");
        await using (var db = app.Db()) Assert.Equal(1, await db.Teams.CountAsync());
        Click(page, "Yes, delete");

        await using var check = app.Db();
        Assert.Empty(check.Teams);
        Assert.Empty(check.Players);
        // The match is kept, but its home side is cleared to null.
        Assert.Null((await check.Matches.SingleAsync()).HomeTeamId);
        Assert.False(media.Exists(logo));
    }

    [Fact]
    public async Task Sample_csv_files_import_back_as_teams_and_a_squad()
    {
        await using var app = new AppFactory();
        var http = app.CreateClient();
        // The sample files come from the app's own endpoints, so this also checks that they import
        // back.
        var teamsCsv = await http.GetByteArrayAsync("/api/ornek/takimlar.csv");
        var squadCsv = await http.GetByteArrayAsync("/api/ornek/kadro.csv");
        await using var ctx = Context(app);
        var page = Open(ctx);
        Click(page, "Import");
        page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(teamsCsv, "takimlar.csv"));
        // The expected count comes from parsing the service's built-in sample text, not from a
        // hard-coded number.
        await using (var db = app.Db()) Assert.Equal(TabularImportService.ParseTeams(TabularImportService.OrnekTakimCsv).Rows.Count, await db.Teams.CountAsync());

        // The same context is reopened on the squad tab, and the squad CSV is uploaded there.
        var squad = Open(ctx, "/takimlar?sekme=kadro");
        squad.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(squadCsv, "kadro.csv"));
        await using var check = app.Db();
        var players = await check.Players.OrderBy(p => p.Order).ToListAsync();
        Assert.Equal(3, players.Count);
        // The first row is number 1, Muslera, position K, starter; the third row is not a starter.
        Assert.Equal((1, "Muslera", "K", true), (players[0].Number, players[0].Name, players[0].Position, players[0].IsStarter));
        Assert.False(players[2].IsStarter);
    }

    [Fact]
    public async Task Sports_data_import_brings_teams_with_badges_then_a_teams_players()
    {
        await using var stub = new WebApplicationFactory<SportsDataStub.Program>();
        // The client talks to the stub through the stub's own HttpClient, with BaseUrl giving the
        // API path.
        var sports = new TheSportsDbClient(stub.CreateClient(),
            Options.Create(new TheSportsDbOptions { BaseUrl = "http://localhost/api/v1/json" }), NullLogger<TheSportsDbClient>.Instance);
        var leagues = await sports.SearchLeaguesAsync("Turkey", Sport.Futbol);
        Assert.Equal(["Turkish Super Lig", "Turkish 1. Lig"], leagues.Data.Select(l => l.Name));

        await using var app = new AppFactory();
        await using var ctx = Context(app, sports);
        var page = Open(ctx);
        Click(page, "Import");
        // Change, not Input, fires the league field's change binding.
        page.Find("input[placeholder='Turkish Super Lig']").Change("Turkish Super Lig");
        Click(page, "Fetch teams");
        Click(page, "Select all");
        Click(page, "Add selected");
        // Waits for the result summary; each of the 3 teams got a badge.
        page.WaitForState(() => page.Markup.Contains("3 teams added, 3 with a badge."));
        await using (var db = app.Db())
        {
            var teams = await db.Teams.OrderBy(t => t.Name).ToListAsync();
            Assert.Equal(["Besiktas", "Fenerbahce", "Galatasaray"], teams.Select(t => t.Name));
            // Each badge was downloaded into the media folder under the file name of its LogoPath.
            Assert.All(teams, t => Assert.True(File.Exists(Path.Combine(app.MediaDir, Path.GetFileName(t.LogoPath!)))));
            // In name order, index 2 is Galatasaray, whose first colour came from the stub.
            Assert.Equal("#A90432", teams[2].Color1);
        }

        // takim=3 selects the team with id 3 on the squad tab.
        var gs = Open(ctx, "/takimlar?sekme=kadro&takim=3");
        Click(gs, "Import players from sports data");
        gs.WaitForState(() => gs.Markup.Contains("5 players added."));
        await using var check = app.Db();
        var players = await check.Players.OrderBy(p => p.Order).ToListAsync();
        Assert.Equal(["K", "D", "O", "F", "F"], players.Select(p => p.Position));
        // A player without a shirt number from the source is stored as 0.
        Assert.Equal([1, 6, 34, 9, 0], players.Select(p => p.Number));

        var unknown = await sports.GetPlayersByTeamNameAsync("Nobody FC");
        // An unknown team name gives a result with Ok false instead of throwing.
        Assert.False(unknown.Ok);
    }

    [Fact]
    public void Kadro_redirects_to_the_squad_tab()
    {
        // A bare context with no app is enough, because Squad only navigates.
        using var ctx = new BunitContext();
        ctx.Render<Squad>();
        Assert.EndsWith("/takimlar?sekme=kadro", ctx.Services.GetRequiredService<NavigationManager>().Uri);
    }

    [Fact]
    public void Tabular_import_detects_the_separator_and_reads_either_header_language()
    {
        // The separator is detected per input: semicolon, comma and tab. Turkish headers (ad,
        // kisa, renk1) and English headers (name, short, color1) are both understood.
        var semicolon = TabularImportService.ParseTeams("ad;kisa;renk1;renk2\nGalatasaray;GS;#A90432;#FDB912");
        var comma = TabularImportService.ParseTeams("name,short,color1,color2\nArsenal,ARS,#EF0107,#FFFFFF");
        var tab = TabularImportService.ParsePlayers("no\tad\tmevki\tilk11\n9\tIcardi\tF\tevet\n\tNo Number\tO\thayır");
        Assert.Equal(("Galatasaray", "GS"), (semicolon.Rows[0].Name, semicolon.Rows[0].ShortName));
        Assert.Equal("Arsenal", comma.Rows[0].Name);
        // "evet" reads as starter and "hayır" as not; an empty number cell becomes 0.
        Assert.Equal([(9, true), (0, false)], tab.Rows.Select(r => (r.Number, r.IsStarter)));

        // With no header row, the first line is read as data in the column order number, name,
        // position, starter.
        var headerless = TabularImportService.ParsePlayers("11;Ahmet;F;evet\n7;Mehmet;O;hayır");
        Assert.Equal([("Ahmet", 11, "F"), ("Mehmet", 7, "O")], headerless.Rows.Select(r => (r.Name, r.Number, r.Position)));
        var noShortColumn = TabularImportService.ParseTeams("name;color1\nKartal;#112233");
        // A missing short-name column gives an empty ShortName, while the colour is still matched
        // by its header.
        Assert.Equal(("", "#112233"), (noShortColumn.Rows[0].ShortName, noShortColumn.Rows[0].Color1));
    }
}

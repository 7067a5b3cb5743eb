/*
 * Renders the broadcast desk component Panel with bUnit at /yayin?sel=…, where sel chooses the
 * desk. Tests act through button clicks or by calling OnHotkey directly, then check the effect in
 * three places: SceneStateService.Capture() snapshots, database rows read through app.Db(), or the
 * Take messages received by an output registered with OutputTests.Connect. Match, SceneWithWindow
 * and MixerOn seed the data a test needs, and the OBS tests start an ObsStub app and point the
 * single SceneConfig row at its port.
 */
using System.Text.Json;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using JalvaVik.Domain;
using JalvaVik.Infrastructure.Services;
using JalvaVik.Web.Components.Pages;
using JalvaVik.Web.Hubs;
using JalvaVik.Web.Services;

namespace JalvaVik.Tests;

/// <summary>The broadcast desk (/yayin) rendered with the program's services; the live state and an output are the witnesses.</summary>
public class PanelTests
{
    /// <summary>
    /// A small image uploaded as photo.png. It is the file the centre image desk is expected to
    /// accept, unlike the 15 MB + 1 byte upload before it.
    /// </summary>
    private static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");

    /// <summary>
    /// The tests act on the page and then read these same service types from app.Services, so they
    /// rely on the page and the test seeing the same instances.
    /// </summary>
    private static BunitContext Context(AppFactory app) => app.Components(
        typeof(MixerControlService), typeof(MediaStorageService), typeof(GraphicsBroadcaster),
        typeof(SceneStateService), typeof(OutputStateService), typeof(BroadcastProfileService));

    private static IRenderedComponent<Panel> Open(BunitContext ctx, string sel)
    {
        // Navigation happens before Render so that the page reads the sel value on its first
        // render.
        ctx.Services.GetRequiredService<NavigationManager>().NavigateTo("/yayin?sel=" + sel);
        return ctx.Render<Panel>();
    }

    private static void Click(IRenderedComponent<Panel> page, string text)
    {
        // Waits until a button whose trimmed text starts with the given text appears, then clicks
        // the first match on the renderer's dispatcher and blocks until it completes. Because
        // matching is by prefix, the first matching button wins.
        page.WaitForState(() => page.FindAll("button").Any(b => b.TextContent.Trim().StartsWith(text)));
        page.InvokeAsync(() => page.FindAll("button").First(b => b.TextContent.Trim().StartsWith(text)).Click()).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Calls OnHotkey directly on the dispatcher, skipping any DOM key event handling.
    /// </summary>
    private static Task Key(IRenderedComponent<Panel> page, string key) => page.InvokeAsync(() => page.Instance.OnHotkey(key));

    /// <summary>
    /// Returns the on-air graphic's Data serialized to JSON, or null when the id is not in the
    /// persistent set. The tests use null to mean the graphic was cleared.
    /// </summary>
    private static JsonElement? Persistent(AppFactory app, string id) =>
        app.Services.GetRequiredService<SceneStateService>().Capture().Persistent.TryGetValue(id, out var c)
            ? JsonSerializer.SerializeToElement(c.Data) : null;

    /// <summary>
    /// Registers an output so that the Take messages a test causes can be checked later with Seen.
    /// </summary>
    private static async Task<List<string>> Witness(AppFactory app)
    {
        var (hub, log) = await OutputTests.Connect(app);
        await hub.InvokeAsync("RegisterAsOutput");
        return log;
    }

    /// <summary>
    /// Polls for up to 2.5 s and returns the latest Take whose payload contains
    /// "kind":"&lt;kind&gt;". This needs the payload to be serialized compactly, with no space
    /// after the colon. The XunitException names the kind that never arrived.
    /// </summary>
    private static async Task<string> Seen(List<string> log, string kind)
    {
        for (var i = 0; i < 50; i++)
        {
            lock (log) if (log.LastOrDefault(l => l.StartsWith("Take") && l.Contains($"\"kind\":\"{kind}\"")) is { } hit) return hit;
            await Task.Delay(50);
        }
        throw new Xunit.Sdk.XunitException($"no {kind} on the output");
    }

    /// <summary>Two teams with three starters each, chosen as home and away.</summary>
    private static async Task Match(AppFactory app, Sport sport = Sport.Futbol)
    {
        await using var db = app.Db();
        var home = new Team { Name = "Galatasaray", ShortName = "GS", Color1 = "#a90432" };
        var away = new Team { Name = "Fenerbahçe", ShortName = "FB", Color1 = "#163962" };
        db.Teams.AddRange(home, away);
        // The teams are saved first so that their generated Ids exist before players and the match
        // refer to them.
        await db.SaveChangesAsync();
        // The starters are numbered 1 to 3 and ordered 0 to 2 within each team, so index 0 of the
        // player list is the first home starter.
        foreach (var (t, names) in new[] { (home, new[] { "Muslera", "Sanchez", "Icardi" }), (away, new[] { "Livakovic", "Djiku", "Dzeko" }) })
            for (var i = 0; i < names.Length; i++)
                db.Players.Add(new Player { TeamId = t.Id, Name = names[i], Number = i + 1, IsStarter = true, Order = i });
        db.Matches.Add(new Match { HomeTeamId = home.Id, AwayTeamId = away.Id, Sport = sport });
        await db.SaveChangesAsync();
    }

    [Fact]
    public async Task Scoreboard_follows_teams_score_status_and_clock_and_clears()
    {
        await using var app = new AppFactory();
        await Match(app);
        await using var ctx = Context(app);
        var page = Open(ctx, "skor");
        Click(page, "TAKE");
        // The second button in the score area is expected to add a home goal; the assert below
        // expects homeScore 1.
        page.FindAll(".pn-score button")[1].Click();
        Click(page, "2ND HALF");
        Click(page, "S · Start");
        var sb = Persistent(app, "scoreboard-1")!.Value;
        Assert.Equal((1, "2ND HALF", "GS"), (sb.GetProperty("homeScore").GetInt32(), sb.GetProperty("statusText").GetString(),
            sb.GetProperty("homeTeam").GetProperty("ShortName").GetString()));
        // While the clock runs, clockSince holds a number. Stopping it sets clockSince to null,
        // while the scoreboard itself stays on air.
        Assert.Equal(JsonValueKind.Number, sb.GetProperty("clock").GetProperty("clockSince").ValueKind);
        Click(page, "S · Stop");
        Assert.Equal(JsonValueKind.Null, Persistent(app, "scoreboard-1")!.Value.GetProperty("clock").GetProperty("clockSince").ValueKind);
        Click(page, "CLEAR");
        Assert.Null(Persistent(app, "scoreboard-1"));
    }

    [Fact]
    public async Task Goals_by_button_and_keys_raise_the_score_show_the_goal_and_undo_takes_it_back()
    {
        await using var app = new AppFactory();
        await Match(app);
        var output = await Witness(app);
        await using var ctx = Context(app);
        var page = Open(ctx, "skor");
        Click(page, "TAKE");
        // The goal graphic must carry the home team's name and colour, so the first goal goes to
        // the home side.
        Click(page, "E · GOAL");
        var goal = await Seen(output, "Gol");
        Assert.Contains("\"teamName\":\"Galatasaray\"", goal);
        Assert.Contains("\"teamColor\":\"#a90432\"", goal);
        // Each "k" press is expected to add an away goal, taking the away score from 0 to 2.
        await Key(page, "k");
        await Key(page, "k");
        var sb = Persistent(app, "scoreboard-1")!.Value;
        Assert.Equal((1, 2), (sb.GetProperty("homeScore").GetInt32(), sb.GetProperty("awayScore").GetInt32()));
        // Undo removes one away goal from the live scoreboard and also from the stored Match row.
        Click(page, "↶");
        Assert.Equal(1, Persistent(app, "scoreboard-1")!.Value.GetProperty("awayScore").GetInt32());
        Assert.Equal(1, (await app.Db().Matches.SingleAsync()).AwayScore);
    }

    [Fact]
    public async Task Match_desk_gives_cards_substitutions_and_sport_events_by_key()
    {
        await using var app = new AppFactory();
        await Match(app);
        var output = await Witness(app);
        await using var ctx = Context(app);
        var page = Open(ctx, "skor");
        Click(page, "Match desk");
        page.FindAll(".pn-player")[0].QuerySelector("button[title='Yellow card']")!.Click();
        Assert.Contains("\"player\":\"Muslera\"", await Seen(output, "Card"));

        // A substitution takes two clicks: the first player clicked goes out and the second comes
        // in.
        page.FindAll(".pn-player")[1].QuerySelector("button[title='Substitution']")!.Click();
        page.FindAll(".pn-player")[2].QuerySelector("button[title='Substitution']")!.Click();
        var sub = await Seen(output, "Substitution");
        Assert.Contains("\"playerOut\":\"Sanchez\"", sub);
        Assert.Contains("\"playerIn\":\"Icardi\"", sub);

        // Selects the third player and then presses "2", which is expected to produce a SporOlay
        // labelled PENALTY in the home colour.
        page.FindAll(".pn-pl")[2].Click();
        await Key(page, "2");
        var olay = await Seen(output, "SporOlay");
        Assert.Contains("\"label\":\"PENALTY\"", olay);
        Assert.Contains("\"colorHome\":\"#a90432\"", olay);
    }

    [Fact]
    public async Task A_line_up_and_both_first_elevens_are_taken_and_cleared()
    {
        await using var app = new AppFactory();
        await Match(app);
        await using var ctx = Context(app);
        var page = Open(ctx, "kadro");
        // The select takes the team's Id as a string. Choosing the away team puts its three
        // starters into lineup-1.
        page.Find(".pn-desk select").Change((await app.Db().Teams.FirstAsync(t => t.Name == "Fenerbahçe")).Id.ToString());
        Click(page, "TAKE");
        Assert.Equal(3, Persistent(app, "lineup-1")!.Value.GetProperty("players").GetArrayLength());
        Click(page, "CLEAR");
        Assert.Null(Persistent(app, "lineup-1"));

        var pair = Open(ctx, "kadrocift");
        Click(pair, "TAKE");
        var data = Persistent(app, "lineup-pair")!.Value;
        Assert.Equal(("Galatasaray", 3), (data.GetProperty("home").GetProperty("name").GetString(), data.GetProperty("away").GetProperty("lineup").GetArrayLength()));
        Click(pair, "CLEAR");
        Assert.Null(Persistent(app, "lineup-pair"));
    }

    [Fact]
    public async Task Object_keys_take_objects_and_hidden_objects_are_not_listed()
    {
        await using var app = new AppFactory();
        await using (var db = app.Db())
        {
            // Skor and Ticker are listed as hidden. The asserts below expect this to keep both
            // Ticker and Scoreboard out of the object list.
            var c = await db.SceneConfigs.SingleAsync();
            (c.HiddenObjects, c.KulakText) = ("Ticker,Skor", "CANLI");
            await db.SaveChangesAsync();
        }
        await using var ctx = Context(app);
        var page = Open(ctx, "kulak");
        var listed = page.FindAll(".pn-obj-ad").Select(e => e.TextContent).ToList();
        Assert.DoesNotContain("Ticker", listed);
        Assert.DoesNotContain("Scoreboard", listed);
        Assert.Contains("Corner badge", listed);

        // The key comes from the object's own label. The lower-case press is expected to turn the
        // badge on, and the press as displayed to turn it off again.
        var key = page.FindAll(".pn-obj").First(o => o.TextContent.Contains("Corner badge")).QuerySelector("kbd")!.TextContent;
        await Key(page, key.ToLowerInvariant());
        Assert.True((await app.Db().SceneConfigs.SingleAsync()).KulakActive);
        await Key(page, key);
        Assert.False((await app.Db().SceneConfigs.SingleAsync()).KulakActive);
        // The "u" key must leave TickerActive false even though Ticker is not listed on this desk.
        await Key(page, "u");
        Assert.False((await app.Db().SceneConfigs.SingleAsync()).TickerActive);
    }

    [Fact]
    public async Task Clear_all_empties_the_output_and_every_desk_shows_off_air()
    {
        await using var app = new AppFactory();
        await using var ctx = Context(app);
        var page = Open(ctx, "isimlik");
        page.FindAll(".pn-desk input")[0].Change("Ayşe Demir");
        Click(page, "TAKE");
        var poll = Open(ctx, "anket");
        poll.FindAll(".pn-desk input")[0].Change("Kim?");
        poll.FindAll(".pn-desk input")[1].Change("A");
        poll.FindAll(".pn-desk input")[2].Change("B");
        Click(poll, "TAKE");
        // One Clear all from the poll desk must also clear the name strap taken on another desk.
        Click(poll, "Clear all");
        var snap = app.Services.GetRequiredService<SceneStateService>().Capture();
        Assert.Empty(snap.Persistent);
        // Passes when the ticker snapshot has no active property or has it set to false.
        Assert.False(JsonSerializer.SerializeToElement(snap.Ticker).TryGetProperty("active", out var on) && on.GetBoolean());
        // After clearing, the desk's clear button is disabled and no object shows the .pn-dot
        // marker.
        Assert.True(poll.Find(".pn-desk button.dan").HasAttribute("disabled"));
        Assert.DoesNotContain(poll.FindAll(".pn-obj"), o => o.QuerySelector(".pn-dot") is not null);
    }

    [Fact]
    public async Task Graphics_update_in_place_on_air_and_instant_ones_carry_their_duration()
    {
        await using var app = new AppFactory();
        await using (var db = app.Db())
        {
            // The call-to-action desk shows one button per row, labelled with the icon and the
            // title.
            db.CallToActions.Add(new CallToAction { Icon = "🔔", Title = "ABONE OL", Style = "abone" });
            await db.SaveChangesAsync();
        }
        var output = await Witness(app);
        await using var ctx = Context(app);
        var strap = Open(ctx, "kusak");
        strap.FindAll(".pn-desk input")[1].Change("Son dakika");
        Click(strap, "TAKE");
        // Editing the subtitle after TAKE must update the live graphic in place, without a second
        // TAKE.
        strap.FindAll(".pn-desk input")[2].Change("Alt satır");
        Assert.Equal("Alt satır", Persistent(app, "bant-1")!.Value.GetProperty("subtitle").GetString());

        var cd = Open(ctx, "gerisayim");
        Click(cd, "+5'");
        // Compared with now plus 4 minutes, which leaves a margin for time passing during the
        // test.
        Assert.True(Persistent(app, "countdown-1")!.Value.GetProperty("targetMs").GetInt64() > DateTimeOffset.UtcNow.AddMinutes(4).ToUnixTimeMilliseconds());

        var cta = Open(ctx, "cagri");
        Click(cta, "🔔 ABONE OL");
        Assert.Contains("\"durationMs\":8000", await Seen(output, "Cagri"));
        var bumper = Open(ctx, "gecis");
        Click(bumper, "TAKE");
        Assert.Contains("\"durationMs\":3000", await Seen(output, "Bumper"));

        var ad = Open(ctx, "reklam");
        Click(ad, "Full screen break");
        // The first number input is set to 2, and the break must then end at a time after now.
        ad.FindAll(".pn-desk input[type=number]")[0].Change("2");
        Click(ad, "TAKE");
        Assert.True(Persistent(app, "reklam-1")!.Value.GetProperty("untilMs").GetInt64() > DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
    }

    [Fact]
    public async Task Centre_image_refuses_large_files_and_its_pan_reaches_the_output()
    {
        await using var app = new AppFactory();
        await using var ctx = Context(app);
        var page = Open(ctx, "gorsel");
        // 15 × 1024 × 1024 + 1 bytes is one byte over the limit, so the page must show the error
        // message. The smaller file after it is then accepted.
        page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(new byte[15 * 1024 * 1024 + 1], "big.png", contentType: "image/png"));
        Assert.Contains("larger than 15 MB", page.Markup);
        page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(Png, "photo.png", contentType: "image/png"));
        Click(page, "TAKE");
        // The third argument is read as a percentage: 150 becomes a zoom of 1.5 in the content
        // snapshot, and the offsets pass through as they are.
        await page.InvokeAsync(() => page.Instance.OnContentPan(40, -20, 150));
        var content = JsonSerializer.SerializeToElement(app.Services.GetRequiredService<SceneStateService>().Capture().Content);
        Assert.Equal((40, -20, 1.5), (content.GetProperty("offsetX").GetInt32(), content.GetProperty("offsetY").GetInt32(), content.GetProperty("zoom").GetDouble()));
    }

    [Fact]
    public async Task Poll_votes_change_the_percentages_on_air()
    {
        await using var app = new AppFactory();
        await using (var db = app.Db()) { db.Polls.Add(new Poll { Question = "Kim kazanır?", Opt1 = "Ev", Opt2 = "Dep" }); await db.SaveChangesAsync(); }
        await using var ctx = Context(app);
        var page = Open(ctx, "anket");
        Click(page, "Kim kazanır?");
        Click(page, "TAKE");
        // Two clicks on the second button of the third row are expected to give the first option 2
        // votes and the second 0.
        page.FindAll(".pn-desk .pn-row")[2].QuerySelectorAll("button")[1].Click();
        page.FindAll(".pn-desk .pn-row")[2].QuerySelectorAll("button")[1].Click();
        var options = Persistent(app, "poll-1")!.Value.GetProperty("options");
        Assert.Equal((2, 0), (options[0].GetProperty("votes").GetInt32(), options[1].GetProperty("votes").GetInt32()));
    }

    [Fact]
    public async Task Quick_bar_items_are_switched_and_kept()
    {
        await using var app = new AppFactory();
        await using var ctx = Context(app);
        var page = Open(ctx, "kusak");
        Click(page, "⚙");
        // Each checkbox change is saved to QuickItems right away, with no separate save step.
        page.FindAll(".pn-quick label").First(l => l.TextContent.Contains("Corner badge")).QuerySelector("input")!.Change(true);
        page.FindAll(".pn-quick label").First(l => l.TextContent.Contains("Ticker messages")).QuerySelector("input")!.Change(false);
        var saved = (await app.Db().SceneConfigs.SingleAsync()).QuickItems;
        Assert.Contains("obj:Kulak", saved.Split(','));
        Assert.DoesNotContain("Ticker", saved.Split(','));

        // ToCsv drops the unknown "nope" and does not keep the input order: [obj:Kulak, nope,
        // Bant, obj:Skor, Skor] becomes "Skor,Bant,obj:Skor,obj:Kulak".
        Assert.Equal("Skor,Bant,obj:Skor,obj:Kulak", QuickActionCatalog.ToCsv(["obj:Kulak", "nope", "Bant", "obj:Skor", "Skor"]));
        // Parse trims each entry and drops blanks and duplicates, keeping the first "a".
        Assert.Equal(["a", "b"], QuickActionCatalog.Parse(" a, ,b ,a"));
    }

    /// <summary>
    /// The scene is saved first so that its Id exists for the window. The window is 960 by 540 of
    /// kind color and named after the scene plus " 1", and the scene Id is returned.
    /// </summary>
    private static async Task<int> SceneWithWindow(AppFactory app, string name)
    {
        await using var db = app.Db();
        var s = new Scene { Name = name, BackgroundColor = "#102030" };
        db.Scenes.Add(s);
        await db.SaveChangesAsync();
        db.LayoutWindows.Add(new LayoutWindow { SceneId = s.Id, Name = name + " 1", Width = 960, Height = 540, ObsSourceKind = "color" });
        await db.SaveChangesAsync();
        return s.Id;
    }

    /// <summary>
    /// Turns on OBS auto-connect in the single SceneConfig row, pointed at the given app's port.
    /// </summary>
    private static async Task MixerOn(AppFactory app, Microsoft.AspNetCore.Builder.WebApplication obs)
    {
        await using var db = app.Db();
        var c = await db.SceneConfigs.SingleAsync();
        (c.ObsAutoConnect, c.ObsPort) = (true, MixerTests.Port(obs));
        await db.SaveChangesAsync();
    }

    [Fact]
    public async Task A_scene_goes_on_air_with_its_windows_and_obs_switches_program_then_it_clears()
    {
        await using var obs = await MixerTests.Start(ObsStub.Program.Build);
        await using var app = new AppFactory();
        var id = await SceneWithWindow(app, "Stüdyo");
        await MixerOn(app, obs);
        var mixer = app.Services.GetRequiredService<MixerControlService>();
        var cfg = await app.Db().SceneConfigs.SingleAsync();
        // The OBS scene is built first so that the program switch caused by the click has a scene
        // to switch to. MarkPending then makes the desk show its pending marker.
        await mixer.SetupSceneAsync(MixerSettings.From(cfg), new ObsScenePlan("Stüdyo", await app.Db().LayoutWindows.ToListAsync()), "http://localhost/output");
        var state = app.Services.GetRequiredService<SceneStateService>();
        state.MarkPending(id);
        await using var ctx = Context(app);
        var page = Open(ctx, "pencere");
        Assert.NotNull(page.Find(".pn-pending"));
        await page.InvokeAsync(() => page.FindAll(".pn-desk .pn-chip").First(b => b.TextContent.Contains("STÜDY")).Click());
        // Taking the scene fills the snapshot with its windows and background and clears the
        // pending mark. OBS switches asynchronously, so that check is retried for up to 5 s.
        page.WaitForState(() => state.ActiveSceneId == id);
        var snap = state.Capture();
        Assert.Equal("Stüdyo 1", JsonSerializer.SerializeToElement(snap.Windows)[0].GetProperty("Name").GetString());
        Assert.Equal("#102030", JsonSerializer.SerializeToElement(snap.Background).GetProperty("color").GetString());
        Assert.False(state.IsPending(id));
        page.WaitForAssertion(() => Assert.Equal("Stüdyo",
            (string?)obs.Services.GetRequiredService<ObsStub.ObsState>().Handle("GetSceneList", new()).Data!["currentProgramSceneName"]), TimeSpan.FromSeconds(5));

        Click(page, "CLEAR");
        // CLEAR takes the scene off air, leaving no active scene.
        Assert.Null(state.ActiveSceneId);
    }

    [Fact]
    public async Task A_live_window_is_bound_to_a_source_and_the_obs_setup_builds_every_scene()
    {
        await using var obs = await MixerTests.Start(ObsStub.Program.Build);
        await using var app = new AppFactory();
        await SceneWithWindow(app, "Stüdyo");
        await SceneWithWindow(app, "Dış");
        await MixerOn(app, obs);
        await using var ctx = Context(app);
        var page = Open(ctx, "pencere");
        Click(page, "OBS setup");
        Click(page, "Build in OBS");
        // The build runs in the background, so the test waits up to 10 s for the success message
        // before reading the OBS scene list.
        page.WaitForState(() => page.Markup.Contains("OBS scenes are ready."), TimeSpan.FromSeconds(10));
        var scenes = obs.Services.GetRequiredService<ObsStub.ObsState>().Handle("GetSceneList", new()).Data!["scenes"]!.AsArray().Select(s => (string?)s!["sceneName"]);
        Assert.Contains("Stüdyo", scenes);
        Assert.Contains("Dış", scenes);

        // Each window row has two selects: the first picks the source, the second the kind.
        // Changing them saves both fields to the LayoutWindow and enables that source in the OBS
        // scene.
        await page.InvokeAsync(() => page.FindAll(".pn-desk .pn-chip").First(b => b.TextContent.Contains("STÜDY")).Click());
        page.WaitForState(() => page.FindAll(".pn-wins select").Count >= 2);
        await page.InvokeAsync(() => page.FindAll(".pn-wins select")[1].Change("browser"));
        await page.InvokeAsync(() => page.FindAll(".pn-wins select")[0].Change("Dış 1"));
        page.WaitForAssertion(() =>
        {
            var w = app.Db().LayoutWindows.First(x => x.Name == "Stüdyo 1");
            Assert.Equal(("Dış 1", "browser"), (w.ObsSourceName, w.ObsSourceKind));
        }, TimeSpan.FromSeconds(5));
        page.WaitForAssertion(() => Assert.Contains(
            obs.Services.GetRequiredService<ObsStub.ObsState>().Handle("GetSceneItemList", new() { ["sceneName"] = "Stüdyo" }).Data!["sceneItems"]!.AsArray(),
            i => (string?)i!["sourceName"] == "Dış 1" && (bool)i["sceneItemEnabled"]!), TimeSpan.FromSeconds(5));
    }

    [Fact]
    public async Task The_program_monitor_shows_the_output_page_in_monitor_mode()
    {
        await using var app = new AppFactory();
        await using var ctx = Context(app);
        var page = Open(ctx, "skor");
        Assert.Equal("/output.html?monitor=1", page.Find("iframe.monitor-frame").GetAttribute("src"));
        // Switching the culture to Turkish must re-render the iframe title; the src is expected to
        // stay the same.
        ctx.Services.GetRequiredService<ILocalization>().SetCulture("tr");
        page.WaitForAssertion(() => Assert.Equal("Program monitörü", page.Find("iframe.monitor-frame").GetAttribute("title")));
    }

    [Fact]
    public async Task A_rundown_runs_row_by_row_and_keeps_the_kept_objects()
    {
        await using var app = new AppFactory();
        var id = await SceneWithWindow(app, "Stüdyo");
        await using (var db = app.Db())
        {
            // Kulak is a kept object, so it should survive rows that do not mention it. Row a
            // shows the scene plus the Kulak and Kusak elements. Row b, whose WindowMode is
            // "kaldir", carries only an Isimlik element.
            var r = new Rundown { Name = "Akşam", KeepObjects = "Kulak" };
            db.Rundowns.Add(r);
            await db.SaveChangesAsync();
            var a = new RundownItem { RundownId = r.Id, Order = 0, Name = "Açılış", WindowMode = "sahne", SceneId = id };
            var b = new RundownItem { RundownId = r.Id, Order = 1, Name = "Konuk", WindowMode = "kaldir" };
            db.RundownItems.AddRange(a, b);
            await db.SaveChangesAsync();
            db.RundownElements.AddRange(
                new RundownElement { ItemId = a.Id, Kind = "Kulak", DataJson = RundownData.Write(new RundownData.Kulak("CANLI")) },
                new RundownElement { ItemId = a.Id, Order = 1, Kind = "Kusak", DataJson = RundownData.Write(new RundownData.Kusak("Açılış")) },
                new RundownElement { ItemId = b.Id, Kind = "Isimlik", DataJson = RundownData.Write(new RundownData.Isimlik("Ayşe Demir", "Konuk")) });
            var c = await db.SceneConfigs.SingleAsync();
            (c.ActiveRundownId, c.BroadcastProfile) = (r.Id, "aktuel");
            await db.SaveChangesAsync();
        }
        var state = app.Services.GetRequiredService<SceneStateService>();
        await using var ctx = Context(app);
        var page = Open(ctx, "akis");
        // The first Next runs row a: the scene goes on air, bant-1 appears and Kulak turns on.
        Click(page, "▶ Rundown");
        Click(page, "Next");
        Assert.Equal(id, state.ActiveSceneId);
        Assert.NotNull(Persistent(app, "bant-1"));
        Assert.True((await app.Db().SceneConfigs.SingleAsync()).KulakActive);

        // Row b clears the scene and bant-1 and takes the name strap, while Kulak stays active
        // because it is kept.
        Click(page, "Next");
        Assert.Null(state.ActiveSceneId);
        Assert.Null(Persistent(app, "bant-1"));
        Assert.Equal("Ayşe Demir", Persistent(app, "isimlik-1")!.Value.GetProperty("name").GetString());
        Assert.True((await app.Db().SceneConfigs.SingleAsync()).KulakActive);
    }
}

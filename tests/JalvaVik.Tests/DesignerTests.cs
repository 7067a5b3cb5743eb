/*
 * Drives the LayoutDesigner page at /hazirlik across its tabs with bUnit, using the running host's
 * services. Open sets the tab through the query string before rendering. Click waits for a button
 * by its trimmed text. Live serialises one part of SceneStateService's snapshot to JSON. Each test
 * edits inputs on the page and then checks both the database through Db() and the values
 * SceneStateService holds for the outputs.
 */
using System.Text.Json;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using JalvaVik.Domain;
using JalvaVik.Infrastructure.Services;
using JalvaVik.Web.Components.Pages;
using JalvaVik.Web.Components.Shared;
using JalvaVik.Web.Hubs;
using JalvaVik.Web.Services;

namespace JalvaVik.Tests;

/// <summary>The preparation screen (/hazirlik) rendered with the program's services.</summary>
public class DesignerTests
{
    /// <summary>
    /// The image bytes uploaded as image/png wherever a test needs an accepted picture. They stay
    /// well under the 5 MB limit tested below.
    /// </summary>
    private static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");

    private static IRenderedComponent<LayoutDesigner> Open(AppFactory app, BunitContext ctx, string tab = "sahneler")
    {
        // Navigation happens before Render, so the page starts on the tab named in the query
        // string. Calling Open again on the same context renders a second page for another tab.
        ctx.Services.GetRequiredService<NavigationManager>().NavigateTo("/hazirlik?tab=" + tab);
        return ctx.Render<LayoutDesigner>();
    }

    /// <summary>
    /// Every service the designer's tabs use is shared from the host, so the state a page changes
    /// is the state tests read through app.Services.
    /// </summary>
    private static BunitContext Context(AppFactory app) => app.Components(
        typeof(TemplateService), typeof(MixerControlService), typeof(MediaStorageService), typeof(GraphicsBroadcaster),
        typeof(SceneStateService), typeof(OutputStateService), typeof(BroadcastProfileService));

    private static void Click(IRenderedComponent<LayoutDesigner> page, string text)
    {
        // A button may appear only after an asynchronous re-render, so this waits for one with the
        // exact trimmed text before clicking the first match.
        page.WaitForState(() => page.FindAll("button").Any(b => b.TextContent.Trim() == text));
        page.FindAll("button").First(b => b.TextContent.Trim() == text).Click();
    }

    /// <summary>
    /// Turning the snapshot part into a JsonElement lets tests read values by their JSON property
    /// names. A null part becomes a Null element, which the logo test relies on.
    /// </summary>
    private static JsonElement Live(AppFactory app, Func<SceneStateService.Snapshot, object?> part) =>
        JsonSerializer.SerializeToElement(part(app.Services.GetRequiredService<SceneStateService>().Capture()));

    [Fact]
    public async Task Scenes_are_added_renamed_shortened_and_deleted_with_their_windows()
    {
        await using var app = new AppFactory();
        await using var ctx = Context(app);
        var page = Open(app, ctx);
        Click(page, "+ New scene");
        page.FindAll("input")[0].Change("Dış çekim <Canlı>");
        Assert.Contains(page.FindAll("span"), s => s.TextContent.StartsWith("Builds the OBS scene Dış çekim <Canlı> with"));
        // The short-name box allows six characters, and "dışçekimx" is stored cut to six letters
        // and upper-cased as "DIŞÇEK".
        page.Find("input[maxlength='6']").Change("dışçekimx");
        Click(page, "+ Window");
        int id;
        await using (var db = app.Db())
        {
            var s = await db.Scenes.SingleAsync(x => x.Name == "Dış çekim <Canlı>");
            Assert.Equal("DIŞÇEK", s.ShortName);
            id = s.Id;
            (await db.SceneConfigs.SingleAsync()).ActiveSceneId = id;
            await db.SaveChangesAsync();
        }
        app.Services.GetRequiredService<SceneStateService>().SetActiveSceneId(id);
        app.Services.GetRequiredService<SceneStateService>().SetBackground(new { color = "#112233" });
        Click(page, "Delete scene");
        await using var check = app.Db();
        // With the new scene deleted, only the default "Sahne 1" remains, and the window added
        // above is gone with it.
        Assert.Equal(["Sahne 1"], await check.Scenes.Select(s => s.Name).ToListAsync());
        Assert.Empty(check.LayoutWindows);
        Assert.Null((await check.SceneConfigs.SingleAsync()).ActiveSceneId);
        Assert.Null(app.Services.GetRequiredService<SceneStateService>().ActiveSceneId);
        Assert.Null(app.Services.GetRequiredService<SceneStateService>().Capture().Background);
    }

    [Fact]
    public async Task Windows_follow_presets_card_edits_and_drags_and_a_live_edit_is_pending()
    {
        await using var app = new AppFactory();
        await using var ctx = Context(app);
        var page = Open(app, ctx);
        // The "Three in a row" preset gives the default scene three windows. The first sits at y
        // 364 with a size of 627 by 353, and the first number box then moves its x to 100.
        Click(page, "Three in a row");
        var scene = await app.Db().Scenes.SingleAsync();
        var state = app.Services.GetRequiredService<SceneStateService>();
        state.SetActiveSceneId(scene.Id);

        page.FindAll("input.num")[0].Change("100");
        var first = await app.Db().LayoutWindows.OrderBy(w => w.Order).FirstAsync();
        Assert.Equal((100, 364, 627, 353), (first.X, first.Y, first.Width, first.Height));
        // Editing a window of the active scene marks that scene pending. ClearPending resets the
        // flag so the drag below is checked on its own.
        Assert.True(state.IsPending(scene.Id));

        state.ClearPending(scene.Id);
        // Calls the drag handler directly, as the browser would, placing the window at 0,0 with a
        // size of 960 by 540. The window count stays at three.
        await page.InvokeAsync(() => page.Instance.OnWindowDragged(first.Id, 0, 0, 960, 540));
        var dragged = await app.Db().LayoutWindows.FindAsync(first.Id);
        Assert.Equal((0, 0, 960, 540), (dragged!.X, dragged.Y, dragged.Width, dragged.Height));
        Assert.True(state.IsPending(scene.Id));
        Assert.Equal(3, await app.Db().LayoutWindows.CountAsync());

        // Names typed on cards that are not selected are saved on their own windows.
        foreach (var (old, name) in new[] { ("Pencere 1", "Sol"), ("Pencere 2", "Orta") })
        {
            // Input updates the bound text so the box is then found by its new value, and Change
            // commits it. The third window keeps its name.
            page.Find($"input[value='{old}']").Input(name);
            page.Find($"input[value='{name}']").Change(name);
        }
        Assert.Equal(["Sol", "Orta", "Pencere 3"], await app.Db().LayoutWindows.OrderBy(w => w.Order).Select(w => w.Name).ToListAsync());
    }

    [Fact]
    public async Task Live_scene_background_reaches_the_output_and_a_too_large_image_is_refused()
    {
        await using var app = new AppFactory();
        await using var ctx = Context(app);
        var page = Open(app, ctx);
        app.Services.GetRequiredService<SceneStateService>().SetActiveSceneId((await app.Db().Scenes.SingleAsync()).Id);
        // With the default scene active, the colour change reaches the live background at once
        // under the JSON name "color".
        page.Find("input[type=color]").Change("#112233");
        Assert.Equal("#112233", Live(app, s => s.Background).GetProperty("color").GetString());
        page.FindAll("button").First(b => b.TextContent.Contains("Glowing grid")).Click();
        Assert.Equal("izgara", Live(app, s => s.Background).GetProperty("animation").GetString());

        // 5 × 1024 × 1024 + 1 = 5,242,881 bytes is one byte over the limit and is refused with a
        // message. The small image after it is saved and served under /media/.
        page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(new byte[5 * 1024 * 1024 + 1], "big.png", contentType: "image/png"));
        Assert.Contains("larger than 5 MB", page.Markup);
        page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(Png, "bg.png", contentType: "image/png"));
        Assert.StartsWith("/media/", Live(app, s => s.Background).GetProperty("image").GetString());
    }

    [Fact]
    public async Task Logo_ticker_and_corner_badge_reach_the_output()
    {
        await using var app = new AppFactory();
        await using var ctx = Context(app);
        var page = Open(app, ctx, "logo");
        page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(Png, "logo.png", contentType: "image/png"));
        Assert.StartsWith("/media/", Live(app, s => s.Logo).GetString());
        // Unticking the first checkbox on the logo tab turns the logo off, and the live Logo then
        // serialises as JSON null instead of a path.
        page.FindAll("input[type=checkbox]")[0].Change(false);
        Assert.Equal(JsonValueKind.Null, Live(app, s => s.Logo).ValueKind);

        page.Find("input[placeholder='Ticker text']").Change("Son dakika");
        page.FindAll("label").First(l => l.TextContent.Contains("Active")).QuerySelector("input")!.Change(true);
        var ticker = Live(app, s => s.Ticker);
        Assert.Equal(("Son dakika", true), (ticker.GetProperty("text").GetString(), ticker.GetProperty("active").GetBoolean()));

        Click(page, "+ Message");
        page.Find("input[placeholder='Message']").Change("Maç başlıyor");
        Assert.Equal("Maç başlıyor", (await app.Db().TickerMessages.SingleAsync()).Text);

        // The corner badge is the box with maxlength 18. Its snapshot part is Kulak, and "Top
        // left" sets its corner to "tl".
        page.Find("input[maxlength='18']").Change("TEKRAR");
        Click(page, "Top left");
        var kulak = Live(app, s => s.Kulak);
        Assert.Equal(("TEKRAR", "tl"), (kulak.GetProperty("text").GetString(), kulak.GetProperty("corner").GetString()));
    }

    [Fact]
    public async Task Guests_polls_calls_and_sponsors_are_kept_and_the_content_region_reaches_the_output()
    {
        await using var app = new AppFactory();
        await using var ctx = Context(app);
        var page = Open(app, ctx, "logo");
        Click(page, "+ Guest");
        page.Find("input[placeholder='Name']").Change("Ayşe Demir");
        Click(page, "+ Poll");
        page.Find("input[placeholder='Question']").Change("Kim kazanır?");
        page.Find("input[placeholder='Option 1']").Change("Ev");

        var content = Open(app, ctx, "icerik");
        content.FindAll("input.num")[0].Change("600");
        Assert.Equal(600, Live(app, s => s.ContentRegion).GetProperty("x").GetInt32());
        Click(content, "+ Call to action");
        content.Find("input[placeholder='ABONE OL']").Change("ABONE OL");
        Click(content, "+ Sponsor");
        // The first file input on this tab belongs to the new sponsor, whose banner is stored
        // under /media/.
        content.FindComponents<InputFile>()[0].UploadFiles(InputFileContent.CreateFromBinary(Png, "banner.png", contentType: "image/png"));
        await using (var db = app.Db())
        {
            Assert.Equal("Ayşe Demir", (await db.Guests.SingleAsync()).Name);
            var poll = await db.Polls.SingleAsync();
            Assert.Equal(("Kim kazanır?", "Ev"), (poll.Question, poll.Opt1));
            Assert.Equal("ABONE OL", (await db.CallToActions.SingleAsync()).Title);
            Assert.StartsWith("/media/", (await db.Sponsors.SingleAsync()).BannerPath);
        }
        content.FindAll("button").Last(b => b.TextContent.Trim() == "Delete").Click();
        Assert.Empty(app.Db().Sponsors);
    }

    [Fact]
    public async Task Mixer_tab_tests_obs_binds_a_window_source_and_sets_the_scene_up_in_the_stand_in()
    {
        // MixerTests.Start runs ObsStub.Program on its own port. The designer's port field, found
        // by its value 4455, is then pointed at that port.
        await using var obs = await MixerTests.Start(ObsStub.Program.Build);
        await using var app = new AppFactory();
        await using var ctx = Context(app);
        var mixerTab = Open(app, ctx, "obs");
        mixerTab.FindAll("input").First(i => i.GetAttribute("value") == "4455").Change(MixerTests.Port(obs).ToString());
        mixerTab.FindAll("label").First(l => l.TextContent.Contains("Active")).QuerySelector("input")!.Change(true);
        Click(mixerTab, "Test connection");
        mixerTab.WaitForState(() => mixerTab.Markup.Contains("Connected to OBS"));

        var page = Open(app, ctx);
        Click(page, "+ Window");
        Click(page, "Set up this scene in OBS");
        // Setting the scene up binds the window to a source named after it, of kind "dshow", and
        // creates "Sahne 1" in the ObsState, which is queried directly.
        page.WaitForState(() => page.FindAll("select option").Any(o => o.TextContent == "Pencere 1"));
        var window = await app.Db().LayoutWindows.SingleAsync();
        Assert.Equal(("Pencere 1", "dshow"), (window.ObsSourceName, window.ObsSourceKind));
        var state = obs.Services.GetRequiredService<ObsStub.ObsState>();
        Assert.Contains("Sahne 1", state.Handle("GetSceneList", new()).Data!["scenes"]!.AsArray().Select(s => (string?)s!["sceneName"]));

        // The first select sets the window's source name and the second its kind, and both are
        // saved to the window row.
        page.FindAll("select")[0].Change("MAIN");
        page.FindAll("select")[1].Change("browser");
        window = await app.Db().LayoutWindows.SingleAsync();
        Assert.Equal(("MAIN", "browser"), (window.ObsSourceName, window.ObsSourceKind));
    }

    [Fact]
    public async Task Design_tab_installs_a_preset_and_uploads_and_reverts_a_template()
    {
        await using var app = new AppFactory();
        await using var ctx = Context(app);
        var page = Open(app, ctx, "tasarim");
        // The first "Use" button installs the "haber" preset for the Anket kind, which also
        // appears in the live Templates.
        Click(page, "Use");
        var tpl = app.Services.GetRequiredService<TemplateService>();
        Assert.Equal("haber", tpl.ActivePreset("Anket"));
        Assert.True(Live(app, s => s.Templates).TryGetProperty("Anket", out _));

        // The Card example zip is fetched from the program's own template endpoint, so the upload
        // is a package the program itself produces.
        var zip = (await app.CreateClient().GetByteArrayAsync("/api/template/Card/example"));
        // The file inputs follow the order of TemplateService.SupportedKinds, so the Card row is
        // found by the index of "Card" in that array.
        var cardRow = page.FindComponents<InputFile>().ElementAt(Array.IndexOf(TemplateService.SupportedKinds, "Card"));
        cardRow.UploadFiles(InputFileContent.CreateFromBinary(zip, "card.zip"));
        Assert.True(tpl.Exists("Card"));
        Assert.True(Live(app, s => s.Templates).TryGetProperty("Card", out _));
        Click(page, "Back to default");
        Assert.False(tpl.Exists("Card"));
    }

    [Fact]
    public async Task Desk_objects_follow_the_profile_and_layers_move_and_reach_the_output()
    {
        await using var app = new AppFactory();
        await using var ctx = Context(app);
        var panel = Open(app, ctx, "panel");
        // Picking the "haber" profile hides Skor, and unticking Ticker adds it to the
        // comma-separated HiddenObjects, after which the panel shows CUSTOMISED.
        panel.Find("select").Change("haber");
        panel.FindAll("label").First(l => l.TextContent.Contains("Ticker")).QuerySelector("input")!.Change(false);
        var hidden = (await app.Db().SceneConfigs.SingleAsync()).HiddenObjects.Split(',');
        Assert.Contains("Skor", hidden);
        Assert.Contains("Ticker", hidden);
        Assert.Contains("CUSTOMISED", panel.Markup);

        var layers = Open(app, ctx, "katman");
        // Some Up buttons are disabled, so the first enabled one is clicked. The live layerOrder
        // must then differ from SceneLayerCatalog.DefaultOrder, and "Reset order" must restore it
        // exactly.
        layers.FindAll("button[title='Up']").First(b => !b.HasAttribute("disabled")).Click();
        var order = Live(app, s => s.Layers).GetProperty("layerOrder").EnumerateArray().Select(e => e.GetString()!).ToList();
        Assert.NotEqual(SceneLayerCatalog.DefaultOrder.ToList(), order);
        layers.FindAll("select")[0].Change("solarak");
        Assert.Contains("solarak", Live(app, s => s.Layers).GetProperty("anims").ToString());
        Click(layers, "Reset order");
        Assert.Equal(SceneLayerCatalog.DefaultOrder.ToList(),
            Live(app, s => s.Layers).GetProperty("layerOrder").EnumerateArray().Select(e => e.GetString()!).ToList());
    }

    [Fact]
    public async Task Rundown_tab_shows_the_rundown_editor()
    {
        await using var app = new AppFactory();
        await using var ctx = Context(app);
        var page = Open(app, ctx, "akis");
        Assert.NotNull(page.FindComponent<AkisEditor>());
    }
}

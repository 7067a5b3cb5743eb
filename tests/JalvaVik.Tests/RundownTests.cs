/*
 * Renders the rundown editor component AkisEditor with bUnit on AppFactory's services and drives
 * it by button text or title. After each step, a fresh context from app.Db() checks the stored
 * Rundowns, RundownItems, RundownElements and the SceneConfigs row. One test checks the preview
 * markup, and the last test calls RundownData's JSON helpers directly. Every editor test starts
 * from the single rundown that WithRundown creates.
 */
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;
using JalvaVik.Domain;
using JalvaVik.Web.Components.Shared;
using JalvaVik.Web.Services;

namespace JalvaVik.Tests;

public class RundownTests
{
    /// <summary>
    /// Matches a button by the prefix of its trimmed text or by the exact value of its title.
    /// Unlike PanelTests.Click, it does not wait for the button to appear.
    /// </summary>
    private static void Click(IRenderedComponent<AkisEditor> ed, string text) =>
        ed.FindAll("button").First(b => b.TextContent.Trim().StartsWith(text) || b.GetAttribute("title") == text).Click();

    /// <summary>
    /// SingleAsync also asserts that exactly one rundown exists after Create.
    /// </summary>
    private static async Task<IRenderedComponent<AkisEditor>> WithRundown(AppFactory app, BunitContext ctx, string name = "Akşam")
    {
        var ed = ctx.Render<AkisEditor>();
        ed.Find("input[placeholder='New rundown name']").Change(name);
        Click(ed, "Create");
        await using var db = app.Db();
        Assert.Equal(name, (await db.Rundowns.SingleAsync()).Name);
        return ed;
    }

    [Fact]
    public async Task Rundown_is_created_renamed_put_on_air_and_deleted_with_its_rows()
    {
        await using var app = new AppFactory();
        await using var ctx = app.Components();
        var ed = await WithRundown(app, ctx);
        // The rename is made through the field's change event. "Use on air" must then store this
        // rundown's Id as ActiveRundownId.
        ed.Find("input[title='Rundown name (saved when you leave the field)']").Change("Gece");
        Click(ed, "+ Scene row");
        Click(ed, "Use on air");
        await using (var db = app.Db())
        {
            var r = await db.Rundowns.SingleAsync();
            Assert.Equal("Gece", r.Name);
            Assert.Equal(r.Id, (await db.SceneConfigs.SingleAsync()).ActiveRundownId);
        }
        ctx.Services.GetRequiredService<ILocalization>().SetCulture("tr");
        ed.WaitForAssertion(() => Assert.Equal("Akış", ed.Find(".ak-lbl").TextContent));
        // Switches back to English so that the button texts matched below are found again.
        ctx.Services.GetRequiredService<ILocalization>().SetCulture("en");
        // Deleting must remove the rundown and its rows, clear ActiveRundownId and bring back the
        // create form.
        Click(ed, "Delete rundown");
        await using var check = app.Db();
        Assert.Empty(check.Rundowns);
        Assert.Empty(check.RundownItems);
        Assert.Null((await check.SceneConfigs.SingleAsync()).ActiveRundownId);
        Assert.NotNull(ed.Find("input[placeholder='New rundown name']"));
    }

    [Fact]
    public async Task Rows_come_from_buttons_scenes_and_the_profile_and_can_be_moved_copied_edited_and_deleted()
    {
        await using var app = new AppFactory();
        await using (var db = app.Db())
        {
            db.Scenes.AddRange(new Scene { Name = "Stüdyo", Order = 0 }, new Scene { Name = "Dış", Order = 1 });
            await db.SaveChangesAsync();
        }
        await using var ctx = app.Components();
        var ed = await WithRundown(app, ctx);
        Click(ed, "+ Scene row");
        Click(ed, "+ Moment row");
        Click(ed, "Rows from scenes");
        await using (var db = app.Db())
            Assert.Equal(["Sahne 1", "Anlık 2", "Stüdyo", "Dış"], await db.RundownItems.OrderBy(i => i.Order).Select(i => i.Name).ToListAsync());

        ed.FindAll("button[title='Down']")[0].Click();
        ed.FindAll("button[title='Duplicate']")[0].Click();
        // Down swaps the first two rows. Duplicate on the new first row puts a copy with "
        // (kopya)" at the end, not next to the original.
        await using (var db = app.Db())
            Assert.Equal(["Anlık 2", "Sahne 1", "Stüdyo", "Dış", "Anlık 2 (kopya)"], await db.RundownItems.OrderBy(i => i.Order).Select(i => i.Name).ToListAsync());
        ed.FindAll("button[title='Delete']")[0].Click();
        // Clicking a row selects it for editing; the name change is saved without a separate save
        // button.
        ed.FindAll(".ak-item")[0].Click();
        ed.Find("input[placeholder='Row name']").Change("Açılış");
        await using (var db = app.Db())
            Assert.Equal(["Açılış", "Stüdyo", "Dış", "Anlık 2 (kopya)"], await db.RundownItems.OrderBy(i => i.Order).Select(i => i.Name).ToListAsync());

        Click(ed, "Sample from profile");
        await using var check = app.Db();
        Assert.True(await check.RundownItems.CountAsync() > 4);
        Assert.True(await check.RundownElements.AnyAsync());
    }

    [Fact]
    public async Task Graphic_elements_are_added_edited_moved_and_deleted_through_their_json()
    {
        await using var app = new AppFactory();
        await using var ctx = app.Components();
        var ed = await WithRundown(app, ctx);
        Click(ed, "+ Scene row");
        Click(ed, "+ New graphic");
        ed.Find(".ak-col-form select").Change("Isimlik");
        // The first input of the Isimlik form fills its name. Kulak is added without any input and
        // is expected to store "CANLI" as its text.
        ed.Find(".ak-col-form input").Input("Ayşe Demir");
        Click(ed, "Add to row");
        ed.Find(".ak-col-form select").Change("Kulak");
        Click(ed, "Add to row");
        await using (var db = app.Db())
        {
            var els = await db.RundownElements.OrderBy(e => e.Order).ToListAsync();
            Assert.Equal(["Isimlik", "Kulak"], els.Select(e => e.Kind));
            Assert.Equal("Ayşe Demir", RundownData.Read<RundownData.Isimlik>(els[0].DataJson)!.Name);
            Assert.Equal("CANLI", RundownData.Read<RundownData.Kulak>(els[1].DataJson)!.Text);
        }
        // The row's chip shows the element's data in its title.
        Assert.Contains("Ayşe Demir", ed.Find(".ak-item-cips .ak-tag").GetAttribute("title"));

        ed.FindAll(".ak-el")[1].Click();
        ed.Find(".ak-col-form input").Input("YAYINDA");
        Click(ed, "Save");
        // The last Up button belongs to the second element, so clicking it puts Kulak before
        // Isimlik.
        ed.FindAll(".ak-el button[title='Up']").Last().Click();
        await using (var db = app.Db())
        {
            var els = await db.RundownElements.OrderBy(e => e.Order).ToListAsync();
            Assert.Equal(["Kulak", "Isimlik"], els.Select(e => e.Kind));
            Assert.Equal("YAYINDA", RundownData.Read<RundownData.Kulak>(els[0].DataJson)!.Text);
        }
        // The first delete button now belongs to Kulak, so only Isimlik should remain.
        ed.FindAll(".ak-el button.dan")[0].Click();
        await using var check = app.Db();
        Assert.Equal("Isimlik", (await check.RundownElements.SingleAsync()).Kind);
    }

    [Fact]
    public async Task Row_preview_draws_the_scene_windows_and_the_graphic_boxes()
    {
        await using var app = new AppFactory();
        await using (var db = app.Db())
        {
            var s = new Scene { Name = "Stüdyo" };
            db.Scenes.Add(s);
            await db.SaveChangesAsync();
            db.LayoutWindows.Add(new LayoutWindow { SceneId = s.Id, Name = "Sunucu", X = 960, Width = 960, Height = 540 });
            await db.SaveChangesAsync();
        }
        await using var ctx = app.Components();
        var ed = await WithRundown(app, ctx);
        Click(ed, "Rows from scenes");
        Click(ed, "+ New graphic");
        ed.Find(".ak-col-form select").Change("Kusak");
        ed.Find(".ak-col-form input").Input("Son haber");
        Click(ed, "Add to row");
        // The assert expects X 960 to render at left:50%, which means positions are measured
        // against a width of 1920.
        Assert.Contains("left:50%", ed.Find(".ak-onizleme .ak-win").GetAttribute("style"));
        Assert.Contains("Sunucu", ed.Find(".ak-win-ad").TextContent);
        Assert.Contains(ed.FindAll(".ak-onizleme .ak-kutu"), k => k.TextContent.Contains("Son haber"));
    }

    [Fact]
    public async Task Kept_objects_are_chosen_with_the_krom_chips()
    {
        await using var app = new AppFactory();
        await using var ctx = app.Components();
        var ed = await WithRundown(app, ctx);
        Click(ed, "Kept on screen");
        ed.FindAll(".ak-chip").First(c => c.TextContent.Contains("Ticker")).Click();
        ed.FindAll(".ak-chip").First(c => c.TextContent.Contains("Scoreboard")).Click();
        await using var db = app.Db();
        // Ticker was chosen first, yet the stored value lists Skor first, so the saved order does
        // not follow click order.
        Assert.Equal("Skor,Ticker", (await db.Rundowns.SingleAsync()).KeepObjects);
    }

    [Fact]
    public void Rundown_data_round_trips_fills_missing_fields_and_returns_null_for_bad_json()
    {
        var olay = new RundownData.Olay("card", 1, "Ali", "7", Text: "red", DurationSec: 9);
        // Writing and then reading returns an equal record, so every field, named arguments
        // included, survives the round trip.
        Assert.Equal(olay, RundownData.Read<RundownData.Olay>(RundownData.Write(olay)));
        // Fields missing from the JSON take their record defaults, and the lower-case "title"
        // still binds to the record's property.
        Assert.Equal(new RundownData.Kusak("Başlık"), RundownData.Read<RundownData.Kusak>("{\"title\":\"Başlık\"}"));
        // Malformed JSON gives null rather than an exception.
        Assert.Null(RundownData.Read<RundownData.Kusak>("{not json"));
        Assert.Equal("{}", RundownData.DefaultJson("Gorsel"));
    }
}

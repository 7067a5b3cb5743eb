/*
 * Checks the theme setup page and the template service. LiveAccent reads the accent from
 * SceneStateService's captured theme, so the tests see what outputs get as well as what the
 * database holds. Zip builds in-memory archives from name and text pairs for install tests. The
 * template tests install the downloaded example, then feed bad archives and confirm the earlier
 * install survives. They also install the haber preset and fetch its preview page.
 */
using System.IO.Compression;
using System.Net;
using System.Text;
using Bunit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using JalvaVik.Domain;
using JalvaVik.Infrastructure.Data;
using JalvaVik.Infrastructure.Services;
using JalvaVik.Web.Components.Pages;
using JalvaVik.Web.Hubs;
using JalvaVik.Web.Services;

namespace JalvaVik.Tests;

public class ThemeTemplateTests
{
    /// <summary>
    /// Serializes the captured theme to JSON and reads its "accent" property as a string.
    /// </summary>
    private static string? LiveAccent(AppFactory app) =>
        System.Text.Json.JsonSerializer.SerializeToElement(app.Services.GetRequiredService<SceneStateService>().Capture().Theme)
            .GetProperty("accent").GetString();

    [Fact]
    public async Task Theme_colour_is_saved_and_sent_to_outputs_and_an_invalid_one_is_not_taken()
    {
        await using var app = new AppFactory();
        await using var ctx = app.Components(typeof(GraphicsBroadcaster));
        var page = ctx.Render<ThemeSetup>();
        // The first colour input is the accent; a valid value is saved and sent live within the 3
        // second wait.
        page.FindAll("input[type=color]")[0].Change("#123456");
        page.WaitForState(() => page.Markup.Contains("Theme saved"), TimeSpan.FromSeconds(3));
        await using (var db = app.Db()) Assert.Equal("#123456", (await db.SceneConfigs.SingleAsync()).ThemeAccent);
        Assert.Equal("#123456", LiveAccent(app));

        // "#12" is not a full colour. There is no message to wait for, so a fixed pause is
        // followed by a check that the stored accent is still "#123456".
        page.FindAll("input[type=color]")[0].Change("#12");
        await Task.Delay(500);
        await using (var db = app.Db()) Assert.Equal("#123456", (await db.SceneConfigs.SingleAsync()).ThemeAccent);
    }

    [Fact]
    public async Task Colours_come_from_a_chosen_team()
    {
        await using var app = new AppFactory();
        int id;
        await using (var db = app.Db())
        {
            var t = new Team { Name = "Ev", Color1 = "#a90432", Color2 = "#fdb912" };
            db.Teams.Add(t);
            await db.SaveChangesAsync();
            id = t.Id;
        }
        await using var ctx = app.Components(typeof(GraphicsBroadcaster));
        var page = ctx.Render<ThemeSetup>();
        // Picking a team copies its Color1 into the accent and its Color2 into the text colour.
        page.Find("select").Change(id.ToString());
        page.WaitForState(() => page.Markup.Contains("Colours taken from Ev"), TimeSpan.FromSeconds(3));
        await using var check = app.Db();
        var cfg = await check.SceneConfigs.SingleAsync();
        Assert.Equal(("#a90432", "#fdb912"), (cfg.ThemeAccent, cfg.ThemeText));
    }

    private static MemoryStream Zip(params (string Name, string Text)[] entries)
    {
        var ms = new MemoryStream();
        // leaveOpen keeps the stream usable after the archive is disposed and writes its end
        // records.
        using (var z = new ZipArchive(ms, ZipArchiveMode.Create, true))
            foreach (var (name, text) in entries)
                using (var w = new StreamWriter(z.CreateEntry(name).Open())) w.Write(text);
        // Rewinds so the installer reads the archive from its start.
        ms.Position = 0;
        return ms;
    }

    [Fact]
    public async Task Example_zip_installs_back_and_bad_archives_are_refused_before_anything_changes()
    {
        await using var app = new AppFactory();
        var tpl = app.Services.GetRequiredService<TemplateService>();
        var http = app.CreateClient();
        var example = await http.GetByteArrayAsync("/api/template/Card/example");
        // Asking for the example of an unknown kind returns 404.
        Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync("/api/template/Nope/example")).StatusCode);

        var ok = await tpl.InstallAsync("Card", new MemoryStream(example));
        Assert.True(ok.Ok, ok.Message);
        Assert.Contains("benim-kart", tpl.Load("Card")!.Value.Html);
        // Once installed, the kind appears in the template list that SceneMapper builds.
        Assert.Contains("Card", System.Text.Json.JsonSerializer.Serialize(SceneMapper.Templates(tpl)));

        // A .js entry refuses the whole archive, and the message names the file.
        var script = await tpl.InstallAsync("Card", Zip(("template.html", "<b>x</b>"), ("evil.js", "alert(1)")));
        Assert.False(script.Ok);
        Assert.Contains("evil.js", script.Message);
        // Three more archives are refused: one with 51 entries, one whose template.html is 5 MiB
        // plus one character, and one with no template.html.
        var many = await tpl.InstallAsync("Card", Zip([.. Enumerable.Range(0, 51).Select(i => ($"f{i}.css", ""))]));
        var big = await tpl.InstallAsync("Card", Zip(("template.html", new string('x', 5 * 1024 * 1024 + 1))));
        var noHtml = await tpl.InstallAsync("Card", Zip(("template.css", "")));
        Assert.All(new[] { many, big, noHtml }, r => Assert.False(r.Ok));
        // After the refusals, the earlier example install is still in place.
        Assert.Contains("benim-kart", tpl.Load("Card")!.Value.Html);

        // A path that climbs out of the archive lands flat inside the kind's folder.
        Assert.True((await tpl.InstallAsync("Card", Zip(("template.html", "<b>x</b>"), ("../../x.css", "")))).Ok);
        // The kind's folder name is lowercase "card".
        Assert.True(File.Exists(Path.Combine(tpl.TemplatesDir, "card", "x.css")));
        Assert.False(File.Exists(Path.Combine(tpl.TemplatesDir, "..", "x.css")));

        tpl.Remove("Card");
        Assert.Null(tpl.Load("Card"));
    }

    [Fact]
    public async Task Haber_preset_installs_its_kinds_and_its_preview_page_renders()
    {
        await using var app = new AppFactory();
        var tpl = app.Services.GetRequiredService<TemplateService>();
        var r = tpl.InstallPreset("haber");
        Assert.True(r.Ok, r.Message);
        // The preset sets itself as the active preset for each of these four kinds.
        Assert.All(new[] { "SporOlay", "Lineup", "KadroCift", "Anket" }, k => Assert.Equal("haber", tpl.ActivePreset(k)));
        // The preset leaves Card uninstalled.
        Assert.False(tpl.Exists("Card"));

        var http = app.CreateClient();
        var page = await http.GetStringAsync("/api/template/preset/haber/preview");
        // The preview page carries the PG_PREVIEW marker and the preset's poll markup.
        Assert.Contains("PG_PREVIEW", page);
        Assert.Contains("hb-anket", page);
        Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync("/api/template/preset/nope/preview")).StatusCode);
    }
}

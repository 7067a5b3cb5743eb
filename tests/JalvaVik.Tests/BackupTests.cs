/*
 * Tests backup and restore from end to end: the Backup page's counts and path, the
 * /api/yedek/indir download, BackupService.RestoreAsync on good and bad archives, and a restore
 * through the page's file input. Each test seeds rows through Db(), changes them after taking the
 * backup, and then reads the database or SceneStateService to see what the restore replaced.
 */
using System.IO.Compression;
using System.Text.Json;
using Bunit;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using JalvaVik.Domain;
using JalvaVik.Infrastructure.Services;
using JalvaVik.Web.Components.Pages;
using JalvaVik.Web.Hubs;

namespace JalvaVik.Tests;

public class BackupTests
{
    [Fact]
    public async Task Backup_page_shows_the_counts_and_the_database_path()
    {
        await using var app = new AppFactory();
        await using (var db = app.Db())
        {
            db.Teams.AddRange(new Team { Name = "A" }, new Team { Name = "B" });
            db.Scenes.Add(new Scene { Name = "Stüdyo" });
            await db.SaveChangesAsync();
        }
        await using var ctx = app.Components(typeof(BackupService), typeof(GraphicsBroadcaster), typeof(TemplateService));
        var page = ctx.Render<Backup>();
        // The expected sequence fixes the order of the page's stat figures, so it must change if
        // stats are added or reordered.
        Assert.Equal(["2", "0", "1"], page.FindAll(".lt-stat b").Select(b => b.TextContent));
        Assert.Contains(app.DbFile, page.Find(".lt-path code").TextContent);
    }

    [Fact]
    public async Task A_downloaded_backup_brings_back_data_and_images_but_not_its_licence_row()
    {
        await using var app = new AppFactory();
        var media = app.Services.GetRequiredService<MediaStorageService>();
        var logo = await media.SaveAsync(new MemoryStream([1, 2, 3]), "logo.png");
        await using (var db = app.Db())
        {
            db.Teams.Add(new Team { Name = "Kept", LogoPath = logo });
            await db.SaveChangesAsync();
        }
        var response = await app.CreateClient().GetAsync("/api/yedek/indir");
        // The file name must be the prefix, an eight-digit number, a dash and a four-digit number.
        Assert.Matches(@"^jalvavik-yedek-\d{8}-\d{4}\.zip$", response.Content.Headers.ContentDisposition!.FileName);
        var zip = await response.Content.ReadAsByteArrayAsync();

        // After the download the logo file is deleted, the teams are replaced and a licence row is
        // added. The later assertions can pass only if the restore brings the old data back.
        media.Delete(logo);
        await using (var db = app.Db())
        {
            db.Teams.RemoveRange(db.Teams);
            db.Teams.Add(new Team { Name = "Later" });
            db.LicenseStates.Add(new LicenseState { Holder = "this machine" });
            await db.SaveChangesAsync();
        }
        var (ok, msg) = await app.Services.GetRequiredService<BackupService>().RestoreAsync(new MemoryStream(zip));
        Assert.True(ok, msg);
        await using var check = app.Db();
        Assert.Equal(["Kept"], await check.Teams.Select(t => t.Name).ToListAsync());
        Assert.True(media.Exists(logo));
        // The licence row added after the backup survives the restore, so the machine keeps its
        // current licence state rather than the archived one.
        Assert.Equal("this machine", (await check.LicenseStates.SingleAsync()).Holder);
    }

    [Fact]
    public async Task A_restore_on_the_page_gives_the_outputs_the_backups_theme_and_logo()
    {
        await using var app = new AppFactory();
        // Overwrites the single SceneConfigs row's accent, logo flag and logo path, so one look
        // can be saved into the backup and then changed.
        async Task Look(string accent, bool logo)
        {
            await using var db = app.Db();
            var c = await db.SceneConfigs.SingleAsync();
            (c.ThemeAccent, c.LogoActive, c.LogoPath) = (accent, logo, "/media/logo.png");
            await db.SaveChangesAsync();
        }
        await Look("#112233", true);
        var zip = await (await app.CreateClient().GetAsync("/api/yedek/indir")).Content.ReadAsByteArrayAsync();
        await Look("#445566", false);

        await using var ctx = app.Components(typeof(BackupService), typeof(GraphicsBroadcaster), typeof(TemplateService));
        var page = ctx.Render<Backup>();
        page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(zip, "yedek.zip", contentType: "application/zip"));
        var live = app.Services.GetRequiredService<SceneStateService>();
        // The upload is handled asynchronously, so the live snapshot is polled for up to ten
        // seconds.
        page.WaitForAssertion(() =>
        {
            Assert.Equal("#112233", JsonSerializer.SerializeToElement(live.Capture().Theme).GetProperty("accent").GetString());
            Assert.Equal("/media/logo.png", live.Capture().Logo);
        }, TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task A_file_that_is_not_a_backup_is_refused_and_nothing_changes()
    {
        await using var app = new AppFactory();
        await using (var db = app.Db()) { db.Teams.Add(new Team { Name = "Stays" }); await db.SaveChangesAsync(); }
        var backup = app.Services.GetRequiredService<BackupService>();

        // Each input fails a different check: plain text that is not a zip, a zip with a media
        // entry but no jalvavik.db, and a zip that has the database entry plus a media path whose
        // ".." parts climb out of the media folder.
        var notZip = await backup.RestoreAsync(new MemoryStream("hello"u8.ToArray()));
        var ms = new MemoryStream();
        // leaveOpen keeps the MemoryStream usable after disposing the archive writes its
        // directory, and the position is then rewound for reading.
        using (var z = new ZipArchive(ms, ZipArchiveMode.Create, true)) z.CreateEntry("media/x.png");
        ms.Position = 0;
        var noDb = await backup.RestoreAsync(ms);
        var slip = new MemoryStream();
        using (var z = new ZipArchive(slip, ZipArchiveMode.Create, true)) { z.CreateEntry("jalvavik.db"); z.CreateEntry("media/../../evil.png"); }
        slip.Position = 0;
        var outside = await backup.RestoreAsync(slip);

        Assert.All(new[] { notZip, noDb, outside }, r => Assert.False(r.Ok));
        Assert.Contains("yedek", notZip.Message);
        Assert.Contains("jalvavik.db", noDb.Message);
        await using var check = app.Db();
        // The seeded team is still the only row, which shows that each refused restore left the
        // database unchanged.
        Assert.Equal("Stays", (await check.Teams.SingleAsync()).Name);
    }
}

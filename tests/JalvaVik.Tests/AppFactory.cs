/*
 * Runs the web program in memory against its own temp SQLite file and media folder, and swaps the
 * licence vault for MemoryVault. Components builds a bUnit context that reuses the host's own
 * service instances, so pages, HTTP calls and Db() all work on one database. Disposal stops the
 * host, clears the SQLite pools so the file is released, and then deletes the file and the media
 * tree.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using JalvaVik.Infrastructure.Data;
using JalvaVik.Infrastructure.Services;

namespace JalvaVik.Tests;

/// <summary>The program as it starts, on a SQLite file of its own.</summary>
public sealed class AppFactory : WebApplicationFactory<Program>
{
    public string DbFile { get; } = Path.Combine(Path.GetTempPath(), $"jv-test-{Guid.NewGuid():N}.db");
    /// <summary>
    /// The GUID folder sits above "media", so disposal deletes that parent along with everything a
    /// test saved.
    /// </summary>
    public string MediaDir { get; } = Path.Combine(Path.GetTempPath(), $"jv-media-{Guid.NewGuid():N}", "media");

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:Default", $"Data Source={DbFile}");
        builder.UseSetting("Storage:MediaDir", MediaDir);
        builder.ConfigureTestServices(s => s.AddSingleton<ILicenseVault, MemoryVault>());
    }

    /// <summary>A bUnit context whose pages get this program's services, loose JS and a scoped Localization.</summary>
    public Bunit.BunitContext Components(params Type[] services)
    {
        var ctx = new Bunit.BunitContext();
        ctx.JSInterop.Mode = Bunit.JSRuntimeMode.Loose;
        ctx.Services.AddSingleton(Services.GetRequiredService<IDbContextFactory<JalvaVikDbContext>>());
        // Each requested type is resolved once from the host and registered as that same instance,
        // so a change made through a page can be read through app.Services, and the reverse.
        foreach (var t in services) ctx.Services.AddSingleton(t, Services.GetRequiredService(t));
        ctx.Services.AddScoped<JalvaVik.Web.Services.ILocalization, JalvaVik.Web.Services.Localization>();
        return ctx;
    }

    public JalvaVikDbContext Db() =>
        Services.GetRequiredService<IDbContextFactory<JalvaVikDbContext>>().CreateDbContext();

    public override async ValueTask DisposeAsync()
    {
        await base.DisposeAsync();
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        File.Delete(DbFile);
        Directory.Delete(Path.GetDirectoryName(MediaDir)!, true);
    }
}

using System.Text;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Options;
using JalvaVik.Domain;
using JalvaVik.Infrastructure.Data;
using JalvaVik.Infrastructure.Services;
using JalvaVik.Web.Components;
using JalvaVik.Web.Hubs;
using JalvaVik.Web.Services;

var builder = WebApplication.CreateBuilder(args);
// Plain http on every interface: OBS on another machine loads /output from this address.
builder.WebHost.UseUrls(builder.Configuration["Urls"] ?? "http://0.0.0.0:5275");
// Serves the framework's script (_framework/blazor.web.js) from the build in every environment, not only Development.
builder.WebHost.UseStaticWebAssets();

var paths = new PathResolver(builder.Environment);
builder.Services.AddSingleton(paths);

// The SQLite file comes from ConnectionStrings:Default; a relative path resolves at the repository root.
var cs = new SqliteConnectionStringBuilder(builder.Configuration.GetConnectionString("Default") ?? "Data Source=jalvavik.db");
if (cs.DataSource != ":memory:") cs.DataSource = paths.Resolve(cs.DataSource);
builder.Services.AddDbContextFactory<JalvaVikDbContext>(o => o.UseSqlite(cs.ToString()));

builder.Services.Configure<StorageOptions>(builder.Configuration.GetSection("Storage"));
builder.Services.Configure<TheSportsDbOptions>(builder.Configuration.GetSection("TheSportsDb"));
builder.Services.AddSingleton<MediaStorageService>();
builder.Services.AddSingleton<TemplateService>();
// The client never reads TimeoutSeconds itself, so the timeout is set here.
builder.Services.AddHttpClient<TheSportsDbClient>((sp, http) =>
    http.Timeout = TimeSpan.FromSeconds(sp.GetRequiredService<IOptions<TheSportsDbOptions>>().Value.TimeoutSeconds));

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddScoped<ILocalization, Localization>();
builder.Services.AddSingleton<SceneStateService>();
builder.Services.AddSingleton<OutputStateService>();
builder.Services.AddSingleton<GraphicsBroadcaster>();
builder.Services.AddSingleton(new LicenseKeyRing());
builder.Services.AddSingleton<ILicenseVault, LicenseVault>();
builder.Services.AddSingleton<IMachineFingerprintService, MachineFingerprintService>();
builder.Services.AddSingleton<LicenseService>();
builder.Services.AddSingleton<BackupService>();
// One mixer connection is shared by every page.
builder.Services.AddSingleton<ObsControlService>();
builder.Services.AddSingleton<VmixControlService>();
builder.Services.AddSingleton<MixerControlService>();
builder.Services.AddSingleton<BroadcastProfileService>();

var app = builder.Build();

SceneConfig cfgAtStart;
await using (var db = await app.Services.GetRequiredService<IDbContextFactory<JalvaVikDbContext>>().CreateDbContextAsync())
{
    await db.Database.EnsureCreatedAsync();
    // ThemeSetup and the mixer settings only update this row, so it must exist.
    var cfg = await db.SceneConfigs.FindAsync(1);
    if (cfg is null)
    {
        db.SceneConfigs.Add(cfg = new SceneConfig { Id = 1 });
        await db.SaveChangesAsync();
    }
    cfgAtStart = cfg;

    await app.Services.GetRequiredService<GraphicsBroadcaster>().LoadAsync(db, cfg, app.Services.GetRequiredService<TemplateService>());
}

// After a restart (or a change of this machine's address) OBS reloads its /output browser sources.
var mixerAtStart = MixerSettings.From(cfgAtStart);
if (!mixerAtStart.IsVmix && mixerAtStart.AutoConnect)
    app.Lifetime.ApplicationStarted.Register(() =>
        _ = app.Services.GetRequiredService<MixerControlService>().RefreshOutputBrowsersAsync(mixerAtStart));

var license = app.Services.GetRequiredService<LicenseService>();
await license.InitializeAsync();
// Outputs already connected learn of a licence or trial change at once.
var broadcaster = app.Services.GetRequiredService<GraphicsBroadcaster>();
license.Changed += s => _ = broadcaster.SetDemo(s.Demo);

app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new PhysicalFileProvider(app.Services.GetRequiredService<MediaStorageService>().MediaDir),
    RequestPath = "/media",
});
app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new PhysicalFileProvider(app.Services.GetRequiredService<TemplateService>().TemplatesDir),
    RequestPath = "/templates",
});
app.UseAntiforgery();
app.MapStaticAssets();

// The page OBS loads as a browser source; /output.html is the same file.
app.MapGet("/output", (IWebHostEnvironment env) =>
    Results.File(Path.Combine(env.WebRootPath, "output.html"), "text/html; charset=utf-8"));

app.MapGet("/", async (IDbContextFactory<JalvaVikDbContext> factory) =>
{
    await using var db = await factory.CreateDbContextAsync();
    var done = (await db.AppConfigs.FindAsync(1))?.SetupCompleted ?? false;
    return Results.Redirect(done ? "/yayin" : "/baslangic");
});

// Sample files for the team and squad import; the BOM lets spreadsheet programs see UTF-8.
static IResult Csv(string body, string name) =>
    Results.File([.. Encoding.UTF8.GetPreamble(), .. Encoding.UTF8.GetBytes(body)], "text/csv; charset=utf-8", name);
app.MapGet("/api/ornek/takimlar.csv", () => Csv(TabularImportService.OrnekTakimCsv, "takimlar.csv"));
app.MapGet("/api/ornek/kadro.csv", () => Csv(TabularImportService.OrnekKadroCsv, "kadro.csv"));

app.MapGet("/api/template/{kind}/example", (string kind, TemplateService tpl) =>
    tpl.BuildExampleZip(kind) is { } zip ? Results.File(zip.Bytes, "application/zip", zip.FileName) : Results.NotFound());
app.MapGet("/api/template/preset/{id}/preview", (string id) =>
    TemplatePreview.Page(id) is { } html ? Results.Content(html, "text/html; charset=utf-8") : Results.NotFound());

app.MapGet("/api/yedek/indir", async (BackupService backup) =>
{
    try
    {
        var (bytes, name) = await backup.CreateAsync();
        return Results.File(bytes, "application/zip", name);
    }
    catch (Exception ex) { return Results.Text(ex.Message, statusCode: 500); }
});

app.MapHub<GraphicsHub>("/hubs/graphics");
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();

app.Run();

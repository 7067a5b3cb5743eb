using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using JalvaVik.Infrastructure.Data;
using JalvaVik.Infrastructure.Services;

namespace JalvaVik.Tests;

/// <summary>A created SQLite database in a temp file, for services built by hand.</summary>
public sealed class TestDb : IDisposable
{
    private readonly string _file = Path.Combine(Path.GetTempPath(), $"jv-unit-{Guid.NewGuid():N}.db");

    public TestDb()
    {
        Factory = new ServiceCollection()
            .AddDbContextFactory<JalvaVikDbContext>(o => o.UseSqlite($"Data Source={_file}"))
            .BuildServiceProvider().GetRequiredService<IDbContextFactory<JalvaVikDbContext>>();
        using var db = Factory.CreateDbContext();
        db.Database.EnsureCreated();
    }

    public IDbContextFactory<JalvaVikDbContext> Factory { get; }

    public void Dispose()
    {
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        File.Delete(_file);
    }
}

/// <summary>A licence vault kept in memory, so no test touches this machine's real vault files.</summary>
public sealed class MemoryVault : ILicenseVault
{
    public LicenseVaultRecord? Record { get; set; }
    public void Save(LicenseVaultRecord record, IReadOnlyCollection<string> fingerprints) =>
        Record = string.IsNullOrEmpty(record.Token) && record.TrialStartedAt <= 0 ? null : record;
    public LicenseVaultRecord? Load(IReadOnlyCollection<string> fingerprints) => Record;
    public void Clear() => Record = null;
}

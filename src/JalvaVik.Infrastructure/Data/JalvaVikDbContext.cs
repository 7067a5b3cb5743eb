/*
 * EF Core context for the app's entities: each DbSet property exposes one table, and
 * OnModelCreating sets primary keys and the links from players and matches to teams. Entities with
 * no explicit configuration are mapped by EF's conventions.
 */
using Microsoft.EntityFrameworkCore;
using JalvaVik.Domain;

namespace JalvaVik.Infrastructure.Data;

public class JalvaVikDbContext : DbContext
{
    public JalvaVikDbContext(DbContextOptions<JalvaVikDbContext> options) : base(options)
    {
    }

    /// <summary>
    /// Each property calls Set&lt;T&gt;() on every access, so it has no backing field to
    /// initialize.
    /// </summary>
    public DbSet<AppConfig> AppConfigs => Set<AppConfig>();
    public DbSet<Team> Teams => Set<Team>();
    public DbSet<Match> Matches => Set<Match>();
    public DbSet<LayoutWindow> LayoutWindows => Set<LayoutWindow>();
    public DbSet<SceneConfig> SceneConfigs => Set<SceneConfig>();
    public DbSet<Scene> Scenes => Set<Scene>();
    public DbSet<Player> Players => Set<Player>();
    public DbSet<TickerMessage> TickerMessages => Set<TickerMessage>();
    public DbSet<Guest> Guests => Set<Guest>();
    public DbSet<Poll> Polls => Set<Poll>();
    public DbSet<CallToAction> CallToActions => Set<CallToAction>();
    public DbSet<Sponsor> Sponsors => Set<Sponsor>();
    public DbSet<LicenseState> LicenseStates => Set<LicenseState>();
    public DbSet<Rundown> Rundowns => Set<Rundown>();
    public DbSet<RundownItem> RundownItems => Set<RundownItem>();
    public DbSet<RundownElement> RundownElements => Set<RundownElement>();

    protected override void OnModelCreating(ModelBuilder b)
    {
        b.Entity<AppConfig>().HasKey(x => x.Id);
        b.Entity<Team>().HasKey(x => x.Id);
        b.Entity<SceneConfig>().HasKey(x => x.Id);
        b.Entity<LayoutWindow>().HasKey(x => x.Id);
        b.Entity<Scene>().HasKey(x => x.Id);
        b.Entity<TickerMessage>().HasKey(x => x.Id);
        b.Entity<Guest>().HasKey(x => x.Id);
        b.Entity<Poll>().HasKey(x => x.Id);
        b.Entity<CallToAction>().HasKey(x => x.Id);
        b.Entity<Sponsor>().HasKey(x => x.Id);

        b.Entity<Player>(e =>
        {
            e.HasKey(x => x.Id);
            // Player has only a TeamId and no Team navigation, and Team has no players collection;
            // deleting a team also deletes its players.
            e.HasOne<Team>().WithMany().HasForeignKey(x => x.TeamId).OnDelete(DeleteBehavior.Cascade);
        });

        b.Entity<Match>(e =>
        {
            e.HasKey(x => x.Id);
            // Deleting a team keeps its matches and clears HomeTeamId or AwayTeamId, so both ids
            // must be nullable.
            e.HasOne(x => x.HomeTeam).WithMany().HasForeignKey(x => x.HomeTeamId).OnDelete(DeleteBehavior.SetNull);
            e.HasOne(x => x.AwayTeam).WithMany().HasForeignKey(x => x.AwayTeamId).OnDelete(DeleteBehavior.SetNull);
        });
    }
}

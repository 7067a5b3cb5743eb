/*
 * Holds one match's teams, scores, set counts, status text, sport, and clock settings made of a
 * mode, a base number of seconds, a start instant and a visibility flag.
 */
namespace JalvaVik.Domain;

public class Match
{
    public int Id { get; set; } = 1;

    /// <summary>
    /// The team ids are nullable, so a match can exist with no team assigned, and HomeTeam and
    /// AwayTeam can carry the related objects.
    /// </summary>
    public int? HomeTeamId { get; set; }

    public int? AwayTeamId { get; set; }

    public Team? HomeTeam { get; set; }

    public Team? AwayTeam { get; set; }

    public int HomeScore { get; set; }

    public int AwayScore { get; set; }

    public string StatusText { get; set; } = "";

    public string ClockMode { get; set; } = "up";

    public int ClockBaseSec { get; set; }

    public DateTimeOffset? ClockRunningSinceUtc { get; set; }

    public bool ClockVisible { get; set; }

    // Setli sporlar icin set skorlari.
    public int HomeSets { get; set; }

    public int AwaySets { get; set; }

    public Sport Sport { get; set; } = Sport.Futbol;

    /// <summary>
    /// UpdatedAt starts at the UTC time the object is constructed and changes only when code
    /// assigns it.
    /// </summary>
    public DateTimeOffset UpdatedAt { get; set; } = DateTimeOffset.UtcNow;
}

/*
 * Holds a team's name, short name, two hex colors, optional logo path and sport, with Sport
 * defaulting to Futbol.
 */
namespace JalvaVik.Domain;

public class Team
{
    public int Id { get; set; }

    public string Name { get; set; } = "";

    public string ShortName { get; set; } = "";

    public string Color1 { get; set; } = "#1f2937";

    public string Color2 { get; set; } = "#ffffff";

    public string? LogoPath { get; set; }

    public Sport Sport { get; set; } = Sport.Futbol;

    /// <summary>
    /// CreatedAt defaults to the UTC time at which the object is constructed.
    /// </summary>
    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
}

/*
 * Plain records for leagues, teams and players; badge, colour, country and position may be null.
 */
namespace JalvaVik.Infrastructure.Services;

public record SportsDbLeague(string Id, string Name, string Sport);

public record SportsDbTeam(string Id, string Name, string ShortName, string? BadgeUrl, string? Color1, string? Country);

public record SportsDbPlayer(string Name, int Number, string? Position);

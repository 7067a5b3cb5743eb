/*
 * Holds a team member: its team id, name, shirt number, position, starter flag and order.
 */
namespace JalvaVik.Domain;

public class Player
{
    public int Id { get; set; }

    public int TeamId { get; set; }

    public string Name { get; set; } = "";

    /// <summary>
    /// 0 means no shirt number.
    /// </summary>
    public int Number { get; set; }

    public string Position { get; set; } = "";

    public bool IsStarter { get; set; }

    public int Order { get; set; }
}

namespace JalvaVik.Domain;

public class Poll
{
    public int Id { get; set; }

    public string Question { get; set; } = "";

    /// <summary>
    /// Fixed four answer slots; a blank slot is left out of the poll.
    /// </summary>
    public string Opt1 { get; set; } = "";

    public string Opt2 { get; set; } = "";

    public string Opt3 { get; set; } = "";

    public string Opt4 { get; set; } = "";

    public int Order { get; set; }
}

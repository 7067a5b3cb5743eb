namespace JalvaVik.Domain;

public class Poll
{
    public int Id { get; set; }

    public string Question { get; set; } = "";

    /// <summary>
    /// Fixed four answer slots; an empty string presumably leaves a slot unused.
    /// </summary>
    public string Opt1 { get; set; } = "";

    public string Opt2 { get; set; } = "";

    public string Opt3 { get; set; } = "";

    public string Opt4 { get; set; } = "";

    public int Order { get; set; }
}

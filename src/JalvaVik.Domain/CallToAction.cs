namespace JalvaVik.Domain;

public class CallToAction
{
    public int Id { get; set; }

    public string Icon { get; set; } = "";

    public string Title { get; set; } = "";

    public string Subtitle { get; set; } = "";

    /// <summary>
    /// "abone", "begen", "takip" or "bilgi"; blank is shown as "bilgi".
    /// </summary>
    public string Style { get; set; } = "bilgi";

    public int Order { get; set; }
}

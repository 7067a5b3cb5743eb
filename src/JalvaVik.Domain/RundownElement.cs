namespace JalvaVik.Domain;

/// <summary>
/// Bir rundown kaleminin alt ogesi. DataJson oge ayarlarini tasir.
/// </summary>
public class RundownElement
{
    public int Id { get; set; }

    public int ItemId { get; set; }

    public int Order { get; set; }

    public string Kind { get; set; } = "";

    /// <summary>
    /// Defaults to "{}" so the value always parses as an empty JSON object.
    /// </summary>
    public string DataJson { get; set; } = "{}";
}

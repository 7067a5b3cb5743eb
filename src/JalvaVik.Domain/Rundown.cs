namespace JalvaVik.Domain;

public class Rundown
{
    public int Id { get; set; }

    public string Name { get; set; } = "";

    public int Order { get; set; }

    public string Profile { get; set; } = "";

    /// <summary>
    /// Comma-separated SceneObjectCatalog keys kept on air when a row runs.
    /// </summary>
    public string KeepObjects { get; set; } = "";
}

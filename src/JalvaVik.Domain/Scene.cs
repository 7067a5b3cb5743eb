namespace JalvaVik.Domain;

public class Scene
{
    public int Id { get; set; }

    public string Name { get; set; } = "";

    public string ShortName { get; set; } = "";

    public int Order { get; set; }

    public string? BackgroundColor { get; set; }

    public string? BackgroundImagePath { get; set; }

    /// <summary>
    /// Key of an animated background page (/bg/{key}.html); null means none.
    /// </summary>
    public string? BackgroundAnimation { get; set; }
}

/*
 * Describes one named window placed in a scene by SceneId, with its position, size, stacking
 * Order, frame and name-bar colors, visibility toggles, and optional links to an OBS or vMix
 * source by name.
 */
namespace JalvaVik.Domain;

public class LayoutWindow
{
    public int Id { get; set; }

    public int SceneId { get; set; }

    public string Name { get; set; } = "";

    public int X { get; set; }

    public int Y { get; set; }

    /// <summary>
    /// New windows default to 480 by 270, which is a 16:9 shape.
    /// </summary>
    public int Width { get; set; } = 480;

    public int Height { get; set; } = 270;

    public int Order { get; set; }

    /// <summary>
    /// Colors are hex strings such as #e11d1d, and nothing here checks their format.
    /// </summary>
    public string FrameColor { get; set; } = "#e11d1d";

    public string NameBarColor { get; set; } = "#0b1f3a";

    public string NameColor { get; set; } = "#ffffff";

    public bool ShowName { get; set; } = true;

    public bool ShowFrame { get; set; } = true;

    public bool Visible { get; set; } = true;

    // OBS kaynak baglantisi.
    public string ObsSourceName { get; set; } = "";

    public string ObsSourceKind { get; set; } = "";

    public string ObsSourceUrl { get; set; } = "";

    // vMix kaynak baglantisi.
    public string VmixSourceName { get; set; } = "";
}

/*
 * Represents one rundown row that belongs to RundownId, with its order, name, optional scene,
 * duration in seconds, window mode, moment flag and note.
 */
namespace JalvaVik.Domain;

/// <summary>
/// Yayin rundown'undaki bir satir.
/// </summary>
public class RundownItem
{
    public int Id { get; set; }

    public int RundownId { get; set; }

    public int Order { get; set; }

    public string Name { get; set; } = "";

    public int? SceneId { get; set; }

    public int DurationSec { get; set; }

    /// <summary>
    /// WindowMode is a free string defaulting to "koru", not an enum, so its accepted values are
    /// not enforced here.
    /// </summary>
    public string WindowMode { get; set; } = "koru";

    public bool IsMoment { get; set; }

    public string Note { get; set; } = "";
}

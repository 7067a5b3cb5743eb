/*
 * Holds a preset as a positional record of three strings: Id, Ad and Aciklama.
 */
namespace JalvaVik.Infrastructure.Services
{
    /// <summary>
    /// Record equality compares all three values, so presets with matching strings are equal.
    /// </summary>
    public record TemplatePreset(string Id, string Ad, string Aciklama);
}

/*
 * Immutable command naming a graphic instance, its kind and optional payload, animating in by
 * default.
 */
namespace JalvaVik.Web.Hubs;

public record GraphicCommand(string InstanceId, string Kind, object? Data, bool AnimateIn = true);

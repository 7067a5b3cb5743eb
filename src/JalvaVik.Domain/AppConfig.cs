/*
 * Holds two app-wide flags, for completed setup and for requiring a password, with Id defaulting
 * to 1.
 */
namespace JalvaVik.Domain;

public class AppConfig
{
    public int Id { get; set; } = 1;

    public bool SetupCompleted { get; set; }

    public bool RequirePassword { get; set; }
}

/*
 * Lists the supported sports with explicit values starting at 1, so a zero value matches no sport.
 */
namespace JalvaVik.Domain;

public enum Sport
{
    Futbol = 1,
    Basketbol = 2,
    Voleybol = 3,
}

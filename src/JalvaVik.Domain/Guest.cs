/*
 * Holds a guest's name and title, with an id and order.
 */
namespace JalvaVik.Domain;

public class Guest
{
    public int Id { get; set; }

    public string Name { get; set; } = "";

    public string Title { get; set; } = "";

    public int Order { get; set; }
}

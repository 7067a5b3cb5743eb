/*
 * Holds a ticker text with a short name, id and order.
 */
namespace JalvaVik.Domain;

public class TickerMessage
{
    public int Id { get; set; }

    public string Text { get; set; } = "";

    public string ShortName { get; set; } = "";

    public int Order { get; set; }
}

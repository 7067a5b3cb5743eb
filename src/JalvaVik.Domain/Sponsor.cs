/*
 * Holds a sponsor's name, text, optional logo and banner paths, and order.
 */
namespace JalvaVik.Domain;

public class Sponsor
{
    public int Id { get; set; }

    public string Name { get; set; } = "";

    public string Text { get; set; } = "";

    public string? LogoPath { get; set; }

    public string? BannerPath { get; set; }

    public int Order { get; set; }
}

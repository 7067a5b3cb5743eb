// Stand-in for vMix, which these machines lack: its HTTP Web Controller API as VmixControlService
// uses it. GET /api/ returns the XML of the inputs held in memory (with the overlay layers set on
// each) and the active input; GET /api/?Function=…&Input=…&Value=… changes that state.
// Start: dotnet run --project stubs/Vmix [-- --User u --Password p]   (listens on http://127.0.0.1:8088)
using System.Text;
using System.Xml.Linq;

namespace VmixStub;

public class Program
{
    private sealed class Input
    {
        public int Number;
        public string Key = "", Type = "", Title = "", ShortTitle = "";
        /// <summary>Layer (1..10) → the overlaid input's number, its rectangle, and whether it shows.</summary>
        public readonly SortedDictionary<int, (int Source, string Rect, bool On)> Layers = [];
    }

    public static void Main(string[] args) => Build(args).Run();

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.WebHost.UseUrls(builder.Configuration["Urls"] ?? "http://127.0.0.1:8088");
        var app = builder.Build();
        var user = app.Configuration["User"] ?? "";
        var auth = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + (app.Configuration["Password"] ?? "")));
        var inputs = new List<Input>
        {
            new() { Number = 1, Key = Guid.NewGuid().ToString(), Type = "Capture", Title = "Cam 1", ShortTitle = "Cam 1" },
            new() { Number = 2, Key = Guid.NewGuid().ToString(), Type = "Capture", Title = "Cam 2", ShortTitle = "Cam 2" },
            new() { Number = 3, Key = Guid.NewGuid().ToString(), Type = "Colour", Title = "Program Mix", ShortTitle = "PGM" },
        };
        var active = 3;
        var gate = new object();

        Input? Find(string? name) => inputs.FirstOrDefault(i => new[] { i.Number.ToString(), i.Key, i.Title, i.ShortTitle }
            .Any(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)));

        // A successful function answers an empty 200 here, whereas vMix replies with a short text
        // confirming the function completed.
        app.MapGet("/api/", (HttpRequest req, string? Function, string? Input, string? Value) =>
        {
            if (user.Length > 0 && req.Headers.Authorization != auth) return Results.StatusCode(401);
            lock (gate)
            {
                // The XML holds only version, inputs, preview and active, with preview fixed at 1.
                // vMix's state XML also carries transitions, overlays, audio and more.
                if (Function is null)
                    return Results.Text(new XElement("vmix",
                        new XElement("version", "27.0.0.0"),
                        new XElement("inputs", inputs.Select(i => new XElement("input",
                            new XAttribute("key", i.Key), new XAttribute("number", i.Number), new XAttribute("type", i.Type),
                            new XAttribute("title", i.Title), new XAttribute("shortTitle", i.ShortTitle), i.Title,
                            i.Layers.Where(l => l.Value.On).Select(l => new XElement("overlay",
                                new XAttribute("index", l.Key - 1), new XAttribute("key", inputs.First(x => x.Number == l.Value.Source).Key),
                                new XAttribute("rectangle", l.Value.Rect)))))),
                        new XElement("preview", 1),
                        new XElement("active", active)).ToString(), "text/xml");

                var target = Find(Input);
                var v = (Value ?? "").Split(',');
                int.TryParse(v[0], out var layer);
                switch (Function)
                {
                    case "SetMultiViewOverlay" when target is not null && v.Length == 2 && Find(v[1]) is { } src:
                        target.Layers[layer] = (src.Number, target.Layers.GetValueOrDefault(layer).Rect ?? "", target.Layers.GetValueOrDefault(layer).On);
                        return Results.Ok();
                    case var f when f.StartsWith("SetLayer") && f.EndsWith("Rectangle") && target is not null
                                    && int.TryParse(f["SetLayer".Length..^"Rectangle".Length], out var n) && target.Layers.ContainsKey(n):
                        target.Layers[n] = target.Layers[n] with { Rect = Value ?? "" };
                        return Results.Ok();
                    case "MultiViewOverlayOn" or "MultiViewOverlayOff" when target is not null:
                        if (target.Layers.TryGetValue(layer, out var l)) target.Layers[layer] = l with { On = Function == "MultiViewOverlayOn" };
                        return Results.Ok();
                    case "ActiveInput" when target is not null:
                        active = target.Number;
                        return Results.Ok();
                    default:
                        return Results.BadRequest();
                }
            }
        });
        return app;
    }
}

// Stand-in for OBS Studio, which these machines lack: a WebSocket server speaking the part of
// obs-websocket v5 that ObsControlService uses (Hello/Identify/Identified, the SHA-256 challenge
// when a password is set, and the request types it sends). Scenes, inputs and scene items live in
// memory, so every request really changes what later requests return. No video.
// Start: dotnet run --project stubs/Obs [-- --Password secret]   (listens on ws://127.0.0.1:4455)
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace ObsStub;

public class Program
{
    public static void Main(string[] args) => Build(args).Run();

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.WebHost.UseUrls(builder.Configuration["Urls"] ?? "http://127.0.0.1:4455");
        builder.Services.AddSingleton<ObsState>();
        var app = builder.Build();
        var password = app.Configuration["Password"] ?? "";
        app.UseWebSockets();
        app.Map("/", async (HttpContext http, ObsState state) =>
        {
            if (!http.WebSockets.IsWebSocketRequest) return Results.BadRequest();
            using var ws = await http.WebSockets.AcceptWebSocketAsync();
            await Session(ws, state, password, http.RequestAborted);
            return Results.Empty;
        });
        return app;
    }

    private static async Task Session(WebSocket ws, ObsState state, string password, CancellationToken ct)
    {
        var hello = new JsonObject { ["obsWebSocketVersion"] = "5.5.2", ["rpcVersion"] = 1 };
        string? expected = null;
        if (password.Length > 0)
        {
            var challenge = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
            var salt = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
            hello["authentication"] = new JsonObject { ["challenge"] = challenge, ["salt"] = salt };
            expected = Sha(Sha(password + salt) + challenge);
        }
        await Send(ws, 0, hello, ct);

        var identify = await Receive(ws, ct);
        // A first message other than Identify ends the session with no close code, whereas OBS
        // closes with 4007 (not identified).
        if (identify is null || (int?)identify["op"] != 1) return;
        if (expected is not null && (string?)identify["d"]?["authentication"] != expected)
        {
            await ws.CloseAsync((WebSocketCloseStatus)4009, "Authentication failed.", ct);
            return;
        }
        // The client's rpcVersion and eventSubscriptions are ignored, and no events (op 5) are
        // ever sent, unlike OBS.
        await Send(ws, 2, new JsonObject { ["negotiatedRpcVersion"] = 1 }, ct);

        while (ws.State == WebSocketState.Open && await Receive(ws, ct) is { } msg)
        {
            // Reidentify (op 3) and RequestBatch (op 8) are skipped without any reply, whereas OBS
            // handles both.
            if ((int?)msg["op"] != 6) continue;
            var d = msg["d"]!;
            var type = (string)d["requestType"]!;
            var (ok, code, data) = state.Handle(type, d["requestData"] as JsonObject ?? new JsonObject());
            var reply = new JsonObject
            {
                ["requestType"] = type,
                ["requestId"] = (string?)d["requestId"],
                ["requestStatus"] = new JsonObject { ["result"] = ok, ["code"] = code },
            };
            if (data is not null) reply["responseData"] = data;
            await Send(ws, 7, reply, ct);
        }
    }

    private static string Sha(string s) => Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(s)));

    private static Task Send(WebSocket ws, int op, JsonObject d, CancellationToken ct) =>
        ws.SendAsync(Encoding.UTF8.GetBytes(new JsonObject { ["op"] = op, ["d"] = d }.ToJsonString()), WebSocketMessageType.Text, true, ct);

    private static async Task<JsonNode?> Receive(WebSocket ws, CancellationToken ct)
    {
        var buffer = new byte[64 * 1024];
        using var ms = new MemoryStream();
        WebSocketReceiveResult r;
        do
        {
            r = await ws.ReceiveAsync(buffer, ct);
            if (r.MessageType == WebSocketMessageType.Close) return null;
            ms.Write(buffer, 0, r.Count);
        } while (!r.EndOfMessage);
        return JsonNode.Parse(ms.ToArray());
    }
}

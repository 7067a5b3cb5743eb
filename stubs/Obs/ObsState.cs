// Part of the OBS stand-in (see Program.cs): the scenes, inputs and scene items it holds, and the
// requests that read and change them. Result codes follow obs-websocket (100 ok, 204 unknown
// request, 600 not found, 601 already exists, 703 not possible).
using System.Text.Json.Nodes;

namespace ObsStub;

public sealed class ObsState
{
    private sealed class Item { public int Id; public string Source = ""; public bool Enabled = true; public JsonObject Transform = new(); }
    private sealed record Input(string Kind, JsonObject Settings);

    private static readonly string[] Kinds =
        ["browser_source", "color_source_v3", "ffmpeg_source", "image_source", "v4l2_input", "xshm_input", "xcomposite_input"];

    private readonly object _lock = new();
    private readonly List<(string Name, List<Item> Items)> _scenes = [("Scene", [])];
    private readonly Dictionary<string, Input> _inputs = new(StringComparer.Ordinal);
    private string _program = "Scene";
    private int _nextId = 1;

    /// <summary>How many times a browser source was asked to reload.</summary>
    public int Refreshes { get; private set; }

    public (bool Ok, int Code, JsonObject? Data) Handle(string type, JsonObject d)
    {
        lock (_lock)
        {
            // A missing string field reads as empty here, so most requests then answer 600.
            // obs-websocket answers 300 (missing field) instead.
            string S(string key) => (string?)d[key] ?? "";
            var scene = _scenes.FirstOrDefault(s => s.Name == S("sceneName"));
            Item? Find() => scene.Items?.FirstOrDefault(i => i.Id == (int?)d["sceneItemId"]);
            (bool, int, JsonObject?) Ok(JsonObject? data = null) => (true, 100, data);
            (bool, int, JsonObject?) Fail(int code) => (false, code, null);
            switch (type)
            {
                case "GetVersion":
                    // Only these two fields are sent. OBS's GetVersion also returns obsVersion,
                    // availableRequests, supportedImageFormats and platform fields.
                    return Ok(new JsonObject { ["obsWebSocketVersion"] = "5.5.2", ["rpcVersion"] = 1 });
                case "GetSceneList":
                    return Ok(new JsonObject
                    {
                        ["currentProgramSceneName"] = _program,
                        ["scenes"] = new JsonArray(_scenes.Select((s, i) => (JsonNode)new JsonObject { ["sceneName"] = s.Name, ["sceneIndex"] = i }).ToArray()),
                    });
                case "SetCurrentProgramScene":
                    if (scene.Items is null) return Fail(600);
                    _program = scene.Name;
                    return Ok();
                case "CreateScene":
                    if (scene.Items is not null || _inputs.ContainsKey(S("sceneName"))) return Fail(601);
                    _scenes.Add((S("sceneName"), []));
                    return Ok();
                case "RemoveScene":
                    if (scene.Items is null) return Fail(600);
                    if (_scenes.Count == 1) return Fail(703);
                    _scenes.Remove(scene);
                    foreach (var s in _scenes) s.Items.RemoveAll(i => i.Source == scene.Name);
                    if (_program == scene.Name) _program = _scenes[0].Name;
                    return Ok();
                case "GetInputList":
                    // unversionedInputKind repeats the kind unchanged here. obs-websocket strips
                    // the version suffix, e.g. color_source for color_source_v3.
                    return Ok(new JsonObject
                    {
                        ["inputs"] = new JsonArray(_inputs.Where(i => d["inputKind"] is null || i.Value.Kind == S("inputKind"))
                            .Select(i => (JsonNode)new JsonObject { ["inputName"] = i.Key, ["inputKind"] = i.Value.Kind, ["unversionedInputKind"] = i.Value.Kind }).ToArray()),
                    });
                case "GetInputKindList":
                    return Ok(new JsonObject { ["inputKinds"] = new JsonArray(Kinds.Select(k => (JsonNode)k).ToArray()) });
                case "CreateInput":
                    // Any inputKind is accepted here, even one missing from Kinds. obs-websocket
                    // rejects an unknown kind with 605.
                    if (scene.Items is null) return Fail(600);
                    if (_inputs.ContainsKey(S("inputName")) || _scenes.Any(s => s.Name == S("inputName"))) return Fail(601);
                    _inputs[S("inputName")] = new(S("inputKind"), d["inputSettings"]?.DeepClone() as JsonObject ?? new JsonObject());
                    return Ok(new JsonObject { ["sceneItemId"] = AddItem(scene.Items, S("inputName"), (bool?)d["sceneItemEnabled"] ?? true) });
                case "RemoveInput":
                    if (!_inputs.Remove(S("inputName"))) return Fail(600);
                    foreach (var s in _scenes) s.Items.RemoveAll(i => i.Source == S("inputName"));
                    return Ok();
                case "GetSceneItemId":
                    var found = scene.Items?.FirstOrDefault(i => i.Source == S("sourceName"));
                    return found is null ? Fail(600) : Ok(new JsonObject { ["sceneItemId"] = found.Id });
                case "CreateSceneItem":
                    if (scene.Items is null || !(_inputs.ContainsKey(S("sourceName")) || _scenes.Any(s => s.Name == S("sourceName")))) return Fail(600);
                    return Ok(new JsonObject { ["sceneItemId"] = AddItem(scene.Items, S("sourceName"), (bool?)d["sceneItemEnabled"] ?? true) });
                case "GetSceneItemList":
                    if (scene.Items is null) return Fail(600);
                    // Each item's transform holds only the fields set through
                    // SetSceneItemTransform and starts empty. OBS reports every transform field.
                    return Ok(new JsonObject
                    {
                        ["sceneItems"] = new JsonArray(scene.Items.Select((i, n) => (JsonNode)new JsonObject
                        {
                            ["sceneItemId"] = i.Id, ["sourceName"] = i.Source, ["sceneItemIndex"] = n, ["sceneItemEnabled"] = i.Enabled,
                            ["inputKind"] = _inputs.TryGetValue(i.Source, out var inp) ? inp.Kind : null,
                            ["sceneItemTransform"] = i.Transform.DeepClone(),
                        }).ToArray()),
                    });
                case "SetSceneItemIndex":
                    if (Find() is not { } moved) return Fail(600);
                    scene.Items.Remove(moved);
                    scene.Items.Insert(Math.Clamp((int?)d["sceneItemIndex"] ?? 0, 0, scene.Items.Count), moved);
                    return Ok();
                case "SetSceneItemTransform":
                    if (Find() is not { } placed) return Fail(600);
                    foreach (var (k, v) in d["sceneItemTransform"]!.AsObject()) placed.Transform[k] = v?.DeepClone();
                    return Ok();
                case "SetSceneItemEnabled":
                    if (Find() is not { } item) return Fail(600);
                    item.Enabled = (bool)d["sceneItemEnabled"]!;
                    return Ok();
                case "GetInputSettings":
                    return _inputs.TryGetValue(S("inputName"), out var input)
                        ? Ok(new JsonObject { ["inputSettings"] = input.Settings.DeepClone(), ["inputKind"] = input.Kind }) : Fail(600);
                case "SetInputSettings":
                    if (!_inputs.TryGetValue(S("inputName"), out var target)) return Fail(600);
                    if ((bool?)d["overlay"] == false) target.Settings.Clear();
                    foreach (var (k, v) in d["inputSettings"]!.AsObject()) target.Settings[k] = v?.DeepClone();
                    return Ok();
                // propertyName is ignored and every press counts as a reload. OBS presses only the
                // named button.
                case "PressInputPropertiesButton":
                    if (!_inputs.ContainsKey(S("inputName"))) return Fail(600);
                    Refreshes++;
                    return Ok();
                default:
                    return Fail(204);
            }
        }
    }

    private int AddItem(List<Item> items, string source, bool enabled)
    {
        var item = new Item { Id = _nextId++, Source = source, Enabled = enabled };
        items.Add(item);
        return item.Id;
    }
}

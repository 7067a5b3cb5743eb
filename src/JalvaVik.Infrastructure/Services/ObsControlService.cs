/*
 * Drives an OBS instance over its WebSocket request protocol so that layout windows become scene
 * items with matching position, size and visibility, while a full-canvas MAIN browser source that
 * shows the /output page stays on top. Each public method that talks to OBS takes the single-slot
 * gate, connects or reuses the socket through EnsureConnectedAsync, and then sends requests one
 * after another through CallAsync on that one socket. An exception inside the gated section drops
 * the connection, stores a readable message in LastError and is reported in the result instead of
 * being thrown. The socket, connection key, last failure time and cached input kinds are shared by
 * all calls, and DropAsync resets them together. The static helpers plan source names and output
 * addresses without contacting OBS.
 */
using System.Net.WebSockets;
using System.Text.Json;
using JalvaVik.Domain;

namespace JalvaVik.Infrastructure.Services;

/// <summary>
/// OBS WebSocket istemcisi. Her çıktı penceresi OBS'te bir kaynağa (Görüntü/Renk/Medya) bağlanır ve pencere
/// değerleriyle (konum, boyut, görünürlük) sürülür; ek olarak sahnelere tam-tuval <c>MAIN</c> tarayıcı
/// kaynağı (/output) katılır ve en üstte tutulur.
/// <para>
/// Sahne eşlemesi: verilen sahne adıyla aynı adlı OBS sahnesi varsa o kullanılır; yoksa ayardaki sahne,
/// o da boşsa geçerli program sahnesi. Pencerenin <c>ObsSourceName</c> değeri varsa o kaynak, yoksa pencere
/// adı (boşsa "Pencere N") kullanılır. Pencere gizlendiğinde kaynak silinmez, sadece kapatılır.
/// </para>
/// </summary>
public sealed class ObsControlService : IAsyncDisposable
{
    /// <summary>
    /// Serializes all OBS traffic. CallAsync reads replies inline from the shared socket and
    /// discards replies whose requestId is not its own, and a ClientWebSocket allows only one
    /// pending receive, so two callers running at once would lose each other's responses.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    /// <summary>
    /// Holds the "host|port|password" of the last connection attempt. It is set after a failed
    /// attempt as well as after a successful one, so the cooldown applies only while the settings
    /// stay the same. TestAsync clears it to force a new attempt.
    /// </summary>
    private string _connKey = "";
    /// <summary>
    /// Records the time of the last failed connect or call. MinValue disables the cooldown, so the
    /// user-triggered methods reset it to MinValue before connecting in order to retry at once.
    /// </summary>
    private DateTime _lastFailUtc = DateTime.MinValue;
    /// <summary>
    /// Null while disconnected. CallAsync throws on null, and the caller's catch turns that into a
    /// failure result.
    /// </summary>
    private ClientWebSocket? _ws;
    /// <summary>
    /// Input kinds reported by OBS. Null means they have not been read on this connection, and
    /// every DropAsync clears the set so that a reconnected OBS is asked again. An empty set means
    /// the kinds were read but none came back, and InputDef then uses the first candidate.
    /// </summary>
    private HashSet<string>? _kinds;

    /// <summary>
    /// One token carries this limit through both the socket connect and the Hello/Identify
    /// handshake, so the whole connect-and-identify sequence must finish within 3 s.
    /// </summary>
    private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(3);
    /// <summary>
    /// After a failure, for as long as the settings stay unchanged, EnsureConnectedAsync returns
    /// false without trying again until 5 s have passed.
    /// </summary>
    private static readonly TimeSpan FailCooldown = TimeSpan.FromSeconds(5);

    /// <summary>
    /// True only after a completed handshake. DropAsync clears it, and so does any call made while
    /// AutoConnect is off.
    /// </summary>
    public bool Connected { get; private set; }
    public string? LastError { get; private set; }

    /// <summary>
    /// Pushes each window's rectangle and visibility into the resolved scene. A window that has no
    /// item in the scene is skipped when hidden, or else created or linked. The method can then
    /// hide the items not assigned to any window and always lifts MAIN back to the top.
    /// </summary>
    public async Task<ObsApplyResult> ApplyWindowsAsync(
        ObsSettings s, IReadOnlyList<LayoutWindow> windows, string? sceneName = null, bool goLive = false, CancellationToken ct = default)
    {
        // AutoConnect off returns before the gate is taken and sends nothing. An open socket is
        // not closed here; only the Connected flag is cleared.
        if (!s.AutoConnect)
        {
            Connected = false;
            return ObsApplyResult.Off();
        }
        // Cancellation during this wait throws out of the method, because the wait sits outside
        // the try. Release in finally runs only after a successful wait.
        await _gate.WaitAsync(ct);
        try
        {
            // LastError already holds the reason for the failed connect. The literal text covers
            // the case where no reason was recorded.
            if (!await EnsureConnectedAsync(s, ct))
                return ObsApplyResult.Fail(LastError ?? "Bağlanılamadı");

            // When goLive is true, this call can also switch the OBS program scene to the matched
            // scene.
            var scene = await ResolveSceneAsync(s, sceneName, goLive, ct);
            if (string.IsNullOrEmpty(scene))
                return ObsApplyResult.Fail("OBS sahnesi bulunamadı");

            // Counts the windows whose transform and visibility were sent, hidden ones that were
            // already in the scene included. Windows that are hidden and absent, or that could not
            // be created or linked, are not counted.
            int applied = 0;
            foreach (var w in windows)
            {
                var source = SourceName(w);
                var itemId = await GetSceneItemIdAsync(scene, source, ct);
                if (itemId < 0)
                {
                    // Sahnede yoksa: gizli pencere atlanır; oluşturulabilen türde yeni girdi kurulur,
                    // aksi halde var olan girdi sahneye eklenir.
                    if (!w.Visible)
                        continue;
                    // When Creates is true, CreateSourceAsync builds an input of the window's kind
                    // and falls back to linking one by name. Otherwise AddExistingAsync only links
                    // an input that already has this name, and if there is none the id stays -1
                    // and the window is skipped.
                    itemId = ObsSourceKinds.Creates(w.ObsSourceKind)
                        ? await CreateSourceAsync(scene, source, w, ct)
                        : await AddExistingAsync(scene, source, ct);
                    if (itemId < 0)
                        continue;
                }
                // Neither request's result is checked, so "applied" counts windows that were
                // processed, not confirmed changes.
                await SetTransformAsync(scene, itemId, w, ct);
                await SetEnabledAsync(scene, itemId, w.Visible, ct);
                applied++;
            }
            // The keep set uses the same SourceName rule and ignores case. For example, a window
            // whose source is "Kamera" keeps an item named "kamera" visible.
            if (s.HideUnassigned)
                await HideUnassignedAsync(scene, windows.Select(SourceName).ToHashSet(StringComparer.OrdinalIgnoreCase), ct);
            // Items created in this pass may sit above MAIN, so MAIN is moved to the top again
            // after every apply.
            await EnsureMainOnTopAsync(scene, ct);
            return ObsApplyResult.Success(applied, scene);
        }
        catch (Exception ex)
        {
            // Dropping the socket makes the next call reconnect, and the timestamp starts the
            // cooldown so that a dead OBS is not retried on every tick.
            await DropAsync();
            _lastFailUtc = DateTime.UtcNow;
            LastError = Friendly(ex);
            return ObsApplyResult.Fail(LastError);
        }
        finally { _gate.Release(); }
    }

    /// <summary>Verilen pencerelerin sahne öğelerini kapatır. Kaynaklar silinmez, sadece kapatılır.</summary>
    public async Task<ObsApplyResult> HideWindowsAsync(
        ObsSettings s, IReadOnlyList<LayoutWindow> windows, string? sceneName = null, CancellationToken ct = default)
    {
        // AutoConnect off returns without the gate and without contacting OBS, as
        // ApplyWindowsAsync does.
        if (!s.AutoConnect)
        {
            Connected = false;
            return ObsApplyResult.Off();
        }
        await _gate.WaitAsync(ct);
        try
        {
            if (!await EnsureConnectedAsync(s, ct))
                return ObsApplyResult.Fail(LastError ?? "Bağlanılamadı");

            // goLive is false here, so hiding windows never changes the program scene.
            var scene = await ResolveSceneAsync(s, sceneName, false, ct);
            if (string.IsNullOrEmpty(scene))
                return ObsApplyResult.Fail("OBS sahnesi bulunamadı");

            // Counts the windows that had an item in the scene. The result of SetEnabledAsync is
            // not checked.
            int hidden = 0;
            foreach (var w in windows)
            {
                // A window whose source has no item in the scene is skipped silently.
                var id = await GetSceneItemIdAsync(scene, SourceName(w), ct);
                if (id >= 0) { await SetEnabledAsync(scene, id, false, ct); hidden++; }
            }
            return ObsApplyResult.Success(hidden, scene);
        }
        catch (Exception ex)
        {
            await DropAsync();
            _lastFailUtc = DateTime.UtcNow;
            LastError = Friendly(ex);
            return ObsApplyResult.Fail(LastError);
        }
        finally { _gate.Release(); }
    }

    /// <summary>
    /// Plandaki sahneleri OBS'te baştan kurar: aynı adlı eski sahneler ile plandaki kaynaklar, MAIN ve eski
    /// önekli kaynaklar silinir, sahneler ve kaynaklar yeniden oluşturulur. Planda olmayan OBS sahneleri
    /// dokunulmadan kalır.
    /// </summary>
    public async Task<ObsSetupResult> RebuildScenesAsync(
        ObsSettings s, IReadOnlyList<ObsScenePlan> plan, string outputUrl, CancellationToken ct = default)
    {
        // Unlike Apply and Hide, this ignores AutoConnect and always tries to connect.
        await _gate.WaitAsync(ct);
        try
        {
            // An explicit rebuild clears the cooldown so that the connect attempt happens at once.
            _lastFailUtc = DateTime.MinValue;
            if (!await EnsureConnectedAsync(s, ct))
                return new ObsSetupResult(false, 0, 0, LastError ?? "Bağlanılamadı", []);

            var notes = new List<string>();
            // Overwrites ObsSourceName on every window in the plan, on the caller's objects. Names
            // are unique only within a scene, so the same name in two scenes later maps to one
            // shared input.
            AssignSourceNames(plan.Select(p => p.Windows));
            var (existingScenes, program) = await GetScenesAsync(ct);
            var existingInputs = await GetInputNamesCoreAsync(ct);
            // InputDef below depends on the kind cache being filled on this connection.
            await EnsureKindsAsync(ct);
            var ourScenes = plan.Select(p => p.SceneName).ToHashSet(StringComparer.OrdinalIgnoreCase);
            // MAIN is added to the set so that the old MAIN input is removed and created again
            // with the current outputUrl.
            var ourSources = plan.SelectMany(p => p.Windows).Select(SourceName)
                .Append(MainSourceName).ToHashSet(StringComparer.OrdinalIgnoreCase);

            string? temp = null;
            // When every existing scene is in the plan, or no scene exists, a temporary scene is
            // created first so that OBS still has a scene while all the old ones are removed. For
            // example, OBS holding {A, B} with a plan of {a, b, c} matches without regard to case,
            // so a temporary scene is needed.
            if (existingScenes.Count == 0 || existingScenes.All(ourScenes.Contains))
            {
                temp = "PG geçici";
                // Candidates are "PG geçici", then "PG geçici 2", "PG geçici 3" and so on, until a
                // name clashes with neither an existing scene nor a planned one.
                int d = 2;
                while (existingScenes.Contains(temp, StringComparer.OrdinalIgnoreCase) || ourScenes.Contains(temp))
                    temp = $"PG geçici {d++}";
                await CallAsync("CreateScene", new { sceneName = temp }, ct);
            }
            // True when the current program scene is about to be removed, either because every
            // scene goes or because the program scene is one of the planned names. It decides
            // whether the first planned scene becomes the program scene at the end.
            bool programRemoved = temp != null || (program != null && ourScenes.Contains(program));
            // A failed removal is recorded in notes, and the rebuild continues. The CreateScene
            // for that name later will likely fail and add its own note.
            foreach (var old in existingScenes.Where(ourScenes.Contains))
            {
                if (!(await CallAsync("RemoveScene", new { sceneName = old }, ct)).Ok)
                    notes.Add($"eski sahne silinemedi: {old}");
            }

            // Eski kaynaklar silinir: plandaki adlar, MAIN ve eski önekli kaynaklar.
            foreach (var old in existingInputs.Where(l =>
                ourSources.Contains(l) || l.StartsWith(LegacyPrefix, StringComparison.OrdinalIgnoreCase)))
                await CallAsync("RemoveInput", new { inputName = old }, ct);

            // Names of inputs created during this rebuild. OBS input names are global, so a name
            // that appears again in a later scene is linked with AddExistingAsync instead of being
            // created a second time. For example, "Kamera" is created in scene 1 and linked in
            // scene 2.
            var created = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // sceneCount counts created scenes. sourceCount counts distinct created inputs, with
            // MAIN counted at most once.
            int sceneCount = 0, sourceCount = 0;
            foreach (var p in plan)
            {
                // If the scene cannot be created, all of its windows and its MAIN are skipped and
                // a note is added.
                if (!(await CallAsync("CreateScene", new { sceneName = p.SceneName }, ct)).Ok)
                {
                    notes.Add($"sahne oluşturulamadı: {p.SceneName}");
                    continue;
                }
                sceneCount++;

                // Iterates in Order, then Id, the same order AssignSourceNames used, so the names
                // and the processing order agree.
                foreach (var w in p.Windows.OrderBy(w => w.Order).ThenBy(w => w.Id))
                {
                    var name = SourceName(w);
                    int id;
                    if (created.Contains(name))
                    {
                        id = await AddExistingAsync(p.SceneName, name, ct);
                    }
                    else
                    {
                        // Kinds that Creates rejects are built as the setup default kind, so a
                        // rebuild always creates a fresh input instead of relying on one that
                        // already exists.
                        var kind = ObsSourceKinds.Creates(w.ObsSourceKind) ? w.ObsSourceKind : ObsSourceKinds.DefaultForSetup;
                        var (set, data) = InputDef(w, kind);
                        id = await CreateInputAsync(p.SceneName, name, set, data, ct);
                        if (id >= 0) { created.Add(name); sourceCount++; }
                    }
                    // A failed window adds a note and the loop moves on to the next window, so one
                    // bad source does not stop the scene.
                    if (id < 0)
                    {
                        notes.Add($"{p.SceneName} › {name}: kaynak oluşturulamadı");
                        continue;
                    }
                    await SetTransformAsync(p.SceneName, id, w, ct);
                    await SetEnabledAsync(p.SceneName, id, w.Visible, ct);
                }

                // The first scene that gets this far creates MAIN as a 1920×1080 browser source
                // pointing at outputUrl, and later scenes link that same input.
                int main = created.Contains(MainSourceName)
                    ? await AddExistingAsync(p.SceneName, MainSourceName, ct)
                    : await CreateInputAsync(p.SceneName, MainSourceName, "browser_source",
                        new { url = outputUrl, width = 1920, height = 1080 }, ct);
                if (main < 0)
                {
                    notes.Add($"{p.SceneName}: MAIN oluşturulamadı");
                    continue;
                }
                // Add returns true only on first insertion, so MAIN raises sourceCount once across
                // the whole plan.
                if (created.Add(MainSourceName)) sourceCount++;
                // Done after all windows, because only then is the final item list known for this
                // scene.
                await MoveToTopAsync(p.SceneName, main, ct);
            }

            // Program sahnesi silindiyse planın ilk sahnesi program sahnesi yapılır.
            if (programRemoved && plan.Count > 0)
                await CallAsync("SetCurrentProgramScene", new { sceneName = plan[0].SceneName }, ct);
            // The temporary scene is removed only after the planned scenes exist and the program
            // scene has been moved away from it.
            if (temp != null)
                await CallAsync("RemoveScene", new { sceneName = temp }, ct);

            // Reports success even when some scenes or sources failed; partial failures show up
            // only in notes.
            return new ObsSetupResult(true, sceneCount, sourceCount, null, notes);
        }
        catch (Exception ex)
        {
            await DropAsync();
            _lastFailUtc = DateTime.UtcNow;
            LastError = Friendly(ex);
            return new ObsSetupResult(false, 0, 0, LastError, []);
        }
        finally { _gate.Release(); }
    }

    /// <summary>
    /// Tek bir sahneyi kurar: sahne yoksa oluşturur, pencere kaynaklarını sahnede tutar, var olan girdiyi
    /// bağlar ya da yenisini oluşturur, konum ve görünürlüğü uygular, MAIN tarayıcı kaynağını en üste alır.
    /// Var olan sahne ve kaynaklar silinmez.
    /// </summary>
    public async Task<ObsSceneSetupResult> SetupSceneAsync(
        ObsSettings s, ObsScenePlan plan, string outputUrl, bool assignNames = true, CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct);
        try
        {
            // Clears the cooldown so that an explicit setup connects at once. AutoConnect is not
            // checked.
            _lastFailUtc = DateTime.MinValue;
            if (!await EnsureConnectedAsync(s, ct))
                return ObsSceneSetupResult.Fail(LastError ?? "Bağlanılamadı");

            var notes = new List<string>();
            // assignNames=false: pencereler kaynak adlarını zaten taşıyor, yeniden atanmaz.
            if (assignNames)
                AssignSourceNames([plan.Windows]);

            var (scenes, _) = await GetScenesAsync(ct);
            // The set grows as inputs are created, so membership reflects OBS during the loop as
            // well.
            var inputs = (await GetInputNamesCoreAsync(ct)).ToHashSet(StringComparer.OrdinalIgnoreCase);
            await EnsureKindsAsync(ct);

            // Matches without regard to case and then uses OBS's own spelling of the name, so
            // "sahne 1" finds "Sahne 1".
            var scene = scenes.FirstOrDefault(n => string.Equals(n, plan.SceneName, StringComparison.OrdinalIgnoreCase));
            bool sceneCreated = false;
            if (scene == null)
            {
                var r = await CallAsync("CreateScene", new { sceneName = plan.SceneName }, ct);
                if (!r.Ok)
                    return ObsSceneSetupResult.Fail($"sahne oluşturulamadı: {plan.SceneName}");
                scene = plan.SceneName;
                sceneCreated = true;
            }

            // created counts new inputs, linked counts existing inputs added to the scene, and
            // kept counts windows whose item was already there.
            int created = 0, linked = 0, kept = 0;
            foreach (var w in plan.Windows.OrderBy(w => w.Order).ThenBy(w => w.Id))
            {
                var name = SourceName(w);
                var itemId = await GetSceneItemIdAsync(scene, name, ct);
                // An item that already exists is kept as it is, and only its transform and
                // visibility are refreshed below.
                if (itemId >= 0)
                {
                    kept++; // sahnede zaten var
                }
                else if (inputs.Contains(name))
                {
                    // An input with this name exists elsewhere in OBS, so it is linked instead of
                    // being duplicated.
                    itemId = await AddExistingAsync(scene, name, ct);
                    if (itemId >= 0) linked++;
                }
                else
                {
                    // An unsupported or empty kind falls back to the setup default, and that
                    // chosen kind is written back to the window after a successful create.
                    var kindKey = ObsSourceKinds.Creates(w.ObsSourceKind) ? w.ObsSourceKind : ObsSourceKinds.DefaultForSetup;
                    var (set, data) = InputDef(w, kindKey);
                    itemId = await CreateInputAsync(scene, name, set, data, ct);
                    if (itemId >= 0)
                    {
                        created++;
                        // Recording the name makes a later window with the same name link the new
                        // input instead of creating it again.
                        inputs.Add(name);
                        w.ObsSourceKind = kindKey; // oluşturulan tür pencereye yazılır
                    }
                }
                // Any branch that ends without an item adds a note and skips the transform.
                if (itemId < 0)
                {
                    notes.Add($"{name}: kaynak oluşturulamadı");
                    continue;
                }
                await SetTransformAsync(scene, itemId, w, ct);
                await SetEnabledAsync(scene, itemId, w.Visible, ct);
            }

            // MAIN: sahnede yoksa var olan girdi eklenir, o da yoksa tarayıcı kaynağı oluşturulur.
            int main = await GetSceneItemIdAsync(scene, MainSourceName, ct);
            // An existing MAIN item is left alone, including its URL. Only a missing one is linked
            // or created with outputUrl.
            if (main < 0)
                main = inputs.Contains(MainSourceName)
                    ? await AddExistingAsync(scene, MainSourceName, ct)
                    : await CreateInputAsync(scene, MainSourceName, "browser_source",
                        new { url = outputUrl, width = 1920, height = 1080 }, ct);
            if (main < 0)
                notes.Add("MAIN oluşturulamadı");
            else
                await MoveToTopAsync(scene, main, ct);

            // Success is returned even when notes list failed sources.
            return new ObsSceneSetupResult(true, scene, sceneCreated, created, linked, kept, null, notes);
        }
        catch (Exception ex)
        {
            await DropAsync();
            _lastFailUtc = DateTime.UtcNow;
            LastError = Friendly(ex);
            return ObsSceneSetupResult.Fail(LastError);
        }
        finally { _gate.Release(); }
    }

    /// <summary>
    /// Forces a fresh connection: the socket is dropped and both the key and the cooldown are
    /// cleared, so EnsureConnectedAsync connects again even with unchanged settings. AutoConnect is
    /// ignored.
    /// </summary>
    public async Task<ObsApplyResult> TestAsync(ObsSettings s, CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct);
        try
        {
            await DropAsync();
            _lastFailUtc = DateTime.MinValue;
            _connKey = "";
            if (!await EnsureConnectedAsync(s, ct))
                return ObsApplyResult.Fail(LastError ?? "Bağlanılamadı");
            // The configured scene name is reported as given without checking that it exists in
            // OBS. Without one, the current program scene is reported.
            var scene = string.IsNullOrWhiteSpace(s.SceneName) ? await GetCurrentSceneAsync(ct) : s.SceneName.Trim();
            return ObsApplyResult.Success(0, scene!);
        }
        catch (Exception ex)
        {
            await DropAsync();
            LastError = Friendly(ex);
            return ObsApplyResult.Fail(LastError);
        }
        finally { _gate.Release(); }
    }

    /// <summary>
    /// A health check that connects if needed and sends GetVersion. A failed GetVersion drops the
    /// socket without starting the cooldown.
    /// </summary>
    public async Task<bool> PingAsync(ObsSettings s, CancellationToken ct = default)
    {
        if (!s.AutoConnect)
        {
            Connected = false;
            return false;
        }
        await _gate.WaitAsync(ct);
        try
        {
            if (!await EnsureConnectedAsync(s, ct)) return false;
            var r = await CallAsync("GetVersion", null, ct);
            if (!r.Ok)
            {
                await DropAsync();
                return false;
            }
            return true;
        }
        catch (Exception ex)
        {
            await DropAsync();
            _lastFailUtc = DateTime.UtcNow;
            LastError = Friendly(ex);
            return false;
        }
        finally { _gate.Release(); }
    }

    /// <summary>
    /// Çıktı sayfasını (/output) gösteren tarayıcı kaynaklarını tazeler: adresteki sunucuya ulaşılamıyorsa
    /// adres düzeltilir, aksi halde önbelleksiz yenileme düğmesine basılır. Tazelenen kaynak sayısını döner.
    /// </summary>
    public async Task<int> RefreshOutputBrowsersAsync(ObsSettings s, CancellationToken ct = default)
    {
        // AutoConnect off returns 0 without taking the gate.
        if (!s.AutoConnect) return 0;
        await _gate.WaitAsync(ct);
        try
        {
            if (!await EnsureConnectedAsync(s, ct)) return 0;
            // Only browser_source inputs are listed. A failed request or an unexpected shape
            // yields 0 without an error.
            var list = await CallAsync("GetInputList", new { inputKind = "browser_source" }, ct);
            if (!list.Ok || list.Data is not { } data
                || !data.TryGetProperty("inputs", out var inputs) || inputs.ValueKind != JsonValueKind.Array) return 0;
            var names = inputs.EnumerateArray()
                .Select(it => it.TryGetProperty("inputName", out var n) ? n.GetString() : null)
                .Where(n => !string.IsNullOrEmpty(n)).Select(n => n!).ToList();
            int refreshed = 0;
            foreach (var name in names)
            {
                var url = await GetBrowserUrlAsync(name, ct);
                // Browsers whose URL cannot be read or does not contain "/output" are left
                // untouched.
                if (url is null || !url.Contains("/output", StringComparison.OrdinalIgnoreCase)) continue;
                var fixedUrl = await FixStaleHostAsync(url, s, ct);
                // When no host change is needed, the browser's no-cache refresh button is pressed.
                // Otherwise only url is written, and overlay=true merges it into the input's
                // existing settings.
                var r = fixedUrl is null
                    ? await CallAsync("PressInputPropertiesButton", new { inputName = name, propertyName = "refreshnocache" }, ct)
                    : await CallAsync("SetInputSettings", new { inputName = name, inputSettings = new { url = fixedUrl }, overlay = true }, ct);
                // Counts inputs whose request OBS accepted, whether that was a refresh or a
                // rewrite.
                if (r.Ok) refreshed++;
            }
            return refreshed;
        }
        catch (Exception ex)
        {
            await DropAsync();
            _lastFailUtc = DateTime.UtcNow;
            LastError = Friendly(ex);
            return 0;
        }
        finally { _gate.Release(); }
    }

    /// <summary>Tam-tuval çıktı tarayıcı kaynağının adı ve eski sürümlerin kaynak adı öneki.</summary>
    public const string MainSourceName = "MAIN";
    /// <summary>
    /// RebuildScenesAsync removes every input whose name starts with this prefix, ignoring case.
    /// </summary>
    public const string LegacyPrefix = "pg::win-";

    /// <summary>
    /// Returns the names of all inputs of every kind, in OBS order. A failed request gives an empty
    /// list, while transport errors from CallAsync still throw.
    /// </summary>
    private async Task<List<string>> GetInputNamesCoreAsync(CancellationToken ct)
    {
        var r = await CallAsync("GetInputList", null, ct);
        var names = new List<string>();
        if (r.Ok && r.Data is { } data && data.TryGetProperty("inputs", out var ins) && ins.ValueKind == JsonValueKind.Array)
            foreach (var it in ins.EnumerateArray())
                if (it.TryGetProperty("inputName", out var n) && n.GetString() is { } s) names.Add(s);
        return names;
    }

    /// <summary>OBS'te bulunan girdi türlerini bir kez okuyup saklar.</summary>
    private async Task EnsureKindsAsync(CancellationToken ct)
    {
        // The cache lasts for the whole connection, because DropAsync resets it to null.
        if (_kinds != null) return;
        var kinds = new HashSet<string>(StringComparer.Ordinal);
        var r = await CallAsync("GetInputKindList", null, ct);
        if (r.Ok && r.Data is { } data && data.TryGetProperty("inputKinds", out var list) && list.ValueKind == JsonValueKind.Array)
            foreach (var k in list.EnumerateArray())
                if (k.GetString() is { } s) kinds.Add(s);
        // Even an empty set is stored, so a failed GetInputKindList is not retried until the next
        // reconnect.
        _kinds = kinds;
    }

    /// <summary>
    /// Returns -1 both when the source has no item in the scene and when the request fails, and
    /// callers treat any negative id as "not in scene".
    /// </summary>
    private async Task<int> GetSceneItemIdAsync(string scene, string source, CancellationToken ct)
    {
        var r = await CallAsync("GetSceneItemId", new { sceneName = scene, sourceName = source }, ct);
        return TryItemId(r, out var id) ? id : -1;
    }

    /// <summary>
    /// CreateSceneItem adds an input that already exists to the scene as an enabled item. The
    /// result is -1 when no input has that name.
    /// </summary>
    private async Task<int> AddExistingAsync(string scene, string source, CancellationToken ct)
    {
        var r = await CallAsync("CreateSceneItem", new { sceneName = scene, sourceName = source, sceneItemEnabled = true }, ct);
        return TryItemId(r, out var id) ? id : -1;
    }

    /// <summary>Pencerenin kendi türüyle girdi oluşturur; oluşturulamazsa var olan girdi sahneye eklenir.</summary>
    private async Task<int> CreateSourceAsync(string scene, string source, LayoutWindow w, CancellationToken ct)
    {
        // Fills the kind cache first so that InputDef can choose a kind OBS actually has. If
        // CreateInput fails, for example because the name is already taken by an input, the
        // existing input is linked instead.
        await EnsureKindsAsync(ct);
        var (set, data) = InputDef(w, w.ObsSourceKind);
        var id = await CreateInputAsync(scene, source, set, data, ct);
        return id >= 0 ? id : await AddExistingAsync(scene, source, ct);
    }

    /// <summary>
    /// One request creates both the input and its scene item, and the new scene item id is read
    /// from the response.
    /// </summary>
    private async Task<int> CreateInputAsync(string scene, string inputName, string kind, object settings, CancellationToken ct)
    {
        var r = await CallAsync("CreateInput", new { sceneName = scene, inputName, inputKind = kind, inputSettings = settings, sceneItemEnabled = true }, ct);
        return TryItemId(r, out var id) ? id : -1;
    }

    /// <summary>
    /// Stretches the item into the window's rectangle using bounds. A width or height of 0 or less
    /// is clamped to 1, so a window 0 wide becomes 1 pixel wide instead of a request OBS would
    /// reject.
    /// </summary>
    private async Task SetTransformAsync(string scene, int itemId, LayoutWindow w, CancellationToken ct)
    {
        await CallAsync("SetSceneItemTransform", new
        {
            sceneName = scene,
            sceneItemId = itemId,
            sceneItemTransform = new
            {
                positionX = (double)w.X,
                positionY = (double)w.Y,
                alignment = 5, // sol üst
                boundsType = "OBS_BOUNDS_STRETCH",
                boundsAlignment = 0,
                boundsWidth = (double)Math.Max(1, w.Width),
                boundsHeight = (double)Math.Max(1, w.Height)
            }
        }, ct);
    }

    /// <summary>
    /// The result is not checked, and callers count the item as handled either way.
    /// </summary>
    private async Task SetEnabledAsync(string scene, int itemId, bool enabled, CancellationToken ct)
        => await CallAsync("SetSceneItemEnabled", new { sceneName = scene, sceneItemId = itemId, sceneItemEnabled = enabled }, ct);

    /// <summary>Bir sahnenin kaynak listesi — (sahne öğe id, kaynak adı, liste indeksi).</summary>
    private async Task<List<(int id, string source, int index)>> GetSceneItemsAsync(string scene, CancellationToken ct)
    {
        // Returns an empty list when the request fails. A missing sceneItemId becomes -1, and a
        // missing sceneItemIndex falls back to the item's position in the array.
        var list = new List<(int, string, int)>();
        var r = await CallAsync("GetSceneItemList", new { sceneName = scene }, ct);
        if (r.Ok && r.Data is { } data && data.TryGetProperty("sceneItems", out var items) && items.ValueKind == JsonValueKind.Array)
        {
            int i = 0;
            foreach (var it in items.EnumerateArray())
            {
                int id = it.TryGetProperty("sceneItemId", out var nid) && nid.TryGetInt32(out var v) ? v : -1;
                var name = it.TryGetProperty("sourceName", out var nm) ? (nm.GetString() ?? "") : "";
                int idx = it.TryGetProperty("sceneItemIndex", out var ni) && ni.TryGetInt32(out var iv) ? iv : i;
                list.Add((id, name, idx));
                i++;
            }
        }
        return list;
    }

    /// <summary>Öğeyi listenin EN ÜSTÜNE alır (OBS'te dizinin sonu üstteki katmandır).</summary>
    private async Task MoveToTopAsync(string scene, int itemId, CancellationToken ct)
    {
        // With fewer than two items there is nothing to reorder.
        var items = await GetSceneItemsAsync(scene, ct);
        if (items.Count < 2) return;
        // The top slot is the last index. For example, 4 items put the top at index 3.
        int last = items.Count - 1;
        var me = items.FirstOrDefault(t => t.id == itemId);
        // FirstOrDefault gives the default tuple when the id is not listed, so the id comparison
        // is needed before the index is trusted. In that case the move request is still sent.
        if (me.id == itemId && me.index == last) return; // zaten üstte
        await CallAsync("SetSceneItemIndex", new { sceneName = scene, sceneItemId = itemId, sceneItemIndex = last }, ct);
    }

    /// <summary>MAIN sahnede varsa ve en üstte değilse en üste alır.</summary>
    private async Task EnsureMainOnTopAsync(string scene, CancellationToken ct)
    {
        // Looks the item up by source name instead of by id, so it works on scenes this class did
        // not set up.
        var items = await GetSceneItemsAsync(scene, ct);
        if (items.Count < 2) return;
        var top = items.FirstOrDefault(t => string.Equals(t.source, MainSourceName, StringComparison.OrdinalIgnoreCase));
        // The default tuple has a null source, which marks MAIN as absent. Only the first item
        // named MAIN is checked.
        if (string.IsNullOrEmpty(top.source) || top.index == items.Count - 1) return; // yok ya da zaten üstte
        await CallAsync("SetSceneItemIndex", new { sceneName = scene, sceneItemId = top.id, sceneItemIndex = items.Count - 1 }, ct);
    }

    /// <summary>
    /// Sahnede görünür olup tutulacaklar listesinde bulunmayan öğeleri kapatır. MAIN ve çıktı sayfasını
    /// (/output) gösteren tarayıcı kaynakları dokunulmadan kalır.
    /// </summary>
    private async Task HideUnassignedAsync(string scene, HashSet<string> keep, CancellationToken ct)
    {
        // If the item list cannot be read, nothing is hidden.
        var r = await CallAsync("GetSceneItemList", new { sceneName = scene }, ct);
        if (!r.Ok || r.Data is not { } data || !data.TryGetProperty("sceneItems", out var items) || items.ValueKind != JsonValueKind.Array) return;
        foreach (var it in items.EnumerateArray())
        {
            var name = it.TryGetProperty("sourceName", out var n) ? n.GetString() : null;
            if (string.IsNullOrEmpty(name) || keep.Contains(name) || string.Equals(name, MainSourceName, StringComparison.OrdinalIgnoreCase)) continue; // MAIN her zaman kalır
            // Items that are already disabled, or that lack the flag, are skipped, so only visible
            // items are switched off.
            if (!it.TryGetProperty("sceneItemEnabled", out var en) || !en.GetBoolean()) continue;
            if (!it.TryGetProperty("sceneItemId", out var id) || !id.TryGetInt32(out var itemId)) continue;
            // Only browser inputs cost the extra GetInputSettings request. Other kinds are hidden
            // directly.
            bool isBrowser = it.TryGetProperty("inputKind", out var kind) && kind.GetString() == "browser_source";
            if (isBrowser && await IsOutputBrowserAsync(name, ct)) continue; // çıktı tarayıcısı kapatılmaz
            await SetEnabledAsync(scene, itemId, false, ct);
        }
    }

    /// <summary>Tarayıcı kaynağının adresi çıktı sayfasını (/output) gösteriyor mu?</summary>
    private async Task<bool> IsOutputBrowserAsync(string input, CancellationToken ct)
        => (await GetBrowserUrlAsync(input, ct) ?? "").Contains("/output", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Returns null when the request fails or when the settings have no url value.
    /// </summary>
    private async Task<string?> GetBrowserUrlAsync(string input, CancellationToken ct)
    {
        var r = await CallAsync("GetInputSettings", new { inputName = input }, ct);
        return r.Ok && r.Data is { } data && data.TryGetProperty("inputSettings", out var settings) && settings.TryGetProperty("url", out var u)
            ? u.GetString() : null;
    }

    /// <summary>
    /// Tarayıcı kaynağının adresi başka bir makinenin sayısal IP'sine bakıyor ve oraya bağlanılamıyorsa
    /// yalnız ana makine kısmı değiştirilmiş yeni adresi döner (OBS bu makinedeyse localhost, değilse ilk
    /// LAN IPv4). Yol, sorgu ve parça korunur. Düzeltme gerekmiyorsa null.
    /// </summary>
    private static async Task<string?> FixStaleHostAsync(string url, ObsSettings s, CancellationToken ct)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out var u)) return null;
        if (!System.Net.IPAddress.TryParse(u.Host.Trim('[', ']'), out _)) return null; // yalnız sayısal ana makine
        if (IsThisMachine(u.Host)) return null;                            // bu makinenin adresi
        // Port probe with a 1 s limit. A reachable address keeps its URL, and the browser only
        // gets refreshed.
        if (await CanConnectAsync(u.Host, u.Port, ct)) return null;        // adres yaşıyor
        var host = IsThisMachine(s.Host) ? "localhost" : FirstLanIPv4();
        return host == null ? null : new UriBuilder(u) { Host = host }.Uri.ToString();
    }

    private static async Task<bool> CanConnectAsync(string host, int port, CancellationToken ct)
    {
        try
        {
            using var tcp = new System.Net.Sockets.TcpClient();
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // The linked source keeps the caller's token, so an outside cancellation still
            // propagates, while the 1 s timeout alone counts as "not reachable".
            cts.CancelAfter(TimeSpan.FromSeconds(1));
            await tcp.ConnectAsync(host, port, cts.Token);
            return true;
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested) { return false; } // sondaj zaman aşımı = bayat say
        catch (System.Net.Sockets.SocketException) { return false; }
    }

    /// <summary>Makine kendi adresi mi (loopback, ana bilgisayar adı veya arayüzlerden biri)?</summary>
    public static bool IsThisMachine(string? host)
    {
        // Brackets are trimmed so that an IPv6 literal such as "[::1]" parses. An empty or null
        // host counts as this machine.
        var h = (host ?? "").Trim().Trim('[', ']');
        if (h == "" || h.Equals("localhost", StringComparison.OrdinalIgnoreCase) ||
            h.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase)) return true;
        // A hostname other than localhost or the machine name is not resolved through DNS and
        // counts as a different machine.
        if (!System.Net.IPAddress.TryParse(h, out var ip)) return false;
        if (System.Net.IPAddress.IsLoopback(ip)) return true;
        try
        {
            // Compares against the unicast addresses of every interface, including interfaces that
            // are down. An enumeration error means "not this machine".
            return System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Any(a => a.Address.Equals(ip));
        }
        catch { return false; }
    }

    private async Task<ObsResponse> CallAsync(string requestType, object? requestData, CancellationToken ct)
    {
        // A missing socket throws, and each public caller's catch turns that into a drop and a
        // failure result.
        var ws = _ws ?? throw new InvalidOperationException("OBS bağlı değil");
        var reqId = Guid.NewGuid().ToString("N");
        await SendAsync(ws, new { op = OpRequest, d = new { requestType, requestId = reqId, requestData } }, ct);
        // Reads messages until the response carrying this requestId arrives. Events and replies to
        // other requests are discarded along the way.
        while (true)
        {
            using var doc = await ReceiveAsync(ws, ct);
            var root = doc.RootElement;
            if (Op(root) != OpRequestResponse) continue; // event'leri atla
            var d = root.GetProperty("d");
            if (d.GetProperty("requestId").GetString() != reqId) continue;
            var status = d.GetProperty("requestStatus");
            // A false result is returned as Ok=false instead of being thrown, so only transport or
            // parse errors raise exceptions.
            var ok = status.GetProperty("result").GetBoolean();
            // Clone is required because the document is disposed at the end of this iteration, and
            // the cloned element stays valid after that.
            JsonElement? respData = d.TryGetProperty("responseData", out var rd) ? rd.Clone() : null;
            return new ObsResponse(ok, respData);
        }
    }

    private static bool TryItemId(ObsResponse r, out int id)
    {
        id = -1;
        // Succeeds only for an accepted request whose response carries an integer sceneItemId. In
        // every other case the id is -1.
        if (r.Ok && r.Data is { } d && d.TryGetProperty("sceneItemId", out var v) && v.TryGetInt32(out var x)) { id = x; return true; }
        return false;
    }

    private static async Task SendAsync(ClientWebSocket ws, object payload, CancellationToken ct)
    {
        // The payload is serialized with default options, so anonymous-type property names such as
        // requestType and sceneName go out exactly as written.
        var bytes = JsonSerializer.SerializeToUtf8Bytes(payload);
        await ws.SendAsync(bytes, WebSocketMessageType.Text, true, ct);
    }

    private static async Task<JsonDocument> ReceiveAsync(ClientWebSocket ws, CancellationToken ct)
    {
        // Frames arrive in 8 KB pieces and are appended until EndOfMessage, so large responses
        // such as long scene lists are parsed whole.
        using var ms = new MemoryStream();
        var buf = new byte[8192];
        WebSocketReceiveResult res;
        do
        {
            res = await ws.ReceiveAsync(buf, ct);
            // A close frame becomes an exception, and the callers turn it into a dropped
            // connection.
            if (res.MessageType == WebSocketMessageType.Close)
                throw new InvalidOperationException("OBS bağlantıyı kapattı (kimlik doğrulama başarısız olabilir)");
            ms.Write(buf, 0, res.Count);
        } while (!res.EndOfMessage);
        ms.Position = 0;
        return await JsonDocument.ParseAsync(ms, cancellationToken: ct);
    }

    /// <summary>
    /// WebSocket protocol opcodes used here: 0 Hello, 1 Identify and 2 Identified during the
    /// handshake, then 6 Request and 7 RequestResponse.
    /// </summary>
    private const int OpHello = 0, OpIdentify = 1, OpIdentified = 2, OpRequest = 6, OpRequestResponse = 7;

    private static int Op(JsonElement root) => root.GetProperty("op").GetInt32();

    // ---------- kimlik / planlama (yan etkisiz) ----------

    /// <summary>Bağlantı kimliği "host:port"; boş host ve loopback adları 127.0.0.1 sayılır.</summary>
    public static string IdentityKey(ObsSettings s)
    {
        var host = (s.Host ?? "").Trim().ToLowerInvariant();
        if (host is "" or "localhost" or "::1") host = "127.0.0.1";
        return $"{host}:{s.Port}";
    }

    /// <summary>
    /// Pencerelere OBS kaynak adı planlar (OBS'e dokunmaz): seçili ad OBS'te varsa ve sahnede henüz
    /// kullanılmadıysa ona bağlanır; yoksa pencere adı (boşsa "Pencere N"), çakışmada "(2)", "(3)"… eklenir.
    /// MAIN ayrılmıştır.
    /// </summary>
    public static ObsSceneBind PlanScene(
        int sceneId, string sceneName, IReadOnlyList<LayoutWindow> windows, IReadOnlyCollection<string> obsSources)
    {
        // Both lookups ignore case. MAIN is reserved before any window is handled, so no window
        // can claim it.
        var sources = new HashSet<string>(obsSources, StringComparer.OrdinalIgnoreCase);
        var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { MainSourceName };
        var binds = new List<ObsWindowBind>();
        foreach (var w in windows.OrderBy(w => w.Order).ThenBy(w => w.Id))
        {
            var pick = (w.ObsSourceName ?? "").Trim();
            // A chosen name is kept only if OBS has an input by that name and no earlier window in
            // this scene took it, because Add returns false on a repeat.
            if (pick.Length > 0 && sources.Contains(pick) && used.Add(pick))
            {
                binds.Add(new ObsWindowBind(w, ObsBindState.Bound, pick));
                continue;
            }
            var baseName = DefaultSourceName(w);
            var name = baseName;
            int k = 2;
            // Example: two windows named "Kamera" without a usable choice become "Kamera" and
            // "Kamera (2)". A window named "MAIN" becomes "MAIN (2)".
            while (used.Contains(name))
                name = $"{baseName} ({k++})";
            used.Add(name);
            // A generated name counts as Bound when an OBS input already has it, and as Missing
            // otherwise, which means it would have to be created.
            binds.Add(new ObsWindowBind(w, sources.Contains(name) ? ObsBindState.Bound : ObsBindState.Missing, name));
        }
        return new ObsSceneBind(sceneId, sceneName, binds);
    }

    /// <summary>
    /// Order is zero-based, so a nameless window with Order 0 becomes "Pencere 1".
    /// </summary>
    public static string DefaultSourceName(LayoutWindow w)
        => string.IsNullOrWhiteSpace(w.Name) ? $"Pencere {w.Order + 1}" : w.Name.Trim();

    /// <summary>
    /// Her sahnedeki pencerelere, sahne içinde benzersiz kaynak adı atar: pencere adı (boşsa "Pencere N"),
    /// çakışmada "(2)", "(3)"… eklenir.
    /// </summary>
    public static void AssignSourceNames(IEnumerable<IReadOnlyList<LayoutWindow>> perScene)
    {
        // The used set starts again for each scene, so the same name may repeat across scenes and
        // is unique only within one scene.
        foreach (var windows in perScene)
        {
            // MAIN ayrılmıştır, hiçbir pencereye verilmez.
            var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { MainSourceName };
            foreach (var w in windows.OrderBy(w => w.Order).ThenBy(w => w.Id))
            {
                var baseName = DefaultSourceName(w);
                var name = baseName;
                int k = 2;
                // Add returns false on a clash, and each retry tries the next suffix, giving
                // "(2)", "(3)" and so on.
                while (!used.Add(name))
                    name = $"{baseName} ({k++})";
                // Overwrites any earlier ObsSourceName, including a name bound through PlanScene.
                w.ObsSourceName = name;
            }
        }
    }

    /// <summary>
    /// MAIN tarayıcı kaynağının çıktı sayfası adresi (/output): OBS bu makinedeyse localhost; değilse
    /// uygulama adresinin ana makinesi, o da loopback ise ilk LAN IPv4.
    /// </summary>
    public static string OutputUrlFor(ObsSettings s, Uri appBase)
    {
        var host = IsThisMachine(s.Host) ? "localhost"
            : (!appBase.IsLoopback ? appBase.Host : FirstLanIPv4() ?? appBase.Host);
        // The scheme is always http, and the app's port is reused.
        return $"http://{host}:{appBase.Port}/output";
    }

    private static string? FirstLanIPv4()
    {
        try
        {
            // Takes the first IPv4 address of the first up, non-loopback interface, in the order
            // the OS lists them. Returns null when there is none or when enumeration fails.
            return System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up &&
                            n.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Select(a => a.Address)
                .FirstOrDefault(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork &&
                                     !System.Net.IPAddress.IsLoopback(a))?.ToString();
        }
        catch { return null; }
    }

    private async Task<bool> EnsureConnectedAsync(ObsSettings s, CancellationToken ct)
    {
        // The password is part of the key, so changing it forces a reconnect even when host and
        // port stay the same.
        var key = $"{s.Host}|{s.Port}|{s.Password}";
        // An open socket made with the same settings is reused without any request.
        if (Connected && _ws is { State: WebSocketState.Open } && _connKey == key) return true;
        // Changed settings drop the old socket and skip the cooldown. With unchanged settings, a
        // failure less than 5 s ago returns false, and LastError still holds the earlier reason.
        if (_connKey != key) await DropAsync(); // ayar değiştiyse bekleme süresi atlanır
        else if (DateTime.UtcNow - _lastFailUtc < FailCooldown) return false; // kapalı OBS'e her tikte 3 sn donmayı engelle
        try
        {
            // A new socket is built for each attempt and stored in _ws only after the handshake
            // succeeds.
            var ws = new ClientWebSocket();
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            cts.CancelAfter(ConnectTimeout);
            await ws.ConnectAsync(new Uri($"ws://{s.Host}:{s.Port}"), cts.Token);
            await HandshakeAsync(ws, s.Password, cts.Token);
            _ws = ws;
            _connKey = key;
            Connected = true;
            LastError = null;
            return true;
        }
        catch (Exception ex)
        {
            // The half-opened socket was never stored, so DropAsync only closes a previous one.
            // Remembering the key makes the next call with the same settings respect the cooldown.
            await DropAsync();
            _connKey = key;
            _lastFailUtc = DateTime.UtcNow;
            LastError = Friendly(ex);
            return false;
        }
    }

    private static async Task HandshakeAsync(ClientWebSocket ws, string password, CancellationToken ct)
    {
        // OBS must open with Hello. Any other first message aborts the connection.
        using var hello = await ReceiveAsync(ws, ct);
        if (Op(hello.RootElement) != OpHello) throw new InvalidOperationException("OBS Hello mesajı beklenmiyordu");
        var d = hello.RootElement.GetProperty("d");

        object identifyData;
        // OBS asks for a password only when the Hello contains an authentication block.
        if (d.TryGetProperty("authentication", out var auth))
        {
            if (string.IsNullOrEmpty(password))
                throw new InvalidOperationException("OBS parola istiyor ama parola girilmemiş");
            var challenge = auth.GetProperty("challenge").GetString()!;
            var salt = auth.GetProperty("salt").GetString()!;
            // First hash: secret is base64(SHA-256(password + salt)).
            var secret = Convert.ToBase64String(System.Security.Cryptography.SHA256.HashData(
                System.Text.Encoding.UTF8.GetBytes(password + salt)));
            // Second hash: the response is base64(SHA-256(secret + challenge)), which is sent back
            // in Identify.
            var authResponse = Convert.ToBase64String(System.Security.Cryptography.SHA256.HashData(
                System.Text.Encoding.UTF8.GetBytes(secret + challenge)));
            // eventSubscriptions 0 requests no events, so replies are normally the only messages
            // that arrive.
            identifyData = new { rpcVersion = 1, authentication = authResponse, eventSubscriptions = 0 };
        }
        else identifyData = new { rpcVersion = 1, eventSubscriptions = 0 };

        await SendAsync(ws, new { op = OpIdentify, d = identifyData }, ct);
        using var identified = await ReceiveAsync(ws, ct);
        // Any reply other than Identified counts as an authentication failure. A close frame
        // instead fails earlier, in ReceiveAsync.
        if (Op(identified.RootElement) != OpIdentified)
            throw new InvalidOperationException("OBS kimlik doğrulaması başarısız (parola yanlış olabilir)");
    }

    private async Task DropAsync()
    {
        // The flag and the kind cache are reset, and the socket is detached before the close, so
        // state reads as disconnected even if closing throws.
        Connected = false;
        _kinds = null;
        var ws = _ws;
        _ws = null;
        if (ws == null) return;
        try
        {
            // A close is attempted only on an open socket, errors are ignored, and the socket is
            // always disposed afterwards.
            if (ws.State == WebSocketState.Open)
                await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
        }
        catch { /* sessiz */ }
        ws.Dispose();
    }

    private async Task<string?> GetCurrentSceneAsync(CancellationToken ct)
    {
        var r = await CallAsync("GetSceneList", null, ct);
        // Returns null when the request fails or when the response has no program scene name.
        return r.Ok && r.Data is { } data && data.TryGetProperty("currentProgramSceneName", out var n) ? n.GetString() : null;
    }

    /// <summary>
    /// A single GetSceneList gives both the scene names in OBS order and the current program scene,
    /// which may be null.
    /// </summary>
    private async Task<(List<string> names, string? program)> GetScenesAsync(CancellationToken ct)
    {
        var names = new List<string>();
        string? program = null;
        var r = await CallAsync("GetSceneList", null, ct);
        if (r.Ok && r.Data is { } data)
        {
            if (data.TryGetProperty("currentProgramSceneName", out var p)) program = p.GetString();
            if (data.TryGetProperty("scenes", out var arr) && arr.ValueKind == JsonValueKind.Array)
                foreach (var s in arr.EnumerateArray())
                    if (s.TryGetProperty("sceneName", out var n) && n.GetString() is { } name) names.Add(name);
        }
        return (names, program);
    }

    /// <summary>
    /// <paramref name="ourScene"/> bizim sahne adımız. OBS'te o ada sahip sahne VARSA seçim odur.
    /// Yoksa ayardaki sahne adına, o da boşsa geçerli program sahnesine düşülür.
    /// </summary>
    private async Task<string?> ResolveSceneAsync(ObsSettings s, string? ourScene, bool goLive, CancellationToken ct)
    {
        // Precedence: an OBS scene matching the requested name without regard to case, then the
        // configured SceneName, then the current program scene.
        var (scenes, program) = await GetScenesAsync(ct);
        if (!string.IsNullOrWhiteSpace(ourScene))
        {
            var match = scenes.FirstOrDefault(n => string.Equals(n, ourScene.Trim(), StringComparison.OrdinalIgnoreCase));
            if (match != null)
            {
                // goLive: eşleşen sahne OBS'in program sahnesi yapılır.
                if (goLive && !string.Equals(program, match, StringComparison.Ordinal))
                    await CallAsync("SetCurrentProgramScene", new { sceneName = match }, ct);
                return match;
            }
        }
        // A configured scene name is returned trimmed and without checking that it exists.
        return string.IsNullOrWhiteSpace(s.SceneName) ? program : s.SceneName.Trim();
    }

    /// <summary>
    /// An explicit ObsSourceName wins after trimming. Without one, the name comes from
    /// DefaultSourceName.
    /// </summary>
    private static string SourceName(LayoutWindow w)
        => string.IsNullOrWhiteSpace(w.ObsSourceName) ? DefaultSourceName(w) : w.ObsSourceName.Trim();

    /// <summary>
    /// Pencere için OBS girdi türü ve ayarları. Türün OBS aday listesinden OBS'te bulunan ilki seçilir
    /// (tür listesi bilinmiyorsa ilk aday); türün adayı yoksa renk kaynağının adayları kullanılır.
    /// </summary>
    private (string kind, object settings) InputDef(LayoutWindow w, string? kindKey)
    {
        // Candidate OBS kinds come from ObsSourceKinds. An empty candidate list borrows the list
        // for "color".
        var def = ObsSourceKinds.Find(kindKey);
        var chain = def.ObsKinds.Length > 0 ? def.ObsKinds : ObsSourceKinds.Find("color").ObsKinds;
        // The first candidate OBS reports is chosen. When the kind cache is missing or empty, or
        // none of the candidates match, the first candidate is used.
        var kind = _kinds is { Count: > 0 } ? chain.FirstOrDefault(_kinds.Contains) ?? chain[0] : chain[0];
        var url = (w.ObsSourceUrl ?? "").Trim();
        // Settings follow the chosen kind. Browser uses the URL (or a fixed default address when
        // empty) and the window size, ffmpeg treats the URL as a looping local file, image uses it
        // as the file, any color_source variant gets a fixed color and the window size, and other
        // kinds get empty settings.
        object settings = kind switch
        {
            "browser_source" => new { url = url.Length > 0 ? url : "https://vdo.ninja", width = Math.Max(1, w.Width), height = Math.Max(1, w.Height) },
            "ffmpeg_source" => new { input = url, is_local_file = true, looping = true },
            "image_source" => new { file = url },
            var k when k.StartsWith("color_source", StringComparison.Ordinal) => new { color = 0xFF3A3A3Au, width = Math.Max(1, w.Width), height = Math.Max(1, w.Height) },
            _ => new { }
        };
        return (kind, settings);
    }

    /// <summary>
    /// Any cancellation, including one coming from the caller's token, is reported as the timeout
    /// text. Socket failures get a setup hint, and other errors pass their own message through.
    /// </summary>
    private static string Friendly(Exception ex) => ex switch
    {
        OperationCanceledException => "OBS'e bağlanılamadı (zaman aşımı). OBS açık mı, WebSocket sunucusu etkin mi?",
        WebSocketException => "OBS açık değil ya da WebSocket sunucusu kapalı (OBS → Araçlar → WebSocket Sunucu Ayarları).",
        _ => ex.Message
    };

    /// <summary>
    /// Closes the socket first and then disposes the semaphore. It does not wait on the gate.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        await DropAsync();
        _gate.Dispose();
    }

    /// <summary>
    /// Data is a cloned element that does not depend on the parsed document, and it is null when
    /// the response has no responseData.
    /// </summary>
    private readonly record struct ObsResponse(bool Ok, JsonElement? Data);

    /// <summary>OBS'teki tüm girdilerin adları, alfabetik sırada.</summary>
    public async Task<IReadOnlyList<string>> GetSourceNamesAsync(ObsSettings s, CancellationToken ct = default)
    {
        // This ignores AutoConnect and clears the cooldown so that listing sources always tries to
        // connect.
        await _gate.WaitAsync(ct);
        try
        {
            _lastFailUtc = DateTime.MinValue;
            // A failed connection gives an empty list, and the reason stays in LastError.
            if (!await EnsureConnectedAsync(s, ct))
                return [];
            var names = await GetInputNamesCoreAsync(ct);
            // Sorts without regard to case using ordinal rules, so the result does not depend on
            // the current culture.
            names.Sort(StringComparer.OrdinalIgnoreCase);
            return names;
        }
        catch (Exception ex)
        {
            await DropAsync();
            LastError = Friendly(ex);
            return [];
        }
        finally { _gate.Release(); }
    }
}

/*
 * Controls vMix layers through its HTTP Web Controller API. Each operation reads the XML state
 * from api/, picks the target input, and for each layout window turns a multi-view overlay layer
 * on or off and positions it. One semaphore serializes the public methods, so the shared
 * HttpClient, Connected, LastError and the failure time are changed by one operation at a time.
 * After a failed read, reads that are not forced return null for five seconds unless already
 * connected. Apply, Hide and Ping honour this pause; Test and GetSourceNames always query vMix.
 */
using System.Globalization;
using System.Net.Http.Headers;
using System.Text;
using System.Xml.Linq;
using JalvaVik.Domain;

namespace JalvaVik.Infrastructure.Services;

/// <summary>vMix Ayarları (⚙ VMIX) kullanıcı verisi.</summary>
public sealed record VmixSettings(
    bool AutoConnect,
    string Host,
    int Port,
    string User,
    string Password,
    string InputName);

/// <summary>
/// Yerleşim kontrolünün vMix kipi. vMix'in Web Controller API'si üzerinden konuşur. Editör
/// penceresi = vMix katmanı: Order → katman (Order 0 = 1), en fazla <see cref="MaxLayer"/>.
/// vMix'e hiçbir giriş eklenmez — hedef giriş ⚙ VMIX'te seçilen giriştir; boşsa vMix'in
/// aktif girişi. Hedef bulunamazsa hata açıkça söylenir, sessizce düşülmez.
/// </summary>
public sealed class VmixControlService : IDisposable
{
    /// <summary>
    /// Single permit, taken by every public method and released in finally; the private helpers
    /// assume the caller holds it.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    private HttpClient? _http;
    private string _connKey = "";
    /// <summary>
    /// MinValue means no recent failure, so the cooldown check in StateAsync lets the request
    /// through.
    /// </summary>
    private DateTime _lastFailUtc = DateTime.MinValue;
    /// <summary>
    /// A request that exceeds this timeout surfaces as a TaskCanceledException, which Friendly
    /// reports as a timeout.
    /// </summary>
    private static readonly TimeSpan CallTimeout = TimeSpan.FromSeconds(3);
    private static readonly TimeSpan FailCooldown = TimeSpan.FromSeconds(5);
    /// <summary>
    /// Window Order 0 to 9 maps to layers 1 to 10; any other Order is skipped.
    /// </summary>
    public const int MaxLayer = 10;

    public bool Connected { get; private set; }
    public string? LastError { get; private set; }

    public async Task<ObsApplyResult> ApplyWindowsAsync(VmixSettings s, IReadOnlyList<LayoutWindow> windows,
        CancellationToken ct = default) =>
        await LayerOpAsync(s, windows, hideOnly: false, ct);

    /// <summary>Yalnız gizleme — pencerelerin katmanlarını kapatır.</summary>
    public async Task<ObsApplyResult> HideWindowsAsync(VmixSettings s, IReadOnlyList<LayoutWindow> windows,
        CancellationToken ct = default) =>
        await LayerOpAsync(s, windows, hideOnly: true, ct);

    /// <summary>
    /// With AutoConnect off it returns Off without taking the lock or calling the network. It reads
    /// the state once, then runs per-window calls against that snapshot. A hide counts toward moved
    /// only if the call succeeds, while a show is counted whatever its three calls return.
    /// </summary>
    private async Task<ObsApplyResult> LayerOpAsync(VmixSettings s, IReadOnlyList<LayoutWindow> windows,
        bool hideOnly, CancellationToken ct)
    {
        if (!s.AutoConnect) { Connected = false; return ObsApplyResult.Off(); }
        await _gate.WaitAsync(ct);
        try
        {
            var root = await StateAsync(s, ct);
            if (root is null) return ObsApplyResult.Fail(LastError ?? "Bağlanılamadı");
            var target = ResolveTarget(root, s.InputName);
            if (target is null) return ObsApplyResult.Fail(string.IsNullOrWhiteSpace(s.InputName) ? "vMix'te canlı giriş bulunamadı" : "vMix girişi bulunamadı: \"" + s.InputName.Trim() + "\"");
            var (targetNo, targetTitle) = target.Value;
            var numbers = InputNumbers(root);
            var moved = 0;
            foreach (var w in windows)
            {
                // vMix katmanları 1'den başlar.
                int layer = w.Order + 1;
                if (layer < 1 || layer > MaxLayer) continue;
                var src = (w.VmixSourceName ?? "").Trim();
                // A window without a vMix source name is skipped even when hiding, so its layer is
                // left as it is.
                if (src.Length == 0) continue;
                if (hideOnly || !w.Visible)
                {
                    if (await CallAsync(s, "MultiViewOverlayOff", targetNo, Inv(layer), ct)) moved++;
                    continue;
                }
                // Matching is case-insensitive on title, shortTitle, key or number; an unknown
                // source is skipped and not counted.
                if (!numbers.TryGetValue(src, out var num)) continue;
                // The layer is assigned its input, then given its rectangle, then switched on.
                // Example: X=100, Y=50, Width=0, Height=720 sends the value "100,50,1,720",
                // because width and height are raised to at least 1.
                await CallAsync(s, "SetMultiViewOverlay", targetNo,
                    Inv(layer) + "," + Inv(num), ct);
                await CallAsync(s, "SetLayer" + Inv(layer) + "Rectangle", targetNo,
                    $"{Inv(w.X)},{Inv(w.Y)},{Inv(Math.Max(1, w.Width))},{Inv(Math.Max(1, w.Height))}", ct);
                await CallAsync(s, "MultiViewOverlayOn", targetNo, Inv(layer), ct);
                moved++;
            }
            return ObsApplyResult.Success(moved, targetTitle);
        }
        catch (Exception ex)
        {
            Connected = false;
            _lastFailUtc = DateTime.UtcNow;
            LastError = Friendly(ex);
            return ObsApplyResult.Fail(LastError);
        }
        finally { _gate.Release(); }
    }

    /// <summary>
    /// The read is forced, so it ignores AutoConnect and the cooldown. It returns Success even when
    /// no target matches; in that case the title is null.
    /// </summary>
    public async Task<ObsApplyResult> TestAsync(VmixSettings s, CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct);
        try
        {
            var root = await StateAsync(s, ct, force: true);
            if (root is null) return ObsApplyResult.Fail(LastError ?? "Bağlanılamadı");
            var target = ResolveTarget(root, s.InputName);
            return ObsApplyResult.Success(0, target?.Title);
        }
        catch (Exception ex)
        {
            Connected = false;
            LastError = Friendly(ex);
            return ObsApplyResult.Fail(LastError);
        }
        finally { _gate.Release(); }
    }

    /// <summary>
    /// Within five seconds of a failure, unless connected, it returns false without sending any
    /// request.
    /// </summary>
    public async Task<bool> PingAsync(VmixSettings s, CancellationToken ct = default)
    {
        if (!s.AutoConnect) { Connected = false; return false; }
        await _gate.WaitAsync(ct);
        try { return await StateAsync(s, ct) != null; }
        catch (Exception ex)
        {
            Connected = false;
            _lastFailUtc = DateTime.UtcNow;
            LastError = Friendly(ex);
            return false;
        }
        finally { _gate.Release(); }
    }

    /// <summary>
    /// The read is forced and AutoConnect is not checked; on failure it returns an empty list.
    /// </summary>
    public async Task<IReadOnlyList<string>> GetSourceNamesAsync(VmixSettings s, CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct);
        try
        {
            var root = await StateAsync(s, ct, force: true);
            return root is null ? Array.Empty<string>() : InputTitles(root);
        }
        catch (Exception ex)
        {
            Connected = false;
            LastError = Friendly(ex);
            return Array.Empty<string>();
        }
        finally { _gate.Release(); }
    }

    /// <summary>
    /// Any change to host, port, user or password disposes the old client. It also resets Connected
    /// and the failure time, so the new endpoint is not blocked by the old one's cooldown. Basic
    /// auth is added only when the user name is not blank, and an empty password is still sent.
    /// </summary>
    private HttpClient Client(VmixSettings s)
    {
        var key = $"{s.Host}|{s.Port}|{s.User}|{s.Password}";
        if (_http != null && _connKey == key) return _http;
        _http?.Dispose();
        var c = new HttpClient { BaseAddress = new Uri($"http://{s.Host}:{s.Port}/"), Timeout = CallTimeout };
        if (!string.IsNullOrWhiteSpace(s.User))
            c.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(Encoding.UTF8.GetBytes(s.User + ":" + s.Password)));
        _http = c;
        _connKey = key;
        Connected = false;
        _lastFailUtc = DateTime.MinValue;
        return c;
    }

    private async Task<XElement?> StateAsync(VmixSettings s, CancellationToken ct, bool force = false)
    {
        var client = Client(s);
        // Example: after a failure at time t, a non-forced call at t+3 s returns null without a
        // request, and one at t+6 s queries again.
        if (!force && !Connected && DateTime.UtcNow - _lastFailUtc < FailCooldown) return null;
        try
        {
            using var res = await client.GetAsync("api/", ct);
            // A 401 gets its own exception. Otherwise EnsureSuccessStatusCode would throw an
            // HttpRequestException, which Friendly reports as vMix not running.
            if (res.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                throw new InvalidOperationException("vMix kullanıcı adı/parola hatalı (Web Controller kimlik doğrulaması)");
            res.EnsureSuccessStatusCode();
            var doc = XDocument.Parse(await res.Content.ReadAsStringAsync(ct));
            var root = doc.Root ?? throw new InvalidOperationException("vMix API boş yanıt verdi");
            Connected = true;
            LastError = null;
            return root;
        }
        catch (Exception ex)
        {
            Connected = false;
            _lastFailUtc = DateTime.UtcNow;
            LastError = Friendly(ex);
            return null;
        }
    }

    /// <summary>
    /// Input and Value are left out of the query when they are null or empty, and every part is
    /// escaped. Example: "SetMultiViewOverlay", "3" and "1,5" give
    /// api/?Function=SetMultiViewOverlay&amp;Input=3&amp;Value=1%2C5. It returns true only for a
    /// 2xx status; an exception also starts the cooldown.
    /// </summary>
    private async Task<bool> CallAsync(VmixSettings s, string function, string? input, string? value, CancellationToken ct)
    {
        var path = new StringBuilder("api/?Function=").Append(Uri.EscapeDataString(function));
        if (!string.IsNullOrEmpty(input)) path.Append("&Input=").Append(Uri.EscapeDataString(input));
        if (!string.IsNullOrEmpty(value)) path.Append("&Value=").Append(Uri.EscapeDataString(value));
        try
        {
            using var res = await Client(s).GetAsync(path.ToString(), ct);
            return res.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            Connected = false;
            _lastFailUtc = DateTime.UtcNow;
            LastError = Friendly(ex);
            return false;
        }
    }

    /// <summary>
    /// If the state has no inputs element, this yields an empty sequence.
    /// </summary>
    private static IEnumerable<XElement> Inputs(XElement root) =>
        root.Element("inputs")?.Elements("input") ?? Enumerable.Empty<XElement>();

    /// <summary>Boş ad = vMix'in aktif girişi; doluysa number/title/shortTitle/key eşleşmesi.</summary>
    private static (string No, string Title)? ResolveTarget(XElement root, string name)
    {
        var wanted = (name ?? "").Trim();
        if (wanted.Length == 0) wanted = ((string?)root.Element("active") ?? "").Trim();
        if (wanted.Length == 0) return null;
        var inp = Inputs(root).FirstOrDefault(i => Eq(i, "number", wanted) || Eq(i, "title", wanted)
            || Eq(i, "shortTitle", wanted) || Eq(i, "key", wanted));
        if (inp == null) return null;
        var no = (string?)inp.Attribute("number") ?? wanted;
        return (no, (string?)inp.Attribute("title") ?? no);
    }

    /// <summary>vMix giriş adları (title/shortTitle/key) → numara. Tekrarlı adlarda ilk kazanır.</summary>
    private static Dictionary<string, int> InputNumbers(XElement root)
    {
        var map = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        foreach (var inp in Inputs(root))
        {
            if (!int.TryParse((string?)inp.Attribute("number"), NumberStyles.Integer,
                CultureInfo.InvariantCulture, out var num)) continue;
            foreach (var attrName in new[] { "title", "shortTitle", "key", "number" })
            {
                var a = (string?)inp.Attribute(attrName);
                if (!string.IsNullOrEmpty(a)) map.TryAdd(a, num);
            }
        }
        return map;
    }

    /// <summary>
    /// Uses only titles, trimmed, with blanks dropped and case-insensitive duplicates removed,
    /// sorted case-insensitively.
    /// </summary>
    private static List<string> InputTitles(XElement root) => Inputs(root)
        .Select(i => ((string?)i.Attribute("title") ?? "").Trim())
        .Where(t => t.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase)
        .OrderBy(t => t, StringComparer.OrdinalIgnoreCase).ToList();

    /// <summary>
    /// A missing attribute reads as null and never equals the wanted value, which is trimmed and
    /// non-empty.
    /// </summary>
    private static bool Eq(XElement el, string attr, string value) =>
        string.Equals((string?)el.Attribute(attr), value, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Uses the invariant culture, so numbers are formatted the same way on every system locale.
    /// </summary>
    private static string Inv(int v) => v.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// This branch covers both an HttpClient timeout and caller cancellation, so both are reported
    /// as a timeout.
    /// </summary>
    private static string Friendly(Exception ex) => ex switch
    {
        TaskCanceledException or OperationCanceledException =>
            "vMix'e bağlanılamadı (zaman aşımı). vMix açık mı, Web Controller etkin mi?",
        HttpRequestException =>
            "vMix açık değil ya da Web Controller kapalı (vMix → Settings → Web Controller → Enable).",
        _ => ex.Message,
    };

    /// <summary>
    /// Disposes the client and the semaphore; later calls cannot take the lock.
    /// </summary>
    public void Dispose()
    {
        _http?.Dispose();
        _http = null;
        _gate.Dispose();
    }
}

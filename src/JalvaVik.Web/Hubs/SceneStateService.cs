namespace JalvaVik.Web.Hubs;

/// <summary>
/// Canlı yayın durumu – etkin sahneyi, bekleyen sahneleri ve ekrandaki grafiklerin son
/// durumunu tutar; yeni bağlanan sayfalar bu durumu anlık görüntü olarak alır.
/// </summary>
public class SceneStateService
{
    /// <summary>
    /// One lock guards every field, so each setter is atomic and Capture sees a consistent set of
    /// values.
    /// </summary>
    private readonly object _lock = new();
    /// <summary>
    /// Keyed by InstanceId. Setting an existing id replaces that graphic rather than adding a
    /// second one.
    /// </summary>
    private readonly Dictionary<string, GraphicCommand> _persistent = new();
    private readonly HashSet<int> _pending = new();

    private int? _activeSceneId;
    public int? ActiveSceneId { get { lock (_lock) return _activeSceneId; } }
    public void SetActiveSceneId(int? sceneId) { lock (_lock) _activeSceneId = sceneId; }

    public event Action? PendingChanged;

    public bool IsPending(int sceneId)
    {
        lock (_lock) return _pending.Contains(sceneId);
    }

    public bool AnyPending
    {
        get { lock (_lock) return _pending.Count > 0; }
    }

    public void MarkPending(int sceneId)
    {
        bool added;
        // The event is raised outside the lock, and only when the set really changed. A duplicate
        // MarkPending raises nothing.
        lock (_lock) added = _pending.Add(sceneId);
        if (added) PendingChanged?.Invoke();
    }

    public void ClearPending(int sceneId)
    {
        bool removed;
        // Removing an id that is not pending is a no-op and raises no event.
        lock (_lock) removed = _pending.Remove(sceneId);
        if (removed) PendingChanged?.Invoke();
    }

    /// <summary>Kalıcı bir grafiği (Skorbord/Kadro/Bant) örnek kimliğiyle tutar; yeni bağlanan
    /// sayfaların anlık görüntülerine de eklenir.</summary>
    public void SetPersistent(GraphicCommand cmd) { lock (_lock) _persistent[cmd.InstanceId] = cmd; }

    /// <summary>Kalıcı bir grafiğin verisini (ör. güncellenen kadro üyeleri) günceller; karşılığı
    /// yoksa hiçbir şey değişmez.</summary>
    public void UpdatePersistentData(string instanceId, object data)
    {
        // The record copy swaps only Data. An unknown id is ignored, so a data update never
        // creates a graphic.
        lock (_lock)
            if (_persistent.TryGetValue(instanceId, out var c))
                _persistent[instanceId] = c with { Data = data };
    }

    public void ClearPersistent(string instanceId) { lock (_lock) _persistent.Remove(instanceId); }
    public void ClearAllPersistent() { lock (_lock) _persistent.Clear(); }

    /// <summary>Anlık görüntüye giren tekil canlı durum parçaları.</summary>
    private object? _windows, _ticker, _contentRegion, _content, _theme, _background, _kulak, _clock, _layers;
    private string? _logo;
    private int? _lineupTeamId;
    public int? LineupTeamId { get { lock (_lock) return _lineupTeamId; } }
    public void SetLineupTeamId(int? teamId) { lock (_lock) _lineupTeamId = teamId; }
    public void SetWindows(object? windows) { lock (_lock) _windows = windows; }
    public void SetBackground(object? background) { lock (_lock) _background = background; }
    public void SetKulak(object? kulak) { lock (_lock) _kulak = kulak; }
    public void SetClock(object? clock) { lock (_lock) _clock = clock; }
    public void SetLogo(string? logo) { lock (_lock) _logo = logo; }
    public void SetTicker(object? ticker) { lock (_lock) _ticker = ticker; }
    public void SetContentRegion(object? region) { lock (_lock) _contentRegion = region; }
    public void SetContent(object? content) { lock (_lock) _content = content; }
    /// <summary>
    /// Same effect as SetContent(null).
    /// </summary>
    public void ClearContent() { lock (_lock) _content = null; }
    public void SetTheme(object? theme) { lock (_lock) _theme = theme; }
    private object? _templates;
    public void SetTemplates(object? templates) { lock (_lock) _templates = templates; }

    /// <summary>Katman sırasını ve nesnelerin animasyonlarını tutar.</summary>
    public void SetLayers(object? layers) { lock (_lock) _layers = layers; }

    /// <summary>Yeni bağlanan bir ön yüzün hatta olan her grafiği bir sonraki güncellemeyi
    /// beklemeden alabilmesi için mevcut durumun anlık görüntüsünü çıkarır.</summary>
    public Snapshot Capture()
    {
        // The persistent dictionary is copied, so later Set or Clear calls do not alter a taken
        // snapshot. Other values are shared by reference.
        lock (_lock)
            return new Snapshot(
                new Dictionary<string, GraphicCommand>(_persistent), _windows, _logo,
                _ticker, _contentRegion, _content, _theme, _lineupTeamId,
                _background, _kulak, _clock, _templates, _layers);
    }

    public record Snapshot(
        IReadOnlyDictionary<string, GraphicCommand> Persistent,
        object? Windows, string? Logo, object? Ticker, object? ContentRegion, object? Content, object? Theme,
        int? LineupTeamId,                                 // seçili Kadro takımı
        object? Background,                                // Arka Plan'ın canlı durumu
        object? Kulak, object? Clock,
        object? Templates,
        object? Layers = null)                             // (bkz. SetLayers) katman sırası ve animasyonlar
    {
        public GraphicCommand? Scoreboard => ByKind("Scoreboard");
        public GraphicCommand? Lineup => ByKind("Lineup");
        public GraphicCommand? Bant => ByKind("Bant");

        /// <summary>
        /// If several entries share a kind, which one is returned is unspecified. With none, the
        /// result is null.
        /// </summary>
        private GraphicCommand? ByKind(string kind)
            => Persistent.Values.FirstOrDefault(c => c.Kind == kind);
    }
}

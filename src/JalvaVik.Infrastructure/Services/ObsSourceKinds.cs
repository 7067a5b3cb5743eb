namespace JalvaVik.Infrastructure.Services;

/// <summary>
/// OBS sahne kurulumunda kaynak türü: anahtar, etiket ve aday OBS türleri (sırayla denenir).
/// </summary>
public sealed record ObsSourceKindDef(string Key, string Label, string[] ObsKinds);

/// <summary>
/// Keys are lowercase, so Find matches input regardless of case and surrounding spaces.
/// </summary>
public static class ObsSourceKinds
{
    /// <summary>Kurulumda varsayılan kaynak türü.</summary>
    public const string DefaultForSetup = "dshow";

    /// <summary>
    /// Form sırası = listedeki sıra. İlk kayıt OBS'te mevcut bir kaynağı seçer, yenisini oluşturmaz.
    /// </summary>
    public static readonly ObsSourceKindDef[] All =
    [
        new("", "mevcut (OBS'ten seç)", []),
        new("dshow", "Kamera (video yakalama cihazı)", ["dshow_input", "av_capture_input", "v4l2_input"]),
        new("browser", "Tarayıcı (URL · VDO.Ninja)", ["browser_source"]),
        new("media", "Medya dosyası (video)", ["ffmpeg_source"]),
        new("image", "Görsel (resim dosyası)", ["image_source"]),
        new("monitor", "Ekran yakalama", ["monitor_capture", "display_capture", "xshm_input", "pipewire-screen-capture-source"]),
        new("window", "Pencere yakalama", ["window_capture", "xcomposite_input", "pipewire-window-capture-source"]),
        new("game", "Oyun yakalama", ["game_capture"]),
        new("color", "Renk (yer tutucu)", ["color_source_v3", "color_source_v2", "color_source"]),
    ];

    /// <summary>
    /// Skips the first entry, whose empty ObsKinds means pick an existing source rather than create
    /// one.
    /// </summary>
    public static IEnumerable<ObsSourceKindDef> Creatable => All.Where(k => k.ObsKinds.Length > 0);

    public static ObsSourceKindDef Find(string? key)
    {
        var k = (key ?? "").Trim().ToLowerInvariant();
        // Null, blank or unknown keys fall back to All[0], the pick-existing entry, so Creates
        // returns false for them.
        return All.FirstOrDefault(d => d.Key == k) ?? All[0];
    }

    public static bool Creates(string? key) => Find(key).ObsKinds.Length > 0;
}

namespace JalvaVik.Infrastructure.Services;

/// <summary>
/// Platform medya (görsel) depolama ayarları.
/// </summary>
public class StorageOptions
{
    /// <summary>Göreli yol: depo köküne göre çözümlenir.</summary>
    public string MediaDir { get; set; } = "media";
}

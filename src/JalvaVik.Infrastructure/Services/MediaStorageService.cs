using Microsoft.Extensions.Options;

namespace JalvaVik.Infrastructure.Services;

/// <summary>
/// Yüklenen görselleri medya klasörüne benzersiz adla yazar; dönen yol (<c>/media/&lt;ad&gt;</c>)
/// program tarafından sunulur, veritabanında saklanır ve doğrudan <c>&lt;img src&gt;</c> olur.
/// </summary>
public class MediaStorageService
{
    public const string UrlPrefix = "/media/";

    public MediaStorageService(IOptions<StorageOptions> opts, PathResolver paths)
    {
        MediaDir = paths.Resolve(opts.Value.MediaDir);
        Directory.CreateDirectory(MediaDir);
    }

    public string MediaDir { get; }

    public async Task<string> SaveAsync(Stream content, string fileName, CancellationToken ct = default)
    {
        var ext = Path.GetExtension(fileName).ToLowerInvariant();
        if (ext.Length is < 2 or > 6 || !ext[1..].All(char.IsLetterOrDigit)) ext = ".png";
        var name = $"{Guid.NewGuid():N}{ext}";
        await using (var f = File.Create(Path.Combine(MediaDir, name)))
            await content.CopyToAsync(f, ct);
        return UrlPrefix + name;
    }

    public void Delete(string? pathOrUrl)
    {
        try
        {
            if (FileOf(pathOrUrl) is { } f) File.Delete(f);
        }
        catch { }
    }

    public bool Exists(string? pathOrUrl) => FileOf(pathOrUrl) is { } f && File.Exists(f);

    /// <summary>A stored value, "/media/x.png" or "x.png", mapped to its file inside MediaDir; anything else gives null.</summary>
    private string? FileOf(string? pathOrUrl)
    {
        if (string.IsNullOrWhiteSpace(pathOrUrl)) return null;
        var name = pathOrUrl.StartsWith(UrlPrefix, StringComparison.OrdinalIgnoreCase) ? pathOrUrl[UrlPrefix.Length..] : pathOrUrl;
        return name.Length == 0 || name != Path.GetFileName(name) || name is "." or ".." ? null : Path.Combine(MediaDir, name);
    }
}

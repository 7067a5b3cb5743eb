namespace JalvaVik.Infrastructure.Services;

using Microsoft.Extensions.Hosting;

/// <summary>
/// Göreli yolları depo köküne göre çözer (.slnx içeren ilk ebeveyn);
/// mutlak yollar (env-var dahil) olduğu gibi döner.
/// </summary>
public class PathResolver
{
    public string RepoRoot { get; }

    /// <summary>Çalışma dizininden habersiz: depo kökü içerik kökünden yukarı doğru aranır;
    /// bulunamazsa içerik kökü kullanılır.</summary>
    public PathResolver(IHostEnvironment env)
    {
        // When no solution file exists in the content root or any parent, the content root itself
        // becomes the base for relative paths.
        RepoRoot = FindRepoRoot(env.ContentRootPath) ?? env.ContentRootPath;
    }

    public string Resolve(string maybeRelative)
    {
        // Environment variables are expanded before the rooted check, so a value like
        // "%DATA%\media" that expands to an absolute path is returned unchanged.
        var p = Environment.ExpandEnvironmentVariables(maybeRelative);
        return Path.IsPathRooted(p) ? p : Path.GetFullPath(Path.Combine(RepoRoot, p));
    }

    private static string? FindRepoRoot(string startDir)
    {
        // Walks upward until the filesystem root. The first directory holding either a .slnx or a
        // .sln file wins.
        for (var d = new DirectoryInfo(startDir); d != null; d = d.Parent)
            if (d.GetFiles("*.slnx").Length > 0 || d.GetFiles("*.sln").Length > 0)
                return d.FullName;
        return null;
    }
}

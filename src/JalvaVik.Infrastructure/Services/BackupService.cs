/*
 * Packs the program's state into one zip and restores it: an entry jalvavik.db plus the media/ and
 * templates/ folder trees. CreateAsync copies the live SQLite file into a temporary snapshot
 * through the online backup API, then streams that snapshot and both folders into an in-memory
 * archive. RestoreAsync checks every entry path and the database before it replaces anything. It
 * then copies the database over the live file and writes back the licence row it saved beforehand.
 * Last, it swaps the folder contents and refreshes the licence service. Both directions find the
 * live file through DbPath.
 */
using System.IO.Compression;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using JalvaVik.Infrastructure.Data;

namespace JalvaVik.Infrastructure.Services;

/// <summary>
/// Yedek: veritabanının tutarlı bir kopyası + medya ve template klasörleri tek zip'te.
/// Geri yüklemede arşiv önce denetlenir; lisans satırı yedekten alınmaz, bu makinenin satırı kalır.
/// </summary>
public class BackupService
{
    /// <summary>
    /// RestoreAsync rejects an archive without this entry, and leaves it out of the folder file
    /// list because it is restored separately.
    /// </summary>
    private const string DbEntry = "jalvavik.db";
    /// <summary>
    /// Both prefixes end in '/', so Split maps only entries inside the folders; a bare "media"
    /// entry has no folder and rejects the archive.
    /// </summary>
    private const string MediaPrefix = "media/";
    private const string TemplatesPrefix = "templates/";

    private readonly IDbContextFactory<JalvaVikDbContext> _dbf;
    private readonly MediaStorageService _media;
    private readonly TemplateService _templates;
    private readonly LicenseService _license;

    public BackupService(IDbContextFactory<JalvaVikDbContext> dbf, MediaStorageService media, TemplateService templates, LicenseService license)
    {
        _dbf = dbf;
        _media = media;
        _templates = templates;
        _license = license;
    }

    /// <summary>The SQLite file of the connection string, as a full path.</summary>
    public string DbPath()
    {
        using var db = _dbf.CreateDbContext();
        return Path.GetFullPath(new SqliteConnectionStringBuilder(db.Database.GetConnectionString()).DataSource);
    }

    public async Task<(byte[] Bytes, string FileName)> CreateAsync(CancellationToken ct = default)
    {
        // GetTempFileName creates an empty file, which the backup then fills; the finally deletes
        // it even when copying or zipping throws.
        var snapshot = Path.GetTempFileName();
        try
        {
            // Pooling=False lets the snapshot connection release the file when it is disposed, so
            // the finally can delete it.
            CopyDatabase($"Data Source={DbPath()}", $"Data Source={snapshot};Pooling=False");
            using var ms = new MemoryStream();
            // The archive writes its central directory when disposed, so this block must close
            // before ms.ToArray; leaveOpen keeps ms readable after that.
            using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, leaveOpen: true))
            {
                await using (var e = zip.CreateEntry(DbEntry).Open())
                await using (var f = File.OpenRead(snapshot))
                    await f.CopyToAsync(e, ct);
                AddFolder(zip, _media.MediaDir, MediaPrefix);
                AddFolder(zip, _templates.TemplatesDir, TemplatesPrefix);
            }
            // The name uses local time to the minute, so two backups in the same minute get the
            // same file name.
            return (ms.ToArray(), $"jalvavik-yedek-{DateTime.Now:yyyyMMdd-HHmm}.zip");
        }
        finally { File.Delete(snapshot); }
    }

    /// <summary>SQLite's online backup API copies a consistent state even while the program writes.</summary>
    private static void CopyDatabase(string from, string to)
    {
        // BackupDatabase replaces the whole content of the target database with the source, so the
        // argument order decides which file is overwritten.
        using var source = new SqliteConnection(from);
        using var target = new SqliteConnection(to);
        source.Open();
        target.Open();
        source.BackupDatabase(target);
    }

    private static void AddFolder(ZipArchive zip, string dir, string prefix)
    {
        // Subfolders are included; for example, sub\a.png under the media folder becomes the entry
        // media/sub/a.png, with forward slashes on every platform.
        foreach (var file in Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories))
            zip.CreateEntryFromFile(file, prefix + Path.GetRelativePath(dir, file).Replace('\\', '/'));
    }

    public async Task<(bool Ok, string Message)> RestoreAsync(Stream zipStream, CancellationToken ct = default)
    {
        ZipArchive zip;
        // A stream that is not a zip throws InvalidDataException here and becomes a plain failure
        // message.
        try { zip = new ZipArchive(zipStream, ZipArchiveMode.Read, leaveOpen: true); }
        catch (InvalidDataException) { return (false, "Dosya bir yedek zip'i değil."); }
        // Disposes the archive on every return path, including the early failures below.
        using var _ = zip;

        // Every check runs before anything is replaced.
        var dbEntry = zip.GetEntry(DbEntry);
        if (dbEntry is null) return (false, "Zip'te veritabanı (jalvavik.db) yok — bu bir yedek değil.");
        var files = new List<(ZipArchiveEntry Entry, string Dest)>();
        foreach (var e in zip.Entries)
        {
            // Directory entries end in '/' and carry no data; AddFolder never writes them, but
            // other zip tools do.
            if (e.FullName == DbEntry || e.FullName.EndsWith('/')) continue;
            var (root, rel) = Split(e.FullName);
            // One bad path rejects the whole archive. For example, "media/../x.db" resolves
            // outside the media folder, and "other/a.png" has no folder.
            if (root is null || !Inside(root, rel))
                return (false, $"Yedekte izin verilmeyen yol: {e.FullName}");
            // Destinations are only collected here; nothing is written until the database check
            // below passes.
            files.Add((e, Path.Combine(root, rel)));
        }

        var restored = Path.GetTempFileName();
        try
        {
            await using (var f = File.Create(restored))
            await using (var s = dbEntry.Open())
                await s.CopyToAsync(f, ct);
            // The database is checked in its temporary copy, so a broken file fails here while the
            // live database is still untouched.
            if (!IsOurDatabase(restored)) return (false, "Yedekteki veritabanı okunamadı.");

            // This machine's licence row stays: it is read now and written back after the copy.
            Domain.LicenseState? lisans;
            // AsNoTracking gives a detached entity, which the later context can add again after
            // the row has been overwritten.
            await using (var db = await _dbf.CreateDbContextAsync(ct))
                lisans = await db.LicenseStates.AsNoTracking().FirstOrDefaultAsync(ct);

            // The opposite direction from CreateAsync: the restored copy becomes the source and
            // the live file the target.
            CopyDatabase($"Data Source={restored};Pooling=False", $"Data Source={DbPath()}");
            await using (var db = await _dbf.CreateDbContextAsync(ct))
            {
                // Removes whatever licence rows came from the backup. When this machine had no
                // row, the table stays empty.
                db.LicenseStates.RemoveRange(db.LicenseStates);
                if (lisans is not null) db.LicenseStates.Add(lisans);
                await db.SaveChangesAsync(ct);
            }

            // Both folders are emptied first, so files that are not in the backup do not remain
            // beside the restored ones.
            Empty(_media.MediaDir);
            Empty(_templates.TemplatesDir);
            foreach (var (e, dest) in files)
            {
                // Nested entries such as media/sub/a.png need their subfolder created before
                // extraction.
                Directory.CreateDirectory(Path.GetDirectoryName(dest)!);
                e.ExtractToFile(dest, overwrite: true);
            }
            // Runs last, once the licence row has been written back into the restored database.
            await _license.RefreshAsync(ct);
            return (true, "Yedek geri yüklendi.");
        }
        finally { File.Delete(restored); }
    }

    /// <summary>An entry under media/ or templates/ mapped to its folder and relative path; others give a null folder.</summary>
    private (string? Root, string Rel) Split(string name) =>
        name.StartsWith(MediaPrefix, StringComparison.Ordinal) ? (_media.MediaDir, name[MediaPrefix.Length..])
        : name.StartsWith(TemplatesPrefix, StringComparison.Ordinal) ? (_templates.TemplatesDir, name[TemplatesPrefix.Length..])
        : (null, name);

    /// <summary>True when the relative path stays inside the folder (no "..", no rooted path).</summary>
    private static bool Inside(string root, string rel)
    {
        // With root /data/media, "a/b.png" gives /data/media/a/b.png and passes. "../x" gives
        // /data/x and fails. The trailing separator stops a sibling such as /data/media2 from
        // matching.
        var full = Path.GetFullPath(Path.Combine(root, rel));
        return rel.Length > 0 && !Path.IsPathRooted(rel) && full.StartsWith(Path.GetFullPath(root) + Path.DirectorySeparatorChar, StringComparison.Ordinal);
    }

    /// <summary>
    /// Returns true only when the file opens as SQLite and has exactly one table named Teams;
    /// SQLite errors at open or at query give false.
    /// </summary>
    private static bool IsOurDatabase(string file)
    {
        try
        {
            // ReadOnly keeps the check from changing the file, and Pooling=False lets the finally
            // in RestoreAsync delete it.
            using var c = new SqliteConnection($"Data Source={file};Mode=ReadOnly;Pooling=False");
            c.Open();
            using var cmd = c.CreateCommand();
            cmd.CommandText = "SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = $name";
            cmd.Parameters.AddWithValue("$name", "Teams");
            return Convert.ToInt32(cmd.ExecuteScalar()) == 1;
        }
        catch (SqliteException) { return false; }
    }

    /// <summary>
    /// Deletes the top-level files, then each subfolder recursively, and keeps the folder itself
    /// for the extraction that follows.
    /// </summary>
    private static void Empty(string dir)
    {
        foreach (var f in Directory.EnumerateFiles(dir)) File.Delete(f);
        foreach (var d in Directory.EnumerateDirectories(dir)) Directory.Delete(d, true);
    }
}

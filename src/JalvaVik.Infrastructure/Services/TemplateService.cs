/*
 * Manages per-kind folders of HTML/CSS graphic templates in a templates directory placed beside
 * the media directory. Each kind maps to one folder through Safe, and a folder counts as installed
 * only while it holds template.html; Exists, Load and ActivePreset all read from there. Content
 * arrives three ways: InstallPreset writes catalog presets and tags each folder with preset.txt,
 * RefreshInstalledPresets later rewrites only tagged folders whose files differ from the catalog,
 * and InstallAsync checks an uploaded zip in a scratch folder before swapping it in.
 * BuildExampleZip packs a starter template and readme from the string constants at the end,
 * falling back to the catalog's "haber" preset.
 */
using System.IO.Compression;
using System.Text;

namespace JalvaVik.Infrastructure.Services;

/// <summary>
/// Grafik TEMPLATE zip'lerini yönetir — tasarımcı, ffmpeg mantığı yapmadan
/// HTML/CSS yükler; uygulama maç verisini içeri basar.
///
/// Yerleşim: medya klasörünün yanında templates/&lt;kind&gt;/{template.html, template.css, ...}
/// Zip kökünde olmalı (alt klasörlerdeki dosyalar köke düzleştirilir).
/// </summary>
public class TemplateService
{
    /// <summary>
    /// Absolute root for every kind folder and for InstallAsync's scratch folders; it is set once
    /// in the constructor and never changes.
    /// </summary>
    public string TemplatesDir { get; }

    /// <summary>Template desteği olan grafik türleri.</summary>
    public static readonly string[] SupportedKinds = { "Isimlik", "Bant", "Scoreboard", "Card", "Substitution", "Info", "Gol", "SporOlay", "Lineup", "KadroCift", "Anket" };

    /// <summary>
    /// Upload whitelist checked against each entry's extension, ignoring case, so "LOGO.PNG"
    /// passes; an entry with no extension yields "" and is rejected.
    /// </summary>
    private static readonly HashSet<string> AllowedExt = new(StringComparer.OrdinalIgnoreCase)
    { ".html", ".css", ".png", ".jpg", ".jpeg", ".gif", ".svg", ".webp", ".woff", ".woff2", ".txt" };

    /// <summary>
    /// 5 MiB, that is 5,242,880 bytes, summed over the uncompressed sizes of all file entries in
    /// one upload.
    /// </summary>
    private const long MaxTotalBytes = 5L * 1024 * 1024;
    /// <summary>
    /// Counts every archive entry, folder entries included, so 50 entries pass and 51 are rejected
    /// before anything is extracted.
    /// </summary>
    private const int MaxEntries = 50;

    public TemplateService(MediaStorageService media)
    {
        // Trailing separators are removed first because GetDirectoryName on "/data/app/media/"
        // returns the media folder itself; after trimming it returns "/data/app", giving
        // "/data/app/templates".
        var appData = media.MediaDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        // When the media directory is a root and has no parent, GetDirectoryName returns null and
        // the templates folder is created inside the media directory instead.
        TemplatesDir = Path.Combine(Path.GetDirectoryName(appData) ?? appData, "templates");
        // CreateDirectory does nothing if the folder already exists, so constructing the service
        // again keeps installed templates.
        Directory.CreateDirectory(TemplatesDir);
    }

    /// <summary>
    /// Keeps only letters and digits, then lowercases, so "Scoreboard" becomes "scoreboard" and
    /// separators or dots such as "../x" shrink to "x"; because '.' and '-' are dropped, a kind
    /// folder can never be named like a ".tmp-" scratch folder.
    /// </summary>
    private static string Safe(string kind) =>
        new string(kind.Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant();

    /// <summary>
    /// Every read, write and delete for a kind goes through this mapping, so two kind strings that
    /// reduce to the same Safe value share one folder.
    /// </summary>
    private string DirFor(string kind) => Path.Combine(TemplatesDir, Safe(kind));

    /// <summary>Türün template dosyası var mı?</summary>
    public bool Exists(string kind)
    {
        // Only template.html decides presence; a folder with just CSS or images counts as not
        // installed.
        return File.Exists(Path.Combine(DirFor(kind), "template.html"));
    }

    /// <summary>HTML + CSS metnini döndür (preview için).</summary>
    public (string Html, string Css)? Load(string kind)
    {
        // Any read failure, such as a folder deleted between the check and the read, is turned
        // into null instead of an exception.
        try
        {
            var dir = DirFor(kind);
            var html = Path.Combine(dir, "template.html");
            // Missing HTML means no template at all, and callers get null rather than an empty
            // pair.
            if (!File.Exists(html)) return null;
            var css = Path.Combine(dir, "template.css");
            // CSS is optional: when template.css is absent the second value is an empty string,
            // never null.
            return (File.ReadAllText(html), File.Exists(css) ? File.ReadAllText(css) : "");
        }
        catch { return null; }
    }

    /// <summary>Template'i kaldır (türe özel temizle).</summary>
    public void Remove(string kind)
    {
        var dir = DirFor(kind);
        // Deletes recursively, including images and fonts from an upload; an absent folder is a
        // no-op.
        if (Directory.Exists(dir)) Directory.Delete(dir, true);
    }

    /// <summary>Hepsini kaldır.</summary>
    public void RemoveAll()
    {
        // Walks only SupportedKinds, so folders in TemplatesDir that are not named after a
        // supported kind, such as leftover scratch folders, remain.
        foreach (var k in SupportedKinds) Remove(k);
    }

    // ---- Hazır tasarım uygulama ----

    /// <summary>Türe yüklü şu an hangi hazır tasarım kullanılıyor (el yüklemeleri işaretlemesiz → null).</summary>
    public string? ActivePreset(string kind)
    {
        try
        {
            // A preset tag counts only while template.html is present, so a folder holding
            // preset.txt alone reports no preset.
            if (!Exists(kind)) return null;
            var f = Path.Combine(DirFor(kind), "preset.txt");
            // Folders filled by InstallAsync get no preset.txt from this class, so they return
            // null here and RefreshInstalledPresets leaves them alone.
            if (!File.Exists(f)) return null;
            var id = File.ReadAllText(f).Trim();
            // The stored id is trimmed of surrounding whitespace and accepted only if the catalog
            // still knows it; an id the catalog no longer has reads as null.
            return TemplatePresetCatalog.Has(id) ? id : null;
        }
        catch { return null; }
    }

    /// <summary>
    /// Hazır tasarımı kurar: her desteklenen türe o tasarımın versiyonunu yazar;
    /// tasarımın içermediği türlerin eski dosyaları kaldırılır.
    /// </summary>
    public (bool Ok, string Message) InstallPreset(string presetId)
    {
        // An unknown id returns before any folder is touched, so existing templates stay as they
        // were.
        if (!TemplatePresetCatalog.Has(presetId)) return (false, "Bilinmeyen hazır tasarım.");
        try
        {
            foreach (var kind in SupportedKinds)
            {
                var f = TemplatePresetCatalog.Get(presetId, kind);
                // A kind the preset does not cover loses its old folder, whether that folder came
                // from another preset or from an upload, so no graphic mixes two designs.
                if (f is null) { Remove(kind); continue; }                    // tasarım bu türü vermiyor
                var dir = DirFor(kind);
                // The old folder is wiped rather than overwritten, so extra files from an earlier
                // upload do not survive next to the preset.
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
                Directory.CreateDirectory(dir);
                File.WriteAllText(Path.Combine(dir, "template.html"), f.Value.Html);
                File.WriteAllText(Path.Combine(dir, "template.css"), f.Value.Css);
                // The tag is written last; ActivePreset and RefreshInstalledPresets rely on it to
                // treat the folder as catalog-owned.
                File.WriteAllText(Path.Combine(dir, "preset.txt"), presetId);     // hangi tasarım
            }
            // The count in the message comes from the catalog's KindsOf, not from the loop; if an
            // exception stops the loop partway, kinds handled before it keep their new files and
            // the method reports failure.
            var n = TemplatePresetCatalog.KindsOf(presetId).Count();
            return (true, $"Hazır tasarım uygulandı — {n} grafik artık bu tasarımla çiziyor.");
        }
        catch (Exception ex) { return (false, "Tasarım kurulamadı: " + ex.Message); }
    }

    /// <summary>
    /// Kurulu hazır tasarımların dosyalarını EN GÜNCEL sürümüyle eşitler (template güncellendiyse
    /// dosyalar da yenilenir — kullanıcı aynı tasarımı tekrar seçmek zorunda kalmaz). Sessiz/toleranslı.
    /// </summary>
    public void RefreshInstalledPresets()
    {
        foreach (var kind in SupportedKinds)
        {
            // Each kind has its own try block, so a failure on one kind does not keep the
            // remaining kinds from being refreshed.
            try
            {
                var id = ActivePreset(kind);
                if (id is null) continue;
                var f = TemplatePresetCatalog.Get(id, kind);
                // If the catalog no longer offers this kind for the stored id, the installed files
                // are left untouched instead of being removed.
                if (f is null) continue;
                var dir = DirFor(kind);
                var h = Path.Combine(dir, "template.html");
                var c = Path.Combine(dir, "template.css");
                // Files are written only when missing or different from the catalog text, so an
                // unchanged preset causes no disk writes; preset.txt and any other files in the
                // folder are not touched.
                if (!File.Exists(h) || File.ReadAllText(h) != f.Value.Html) File.WriteAllText(h, f.Value.Html);
                if (!File.Exists(c) || File.ReadAllText(c) != f.Value.Css) File.WriteAllText(c, f.Value.Css);
            }
            catch { /* toleranslı */ }
        }
    }

    /// <summary>Zip'i doğrula + çıkar. Üst dizin(ler) soyulur (zip-slip korumalı).</summary>
    public async Task<(bool Ok, string Message)> InstallAsync(string kind, Stream zipStream, CancellationToken ct = default)
    {
        // The comparison is exact and case-sensitive, so "scoreboard" is refused even though Safe
        // would map it to the same folder as "Scoreboard".
        if (!SupportedKinds.Contains(kind)) return (false, "Bu grafik için template desteği henüz yok.");

        // The scratch folder sits inside TemplatesDir and is named with 32 hex digits, so it is on
        // the same volume as the target, which Directory.Move requires.
        var tmp = Path.Combine(TemplatesDir, $".tmp-{Guid.NewGuid():N}");
        try
        {
            Directory.CreateDirectory(tmp);
            // The full path is taken once so that the zip-slip check compares normalized paths on
            // both sides.
            var tmpFull = Path.GetFullPath(tmp);

            // leaveOpen keeps the caller's stream open after the archive is disposed; the caller
            // still owns it.
            using (var archive = new ZipArchive(zipStream, ZipArchiveMode.Read, leaveOpen: true))
            {
                if (archive.Entries.Count > MaxEntries) return (false, $"Zip'te çok fazla dosya var (en çok {MaxEntries}).");
                long total = 0;
                bool hasHtml = false;
                foreach (var e in archive.Entries)
                {
                    // ZipArchiveEntry.Name is only the file-name part of the entry path, so folder
                    // entries have an empty Name and files in subfolders land flat in the scratch
                    // root; two entries with the same file name in different folders are both
                    // written to one path and the later one wins.
                    if (string.IsNullOrEmpty(e.Name)) continue;           // klasör girdisi
                    var ext = Path.GetExtension(e.Name);
                    if (!AllowedExt.Contains(ext))
                        return (false, $"İzin verilmeyen dosya türü: {e.Name} (yalnız html/css/görsel/font/txt).");
                    // Length is the uncompressed size stored in the archive, summed before
                    // extraction; for example three 2 MB files reach about 6 MB at the third and
                    // are refused.
                    total += e.Length;
                    // Files extracted before the limit was crossed stay only in the scratch
                    // folder, which the finally block deletes.
                    if (total > MaxTotalBytes) return (false, "Zip çok büyük (en çok 5 MB).");

                    // zip-slip: hedef yol tmp içinde kalmalı
                    var dest = Path.GetFullPath(Path.Combine(tmpFull, e.Name));
                    // The destination must lie strictly below the scratch folder; requiring the
                    // separator after the prefix also rejects a sibling such as ".tmp-abcX" and
                    // the scratch folder itself.
                    if (!dest.StartsWith(tmpFull + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                        return (false, $"Geçersiz dosya yolu (zip-slip).");
                    // The name is matched ignoring case; the uploaded file keeps its original
                    // spelling on disk.
                    if (e.Name.Equals("template.html", StringComparison.OrdinalIgnoreCase)) hasHtml = true;
                    // Both streams are declared inside the loop body, so they are disposed at the
                    // end of each iteration, before the next entry is opened.
                    using var es = e.Open();
                    using var fs = File.Create(dest);
                    // The token is passed to the copy; cancellation throws here and is turned into
                    // a failure result by the catch below.
                    await es.CopyToAsync(fs, ct);
                }
                // This check runs after every entry has been extracted, so an archive without
                // template.html still passes all the other checks first and is then discarded with
                // the scratch folder.
                if (!hasHtml) return (false, "Zip'te template.html yok — önce örneği indirip onun üzerinde çalış.");
            }

            // Atomik yer değiştir
            var dir = DirFor(kind);
            // The old folder must be removed first because Directory.Move throws when the
            // destination already exists.
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            // After the move the scratch path no longer exists, so the finally block finds nothing
            // to delete on success.
            Directory.Move(tmp, dir);
            return (true, "Template yüklendi — çıkış artık senin tasarımınla çiziyor.");
        }
        catch (Exception ex)
        {
            // Any error, including a corrupt archive, an I/O failure or cancellation, becomes a
            // failure message, and the existing template is only affected if the error happened
            // after it was deleted.
            return (false, "Zip açılamadı: " + ex.Message);
        }
        finally
        {
            // Cleanup runs on every exit path, including the early returns inside the archive
            // block; a failed delete is ignored so it cannot hide the result being returned.
            if (Directory.Exists(tmp)) { try { Directory.Delete(tmp, true); } catch { } }
        }
    }

    /// <summary>Başlangıç template'lerini zip'le indir (çalışan örnek + BENIOKU).</summary>
    public (byte[] Bytes, string FileName)? BuildExampleZip(string kind)
    {
        // Matches the kind string exactly; kinds without a branch get three nulls and go on to the
        // catalog fallback.
        var (html, css, readme) = kind switch
        {
            "Isimlik" => (IsimlikHtml, IsimlikCss, IsimlikReadme),
            "Bant" => (BantHtml, BantCss, BantReadme),
            "Scoreboard" => (ScoreboardHtml, ScoreboardCss, ScoreboardReadme),
            "Card" => (CardHtml, CardCss, CardReadme),
            "Substitution" => (SubHtml, SubCss, SubReadme),
            "Info" => (InfoHtml, InfoCss, InfoReadme),
            "Gol" => (GolHtml, GolCss, GolReadme),
            _ => (null, null, null),
        };
        // Elle yazılmış örneği olmayan türler (SporOlay/Lineup/KadroCift/Anket) Haber
        // tasarımından alınan çalışan örnek zip'i sunar (kind kendi klasörüne
        // kurulur). Genel yönerge eklenir.
        if (html is null && TemplatePresetCatalog.Get("haber", kind) is { } s)
        {
            (html, css, readme) = (s.Html, s.Css, GenelReadme(kind));
        }
        // Null here means the kind has no hand-written sample and the "haber" preset has no
        // version for it either.
        if (html is null) return null;
        using var ms = new MemoryStream();
        // The archive writes its central directory only when disposed, so it is closed in this
        // inner block before ToArray; leaveOpen keeps the MemoryStream readable afterwards.
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, leaveOpen: true))
        {
            WriteEntry(zip, "template.html", html);
            // css and readme are non-null whenever html is, because every switch branch and the
            // fallback set all three together.
            WriteEntry(zip, "template.css", css!);
            WriteEntry(zip, "BENIOKU.txt", readme!);
        }
        // Example: "Scoreboard" gives "jalvavik-scoreboard-ornek.zip".
        return (ms.ToArray(), $"jalvavik-{Safe(kind)}-ornek.zip");
    }

    /// <summary>Çekirdek hazır grafikler için genel template yönergesi (özel README'si olmayanlar).</summary>
    private static string GenelReadme(string kind) => $"""
        JALVAVIK — {kind.ToUpperInvariant()} TEMPLATE'İ
        =====================================================
        1) template.html ve template.css'i istediğin gibi düzenle (Not Defteri yeter).
        2) Veri bağlama: data-pg="alan" → metin · <img data-pg-src="alan"> → görsel.
           Nokta yolu desteklenir: data-pg="home.name"
        3) LİSTE (kadro satırları, anket seçenekleri): kapsayıcıya data-pg-list="players" ver ve içine
           TEK bir örnek satır koy — uygulama o satırı her öğe için çoğaltıp alanlarını doldurur.
           Anket yüzde çubuğu: <span data-pg-width="percent"></span> (genişlik yüzde olarak ayarlanır).
        4) data-pg-class="alan" → değer CSS sınıfı olur (virgülle birden çok: data-pg-class="style,layout");
           data-pg-vars="color" → var(--pg-color).
        5) Giriş animasyonu: CSS'te ".pg-tpl.in .senin-kokun" seçicisini kullan.
        6) Görsel/font eklersen zip'e koy; yol: /templates/{Safe(kind)}/dosyaadi.png
        7) Dosyalar zip'in KÖKÜNDE olsun; template.html ZORUNLU. JS çalıştırılmaz (≤5 MB).
        """;

    private static void WriteEntry(ZipArchive zip, string name, string content)
    {
        // Disposing the writer closes the entry stream, which must happen before the next
        // CreateEntry because a zip in Create mode allows one open entry at a time; Encoding.UTF8
        // also writes a byte-order mark at the start of each file.
        using var w = new StreamWriter(zip.CreateEntry(name).Open(), Encoding.UTF8);
        w.Write(content);
    }

    /// <summary>Grafik tipi Card — sarı/kırmızı kart template'i.
    /// Alanlar: player/team/minute/label; data-pg-class="type" → yellow/red SINIFI,
    /// data-pg-vars="color" → --pg-color.</summary>
    internal const string CardHtml = """
        <!-- JalvaVik KART kuşağı (sarı/kırmızı kart).
             Alanlar: player (oyuncu), team (takım), minute (dakika), label ("SARI KART"/"KIRMIZI KART"),
                      number (forma no · Maç Masası'ndan gelir), type ("yellow"/"red"), color (takım rengi)
             data-pg-class="type" → kutuya yellow/red sınıfı gelir · data-pg-vars="color" → --pg-color
             Ayrıntı: BENIOKU.txt -->
        <div class="benim-kart" data-pg-class="type" data-pg-vars="color">
            <div class="kart-ikon"></div>
            <div class="kart-govde">
                <div class="kart-ad"><span class="no" data-pg="number"></span><span data-pg="player"></span></div>
                <div class="kart-alt"><span data-pg="label"></span> · <span data-pg="team"></span> <span data-pg="minute"></span></div>
            </div>
        </div>
        """;

    /// <summary>
    /// The box starts shifted off-screen and transparent; the ".pg-tpl.in" rule brings it in, and
    /// ".red" swaps the card colour when data-pg-class="type" adds that class.
    /// </summary>
    internal const string CardCss = """
        /* Kapsayıcı (.pg-tpl) 1920x1080'i kaplar; kutuyu istediğin yere koy.
           Yayına verilince kapsayıcıya "in" sınıfı gelir → giriş animasyonu .pg-tpl.in ile. */
        .benim-kart {
            position: absolute; left: 60px; bottom: 150px;
            display: flex; align-items: stretch; border-radius: 10px; overflow: hidden;
            box-shadow: 0 10px 34px rgba(0, 0, 0, .5);
            transform: translateX(-120%); opacity: 0;
            transition: transform .45s cubic-bezier(.22, 1, .36, 1), opacity .35s ease;
            font-family: 'Inter', system-ui, sans-serif;
        }
        .pg-tpl.in .benim-kart { transform: translateX(0); opacity: 1; }
        .benim-kart .kart-ikon { width: 74px; background: var(--pg-color, #0b1f3a); display: flex; align-items: center; justify-content: center; }
        .benim-kart .kart-ikon::after { content: ""; width: 30px; height: 42px; border-radius: 4px; background: #f5c518; box-shadow: 0 2px 6px rgba(0, 0, 0, .45); }
        .benim-kart.red .kart-ikon::after { background: #dc2626; }   /* data-pg-class="type" → .red */
        .benim-kart .kart-govde { padding: 12px 26px; background: #0e1726; color: #fff; }
        .benim-kart .kart-ad { font-size: 30px; font-weight: 900; letter-spacing: .3px; display: flex; align-items: baseline; gap: 10px; }
        .benim-kart .kart-ad .no { font-family: ui-monospace, Consolas, monospace; font-size: 22px; color: #9fb3cc; }
        .benim-kart .kart-ad .no:empty { display: none; }
        .benim-kart .kart-alt { font-size: 17px; font-weight: 700; color: #9fb3cc; margin-top: 3px; text-transform: uppercase; }
        """;

    /// <summary>
    /// Shipped as BENIOKU.txt in the Card example zip; the file types and the 5 MB limit listed
    /// here repeat AllowedExt and MaxTotalBytes as plain text and do not follow changes to them.
    /// </summary>
    internal const string CardReadme = """
        JALVAVIK — KART KUŞAĞI TEMPLATE'İ
        ========================================
        1) template.html ve template.css'i istediğin gibi düzenle (Not Defteri yeter).
        2) Veri bağlama (data-pg="alan" → metin):
             player → oyuncu adı          team   → takım adı
             minute → dakika ("67'")      label  → "SARI KART" / "KIRMIZI KART" (uygulama doldurur)
             number → forma numarası (Maç Masası'ndan tek tıkla verirsen dolu gelir; elle girişte boş olabilir)
        3) Karta göre renk: kutuya data-pg-class="type" ver → değere göre "yellow" ya da "red" SINIFI eklenir:
             .benim-kart.red .kart-ikon::after { background: #dc2626; }
        4) Takım rengi: kök öğeye data-pg-vars="color" ver → CSS'te var(--pg-color) ile kullan.
        5) Bu grafik SÜRELİDİR: panelde seçilen süre (varsayılan 6 sn) sonunda kendiliğinden kalkar.
        6) Görsel/font eklersen zip'e koy; yol: /templates/card/dosyaadi.png
        7) Dosyalar zip'in KÖKÜNDE olsun; template.html ZORUNLU. JS çalıştırılmaz.
           İzinli dosyalar: html/css/png/jpg/jpeg/gif/svg/webp/woff/woff2/txt (toplam ≤5 MB).
        """;

    /// <summary>
    /// Unlike the Isimlik, Bant and Scoreboard constants, the Card, Sub, Info and Gol constants are
    /// internal, so code elsewhere in this assembly can read them as well.
    /// </summary>
    internal const string SubHtml = """
        <!-- JalvaVik OYUNCU DEĞİŞİKLİĞİ kuşağı.
             Alanlar: playerIn (giren), playerOut (çıkan), numberIn / numberOut (forma no),
                      team, minute, label ("OYUNCU DEĞİŞİKLİĞİ"), color (takım rengi)
             Ayrıntı: BENIOKU.txt -->
        <div class="benim-degisiklik" data-pg-vars="color">
            <div class="dgs-baslik" data-pg="label"></div>
            <div class="dgs-govde">
                <span class="cikan"><span class="ok">&#9660;</span> <span class="no" data-pg="numberOut"></span> <span data-pg="playerOut"></span></span>
                <span class="ara">yerine</span>
                <span class="giren"><span class="ok">&#9650;</span> <span class="no" data-pg="numberIn"></span> <span data-pg="playerIn"></span></span>
            </div>
        </div>
        """;

    /// <summary>
    /// ".no:empty" hides empty shirt numbers, and the header bar takes its colour from --pg-color,
    /// falling back to navy when no colour variable is set.
    /// </summary>
    internal const string SubCss = """
        .benim-degisiklik {
            position: absolute; left: 60px; right: 60px; bottom: 150px;
            border-radius: 12px; overflow: hidden;
            box-shadow: 0 10px 34px rgba(0, 0, 0, .5);
            transform: translateY(40px); opacity: 0;
            transition: transform .5s cubic-bezier(.22, 1, .36, 1), opacity .4s ease;
            font-family: 'Inter', system-ui, sans-serif;
        }
        .pg-tpl.in .benim-degisiklik { transform: translateY(0); opacity: 1; }
        .benim-degisiklik .dgs-baslik {
            padding: 6px 20px; background: var(--pg-color, #0b1f3a); color: #fff;
            font-size: 15px; font-weight: 900; letter-spacing: 2px; text-transform: uppercase;
        }
        .benim-degisiklik .dgs-govde {
            display: flex; align-items: center; justify-content: space-between; gap: 16px;
            padding: 13px 22px; background: #0e1726; color: #fff; font-size: 25px; font-weight: 800;
        }
        .benim-degisiklik .no { font-family: ui-monospace, Consolas, monospace; color: #9fb3cc; }
        .benim-degisiklik .no:empty { display: none; }
        .benim-degisiklik .cikan .ok { color: #f87171; }
        .benim-degisiklik .giren .ok { color: #34d399; }
        .benim-degisiklik .ara { font-size: 18px; font-weight: 600; color: #9fb3cc; }
        """;

    /// <summary>
    /// The readme's field names must match the data-pg attributes in SubHtml, since the example zip
    /// ships both together.
    /// </summary>
    internal const string SubReadme = """
        JALVAVIK — OYUNCU DEĞİŞİKLİĞİ TEMPLATE'İ
        ===============================================
        1) template.html ve template.css'i istediğin gibi düzenle.
        2) Veri bağlama (data-pg="alan"):
             playerOut / numberOut → çıkan oyuncu ve forma no
             playerIn  / numberIn  → giren oyuncu ve forma no
             team → takım · minute → dakika · label → "OYUNCU DEĞİŞİKLİĞİ" (uygulama doldurur)
           Numaralar Maç Masası'ndan tek tıkla verildiğinde dolu gelir; elle girişte boş kalabilir
           (boşları gizlemek için CSS: .no:empty { display: none; }).
        3) Takım rengi: kök öğeye data-pg-vars="color" → CSS'te var(--pg-color).
        4) Bu grafik SÜRELİDİR (varsayılan 6 sn). Giriş animasyonu: .pg-tpl.in .benim-degisiklik { ... }
        5) Görsel/font: zip'e koy, yol /templates/substitution/dosyaadi.png
        6) Dosyalar zip'in kökünde; template.html ZORUNLU. JS çalıştırılmaz (≤5 MB).
        """;

    /// <summary>
    /// The subtitle element stays in the markup even when unused; InfoCss hides it with :empty
    /// instead.
    /// </summary>
    internal const string InfoHtml = """
        <!-- JalvaVik DUYURU kuşağı (GOL!, MOLA, SON DAKİKA… serbest metin).
             Alanlar: title (ana metin), subtitle (alt satır, opsiyonel), color (vurgu rengi)
             Ayrıntı: BENIOKU.txt -->
        <div class="benim-duyuru" data-pg-vars="color">
            <div class="duyuru-ic">
                <div class="duyuru-baslik" data-pg="title"></div>
                <div class="duyuru-alt" data-pg="subtitle"></div>
            </div>
        </div>
        """;

    /// <summary>
    /// The accent is a left border drawn in var(--pg-color) with a blue fallback, so the box still
    /// renders when no colour is passed.
    /// </summary>
    internal const string InfoCss = """
        .benim-duyuru {
            position: absolute; left: 60px; bottom: 150px;
            border-radius: 12px; overflow: hidden;
            box-shadow: 0 10px 34px rgba(0, 0, 0, .5);
            transform: translateX(-120%); opacity: 0;
            transition: transform .45s cubic-bezier(.22, 1, .36, 1), opacity .35s ease;
            font-family: 'Inter', system-ui, sans-serif;
        }
        .pg-tpl.in .benim-duyuru { transform: translateX(0); opacity: 1; }
        .benim-duyuru .duyuru-ic { padding: 14px 30px; background: #0e1726; border-left: 10px solid var(--pg-color, #2563eb); color: #fff; }
        .benim-duyuru .duyuru-baslik { font-size: 34px; font-weight: 900; letter-spacing: 1px; text-transform: uppercase; }
        .benim-duyuru .duyuru-alt { font-size: 18px; font-weight: 700; color: #9fb3cc; margin-top: 3px; }
        .benim-duyuru .duyuru-alt:empty { display: none; }
        """;

    /// <summary>
    /// The upload path given here, /templates/info/, is the Safe form of the kind name "Info".
    /// </summary>
    internal const string InfoReadme = """
        JALVAVIK — DUYURU KUŞAĞI TEMPLATE'İ
        ==========================================
        1) template.html ve template.css'i istediğin gibi düzenle.
        2) Veri bağlama (data-pg="alan"):
             title    → ana metin ("GOL!", "MOLA", "PENALTI"…)
             subtitle → alt satır (opsiyonel; boşsa gizle: .duyuru-alt:empty { display: none; })
        3) Vurgu rengi: kök öğeye data-pg-vars="color" → CSS'te var(--pg-color).
        4) Bu grafik SÜRELİDİR (panelde seçtiğin süre, varsayılan 6 sn).
        5) Görsel/font: zip'e koy, yol /templates/info/dosyaadi.png
        6) Dosyalar zip'in kökünde; template.html ZORUNLU. JS çalıştırılmaz (≤5 MB).
        """;

    /// <summary>
    /// The label element holds "GOL!" as literal text, so the sample still reads correctly in a
    /// preview before any data is bound.
    /// </summary>
    internal const string GolHtml = """
        <!-- JalvaVik GOL kuşağı (Maç Masası'nda oyuncunun ⚽ düğmesiyle gider).
             Alanlar: label ("GOL!"), scorer (golü atan), number (forma no), team (takım),
                      minute (dakika), score (yeni skor "2–1"), color (takım rengi)
             Ayrıntı: BENIOKU.txt -->
        <div class="benim-gol" data-pg-vars="color">
            <div class="gol-yazi" data-pg="label">GOL!</div>
            <div class="gol-govde">
                <div class="gol-ad"><span class="no" data-pg="number"></span><span data-pg="scorer"></span></div>
                <div class="gol-alt"><span data-pg="team"></span> <span class="dk" data-pg="minute"></span> <span class="skor" data-pg="score"></span></div>
            </div>
        </div>
        """;

    /// <summary>
    /// The "GOL!" panel uses --pg-color with a red fallback, while the body stays dark; an empty
    /// number span is hidden by :empty.
    /// </summary>
    internal const string GolCss = """
        .benim-gol {
            position: absolute; left: 60px; bottom: 150px;
            display: flex; align-items: stretch; border-radius: 12px; overflow: hidden;
            box-shadow: 0 12px 38px rgba(0, 0, 0, .55);
            transform: translateX(-120%); opacity: 0;
            transition: transform .45s cubic-bezier(.22, 1, .36, 1), opacity .35s ease;
            font-family: 'Inter', system-ui, sans-serif;
        }
        .pg-tpl.in .benim-gol { transform: translateX(0); opacity: 1; }
        .benim-gol .gol-yazi {
            display: flex; align-items: center; padding: 0 30px;
            background: var(--pg-color, #e11d1d); color: #fff;
            font-size: 48px; font-weight: 900; letter-spacing: 4px;
        }
        .benim-gol .gol-govde { padding: 14px 30px; background: #0e1726; color: #fff; }
        .benim-gol .gol-ad { font-size: 34px; font-weight: 900; display: flex; align-items: baseline; gap: 10px; }
        .benim-gol .gol-ad .no { font-family: ui-monospace, Consolas, monospace; font-size: 24px; color: #9fb3cc; }
        .benim-gol .gol-ad .no:empty { display: none; }
        .benim-gol .gol-alt { font-size: 19px; font-weight: 700; color: #9fb3cc; margin-top: 3px; text-transform: uppercase; }
        .benim-gol .gol-alt .skor { color: #fff; margin-left: 8px; }
        """;

    /// <summary>
    /// This readme quotes the score example "2–1" with an en dash, the same character used as the
    /// separator in ScoreboardHtml.
    /// </summary>
    internal const string GolReadme = """
        JALVAVIK — GOL KUŞAĞI TEMPLATE'İ
        =======================================
        1) template.html ve template.css'i istediğin gibi düzenle.
        2) Veri bağlama (data-pg="alan"):
             label  → "GOL!"              scorer → golü atan oyuncu
             number → forma numarası      team   → takım adı
             minute → dakika ("67'")      score  → gol sonrası skor ("2–1")
        3) Takım rengi: kök öğeye data-pg-vars="color" → CSS'te var(--pg-color).
        4) Bu grafik SÜRELİDİR (panelde seçtiğin süre, varsayılan 6 sn).
           Yayın → SKOR → MAÇ MASASI'nda oyuncunun ⚽ düğmesiyle gönderilir (skor da otomatik artar).
        5) Görsel/font: zip'e koy, yol /templates/gol/dosyaadi.png
        6) Dosyalar zip'in kökünde; template.html ZORUNLU. JS çalıştırılmaz (≤5 MB).
        """;

    /// <summary>
    /// The simplest sample: only name and title are bound, with no class, variable or image
    /// bindings.
    /// </summary>
    private const string IsimlikHtml = """
        <!-- JalvaVik İSİMLİK template'i — bu dosyayı istediğin gibi tasarla.
             Veri bağlama: data-pg="name" → konuk adı · data-pg="title" → ünvan.
             Ayrıntı: BENIOKU.txt -->
        <div class="benim-isimlik">
            <div class="ad" data-pg="name"></div>
            <div class="unvan" data-pg="title"></div>
        </div>
        """;

    /// <summary>
    /// Hidden state is translateX(-130%), slightly further than the other samples because this box
    /// can grow up to 46% of the screen width.
    /// </summary>
    private const string IsimlikCss = """
        /* Kapsayıcı (.pg-tpl) tüm ekranı (1920x1080) kaplar; kutunu istediğin yere konumla.
           Yayına verilince kapsayıcıya "in" sınıfı gelir → giriş animasyonunu .pg-tpl.in ile yap. */
        .benim-isimlik {
            position: absolute; left: 60px; bottom: 190px;
            min-width: 380px; max-width: 46%;
            border-radius: 10px; overflow: hidden;
            box-shadow: 0 10px 36px rgba(0, 0, 0, .5);
            transform: translateX(-130%); opacity: 0;
            transition: transform .5s cubic-bezier(.22, 1, .36, 1), opacity .4s ease;
            font-family: 'Inter', system-ui, sans-serif;
        }
        .pg-tpl.in .benim-isimlik { transform: translateX(0); opacity: 1; }
        .benim-isimlik .ad {
            padding: 12px 26px 10px;
            background: linear-gradient(90deg, #e11d1d, #b41212);
            color: #fff; font-size: 34px; font-weight: 900;
            letter-spacing: .5px; text-transform: uppercase;
        }
        .benim-isimlik .unvan {
            padding: 8px 26px 10px;
            background: #0e1726; color: #9fb3cc;
            font-size: 21px; font-weight: 700; letter-spacing: .8px;
        }
        """;

    /// <summary>
    /// Step 5 and the step on scripts describe behaviour outside this class; the only limits
    /// enforced here are the upload checks in InstallAsync.
    /// </summary>
    private const string IsimlikReadme = """
        JALVAVIK — İSİMLİK TEMPLATE'İ NASIL DÜZENLENİR?
        ======================================================
        1) template.html ve template.css'i istediğin gibi düzenle (Not Defteri bile yeter).
        2) Veri bağlama: metin gelecek öğeye data-pg özniteliği ver:
             data-pg="name"  → konuk adı
             data-pg="title" → ünvan
           Görsel bağlamak için: <img data-pg-src="alanadi"> (İsimlik'te şimdilik görsel alanı yok).
        3) Kendi görselini/fontunu eklersen dosyayı zip'e koy; CSS/HTML'de şu yolla kullan:
             /templates/isimlik/dosyaadi.png
        4) Dosyaları KLASÖRSÜZ, zip'in köküne koy. template.html ZORUNLU, template.css önerilir.
        5) Zip'i uygulamada Hazırlık → Tasarım sekmesinden yükle.
           Bozuk/uyumsuz yüklersen uygulama otomatik varsayılan tasarıma döner — yayın kırılmaz.
        6) Giriş animasyonu: yayına verilince dış kapsayıcıya "in" sınıfı eklenir:
             .pg-tpl.in .senin-kutun { ... }
        7) Güvenlik/sadelik: JS ÇALIŞTIRILMAZ (script etiketleri sökülür). İzinli dosyalar:
           html, css, png, jpg, jpeg, gif, svg, webp, woff, woff2, txt (toplam en çok 5 MB).
        """;

    // ---- Alt üçlü (bant) ----

    private const string BantHtml = """
        <!-- JalvaVik KUŞAK/BANT template'i — üst başlık şeridi.
             Veri bağlama: data-pg="title" → iri başlık · data-pg="subtitle" → alt satır · data-pg="tag" → tip etiketi.
             Kökteki data-pg-class="style,layout" → tip (breaking/normal) ve genişlik (left/full) CSS sınıfı olur.
             Ayrıntı: BENIOKU.txt -->
        <div class="benim-bant" data-pg-class="style,layout">
            <div class="ust"><span class="etiket" data-pg="tag"></span><span class="baslik" data-pg="title"></span></div>
            <div class="altyazi" data-pg="subtitle"></div>
        </div>
        """;

    /// <summary>
    /// ".pg-tpl.in .benim-bant" is more specific than ".benim-bant.full", so the full-width variant
    /// starts from translateY(130%) yet still ends at the in-state transform, entering from below
    /// instead of from the left.
    /// </summary>
    private const string BantCss = """
        /* Kapsayıcı (.pg-tpl) tüm ekranı (1920x1080) kaplar. Ticker en altta 56px'tir;
           bandı onun üstüne oturtmak için bottom: 56px kullanıldı. Konum/renk tamamen sende. */
        .benim-bant {
            position: absolute; left: 0; bottom: 56px;
            max-width: 82%; min-width: 38%;
            padding: 12px 46px 14px 34px;
            background: linear-gradient(90deg, #c81e1e, #9a1414);
            border-right: 5px solid rgba(255, 255, 255, .18);
            box-shadow: 0 8px 30px rgba(0, 0, 0, .45);
            transform: translateX(-110%); opacity: 0;
            transition: transform .5s cubic-bezier(.22, 1, .36, 1), opacity .4s ease;
            font-family: 'Inter', system-ui, sans-serif;
        }
        .pg-tpl.in .benim-bant { transform: translateX(0); opacity: 1; }
        .benim-bant .ust { display: flex; align-items: center; gap: 16px; }
        /* Tip etiketi: uygulama "SON DAKİKA" ya da "SON DURUM" yazar (data-pg="tag"). */
        .benim-bant .etiket {
            flex: none; padding: 4px 12px; border-radius: 4px;
            background: rgba(0, 0, 0, .35); color: #fff;
            font-size: 22px; font-weight: 800; letter-spacing: 2px; white-space: nowrap;
        }
        .benim-bant .baslik {
            font-size: 42px; font-weight: 900; line-height: 1.05; color: #fff;
            letter-spacing: .5px; text-transform: uppercase;
        }
        .benim-bant .altyazi {
            font-size: 26px; font-weight: 700; line-height: 1.15; color: rgba(255, 255, 255, .92);
            margin-top: 4px; text-transform: uppercase;
        }
        /* TİP: uygulamada "Normal (mavi)" seçilince kökte .normal sınıfı olur — kırmızı yerine mavi. */
        .benim-bant.normal { background: linear-gradient(90deg, #1d4ed8, #1e3a8a); }
        /* GENİŞLİK: "Tam genişlik (TV)" seçilince .full — ticker'ın üstünü uçtan uca kaplar, alttan yukarı girer. */
        .benim-bant.full {
            right: 0; max-width: none; min-width: 0;
            padding-left: 60px; padding-right: 60px;
            border-right: none; border-top: 3px solid rgba(255, 255, 255, .22);
            transform: translateY(130%);
        }
        """;

    /// <summary>
    /// Lists the class values "breaking", "normal" and "sade" plus "left" or "full", which
    /// data-pg-class="style,layout" on the root turns into classes; BantCss styles only "normal"
    /// and "full".
    /// </summary>
    private const string BantReadme = """
        JALVAVIK — KUŞAK/BANT TEMPLATE'İ NASIL DÜZENLENİR?
        =========================================================
        1) template.html ve template.css'i istediğin gibi düzenle.
        2) Veri bağlama:
             data-pg="title"    → iri başlık
             data-pg="subtitle" → alt satır
             data-pg="tag"      → tip etiketi: kırmızı tipte "SON DAKİKA", mavi tipte "SON DURUM" (uygulama yazar);
                                  "Sade" tipte BOŞ gelir ve öğe otomatik gizlenir (:empty) → yalnız başlık + alt satır.
                                  Etiketi bir kutuya sardıysan kutuyu .sade'de kendin gizle: .benim-bant.sade .kutu { display:none }
           Uygulamadaki TİP ve GENİŞLİK seçimleri kök öğeye CSS sınıfı olarak gelir — kökte
             data-pg-class="style,layout"
           varsa "breaking" / "normal" / "sade" + "left" ya da "full" sınıfları eklenir. Örnek:
             .benim-bant.normal { background: #1d4ed8; }      /* mavi tip */
             .benim-bant.full   { right: 0; max-width: none; } /* tam genişlik (TV) */
           Bu sınıfları kullanmazsan tasarımın seçimden etkilenmez (renk/genişlik tamamen CSS'inde kalır).
        3) Görsel/font eklersen zip'e koy; yol: /templates/bant/dosyaadi.png
        4) Dosyalar zip'in kökünde olsun; template.html ZORUNLU.
        5) Hazırlık → Tasarım'dan yükle. Giriş animasyonu: .pg-tpl.in .benim-bant { ... }
        6) JS çalıştırılmaz. İzinli dosyalar: html/css/png/jpg/jpeg/gif/svg/webp/woff/woff2/txt (≤5 MB).
        """;

    // ---- Üst-orta skor kutusu ("Top" grafik) ----

    private const string ScoreboardHtml = """
        <!-- JalvaVik SKOR KUŞAĞI template'i.
             Veri NOKTA YOLU ile bağlanır: data-pg="home.name" → ev takımı adı.
             Alanlar: status, homeScore, awayScore, home.name, home.shortName, away.name, away.shortName,
                      clock (maç saati — canlı akar), sets ("2-1" set/periyot skoru; 0-0 iken boş), variant
             Takım logosu: <img data-pg-src="home.logo"> (logo yüklüyse dolar, yoksa src kalkar).
             Ayrıntı: BENIOKU.txt -->
        <div class="benim-skor">
            <div class="durum" data-pg="status"></div>
            <div class="satir">
                <span class="takim ev" data-pg="home.name"></span>
                <span class="sayi" data-pg="homeScore"></span>
                <span class="tire">–</span>
                <span class="sayi" data-pg="awayScore"></span>
                <span class="takim dep" data-pg="away.name"></span>
            </div>
        </div>
        """;

    /// <summary>
    /// left: 50% combined with translate(-50%, …) centres the box horizontally; the hidden state's
    /// -170% vertical shift moves it above the top edge.
    /// </summary>
    private const string ScoreboardCss = """
        /* Üst-orta skor kutusu. Konum/renk/yerleşim tamamen sende. */
        .benim-skor {
            position: absolute; top: 40px; left: 50%;
            width: 760px; padding: 14px 26px 18px;
            background: linear-gradient(180deg, #e11d1d, #b41212);
            border-radius: 16px; color: #fff; text-align: center;
            box-shadow: 0 12px 40px rgba(0, 0, 0, .5);
            transform: translate(-50%, -170%); opacity: 0;
            transition: transform .5s cubic-bezier(.22, 1, .36, 1), opacity .4s ease;
            font-family: 'Inter', system-ui, sans-serif;
        }
        .pg-tpl.in .benim-skor { transform: translate(-50%, 0); opacity: 1; }
        .benim-skor .durum {
            font-size: 34px; font-weight: 800; letter-spacing: 2px;
            text-transform: uppercase; margin-bottom: 12px;
        }
        .benim-skor .satir { display: flex; align-items: center; justify-content: center; gap: 18px; }
        .benim-skor .takim { font-size: 27px; font-weight: 700; }
        .benim-skor .sayi {
            font-family: ui-monospace, Consolas, monospace; font-size: 42px; font-weight: 800;
            background: rgba(0, 0, 0, .18); border-radius: 8px; padding: 4px 12px; min-width: 50px;
        }
        .benim-skor .tire { font-size: 34px; font-weight: 800; }
        """;

    /// <summary>
    /// Documents more fields (clock, sets, short names, logos) than ScoreboardHtml uses, so the
    /// sample shows only status, the two scores and the full team names.
    /// </summary>
    private const string ScoreboardReadme = """
        JALVAVIK — SKOR KUŞAĞI TEMPLATE'İ NASIL DÜZENLENİR?
        ==========================================================
        1) template.html ve template.css'i istediğin gibi düzenle.
        2) Veri bağlama (NOKTA YOLU desteklenir):
             data-pg="status"          → durum ("MAÇ SONU", "67'"...)
             data-pg="homeScore"       → ev skoru        data-pg="awayScore" → deplasman skoru
             data-pg="clock"           → MAÇ SAATİ (canlı akar; "kuşakta görünür" kapalıysa düğüm gizlenir)
             data-pg="sets"            → set/periyot skoru ("2-1"); 0-0 iken boş → CSS ile gizle (:empty)
             data-pg="home.name"       → ev takımı adı   data-pg="away.name" → deplasman adı
             data-pg="home.shortName"  → kısa ad (TUR)   data-pg="away.shortName"
           Takım logosu (görsel): <img data-pg-src="home.logo"> / <img data-pg-src="away.logo">
           (logo yüklü değilse src kaldırılır — istersen CSS'le gizle: img:not([src]) { display:none })
        3) Görsel/font eklersen zip'e koy; yol: /templates/scoreboard/dosyaadi.png
        4) Dosyalar zip'in kökünde; template.html ZORUNLU.
        5) Hazırlık → Tasarım'dan yükle. Giriş animasyonu: .pg-tpl.in .benim-skor { ... }
        6) Skor değişince alanlar otomatik güncellenir (UPDATE). JS çalıştırılmaz.
           İzinli dosyalar: html/css/png/jpg/jpeg/gif/svg/webp/woff/woff2/txt (≤5 MB).
        """;
}

/*
 * Server-interactive page for backup and restore, drawn by hand-written render-tree code. On load
 * it reads the database path from the backup service and counts rows in five tables for the
 * summary card. The download card is a plain link to a server endpoint. A chosen .zip is copied to
 * a temporary file and passed to the backup service's restore. Only when the restore succeeds are
 * the counts reloaded and scene config 1 pushed to the graphics broadcaster. A culture-change
 * subscription made in OnInitialized is removed in Dispose, and each culture change triggers a
 * re-render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using JalvaVik.Infrastructure.Data;
using JalvaVik.Infrastructure.Services;
using JalvaVik.Web.Hubs;
using JalvaVik.Web.Services;

namespace JalvaVik.Web.Components.Pages;

/// <summary>
/// The render mode comes from the private nested attribute at the end of this class.
/// </summary>
[Route("/yedek")]
[Backup.InteractiveServerRenderMode]
public class Backup : ComponentBase, IDisposable
{
    [Inject] private ILocalization L { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private IDbContextFactory<JalvaVikDbContext> DbFactory { get; set; } = default!;
    [Inject] private BackupService Yedekleme { get; set; } = default!;
    [Inject] private GraphicsBroadcaster Broadcaster { get; set; } = default!;
    [Inject] private TemplateService Templates { get; set; } = default!;

    private string dbPath = "";
    /// <summary>
    /// These three counts show "…" until OzetYukle fills them with numbers, or with "—" if the
    /// queries throw.
    /// </summary>
    private string takimSayisi = "…";
    private string oyuncuSayisi = "…";
    private string sahneSayisi = "…";
    /// <summary>
    /// These two counts are shown only through ekIcerik, as formatting arguments.
    /// </summary>
    private int pencereSayisi;
    private int akisSayisi;
    private bool ozetHata;
    /// <summary>
    /// This is computed on every render, so it follows the current culture and the latest ozetHata.
    /// </summary>
    private string ekIcerik => ozetHata
        ? L.T("yedek.ozet_hata")
        : L.T("yedek.ek_icerik", pencereSayisi, akisSayisi);
    /// <summary>
    /// While set, this disables the file input and switches the drop-zone text.
    /// </summary>
    private bool restoring;
    /// <summary>
    /// The toast's class depends on ok; a null msg hides the toast entirely.
    /// </summary>
    private bool ok;
    private string? msg;
    /// <summary>
    /// This stays true after a successful copy until a later copy attempt throws.
    /// </summary>
    private bool yolKopyalandi;

    /// <summary>
    /// Sequence numbers are fixed literals, each used once, so the renderer's diff can match frames
    /// between renders; keep them constant and unique when editing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenComponent<PageTitle>(0);
        b.AddAttribute(1, "ChildContent", (RenderFragment)(t => t.AddContent(2, L.T("yedek.sayfa_basligi"))));
        b.CloseComponent();
        b.AddMarkupContent(3, "\n");

        b.OpenElement(4, "div");
        b.AddAttribute(5, "class", "lt");
        b.OpenElement(6, "div");
        b.AddAttribute(7, "class", "lt-backup");

        // Başlık ve durum mesajı
        b.OpenElement(8, "div");
        b.AddAttribute(9, "class", "lt-title");
        b.OpenElement(10, "h1");
        b.AddContent(11, L.T("yedek.baslik"));
        b.CloseElement();
        b.AddMarkupContent(12, "\n");
        b.OpenElement(13, "p");
        b.AddAttribute(14, "class", "lt-lead");
        // Casting to MarkupString inserts the text as raw HTML instead of encoding it.
        b.AddContent(15, (MarkupString)L.T("yedek.giris2"));
        b.CloseElement();
        // msg is cleared at the start of each restore, so an old result disappears when a new file
        // is chosen.
        if (msg != null)
        {
            b.OpenElement(16, "span");
            // When ok is true the class becomes "lt-toast " with a trailing space; otherwise "err"
            // is appended.
            b.AddAttribute(17, "class", "lt-toast " + (ok ? "" : "err"));
            b.AddContent(18, msg);
            b.CloseElement();
        }
        b.CloseElement();
        b.AddMarkupContent(19, "\n");

        b.OpenElement(20, "div");
        b.AddAttribute(21, "class", "lt-bk-grid");

        // Yedek alma kartı
        b.OpenElement(22, "section");
        b.AddAttribute(23, "class", "lt-bk-card");
        b.OpenElement(24, "div");
        b.AddAttribute(25, "class", "lt-bk-h");
        b.OpenElement(26, "h2");
        b.AddContent(27, L.T("yedek.al_baslik"));
        b.CloseElement();
        b.AddMarkupContent(28, "\n");
        b.OpenElement(29, "p");
        b.AddContent(30, L.T("yedek.al_metin2"));
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(31, "\n");

        b.OpenElement(32, "div");
        b.AddAttribute(33, "class", "lt-stats");
        b.OpenElement(34, "div");
        b.AddAttribute(35, "class", "lt-stat");
        b.OpenElement(36, "b");
        b.AddContent(37, takimSayisi);
        b.CloseElement();
        b.OpenElement(38, "span");
        b.AddContent(39, L.T("yedek.stat_takim"));
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(40, "\n");
        b.OpenElement(41, "div");
        b.AddAttribute(42, "class", "lt-stat");
        b.OpenElement(43, "b");
        b.AddContent(44, oyuncuSayisi);
        b.CloseElement();
        b.OpenElement(45, "span");
        b.AddContent(46, L.T("yedek.stat_oyuncu"));
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(47, "\n");
        b.OpenElement(48, "div");
        b.AddAttribute(49, "class", "lt-stat");
        b.OpenElement(50, "b");
        b.AddContent(51, sahneSayisi);
        b.CloseElement();
        b.OpenElement(52, "span");
        b.AddContent(53, L.T("yedek.stat_sahne"));
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(54, "\n");

        b.OpenElement(55, "div");
        b.AddAttribute(56, "class", "lt-hint");
        b.AddContent(57, ekIcerik);
        b.CloseElement();
        b.AddMarkupContent(58, "\n");

        b.OpenElement(59, "div");
        b.AddAttribute(60, "class", "lt-bk-foot");
        b.OpenElement(61, "a");
        b.AddAttribute(62, "class", "lt-btn-primary");
        // The download attribute makes the browser fetch the endpoint directly, outside the
        // interactive circuit.
        b.AddAttribute(63, "href", "/api/yedek/indir");
        b.AddAttribute(64, "download");
        b.AddContent(65, L.T("yedek.indir2"));
        b.CloseElement();
        b.AddMarkupContent(66, "\n");
        // This is a fixed sample file name and is not computed.
        b.AddMarkupContent(67, "<div class=\"lt-file\">jalvavik-yedek-YYYYAAGG-SSDD.zip</div>");
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(68, "\n");

        // Geri yükleme kartı
        b.OpenElement(69, "section");
        b.AddAttribute(70, "class", "lt-bk-card");
        b.OpenElement(71, "div");
        b.AddAttribute(72, "class", "lt-bk-h");
        b.OpenElement(73, "h2");
        b.AddContent(74, L.T("yedek.geri_baslik"));
        b.CloseElement();
        b.AddMarkupContent(75, "\n");
        b.OpenElement(76, "p");
        b.AddContent(77, (MarkupString)L.T("yedek.geri_metin2"));
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(78, "\n");

        b.OpenElement(79, "label");
        b.AddAttribute(80, "class", "lt-drop");
        b.OpenComponent<InputFile>(81);
        // The accept value only filters the browser's file picker, so any file can still reach the
        // handler.
        b.AddComponentParameter(82, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnRestoreSelected));
        b.AddComponentParameter(83, "accept", ".zip");
        // Disabling the input during a restore stops a second selection from starting another
        // restore.
        b.AddComponentParameter(84, "disabled", restoring);
        b.CloseComponent();
        b.AddMarkupContent(85, "\n");
        b.OpenElement(86, "span");
        b.AddAttribute(87, "class", "lt-drop-main");
        b.AddContent(88, restoring ? L.T("yedek.yukleniyor") : L.T("yedek.birak"));
        b.CloseElement();
        b.AddMarkupContent(89, "\n");
        b.OpenElement(90, "span");
        b.AddAttribute(91, "class", "lt-drop-sub");
        b.AddContent(92, (MarkupString)L.T("yedek.gozat2"));
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(93, "\n");

        b.OpenElement(94, "ul");
        b.AddAttribute(95, "class", "lt-steps");
        b.OpenElement(96, "li");
        b.AddMarkupContent(97, "<i>1</i>");
        b.OpenElement(98, "span");
        b.AddContent(99, (MarkupString)L.T("yedek.uyari1"));
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(100, "\n");
        b.OpenElement(101, "li");
        b.AddMarkupContent(102, "<i>2</i>");
        b.OpenElement(103, "span");
        b.AddContent(104, (MarkupString)L.T("yedek.uyari2"));
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(105, "\n");
        b.OpenElement(106, "li");
        b.AddAttribute(107, "class", "lt-warn");
        b.AddMarkupContent(108, "<i>3</i>");
        b.OpenElement(109, "span");
        b.AddContent(110, (MarkupString)L.T("yedek.uyari3"));
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(111, "\n");

        // Veritabanı yolu
        b.OpenElement(112, "section");
        b.AddAttribute(113, "class", "lt-path");
        b.OpenElement(114, "span");
        b.AddAttribute(115, "class", "lt-path-lbl");
        b.AddContent(116, L.T("yedek.db_yolu2"));
        b.CloseElement();
        b.AddMarkupContent(117, "\n");
        b.OpenElement(118, "code");
        b.AddAttribute(119, "title", dbPath);
        b.AddContent(120, dbPath);
        b.CloseElement();
        b.AddMarkupContent(121, "\n");
        b.OpenElement(122, "button");
        b.AddAttribute(123, "class", "lt-btn");
        // The click runs YoluKopyala; its label comes from yolKopyalandi.
        b.AddAttribute(124, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, YoluKopyala));
        b.AddContent(125, yolKopyalandi ? L.T("yedek.kopyalandi") : L.T("yedek.yol_kopyala"));
        b.CloseElement();
        b.AddMarkupContent(126, "\n");
        b.OpenElement(127, "p");
        b.AddAttribute(128, "class", "lt-path-note");
        b.AddContent(129, (MarkupString)L.T("yedek.nerede_metin2"));
        b.CloseElement();
        b.CloseElement();

        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>
    /// This subscription must stay paired with the unsubscribe in Dispose, so the event never calls
    /// a disposed component.
    /// </summary>
    protected override void OnInitialized() => L.CultureChanged += DilDegisti;
    /// <summary>
    /// The event may fire outside the renderer's context, so InvokeAsync is needed before
    /// StateHasChanged; the returned task is discarded.
    /// </summary>
    private void DilDegisti() => _ = InvokeAsync(StateHasChanged);
    public void Dispose() => L.CultureChanged -= DilDegisti;

    protected override async Task OnInitializedAsync()
    {
        dbPath = Yedekleme.DbPath();
        await OzetYukle();
    }

    /// <summary>Takım/oyuncu/sahne sayıları — veri değiştiğinde de yenilensin.</summary>
    private async Task OzetYukle()
    {
        try
        {
            // Each call gets a fresh context from the factory, which is disposed here, instead of
            // holding one context for the component's lifetime.
            await using var db = await DbFactory.CreateDbContextAsync();
            // The counts run one after another because one context cannot run several queries at
            // once.
            takimSayisi = (await db.Teams.CountAsync()).ToString();
            oyuncuSayisi = (await db.Players.CountAsync()).ToString();
            sahneSayisi = (await db.Scenes.CountAsync()).ToString();
            pencereSayisi = await db.LayoutWindows.CountAsync();
            akisSayisi = await db.Rundowns.CountAsync();
            ozetHata = false;
        }
        catch
        {
            // On any exception, the string counts become dashes. The two int counts keep their old
            // values but are hidden, because ekIcerik switches to the error text.
            takimSayisi = oyuncuSayisi = sahneSayisi = "—";
            ozetHata = true;
        }
    }

    private async Task YoluKopyala()
    {
        // This goes through JS interop to the browser clipboard API. Any failure, such as a denied
        // permission, is caught and resets the flag.
        try { await JS.InvokeVoidAsync("navigator.clipboard.writeText", dbPath); yolKopyalandi = true; }
        catch { yolKopyalandi = false; }
    }

    private async Task OnRestoreSelected(InputFileChangeEventArgs e)
    {
        // Because the handler is an event callback, the component re-renders when the handler
        // first yields. This lets the cleared message and the restoring state appear during the
        // upload.
        msg = null;
        restoring = true;
        try
        {
            var file = e.File;
            // Oversized uploads fail early and loudly.
            if (file.Size > 512L * 1024 * 1024)
            {
                ok = false;
                msg = L.T("yedek.cok_buyuk");
                return;
            }
            // GetTempFileName creates an empty file on disk; the finally block below deletes it on
            // every path.
            var temp = Path.GetTempFileName();
            try
            {
                // The write stream sits in its own block, so it is closed and flushed before the
                // file is reopened for reading.
                await using (var fs = File.Create(temp))
                {
                    // The same limit is passed here because OpenReadStream throws once more bytes
                    // than maxAllowedSize are read.
                    await using var s = file.OpenReadStream(maxAllowedSize: 512L * 1024 * 1024);
                    await s.CopyToAsync(fs);
                }
                // The restore receives a seekable file stream rather than the browser upload
                // stream.
                await using var zip = File.OpenRead(temp);
                (ok, msg) = await Yedekleme.RestoreAsync(zip);
                // Counts and the outputs' live state are reloaded only after a successful restore.
                if (ok)
                {
                    // The counts are refreshed so the summary reflects the restored data.
                    await OzetYukle();
                    await using var db = await DbFactory.CreateDbContextAsync();
                    // The row with key 1 is looked up; the broadcaster reloads only if that row
                    // exists.
                    if (await db.SceneConfigs.FindAsync(1) is { } cfg) await Broadcaster.LoadAsync(db, cfg, Templates);
                }
            }
            finally { try { File.Delete(temp); } catch { } }
        }
        catch (Exception ex)
        {
            // Any exception, including the stream's size-limit error, lands here, and its message
            // becomes the toast text.
            ok = false;
            msg = L.T("yedek.yukleme_hata", ex.Message);
        }
        finally
        {
            // This runs on every path, including the early return for oversized files, so the
            // input is always re-enabled.
            restoring = false;
        }
    }

    /// <summary>
    /// This private attribute supplies the InteractiveServer render mode to this page through the
    /// class-level attribute.
    /// </summary>
    private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
    }
}

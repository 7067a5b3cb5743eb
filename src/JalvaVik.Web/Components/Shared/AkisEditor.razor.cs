/*
 * A Blazor component's code-behind that edits rundowns stored through an EF Core context factory:
 * the rundown list, each rundown's ordered RundownItem rows, each row's ordered RundownElement
 * graphics, and a live preview of them. Every write opens its own short-lived context and saves.
 * Most writes then call LoadIcerik, which reloads the rundowns, rows and elements and finds akis
 * again by akisId, so akisId and selSatirId are the state that survives reloads. Graphics are
 * edited through one ElemanForm: Oku fills its fields from an element's JSON and Yaz writes back
 * only the fields of the chosen kind. The preview reads that same form, so unsaved edits appear as
 * draft boxes placed by KutuYap.
 */
using System.Web;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using JalvaVik.Domain;
using JalvaVik.Infrastructure.Data;
using JalvaVik.Web.Services;
using static JalvaVik.Web.Services.RundownData;
using System.Globalization;

namespace JalvaVik.Web.Components.Shared;

public partial class AkisEditor : ComponentBase, IDisposable
{
    /// <summary>
    /// Parsed from the id query value at startup and replaced after a create or delete; when no
    /// loaded rundown has this id, akis stays null.
    /// </summary>
    private int akisId;                       // 0 → "Yeni akış" sihirbazı
    /// <summary>
    /// Untracked copy taken from the AsNoTracking rundown list; save methods copy its Name or
    /// KeepObjects onto an entity found in a fresh context.
    /// </summary>
    private Rundown? akis;
    /// <summary>
    /// Status text set after create, delete, publish, sample and graphic saves; AkisSecildi clears
    /// it.
    /// </summary>
    private string? mesaj;

    // ---- seçimler ----
    private bool kromAcik;
    /// <summary>
    /// Id of the selected row; LoadIcerik falls back to the first row when this is null or no
    /// longer among the loaded rows.
    /// </summary>
    private int? selSatirId;
    /// <summary>
    /// Kutular also uses this to decide whether the form's content replaces an existing element's
    /// box or is drawn as an extra new box.
    /// </summary>
    private int? formElemanId;                // null → yeni; dolu → güncelle

    /// <summary>
    /// Looked up in satirlar on every read, so it follows reloads; null when no row matches, which
    /// makes GrafikKaydet return early.
    /// </summary>
    private RundownItem? SelSatir => satirlar.FirstOrDefault(x => x.Id == selSatirId);
    /// <summary>
    /// A missing key yields a fresh empty list, so callers can count or iterate rows that have no
    /// elements; anything added to that empty list is not kept in elemanlar.
    /// </summary>
    private List<RundownElement> Elemanlar(int itemId) =>
        elemanlar.TryGetValue(itemId, out var l) ? l : new();

    /// <summary>
    /// Built anew on every read from the comma-separated KeepObjects, with empty entries dropped
    /// and entries trimmed, and case is ignored; e.g. "Logo, ,saat" gives {Logo, saat}, and
    /// Contains("SAAT") is true.
    /// </summary>
    private HashSet<string> KromSet => new(
        (akis?.KeepObjects ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries),
        StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// True only when the loaded config names this rundown as ActiveRundownId; YayindaKullan and
    /// AkisSil update cfg along with the database, so this value holds without a reload.
    /// </summary>
    private bool YayindaAcik => akis is not null && cfg.ActiveRundownId == akis.Id;
    private string PencereMetni(RundownItem it) => RundownData.PencereMetni(it, scenes, L);

    protected override async Task OnInitializedAsync()
    {
        var uri = new Uri(Nav.Uri);
        var q = HttpUtility.ParseQueryString(uri.Query);
        // A missing or non-numeric id leaves akisId at 0.
        if (int.TryParse(q.Get("id"), out var id)) akisId = id;
        L.CultureChanged += DilDegisti;
        await Load();
    }

    /// <summary>
    /// InvokeAsync runs StateHasChanged on the renderer's dispatcher, so a culture change raised
    /// from another thread can still re-render the component.
    /// </summary>
    private void DilDegisti() => InvokeAsync(StateHasChanged);
    /// <summary>Unsubscribe so the service stops holding this disposed editor.</summary>
    public void Dispose() => L.CultureChanged -= DilDegisti;

    /// <summary>
    /// Loads the lookup data (config, scenes, layout windows, teams) and then passes the same
    /// context to LoadIcerik for the rundown content.
    /// </summary>
    private async Task Load()
    {
        using var db = await DbFactory.CreateDbContextAsync();
        // When no SceneConfig with key 1 exists, an unsaved default is used, so cfg is never null
        // after loading.
        cfg = await db.SceneConfigs.FindAsync(1) ?? new SceneConfig();
        // Scenes are ordered by Order, then Id; this order decides which scenes ac and alt are in
        // ProfildenOrnekAkis and the row order in SahnelerdenSatirUret.
        scenes = await db.Scenes.OrderBy(s => s.Order).ThenBy(s => s.Id).AsNoTracking().ToListAsync();
        var tum = await db.LayoutWindows.OrderBy(w => w.Order).ThenBy(w => w.Id).AsNoTracking().ToListAsync();
        // Each scene's windows keep the Order/Id sort of the query; a scene with no windows gets
        // no key, and Pencereler turns that into an empty list.
        sahnePencereleri = tum.GroupBy(w => w.SceneId).ToDictionary(g => g.Key, g => g.ToList());
        takimlar = await db.Teams.OrderBy(t => t.Name).AsNoTracking().ToListAsync();
        await LoadIcerik(db);
    }

    private async Task AkisSecildi()
    {
        // Clearing the selection before the reload makes LoadIcerik pick the first row of whatever
        // rundown akisId now names.
        selSatirId = null;
        await LoadIcerik();
        mesaj = null;
    }

    /// <summary>
    /// Without a caller's context, a short-lived one is opened and the method re-enters with it.
    /// The rundown list is reloaded too, so names and order stay current; the open element form
    /// stays open.
    /// </summary>
    private async Task LoadIcerik(JalvaVikDbContext? db = null)
    {
        if (db is null)
        {
            // The using declaration disposes this context only after the nested call has finished
            // with it.
            using var fresh = await DbFactory.CreateDbContextAsync();
            await LoadIcerik(fresh);
            return;
        }

        akislar = await db.Rundowns.OrderBy(r => r.Order).ThenBy(r => r.Id).AsNoTracking().ToListAsync();
        // The rundown is found again by akisId, so a pick from the list, a new rundown or a
        // delete (akisId 0, the wizard) shows at once.
        akis = akislar.FirstOrDefault(r => r.Id == akisId);
        (satirlar, elemanlar) = akis is null ? (new(), new()) : await RundownData.LoadRowsAsync(db, akis.Id);
        // Seçili satır geçerli değilse ilk satıra düş.
        if (selSatirId is null || satirlar.All(s => s.Id != selSatirId))
            selSatirId = satirlar.FirstOrDefault()?.Id;
    }

    private async Task AkisEkle()
    {
        // A blank name falls back to a numbered default: with 3 rundowns loaded it becomes "Akış
        // 4"; otherwise the typed name is trimmed.
        var ad = string.IsNullOrWhiteSpace(yeniAkisAd) ? $"Akış {akislar.Count + 1}" : yeniAkisAd.Trim();
        await using var db = await DbFactory.CreateDbContextAsync();
        // The new rundown is appended (Order equals the current count) and takes the config's
        // BroadcastProfile.
        var r = new Rundown { Name = ad, Order = akislar.Count, Profile = cfg!.BroadcastProfile };
        db.Rundowns.Add(r);
        // Saving fills r.Id, which akisId needs below.
        await db.SaveChangesAsync();
        yeniAkisAd = "";
        // Sihirbazda (id=0) yeni eklenen akış, editörün aktif akışı olur (state-driven geçiş).
        akisId = r.Id;
        selSatirId = null;
        // Load is used instead of LoadIcerik, so config, scenes and windows are refreshed together
        // with the new rundown.
        await Load();
        mesaj = L.T("akis.olusturuldu", ad);
    }

    // ============================ akış ============================
    private async Task AkisAdKaydet()
    {
        // Only the name is written; other unsaved changes to akis stay in memory.
        if (akis is null) return;
        await using var db = await DbFactory.CreateDbContextAsync();
        // FindAsync returns an entity tracked by this context, so setting Name and saving produces
        // an update; if the rundown is gone, nothing is written.
        var r = await db.Rundowns.FindAsync(akis.Id);
        if (r is not null) { r.Name = akis.Name; await db.SaveChangesAsync(); }
    }

    private async Task AkisSil()
    {
        if (akis is null) return;
        await using var db = await DbFactory.CreateDbContextAsync();
        // Deletion works children first: the rows' elements, then the rows, then the rundown, all
        // in a single SaveChangesAsync.
        var sil = await db.RundownItems.Where(i => i.RundownId == akis.Id).ToListAsync();
        var ids = sil.Select(i => i.Id).ToList();
        // ids is a list, so EF can translate Contains into an IN filter on the elements' ItemId.
        var ok = await db.RundownElements.Where(e => ids.Contains(e.ItemId)).ToListAsync();
        db.RundownElements.RemoveRange(ok);
        db.RundownItems.RemoveRange(sil);
        var r = await db.Rundowns.FindAsync(akis.Id);
        if (r is not null) db.Rundowns.Remove(r);
        var c = await db.SceneConfigs.FindAsync(1);
        // If the deleted rundown was the active one, both the stored config and the in-memory cfg
        // lose it, so YayindaAcik cannot point at a missing rundown.
        if (c is not null && c.ActiveRundownId == akis.Id) c.ActiveRundownId = cfg!.ActiveRundownId = null;
        await db.SaveChangesAsync();
        // akisId 0 returns the editor to the wizard state after the reload.
        akisId = 0; selSatirId = null;
        await Load();
        mesaj = L.T("akis.silindi");
    }

    private async Task YayindaKullan()
    {
        if (akis is null) return;
        await using var db = await DbFactory.CreateDbContextAsync();
        var c = await db.SceneConfigs.FindAsync(1);
        // Without a stored SceneConfig row, nothing is saved and no message is set.
        if (c is null) return;
        c.ActiveRundownId = akis.Id;
        await db.SaveChangesAsync();
        // The in-memory cfg is updated as well, because no reload follows.
        cfg!.ActiveRundownId = akis.Id;
        mesaj = L.T("akis.yayinda_acilacak", akis.Name);
    }

    // ============================ korunacak pencereler ============================
    private async Task KromToggle(string key)
    {
        if (akis is null) return;
        var set = KromSet;
        // Remove returns false when the key was absent, so one call flips membership either way.
        if (!set.Remove(key)) set.Add(key);
        // The stored string is rebuilt from SceneObjectCatalog.Keys, so it follows catalog order
        // and drops keys the catalog does not list; e.g. with Keys [A,B,C] and set {C,A}, it
        // becomes "A,C".
        akis.KeepObjects = string.Join(",", SceneObjectCatalog.Keys.Where(set.Contains));
        await using var db = await DbFactory.CreateDbContextAsync();
        var r = await db.Rundowns.FindAsync(akis.Id);
        if (r is not null) { r.KeepObjects = akis.KeepObjects; await db.SaveChangesAsync(); }
    }

    // ============================ satırlar ============================
    private async Task SatirEkle(string? ad = null, string windowMode = "koru", int? sceneId = null, bool anlik = false)
    {
        if (akis is null) return;
        await using var db = await DbFactory.CreateDbContextAsync();
        // The row is appended (Order equals the current count) and, without a name, is numbered by
        // kind: with 2 rows, a moment row becomes "Anlık 3" and any other row "Sahne 3".
        var it = new RundownItem
        {
            RundownId = akis.Id, Order = satirlar.Count,
            Name = ad ?? (anlik ? $"Anlık {satirlar.Count + 1}" : $"Sahne {satirlar.Count + 1}"),
            WindowMode = windowMode, SceneId = sceneId, IsMoment = anlik,
        };
        db.RundownItems.Add(it);
        await db.SaveChangesAsync();
        // Because the new id is selected before LoadIcerik and exists in the reloaded rows, it
        // stays selected.
        selSatirId = it.Id;
        await LoadIcerik();
    }

    private void SatirSec(RundownItem it)
    {
        selSatirId = it.Id;
        // Closing the form drops any unsaved draft, so it does not show up on the newly selected
        // row.
        FormuKapat();
    }

    private async Task SatirKaydet(RundownItem it)
    {
        await using var db = await DbFactory.CreateDbContextAsync();
        var tirEt = await db.RundownItems.FindAsync(it.Id);
        if (tirEt is not null)
        {
            tirEt.Name = it.Name;
            tirEt.WindowMode = it.WindowMode;
            // SceneId is kept only in "sahne" mode; in any other mode it is cleared both in the
            // database and on the in-memory row, so the two agree without a reload.
            tirEt.SceneId = it.WindowMode == "sahne" ? it.SceneId : null;
            if (it.WindowMode != "sahne") it.SceneId = null;
            tirEt.IsMoment = it.IsMoment;
            tirEt.Note = it.Note;
            tirEt.DurationSec = it.DurationSec;
            await db.SaveChangesAsync();
        }
    }

    private async Task SatirSil(RundownItem it)
    {
        await using var db = await DbFactory.CreateDbContextAsync();
        // The row's elements are removed with it in the same save.
        var alt = await db.RundownElements.Where(e => e.ItemId == it.Id).ToListAsync();
        db.RundownElements.RemoveRange(alt);
        var tirEt = await db.RundownItems.FindAsync(it.Id);
        if (tirEt is not null) db.RundownItems.Remove(tirEt);
        await db.SaveChangesAsync();
        // The selection is cleared only when it was this row, which lets LoadIcerik fall back to
        // the first row; any other selected row stays selected.
        if (selSatirId == it.Id) selSatirId = null;
        await LoadIcerik();
    }

    private async Task SatirTasi(RundownItem it, int yon)
    {
        // yon is the step (-1 up, +1 down); a move past either end is ignored, e.g. i=0 with
        // yon=-1 gives j=-1 and returns.
        var i = satirlar.FindIndex(x => x.Id == it.Id);
        var j = i + yon;
        if (i < 0 || j < 0 || j >= satirlar.Count) return;
        (satirlar[i], satirlar[j]) = (satirlar[j], satirlar[i]);
        await using var db = await DbFactory.CreateDbContextAsync();
        // After the swap, every row's Order is rewritten to its list index, which also closes gaps
        // left by deletes; the in-memory Order is set too, so no reload is needed.
        for (int k = 0; k < satirlar.Count; k++)
        {
            var s = await db.RundownItems.FindAsync(satirlar[k].Id);
            if (s is not null) { s.Order = k; satirlar[k].Order = k; }
        }
        await db.SaveChangesAsync();
    }

    private async Task SatirCogalt(RundownItem it)
    {
        if (akis is null) return;
        await using var db = await DbFactory.CreateDbContextAsync();
        // The copy goes to the end of the rundown, not next to the original.
        var yeni = new RundownItem
        {
            RundownId = akis.Id, Order = satirlar.Count, Name = it.Name + " (kopya)",
            WindowMode = it.WindowMode, SceneId = it.SceneId,
            IsMoment = it.IsMoment, Note = it.Note, DurationSec = it.DurationSec,
        };
        db.RundownItems.Add(yeni);
        // The copy is saved first so that yeni.Id exists before elements are added with it as
        // ItemId.
        await db.SaveChangesAsync();
        // Elements are copied from the loaded elemanlar, not from the database, and keep their
        // Order, Kind and DataJson.
        foreach (var el in Elemanlar(it.Id))
            db.RundownElements.Add(new RundownElement
            {
                ItemId = yeni.Id, Order = el.Order, Kind = el.Kind, DataJson = el.DataJson,
            });
        await db.SaveChangesAsync();
        selSatirId = yeni.Id;
        await LoadIcerik();
    }

    /// <summary>Her sahne için, o sahneye bağlı bir satır ekler.</summary>
    private async Task SahnelerdenSatirUret()
    {
        // Rows are added in scene order, starting at the current row count.
        if (akis is null || scenes.Count == 0) return;
        await using var db = await DbFactory.CreateDbContextAsync();
        // E.g. with 3 rows and 2 scenes, the new rows get Order 3 and 4 in scene order, all in one
        // save.
        var order = satirlar.Count;
        foreach (var s in scenes)
        {
            db.RundownItems.Add(new RundownItem
            {
                RundownId = akis.Id, Order = order++, Name = s.Name,
                WindowMode = "sahne", SceneId = s.Id,
            });
        }
        await db.SaveChangesAsync();
        await LoadIcerik();
        mesaj = L.T("akis.sahnelerden_eklendi", scenes.Count);
    }

    // ============================ grafik ekleme ============================
    private void FormuKapat()
    {
        // An empty formKind means no form is open; GrafikKaydet and Kutular both test for it.
        formElemanId = null;
        formKind = "";
        form = new ElemanForm();
    }

    /// <summary>
    /// Replaces the whole form, so values typed for the previous kind are lost; formElemanId is
    /// left as it is.
    /// </summary>
    private void KindDegisti()
    {
        // Yeni grafik ekleme başlarken o tip için varsayılan değerleri getir.
        form = ElemanForm.Oku(formKind, RundownData.DefaultJson(formKind));
    }

    private void ElemanSec(RundownElement el)
    {
        formElemanId = el.Id;
        formKind = el.Kind;
        // While this form stays open, Kutular draws this element from the form rather than from
        // its stored JSON.
        form = ElemanForm.Oku(el.Kind, el.DataJson);
    }

    private async Task GrafikKaydet()
    {
        var it = SelSatir;
        if (it is null || string.IsNullOrEmpty(formKind)) return;

        // Only the fields belonging to formKind are serialized.
        var json = form.Yaz(formKind);
        var meta = SceneObjectCatalog.Find(formKind);
        // The message name falls back to the raw kind when the catalog has no entry for it.
        var ad = meta is null ? formKind : L.TOr(meta.AdKey, meta.Ad);

        await using var db = await DbFactory.CreateDbContextAsync();
        // When formElemanId is set, that element is updated, including its Kind; otherwise a new
        // element is appended with Order equal to the row's current element count.
        if (formElemanId is { } id)
        {
            var el = await db.RundownElements.FindAsync(id);
            // If the element is gone, the method returns with no message and no reload.
            if (el is null) return;
            el.Kind = formKind;
            el.DataJson = json;
            await db.SaveChangesAsync();
            mesaj = L.T("akis.guncellendi", ad);
        }
        else
        {
            db.RundownElements.Add(new RundownElement
            {
                ItemId = it.Id, Order = Elemanlar(it.Id).Count,
                Kind = formKind, DataJson = json,
            });
            await db.SaveChangesAsync();
            mesaj = L.T("akis.eklendi", ad, it.Name);
        }

        await LoadIcerik();
        // Form açık kalır: yeni grafik için hemen tekrar ekleyebilirsin.
    }

    private async Task GrafikSil(RundownElement el)
    {
        await using var db = await DbFactory.CreateDbContextAsync();
        var e = await db.RundownElements.FindAsync(el.Id);
        if (e is not null) { db.RundownElements.Remove(e); await db.SaveChangesAsync(); }
        // The reload runs even when the element was already gone, so the list matches the
        // database.
        await LoadIcerik();
    }

    private async Task GrafikTasi(RundownElement el, int yon)
    {
        // liste is the list held in elemanlar, so the swap reorders the loaded data in place; the
        // bounds rules match SatirTasi, and Order is renumbered 0..n-1.
        var liste = Elemanlar(el.ItemId);
        var i = liste.FindIndex(x => x.Id == el.Id);
        var j = i + yon;
        if (i < 0 || j < 0 || j >= liste.Count) return;
        (liste[i], liste[j]) = (liste[j], liste[i]);
        await using var db = await DbFactory.CreateDbContextAsync();
        for (int k = 0; k < liste.Count; k++)
        {
            var x = await db.RundownElements.FindAsync(liste[k].Id);
            if (x is not null) { x.Order = k; liste[k].Order = k; }
        }
        await db.SaveChangesAsync();
    }

    // Aktif yayın profiline göre örnek satırları (ve elemanlarını) akışın sonuna ekler.
    // Sahne bağlı satırlar ilk iki sahneyi kullanır; sahne yoksa "koru" ile eklenir.
    private async Task ProfildenOrnekAkis()
    {
        if (akis is null) return;
        // The catalog entry for cfg.BroadcastProfile supplies the Id that picks the template and
        // the name used in the message.
        var profil = BroadcastProfileCatalog.Find(cfg.BroadcastProfile);
        var ac = scenes.FirstOrDefault();
        // With exactly one scene, both scene-bound rows use it; with none, ac and alt are null.
        var alt = scenes.Skip(1).FirstOrDefault() ?? ac;
        // Each template row holds a name, window mode, scene id, IsMoment flag, and its elements
        // as kind and JSON pairs written by RundownData.Write.
        var sablon = new List<(string Ad, string Mod, int? Sahne, bool An, (string Kind, string Json)[] Els)>();
        if (profil.Id == "haber")
        {
            sablon.Add(("Açılış", ac is null ? "koru" : "sahne", ac?.Id, false, new[] { ("Kulak", RundownData.Write(new Kulak("CANLI", "live", "tr"))), ("Kusak", RundownData.Write(new Kusak("GÜNÜN GELİŞMELERİ", "Haber bülteni", "normal", "full"))) }));
            sablon.Add(("Son Dakika", "koru", null, false, new[] { ("Kusak", RundownData.Write(new Kusak("SON DAKİKA", "", "breaking", "full"))) }));
            sablon.Add(("Muhabir Bağlantısı", alt is null ? "koru" : "sahne", alt?.Id, false, new[] { ("Isimlik", RundownData.Write(new Isimlik("MUHABİR ADI", "Canlı bağlantı", "blok"))) }));
            sablon.Add(("Kapanış", "kaldir", null, false, Array.Empty<(string, string)>()));
        }
        else if (profil.Id == "oyun")
        {
            sablon.Add(("Yayın Başlıyor", "koru", null, false, new[] { ("GeriSayim", RundownData.Write(new GeriSayim(5, "YAYIN BAŞLIYOR", "BAŞLIYOR!"))), ("Kulak", RundownData.Write(new Kulak("CANLI", "live", "tr"))) }));
            sablon.Add(("Anket", "koru", null, false, new[] { ("Anket", RundownData.Write(new Anket("Hangi harita?", new[] { "Mirage", "Inferno" }))) }));
            sablon.Add(("İzleyici Mesajı", "koru", null, false, new[] { ("Alinti", RundownData.Write(new Alinti("@izleyici", "Buraya izleyici mesajı gelir"))) }));
            sablon.Add(("Kapanış", "kaldir", null, false, Array.Empty<(string, string)>()));
        }
        else
        {
            // Diğer tüm profiller → genel yayın iskeleti.
            sablon.Add(("Açılış", ac is null ? "koru" : "sahne", ac?.Id, false, new[] { ("Kulak", RundownData.Write(new Kulak("CANLI", "live", "tr"))), ("Kusak", RundownData.Write(new Kusak("PROGRAM ADI", "Bugünün konusu", "normal", "left"))) }));
            sablon.Add(("Konukla Anlatım", alt is null ? "koru" : "sahne", alt?.Id, false, new[] { ("Isimlik", RundownData.Write(new Isimlik("AHMET YILMAZ", "Konuk", "blok"))) }));
            sablon.Add(("Anket", "koru", null, false, new[] { ("Anket", RundownData.Write(new Anket("Sizce hangisi?", new[] { "Birinci", "İkinci" }))) }));
            sablon.Add(("İzleyici Mesajı", "koru", null, false, new[] { ("Alinti", RundownData.Write(new Alinti("@izleyici", "Programla ilgili mesaj"))) }));
            sablon.Add(("Sıradaki", "koru", null, false, new[] { ("Siradaki", RundownData.Write(new Siradaki("Reklamdan sonra: canlı bağlantı"))) }));
            sablon.Add(("Kapanış", "kaldir", null, false, Array.Empty<(string, string)>()));
        }
        await using var db = await DbFactory.CreateDbContextAsync();
        // Rows continue from the current count; each row is saved before its elements so it.Id is
        // set, and element Order restarts at 0 for every row.
        int n = satirlar.Count;
        foreach (var (ad, mod, sahne, an, els) in sablon)
        {
            var it = new RundownItem { RundownId = akis.Id, Order = n++, Name = ad, WindowMode = mod, SceneId = sahne, IsMoment = an };
            db.RundownItems.Add(it);
            await db.SaveChangesAsync();
            int eo = 0;
            foreach (var (kd, js) in els) db.RundownElements.Add(new RundownElement { ItemId = it.Id, Order = eo++, Kind = kd, DataJson = js });
            await db.SaveChangesAsync();
        }
        await LoadIcerik();
        mesaj = L.T("akis.ornek_eklendi", L.TOr(profil.AdKey, profil.Ad));
    }

    // ---- önizleme ----

    // Etkin sahne: yukarıya doğru en yakın sahne penceresi; "kaldir" satırı
    // sahneyi kaldırır, sonraki satırlar devam eder.
    private (Scene? Scene, bool DegisimVar, bool Kaldir) EtkinSahne(RundownItem it)
    {
        int idx = satirlar.FindIndex(x => x.Id == it.Id);
        // Walks upward from the row itself, skipping moment rows, and stops at the first "sahne"
        // or "kaldir" row; DegisimVar is true when that row is above the given one, e.g. a "koru"
        // row under a "sahne" row inherits its scene with DegisimVar true.
        for (int i = idx; i >= 0; i--)
        {
            var s = satirlar[i];
            if (s.IsMoment) continue;
            // A SceneId that matches no loaded scene gives a null scene with Kaldir false.
            if (s.WindowMode == "sahne") return (scenes.FirstOrDefault(x => x.Id == s.SceneId), i != idx, false);
            if (s.WindowMode == "kaldir") return (null, i != idx, true);
        }
        // Reached when no row up to this one sets or removes a scene, or when the row is not in
        // satirlar (idx -1 skips the loop).
        return (null, false, false);
    }

    private List<LayoutWindow> Pencereler(int sceneId) => sahnePencereleri.TryGetValue(sceneId, out var p) ? p : new();

    private IEnumerable<OnizKutu> Kutular(RundownItem it)
    {
        foreach (var el in Elemanlar(it.Id))
        {
            // When the open form is editing this element, its unsaved kind and fields replace the
            // stored ones and the box is flagged as a draft.
            bool taslak = formElemanId == el.Id && !string.IsNullOrEmpty(formKind);
            var kd = taslak ? formKind! : el.Kind;
            var js = taslak ? form.Yaz(kd) : el.DataJson;
            var k = KutuYap(kd, js, taslak);
            if (k is not null) yield return k;
        }
        // A form with a kind but no element id is a new graphic, drawn after the stored ones.
        if (formElemanId is null && !string.IsNullOrEmpty(formKind))
        {
            var k = KutuYap(formKind, form.Yaz(formKind), true);
            if (k is not null) yield return k;
        }
    }

    // Önizleme kutusu: eleman türüne göre konum, renk, etiket ve metin.
    private OnizKutu KutuYap(string kind, string json, bool taslak)
    {
        // Renk ve kısa etiket obje katalogundan; katalogda yoksa varsayılanlar.
        var obj = SceneObjectCatalog.Find(kind);
        string bg = obj?.Color ?? "#262e42";
        string fg = obj?.Fg ?? "#fff";
        string tag = ElemanAdi(kind, L);
        string pos; string title = ""; string sub = "";
        // pos is a CSS inset string in percent of the preview; each case reads its record from
        // json, and fields of a null result become empty text.
        switch (kind)
        {
            case "Logo": pos = "left:1.5%;top:1.9%;width:7%;height:5.6%"; title = "LOGO"; break;
            case "Ticker": pos = "left:0;right:0;bottom:0;height:5.2%"; title = Read<Ticker>(json)?.Text ?? ""; break;
            // Only Layout "full" spans the whole width, otherwise 46%; the bottom offset of 5.2%
            // equals the Ticker height, so the box sits right above that band.
            case "Kusak": var k = Read<Kusak>(json); pos = (k?.Layout == "full" ? "left:0;right:0" : "left:0;width:46%") + ";bottom:5.2%;height:8.4%"; title = k?.Title ?? ""; sub = k?.Subtitle ?? ""; break;
            case "Isimlik": var i = Read<Isimlik>(json); pos = "left:3.1%;bottom:17.6%;width:27%;height:8.4%"; title = i?.Name ?? ""; sub = i?.Title ?? ""; break;
            // Corner "tl" goes top-left; any other value goes top-right.
            case "Kulak": var kl = Read<Kulak>(json); pos = (kl?.Corner == "tl" ? "left:1.5%" : "right:1.5%") + ";top:2.6%;width:9%;height:4.5%"; title = kl?.Text ?? ""; break;
            // Corner "bl", "tr" or "tl" picks that spot; any other value, including null, goes
            // bottom-right. The time text is a fixed sample whose length shows whether seconds are
            // on.
            case "Saat": var m = Read<Saat>(json); pos = (m?.Corner == "bl" ? "left:1.5%;bottom:7%" : m?.Corner == "tr" ? "right:1.5%;top:9.3%" : m?.Corner == "tl" ? "left:1.5%;top:9.3%" : "right:1.5%;bottom:7%") + ";width:7.5%;height:6.5%"; title = m?.ShowSeconds == true ? "12:34:56" : "12:34"; sub = m?.ShowDate == true ? "1 Ocak" : ""; break;
            case "Anket":
                var a = Read<Anket>(json);
                pos = "right:3.1%;top:11.1%;width:22%;height:24%";
                title = a?.Question ?? "";
                // Blank options are left out; e.g. options "A", "", "B" show as "A · B".
                sub = string.Join(" · ", (a?.Options ?? Array.Empty<string>()).Where(o => !string.IsNullOrWhiteSpace(o)));
                break;
            case "Alinti": var al = Read<Alinti>(json); pos = "left:30%;width:40%;bottom:20.4%;height:11%"; title = al?.Text ?? ""; sub = al?.Author ?? ""; break;
            case "Siradaki": pos = "left:1.5%;bottom:14.4%;width:20%;height:6.5%"; title = Read<Siradaki>(json)?.Text ?? ""; break;
            case "Cagri":
                var c = Read<Cagri>(json);
                pos = "right:1.5%;bottom:7%;width:22%;height:8%";
                title = ((c?.Icon ?? "") + " " + (c?.Title ?? "")).Trim();
                sub = c?.Subtitle ?? "";
                break;
            // The box covers the whole preview unless Layout is "bant".
            case "Reklam": var ad = Read<Reklam>(json); pos = ad?.Layout == "bant" ? "left:0;right:0;bottom:5.2%;height:14.8%" : "left:0;right:0;top:0;bottom:0"; title = ad?.Title ?? ""; sub = ad?.Label ?? ""; break;
            case "GeriSayim":
                var g = Read<GeriSayim>(json);
                pos = "left:35%;width:30%;top:34%;height:14%";
                title = g?.Title ?? "";
                // Negative or missing Minutes show as 00:00; 7 shows as 07:00.
                sub = $"{Math.Max(0, g?.Minutes ?? 0):00}:00";
                break;
            case "Skor": pos = "left:30%;width:40%;top:3.7%;height:10%"; title = "EV 0 - 0 DEP"; sub = Read<Skor>(json)?.Status ?? ""; break;
            // The team name comes from takimlar; TeamId 0 or an id not found shows the
            // akis.takim_secilmedi text.
            case "Kadro": var kd = Read<Kadro>(json); pos = "left:3.1%;top:11.1%;width:19%;height:48%"; title = takimlar.FirstOrDefault(t => t.Id == (kd?.TeamId ?? 0))?.Name ?? L.T("akis.takim_secilmedi"); break;
            case "Olay":
                var o = Read<Olay>(json);
                pos = "left:3.1%;bottom:11.1%;width:31%;height:10%";
                // For "card", Text holds the color: "red" gives KIRMIZI and any other value SARI;
                // "sub" shows player out → player in; other types show Text.
                title = o?.Type switch { "card" => (o.Text == "red" ? "KIRMIZI" : "SARI") + " KART · " + o.Player, "sub" => o.PlayerOut + " → " + o.PlayerIn, _ => o?.Text ?? "" };
                sub = o?.Type == "sub" ? "DEĞİŞİKLİK" : o?.Subtitle ?? "";
                break;
            // Unknown kinds get a centered box labelled with the catalog name, or with the raw
            // kind when the catalog has no entry.
            default: pos = "left:35%;top:40%;width:30%;height:20%"; title = obj is null ? kind : L.TOr(obj.AdKey, obj.Ad); break;
        }
        // An empty title is replaced with the akis.icerik_yok text, so no box is ever blank.
        if (string.IsNullOrWhiteSpace(title)) title = L.T("akis.icerik_yok");
        return new OnizKutu(pos, bg, fg, tag, title, sub, taslak);
    }

    private string NesneAdi(string kind)
    {
        var o = SceneObjectCatalog.Find(kind);
        // Same lookup as GrafikKaydet: the catalog entry's AdKey and Ad go to L.TOr, or the raw
        // kind is used when there is no entry.
        return o == null ? kind : L.TOr(o.AdKey, o.Ad);
    }

    /// <summary>
    /// Divides as double and prints up to three decimals with the invariant culture, so the CSS
    /// always uses a dot; e.g. 960 of 1920 gives "50%", and 100 of 1080 gives "9.259%".
    /// </summary>
    private static string Pct(int value, int total) => ((value * 100d) / total).ToString("0.###", CultureInfo.InvariantCulture) + "%";

    /// <summary>
    /// Window coordinates are measured against a 1920 by 1080 space; a shown frame is solid in
    /// FrameColor, otherwise a fixed dashed border marks the window.
    /// </summary>
    private static string WinBox(LayoutWindow w) => $"left:{Pct(w.X, 1920)};top:{Pct(w.Y, 1080)};width:{Pct(w.Width, 1920)};" +
        $"height:{Pct(w.Height, 1080)};border:0.22cqw {(w.ShowFrame ? "solid " + w.FrameColor : "dashed #3a4256")}";

    [Inject] private ILocalization L { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IDbContextFactory<JalvaVikDbContext> DbFactory { get; set; } = default!;

    private List<Rundown> akislar = new();
    private List<RundownItem> satirlar = new();
    /// <summary>
    /// Elements keyed by item id, as returned by LoadRowsAsync; Elemanlar covers rows that have no
    /// key.
    /// </summary>
    private Dictionary<int, List<RundownElement>> elemanlar = new();
    private string yeniAkisAd = "";

    private List<Scene> scenes = new();
    private Dictionary<int, List<LayoutWindow>> sahnePencereleri = new();
    private List<Team> takimlar = new();

    /// <summary>
    /// Replaced by Load; YayindaKullan and AkisSil write ActiveRundownId into it directly so it
    /// matches the database.
    /// </summary>
    private SceneConfig cfg = new();
    /// <summary>
    /// Empty means no element form is open.
    /// </summary>
    private string formKind = "";
    private ElemanForm form = new();

    /// <summary>Önizleme kutusu.</summary>
    public sealed record OnizKutu(string Konum, string Renk, string Fg, string Tag, string Satir1, string Satir2, bool Taslak);

    /// <summary>Eleman alanlarının JSON şekilleriyle birebir üst kümesi (kind'e göre kullanılanlar okunur/yazılır).</summary>
    public class ElemanForm
    {
        /// <summary>
        /// A new form starts with these defaults, and Oku keeps them when it finds no data for the
        /// kind, e.g. Style "breaking" and Layout "left".
        /// </summary>
        public string Title = "", Subtitle = "", Style = "breaking", Layout = "left";
        public string Name = "", Unvan = "", Variant = "blok";
        public string Text = "", Author = "", Question = "", Corner = "tr", Status = "";
        /// <summary>
        /// Four fixed slots; Oku fills at most four, and Yaz drops blank ones.
        /// </summary>
        public string[] Options = { "", "", "", "" };
        public int Minutes = 5, DurationSec = 6;
        public string DoneText = "BAŞLIYOR!";
        public string Type = "info", Player = "", Number = "", PlayerIn = "", NumberIn = "", PlayerOut = "", NumberOut = "", Minute = "";
        public int Side;
        public int TeamId;
        public bool ShowSeconds, ShowDate;

        public string Icon = "🔔", Label = "MOLA";
        public string SponsorIds = "";
        public int RotateSec = 8;

        /// <summary>
        /// An unknown kind, or JSON for which Read returns null, leaves every default in place; the
        /// break inside each block only exits the switch.
        /// </summary>
        public static ElemanForm Oku(string kind, string json)
        {
            var f = new ElemanForm();
            switch (kind)
            {
                case "Kusak": { var v = RundownData.Read<RundownData.Kusak>(json); if (v == null) break;
                        f.Title = v.Title; f.Subtitle = v.Subtitle; f.Style = v.Style; f.Layout = v.Layout; break; }
                case "Isimlik": { var v = RundownData.Read<RundownData.Isimlik>(json); if (v == null) break;
                        f.Name = v.Name; f.Unvan = v.Title; f.Variant = v.Variant; break; }
                case "Ticker": { var v = RundownData.Read<RundownData.Ticker>(json); if (v == null) break;
                        f.Text = v.Text; break; }
                case "Kulak": { var v = RundownData.Read<RundownData.Kulak>(json); if (v == null) break;
                        f.Text = v.Text; f.Style = v.Style; f.Corner = v.Corner; break; }
                case "Saat": { var v = RundownData.Read<RundownData.Saat>(json); if (v == null) break;
                        f.Corner = v.Corner; f.ShowSeconds = v.ShowSeconds; f.ShowDate = v.ShowDate; break; }
                case "Anket": { var v = RundownData.Read<RundownData.Anket>(json); if (v == null) break;
                        // Up to four options are copied; a fifth and later ones are dropped, and a
                        // null Options array copies none.
                        f.Question = v.Question; for (var i = 0; i < (v.Options?.Length ?? 0) && i < 4; i++) f.Options[i] = v.Options[i]; break; }
                case "Alinti": { var v = RundownData.Read<RundownData.Alinti>(json); if (v == null) break;
                        f.Author = v.Author; f.Text = v.Text; break; }
                case "Siradaki": { var v = RundownData.Read<RundownData.Siradaki>(json); if (v == null) break;
                        f.Text = v.Text; break; }
                case "Cagri": { var v = RundownData.Read<RundownData.Cagri>(json); if (v == null) break;
                        // A stored DurationSec of 0 is shown as 8 here.
                        f.Icon = v.Icon; f.Title = v.Title; f.Subtitle = v.Subtitle; f.Style = v.Style; f.DurationSec = v.DurationSec == 0 ? 8 : v.DurationSec; break; }
                case "Reklam": { var v = RundownData.Read<RundownData.Reklam>(json); if (v == null) break;
                        f.Layout = v.Layout; f.Label = v.Label; f.Title = v.Title; f.Subtitle = v.Subtitle; f.Minutes = v.Minutes; f.SponsorIds = v.SponsorIds; f.RotateSec = v.RotateSec; break; }
                case "GeriSayim": { var v = RundownData.Read<RundownData.GeriSayim>(json); if (v == null) break;
                        f.Minutes = v.Minutes; f.Title = v.Title; f.DoneText = v.DoneText; break; }
                case "Skor": { var v = RundownData.Read<RundownData.Skor>(json); if (v == null) break;
                        f.Status = v.Status; break; }
                case "Kadro": { var v = RundownData.Read<RundownData.Kadro>(json); if (v == null) break;
                        f.TeamId = v.TeamId; break; }
                case "Olay": { var v = RundownData.Read<RundownData.Olay>(json); if (v == null) break;
                        f.Type = v.Type; f.Side = v.Side; f.Player = v.Player; f.Number = v.Number; f.PlayerIn = v.PlayerIn; f.NumberIn = v.NumberIn;
                        // For Olay, a stored DurationSec of 0 is shown as 6.
                        f.PlayerOut = v.PlayerOut; f.NumberOut = v.NumberOut; f.Minute = v.Minute; f.Text = v.Text; f.Subtitle = v.Subtitle; f.DurationSec = v.DurationSec == 0 ? 6 : v.DurationSec; break; }
            }
            return f;
        }

        /// <summary>
        /// Each kind writes only its own record, so fields left over from other kinds never reach
        /// the JSON; an unknown kind writes "{}", and Anket keeps only non-blank options.
        /// </summary>
        public string Yaz(string kind) => kind switch
        {
            "Kusak" => RundownData.Write(new RundownData.Kusak(Title, Subtitle, Style, Layout)),
            "Isimlik" => RundownData.Write(new RundownData.Isimlik(Name, Unvan, Variant)),
            "Ticker" => RundownData.Write(new RundownData.Ticker(Text)),
            "Kulak" => RundownData.Write(new RundownData.Kulak(Text, Style, Corner)),
            "Saat" => RundownData.Write(new RundownData.Saat(Corner, ShowSeconds, ShowDate)),
            "Anket" => RundownData.Write(new RundownData.Anket(Question, Options.Where(o => !string.IsNullOrWhiteSpace(o)).ToArray())),
            "Alinti" => RundownData.Write(new RundownData.Alinti(Author, Text)),
            "Siradaki" => RundownData.Write(new RundownData.Siradaki(Text)),
            "Cagri" => RundownData.Write(new RundownData.Cagri(Icon, Title, Subtitle, Style, DurationSec)),
            "Reklam" => RundownData.Write(new RundownData.Reklam(Layout, Label, Title, Subtitle, Minutes, SponsorIds, RotateSec)),
            "GeriSayim" => RundownData.Write(new RundownData.GeriSayim(Minutes, Title, DoneText)),
            "Skor" => RundownData.Write(new RundownData.Skor(Status)),
            "Kadro" => RundownData.Write(new RundownData.Kadro(TeamId)),
            "Olay" => RundownData.Write(new RundownData.Olay(Type, Side, Player, Number, PlayerIn, NumberIn, PlayerOut, NumberOut, Minute, Text, Subtitle, DurationSec)),
            _ => "{}"
        };
    }
}

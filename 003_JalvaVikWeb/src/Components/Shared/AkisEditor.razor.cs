using System.Web;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using JalvaVik.Domain;
using JalvaVik.Infrastructure.Data;
using JalvaVik.Web.Services;

namespace JalvaVik.Web.Components.Shared;

public partial class AkisEditor : ComponentBase
{
    private int akisId;                       // 0 → "Yeni akış" sihirbazı
    private Rundown? akis;
    private string? mesaj;

    // ---- seçimler ----
    private bool kromAcik;
    private int? selSatirId;
    private int? formElemanId;                // null → yeni; dolu → güncelle

    private RundownItem? SelSatir => satirlar.FirstOrDefault(x => x.Id == selSatirId);
    /// <summary>
    /// An item with no elements has no dictionary entry. The empty list returned here is not
    /// stored, so changes to it are lost.
    /// </summary>
    private List<RundownElement> Elemanlar(int itemId) =>
        elemanlar.TryGetValue(itemId, out var l) ? l : new();

    /// <summary>
    /// This builds a new case-insensitive set on every read, so changes to it persist only when
    /// written back to KeepObjects.
    /// </summary>
    private HashSet<string> KromSet => new(
        (akis?.KeepObjects ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries),
        StringComparer.OrdinalIgnoreCase);

    private bool YayindaAcik => akis is not null && cfg.ActiveRundownId == akis.Id;
    private string SahneAdi(List<Scene> liste, int? id) =>
        liste.FirstOrDefault(s => s.Id == id)?.Name ?? L.T("akis.sahne_secilmedi");
    private string PencereMetni(RundownItem it) => it.WindowMode switch
    {
        "sahne" => L.T("akis.pencereler_sahne") + " " + SahneAdi(scenes, it.SceneId),
        "kaldir" => L.T("akis.pencereler_kalkar"),
        _ => L.T("akis.pencereler_korunur"),
    };

    protected override async Task OnInitializedAsync()
    {
        // A missing or non-numeric "id" query value leaves akisId at 0, which opens the
        // new-rundown wizard.
        var uri = new Uri(Nav.Uri);
        var q = HttpUtility.ParseQueryString(uri.Query);
        if (int.TryParse(q.Get("id"), out var id)) akisId = id;
        await Load();
    }

    private async Task Load()
    {
        using var db = await DbFactory.CreateDbContextAsync();
        // The settings row is always id 1. If it is missing, an unsaved default is used so the
        // page still renders.
        cfg = await db.SceneConfigs.FindAsync(1) ?? new SceneConfig();
        scenes = await db.Scenes.OrderBy(s => s.Order).ThenBy(s => s.Id).AsNoTracking().ToListAsync();
        var tum = await db.LayoutWindows.OrderBy(w => w.Order).ThenBy(w => w.Id).AsNoTracking().ToListAsync();
        sahnePencereleri = tum.GroupBy(w => w.SceneId).ToDictionary(g => g.Key, g => g.ToList());
        takimlar = await db.Teams.OrderBy(t => t.Name).AsNoTracking().ToListAsync();
        await LoadIcerik(db);
    }

    private async Task AkisSecildi()
    {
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
            using var fresh = await DbFactory.CreateDbContextAsync();
            await LoadIcerik(fresh);
            return;
        }

        akislar = await db.Rundowns.OrderBy(r => r.Order).ThenBy(r => r.Id).AsNoTracking().ToListAsync();
        // The rundown is found again by akisId, so a pick from the list, a new rundown or a
        // delete (akisId 0, the wizard) shows at once.
        akis = akislar.FirstOrDefault(r => r.Id == akisId);
        satirlar = akis is null ? new() : await db.RundownItems.Where(i => i.RundownId == akis.Id)
            .OrderBy(i => i.Order).ThenBy(i => i.Id).AsNoTracking().ToListAsync();
        List<int> ids = satirlar.Select(s => s.Id).ToList();
        // Skips the query when there are no rows.
        List<RundownElement> elemListesi = ids.Count == 0
            ? new()
            : await db.RundownElements.Where(e => ids.Contains(e.ItemId))
                .OrderBy(e => e.Order).ThenBy(e => e.Id).AsNoTracking().ToListAsync();
        // Rows with no elements get no dictionary key.
        elemanlar = elemListesi.GroupBy(e => e.ItemId).ToDictionary(g => g.Key, g => g.ToList());
        // Seçili satır geçerli değilse ilk satıra düş.
        if (selSatirId is null || satirlar.All(s => s.Id != selSatirId))
            selSatirId = satirlar.FirstOrDefault()?.Id;
    }

    private async Task AkisEkle()
    {
        var ad = string.IsNullOrWhiteSpace(yeniAkisAd) ? $"Akış {akislar.Count + 1}" : yeniAkisAd.Trim();
        await using var db = await DbFactory.CreateDbContextAsync();
        var r = new Rundown { Name = ad, Order = akislar.Count, Profile = cfg!.BroadcastProfile };
        db.Rundowns.Add(r);
        await db.SaveChangesAsync();
        yeniAkisAd = "";
        // Sihirbazda (id=0) yeni eklenen akış, editörün aktif akışı olur (state-driven geçiş).
        akisId = r.Id;
        selSatirId = null;
        await Load();
        mesaj = L.T("akis.olusturuldu", ad);
    }

    // ============================ akış ============================
    private async Task AkisAdKaydet()
    {
        if (akis is null) return;
        await using var db = await DbFactory.CreateDbContextAsync();
        var r = await db.Rundowns.FindAsync(akis.Id);
        if (r is not null) { r.Name = akis.Name; await db.SaveChangesAsync(); }
    }

    private async Task AkisSil()
    {
        if (akis is null) return;
        await using var db = await DbFactory.CreateDbContextAsync();
        // Elements, then rows, then the rundown are removed, and all go in one SaveChanges.
        var sil = await db.RundownItems.Where(i => i.RundownId == akis.Id).ToListAsync();
        var ids = sil.Select(i => i.Id).ToList();
        var ok = await db.RundownElements.Where(e => ids.Contains(e.ItemId)).ToListAsync();
        db.RundownElements.RemoveRange(ok);
        db.RundownItems.RemoveRange(sil);
        var r = await db.Rundowns.FindAsync(akis.Id);
        if (r is not null) db.Rundowns.Remove(r);
        var c = await db.SceneConfigs.FindAsync(1);
        // If this rundown was on air, the active id is cleared both in the database and in the
        // local cfg.
        if (c is not null && c.ActiveRundownId == akis.Id) c.ActiveRundownId = cfg!.ActiveRundownId = null;
        await db.SaveChangesAsync();
        // Returning to id 0 shows the wizard again.
        akisId = 0; selSatirId = null;
        await Load();
        mesaj = L.T("akis.silindi");
    }

    private async Task YayindaKullan()
    {
        if (akis is null) return;
        await using var db = await DbFactory.CreateDbContextAsync();
        var c = await db.SceneConfigs.FindAsync(1);
        // With no settings row, nothing is saved and no message is shown.
        if (c is null) return;
        c.ActiveRundownId = akis.Id;
        await db.SaveChangesAsync();
        // The local copy is updated only after the save succeeds.
        cfg!.ActiveRundownId = akis.Id;
        mesaj = L.T("akis.yayinda_acilacak", akis.Name);
    }

    // ============================ korunacak pencereler ============================
    private async Task KromToggle(string key)
    {
        if (akis is null) return;
        var set = KromSet;
        // Remove returns false when the key is absent, which makes this a toggle.
        if (!set.Remove(key)) set.Add(key);
        // The list is rewritten in catalog key order, so toggle order does not matter and keys
        // missing from SceneObjectCatalog.Keys are dropped.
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
        // New rows go at the end. For example, with 3 rows the new one gets Order 3 and the name
        // "Sahne 4".
        var it = new RundownItem
        {
            RundownId = akis.Id, Order = satirlar.Count,
            Name = ad ?? (anlik ? $"Anlık {satirlar.Count + 1}" : $"Sahne {satirlar.Count + 1}"),
            WindowMode = windowMode, SceneId = sceneId, IsMoment = anlik,
        };
        db.RundownItems.Add(it);
        await db.SaveChangesAsync();
        selSatirId = it.Id;
        await LoadIcerik();
    }

    /// <summary>
    /// The element form is closed so it does not stay tied to the previously selected row.
    /// </summary>
    private void SatirSec(RundownItem it)
    {
        selSatirId = it.Id;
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
            // A scene is kept only in "sahne" mode. The local item is cleared as well, so the UI
            // matches what was stored.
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
        var alt = await db.RundownElements.Where(e => e.ItemId == it.Id).ToListAsync();
        db.RundownElements.RemoveRange(alt);
        var tirEt = await db.RundownItems.FindAsync(it.Id);
        if (tirEt is not null) db.RundownItems.Remove(tirEt);
        await db.SaveChangesAsync();
        if (selSatirId == it.Id) selSatirId = null;
        await LoadIcerik();
    }

    /// <summary>
    /// yon is the step, such as -1 or +1. After the swap, every row is renumbered from 0, which
    /// also closes gaps: orders [0,2,5] become [0,1,2].
    /// </summary>
    private async Task SatirTasi(RundownItem it, int yon)
    {
        var i = satirlar.FindIndex(x => x.Id == it.Id);
        var j = i + yon;
        // Moves past either end, or for an item not in the list, are ignored.
        if (i < 0 || j < 0 || j >= satirlar.Count) return;
        (satirlar[i], satirlar[j]) = (satirlar[j], satirlar[i]);
        await using var db = await DbFactory.CreateDbContextAsync();
        for (int k = 0; k < satirlar.Count; k++)
        {
            var s = await db.RundownItems.FindAsync(satirlar[k].Id);
            if (s is not null) { s.Order = k; satirlar[k].Order = k; }
        }
        await db.SaveChangesAsync();
    }

    /// <summary>
    /// The copy is appended at the end, not next to the original.
    /// </summary>
    private async Task SatirCogalt(RundownItem it)
    {
        if (akis is null) return;
        await using var db = await DbFactory.CreateDbContextAsync();
        var yeni = new RundownItem
        {
            RundownId = akis.Id, Order = satirlar.Count, Name = it.Name + " (kopya)",
            WindowMode = it.WindowMode, SceneId = it.SceneId,
            IsMoment = it.IsMoment, Note = it.Note, DurationSec = it.DurationSec,
        };
        db.RundownItems.Add(yeni);
        // This first save gives yeni its Id, which the copied elements need as their ItemId.
        await db.SaveChangesAsync();
        // Elements are copied from the cached list and keep their Order values.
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
        formElemanId = null;
        formKind = "";
        form = new ElemanForm();
    }

    private void KindDegisti()
    {
        // Yeni grafik ekleme başlarken o tip için varsayılan değerleri getir.
        form = ElemanForm.Oku(formKind, RundownData.DefaultJson(formKind));
    }

    private void ElemanSec(RundownElement el)
    {
        formElemanId = el.Id;
        formKind = el.Kind;
        form = ElemanForm.Oku(el.Kind, el.DataJson);
    }

    private async Task GrafikKaydet()
    {
        var it = SelSatir;
        // An empty formKind means the form is closed, so nothing is saved.
        if (it is null || string.IsNullOrEmpty(formKind)) return;

        var json = form.Yaz(formKind);
        var meta = SceneObjectCatalog.Find(formKind);
        // If the kind is not in the catalog, its raw key is used as the display name.
        var ad = meta is null ? formKind : L.TOr(meta.AdKey, meta.Ad);

        await using var db = await DbFactory.CreateDbContextAsync();
        // A null formElemanId means a new element is added; otherwise the existing one is updated.
        if (formElemanId is { } id)
        {
            var el = await db.RundownElements.FindAsync(id);
            // If the element was deleted elsewhere, this returns without a message.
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
        await LoadIcerik();
    }

    private async Task GrafikTasi(RundownElement el, int yon)
    {
        // This uses the stored list, so the swap and the new Order values show without a reload.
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
}

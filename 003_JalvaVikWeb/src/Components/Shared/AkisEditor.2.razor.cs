using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using JalvaVik.Domain;
using JalvaVik.Web.Services;
using static JalvaVik.Web.Services.RundownData;
using JalvaVik.Infrastructure.Data;

namespace JalvaVik.Web.Components.Shared;

// Yayın akışı editörü: satırlar (sahne/pencere/an) + satır elemanlarının önizlemesi.
public partial class AkisEditor
{
    // Aktif yayın profiline göre örnek satırları (ve elemanlarını) akışın sonuna ekler.
    // Sahne bağlı satırlar ilk iki sahneyi kullanır; sahne yoksa "koru" ile eklenir.
    private async Task ProfildenOrnekAkis()
    {
        if (akis is null) return;
        var profil = BroadcastProfileCatalog.Find(cfg.BroadcastProfile);
        var ac = scenes.FirstOrDefault();
        // With a single scene, both scene-bound rows use it; with no scenes, ac and alt are null
        // and those rows fall back to "koru".
        var alt = scenes.Skip(1).FirstOrDefault() ?? ac;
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
        // Orders continue from the current row count, so the template is appended after existing
        // rows; with 3 rows the new ones get 3, 4, 5, 6 (or more).
        int n = satirlar.Count;
        foreach (var (ad, mod, sahne, an, els) in sablon)
        {
            var it = new RundownItem { RundownId = akis.Id, Order = n++, Name = ad, WindowMode = mod, SceneId = sahne, IsMoment = an };
            db.RundownItems.Add(it);
            // Saving here lets EF Core assign it.Id, which the element rows below need as their
            // ItemId; adding them before this save would leave ItemId unset.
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
        // If the row is not in satirlar, FindIndex gives -1, the loop never runs and the result is
        // (null, false, false).
        int idx = satirlar.FindIndex(x => x.Id == it.Id);
        for (int i = idx; i >= 0; i--)
        {
            var s = satirlar[i];
            // Moment rows neither set nor end a scene window, so the search keeps going upward
            // past them.
            if (s.IsMoment) continue;
            // The second value is true only when the window comes from an earlier row; a SceneId
            // missing from scenes yields a null scene with Kaldir false.
            if (s.WindowMode == "sahne") return (scenes.FirstOrDefault(x => x.Id == s.SceneId), i != idx, false);
            if (s.WindowMode == "kaldir") return (null, i != idx, true);
        }
        return (null, false, false);
    }

    /// <summary>
    /// Scenes without cached windows get a fresh empty list on every call.
    /// </summary>
    private List<LayoutWindow> Pencereler(int sceneId) => sahnePencereleri.TryGetValue(sceneId, out var p) ? p : new();

    private IEnumerable<OnizKutu> Kutular(RundownItem it)
    {
        foreach (var el in Elemanlar(it.Id))
        {
            // The row's stored element is replaced by the open form's draft only when the form
            // edits that element and has a kind.
            bool taslak = formElemanId == el.Id && !string.IsNullOrEmpty(formKind);
            var kd = taslak ? formKind! : el.Kind;
            var js = taslak ? form.Yaz(kd) : el.DataJson;
            var k = KutuYap(kd, js, taslak);
            if (k is not null) yield return k;
        }
        // A form with no element id is a new, unsaved element; its draft box comes after the
        // stored ones.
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
        // Kinds missing from the catalog show their raw kind string as the tag.
        string tag = obj is null ? kind : L.TOr(obj.TagKey, obj.Tag);
        string pos; string title = ""; string sub = "";
        switch (kind)
        {
            case "Logo": pos = "left:1.5%;top:1.9%;width:7%;height:5.6%"; title = "LOGO"; break;
            case "Ticker": pos = "left:0;right:0;bottom:0;height:5.2%"; title = Read<Ticker>(json)?.Text ?? ""; break;
            // bottom:5.2% puts the band just above the 5.2%-high ticker; any Layout other than
            // "full" is 46% wide.
            case "Kusak": var k = Read<Kusak>(json); pos = (k?.Layout == "full" ? "left:0;right:0" : "left:0;width:46%") + ";bottom:5.2%;height:8.4%"; title = k?.Title ?? ""; sub = k?.Subtitle ?? ""; break;
            case "Isimlik": var i = Read<Isimlik>(json); pos = "left:3.1%;bottom:17.6%;width:27%;height:8.4%"; title = i?.Name ?? ""; sub = i?.Title ?? ""; break;
            // Only "tl" goes to the left; any other or missing corner is right.
            case "Kulak": var kl = Read<Kulak>(json); pos = (kl?.Corner == "tl" ? "left:1.5%" : "right:1.5%") + ";top:2.6%;width:9%;height:4.5%"; title = kl?.Text ?? ""; break;
            // Unknown or missing corners fall back to bottom-right.
            case "Saat": var m = Read<Saat>(json); pos = (m?.Corner == "bl" ? "left:1.5%;bottom:7%" : m?.Corner == "tr" ? "right:1.5%;top:9.3%" : m?.Corner == "tl" ? "left:1.5%;top:9.3%" : "right:1.5%;bottom:7%") + ";width:7.5%;height:6.5%"; title = m?.ShowSeconds == true ? "12:34:56" : "12:34"; sub = m?.ShowDate == true ? "1 Ocak" : ""; break;
            case "Anket":
                var a = Read<Anket>(json);
                pos = "right:3.1%;top:11.1%;width:22%;height:24%";
                title = a?.Question ?? "";
                // Blank options are dropped, so ["A", "", "B"] shows "A · B".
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
            case "Reklam": var ad = Read<Reklam>(json); pos = ad?.Layout == "bant" ? "left:0;right:0;bottom:5.2%;height:14.8%" : "left:0;right:0;top:0;bottom:0"; title = ad?.Title ?? ""; sub = ad?.Label ?? ""; break;
            case "GeriSayim":
                var g = Read<GeriSayim>(json);
                pos = "left:35%;width:30%;top:34%;height:14%";
                title = g?.Title ?? "";
                // Minutes are clamped at zero: 5 gives "05:00", -3 or missing gives "00:00".
                sub = $"{Math.Max(0, g?.Minutes ?? 0):00}:00";
                break;
            case "Skor": pos = "left:30%;width:40%;top:3.7%;height:10%"; title = "EV 0 - 0 DEP"; sub = Read<Skor>(json)?.Status ?? ""; break;
            // A missing TeamId becomes 0; if no team matches, the "no team selected" text is
            // shown.
            case "Kadro": var kd = Read<Kadro>(json); pos = "left:3.1%;top:11.1%;width:19%;height:48%"; title = takimlar.FirstOrDefault(t => t.Id == (kd?.TeamId ?? 0))?.Name ?? L.T("akis.takim_secilmedi"); break;
            case "Olay":
                var o = Read<Olay>(json);
                pos = "left:3.1%;bottom:11.1%;width:31%;height:10%";
                // Here Type has matched, so o is non-null; Text "red" gives KIRMIZI and any other
                // value SARI.
                title = o?.Type switch { "card" => (o.Text == "red" ? "KIRMIZI" : "SARI") + " KART · " + o.Player, "sub" => o.PlayerOut + " → " + o.PlayerIn, _ => o?.Text ?? "" };
                sub = o?.Type == "sub" ? "DEĞİŞİKLİK" : o?.Subtitle ?? "";
                break;
            default: pos = "left:35%;top:40%;width:30%;height:20%"; title = obj is null ? kind : L.TOr(obj.AdKey, obj.Ad); break;
        }
        // Empty titles get a placeholder so every box shows some text.
        if (string.IsNullOrWhiteSpace(title)) title = L.T("akis.icerik_yok");
        return new OnizKutu(pos, bg, fg, tag, title, sub, taslak);
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using JalvaVik.Domain;
using JalvaVik.Infrastructure.Data;
using JalvaVik.Infrastructure.Services;
using JalvaVik.Web.Hubs;
using JalvaVik.Web.Services;
using static JalvaVik.Web.Services.RundownData;
using Microsoft.EntityFrameworkCore;

namespace JalvaVik.Web.Components.Pages;

public partial class Panel : ComponentBase, IAsyncDisposable
{
    private async Task ApplyElement(RundownElement el)
    {
        // Kinds ParseYObj rejects end here before any panel state changes. d is used only by the
        // default case.
        if (ParseYObj(el.Kind) is not { } d) return;
        string j = el.DataJson; // az sonraki yield'dan sonra el dispose edilebilir
        switch (el.Kind)
        {
            case "Kusak":
                if (Read<Kusak>(j) is not { } k) break;
                bantTitle = k.Title; bantSubtitle = k.Subtitle; bantStyle = string.IsNullOrEmpty(k.Style) ? "breaking" : k.Style; bantLayout = string.IsNullOrEmpty(k.Layout) ? "left" : k.Layout;
                if (string.IsNullOrWhiteSpace(bantTitle)) break;
                if (bantOnAir) await Broadcaster.Update("bant-1", BantData()); else await TakeBant();
                break;
            case "Isimlik":
                if (Read<Isimlik>(j) is not { } n) break;
                guestName = n.Name; guestTitle = n.Title; isimlikVariant = string.IsNullOrEmpty(n.Variant) ? "blok" : n.Variant;
                if (string.IsNullOrWhiteSpace(guestName)) break;
                if (isimlikOnAir) await Broadcaster.Update("isimlik-1", IsimlikData()); else await TakeIsimlik();
                break;
            case "Ticker":
                if (Read<Ticker>(j) is not { } t) break;
                if (!string.IsNullOrWhiteSpace(t.Text)) cfg.TickerText = t.Text;
                await ShowTicker();
                break;
            case "Kulak":
                if (Read<Kulak>(j) is not { } ku) break;
                if (!string.IsNullOrWhiteSpace(ku.Text)) cfg.KulakText = ku.Text;
                if (!string.IsNullOrWhiteSpace(ku.Style)) cfg.KulakStyle = ku.Style;
                if (!string.IsNullOrWhiteSpace(ku.Corner)) cfg.KulakCorner = ku.Corner;
                await ShowKulak();
                break;
            case "Saat":
                if (Read<Saat>(j) is { } sa)
                {
                    if (!string.IsNullOrWhiteSpace(sa.Corner)) cfg.ClockCorner = sa.Corner;
                    cfg.ClockShowSeconds = sa.ShowSeconds; cfg.ClockShowDate = sa.ShowDate;
                }
                await ShowClock();
                break;
            case "Anket":
                if (Read<Anket>(j) is not { } an) break;
                pollQuestion = an.Question;
                pollOpts = new[] { "", "", "", "" };
                // At most four options are copied; missing slots stay empty, and null Options
                // leaves all four empty.
                for (int oi = 0; oi < (an.Options?.Length ?? 0) && oi < 4; oi++) pollOpts[oi] = an.Options![oi];
                pollVotes = new[] { 0, 0, 0, 0 };
                // The fields above are filled even when the poll can't be taken, so the panel
                // still shows them.
                if (!CanTakePoll) break;
                if (pollOnAir) await Broadcaster.Update("poll-1", AnketData()); else await TakeAnket();
                break;
            case "Alinti":
                if (Read<Alinti>(j) is not { } al) break;
                alintiAuthor = al.Author; alintiText = al.Text;
                if (string.IsNullOrWhiteSpace(alintiText)) break;
                if (alintiOnAir) await Broadcaster.Update("alinti-1", AlintiData()); else await TakeAlinti();
                break;
            case "Cagri":
                if (Read<Cagri>(j) is not { } cg) break;
                // Programdan girilen çağrı tek-atımlık: gösterilir, sonra kendiliğinden gider.
                await Broadcaster.TakeTransient(new GraphicCommand(CagriInst, "Cagri",
                    SceneMapper.Cagri(cg.Icon, cg.Title, cg.Subtitle, cg.Style, Math.Clamp(cg.DurationSec, 3, 20) * 1000)));
                break;
            case "Reklam":
                if (Read<Reklam>(j) is not { } rk) break;
                reklamLayout = rk.Layout; reklamLabel = rk.Label; reklamTitle = rk.Title; reklamSubtitle = rk.Subtitle; reklamDk = rk.Minutes;
                // Zero or a negative value keeps the current rotation period.
                if (rk.RotateSec > 0) reklamDonguSn = rk.RotateSec;
                if (!string.IsNullOrWhiteSpace(rk.SponsorIds))
                    reklamSponsorIds = rk.SponsorIds.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(x => int.TryParse(x.Trim(), out var v) ? v : 0).Where(id => id > 0).ToHashSet();
                if (reklamOnAir) await Broadcaster.Update("reklam-1", ReklamData()); else await TakeReklam();
                break;
            case "Siradaki":
                if (Read<Siradaki>(j) is not { } sr) break;
                siradakiText = sr.Text;
                if (string.IsNullOrWhiteSpace(siradakiText)) break;
                if (siradakiOnAir) await Broadcaster.Update("siradaki-1", SiradakiData()); else await TakeSiradaki();
                break;
            case "GeriSayim":
                if (Read<GeriSayim>(j) is not { } gs) break;
                cdTitle = gs.Title; cdDone = gs.DoneText;
                // The target is an absolute UTC time in ms, and negative minutes count as 0, so 5
                // gives now + 300000 ms.
                cdTargetMs = DateTimeOffset.UtcNow.AddMinutes(Math.Max(0, gs.Minutes)).ToUnixTimeMilliseconds();
                await TakeGeriSayim();
                break;
            case "Skor":
                // Status is stored only when non-blank, but the score graphic is taken or updated
                // either way.
                if (Read<Skor>(j) is { } sk && !string.IsNullOrWhiteSpace(sk.Status))
                { statusText = sk.Status; await Persist(); }
                if (onAir) await PushIfOnAir(); else await Take();
                break;
            case "Kadro":
                // TeamId 0 means no team, and nothing changes.
                if (Read<Kadro>(j) is not { } kd || kd.TeamId == 0) break;
                lineupTeamId = kd.TeamId;
                await LoadLineupPlayers();
                await TakeLineup();
                break;
            case "Logo":
                break;
            case "Olay":
                if (Read<Olay>(j) is not { } ol) break;
                // 0 means "use 6 s", and the result is then clamped to 2–30: 1 gives 2, 45 gives
                // 30.
                eventDurationSec = Math.Clamp(ol.DurationSec == 0 ? 6 : ol.DurationSec, 2, 30);
                eventMinute = ol.Minute;
                if (ol.Type == "card")
                { cardSide = ol.Side; await TakeCard(string.IsNullOrEmpty(ol.Text) ? "yellow" : ol.Text, ol.Player, ol.Number, ol.Side); }
                else if (ol.Type == "sub")
                { subSide = ol.Side; subIn = ol.PlayerIn; subNumberIn = ol.NumberIn; subOut = ol.PlayerOut; subNumberOut = ol.NumberOut; await TakeSub(); }
                else
                { infoSubtitle = ol.Subtitle; await TakeInfo(ol.Text); }
                break;
            default:
                // Takes only when that graphic is not already on air and can be taken.
                if (!AirFor(d) && CanTakeFor(d)) await SelTakeFor(d);
                break;
        }
    }

    /// <summary>Masaüstü maç paneli görünsün mü — yayın profiline göre.</summary>
    private bool ShowMatchDesk => BroadcastProfileCatalog.Find(profileId).UsesMatchDesk;

    /// <summary>
    /// The "masa" tab falls back to "skor" when the broadcast profile has no match desk.
    /// </summary>
    private string SkorTab => skorTab == "masa" && !ShowMatchDesk ? "skor" : skorTab;

    /// <summary>
    /// 0 is checked first so that an unset home or away id never matches. An id of neither team
    /// gets a new empty list.
    /// </summary>
    private List<Player> DeskPlayers(int teamId) =>
        teamId == 0 ? new() : teamId == homeTeamId ? deskHome : teamId == awayTeamId ? deskAway : new();

    private async Task LoadDeskSquads()
    {
        await using var db = await DbFactory.CreateDbContextAsync();
        // Starters come first, then by Order, with Id as a stable tie-break.
        deskHome = homeTeamId == 0 ? new()
            : await db.Players.Where(p => p.TeamId == homeTeamId)
                .OrderByDescending(p => p.IsStarter).ThenBy(p => p.Order).ThenBy(p => p.Id).ToListAsync();
        deskAway = awayTeamId == 0 ? new()
            : await db.Players.Where(p => p.TeamId == awayTeamId)
                .OrderByDescending(p => p.IsStarter).ThenBy(p => p.Order).ThenBy(p => p.Id).ToListAsync();
    }

    /// <summary>Spora göre hazır olay şablonları.</summary>
    private SporOlayDef[] SporOlaylari => sport switch
    {
        Sport.Basketbol => new[] {
            new SporOlayDef("🎯", "3 SAYI!", true), new SporOlayDef("🏀", "SMAÇ!", true),
            new SporOlayDef("🎯", "SERBEST ATIŞ", true), new SporOlayDef("✋", "FAUL", true),
            new SporOlayDef("🔄", "RİBAUND", true), new SporOlayDef("⏸", "MOLA", false),
            new SporOlayDef("⏱", "24 SANİYE", false), new SporOlayDef("🔁", "OYUNCU DEĞİŞİKLİĞİ", false),
        },
        Sport.Voleybol => new[] {
            new SporOlayDef("💥", "AS SERVİS", true), new SporOlayDef("🧱", "BLOK", true),
            new SporOlayDef("🔨", "SMAÇ", true), new SporOlayDef("⏸", "MOLA", false),
            new SporOlayDef("📺", "CHALLENGE", false), new SporOlayDef("🏐", "SET TOPU", false),
            new SporOlayDef("🏆", "MAÇ TOPU", false),
        },
        _ => new[] {
            new SporOlayDef("🚩", "KORNER", false), new SporOlayDef("⚠", "PENALTI", true),
            new SporOlayDef("🚫", "OFSAYT", true), new SporOlayDef("✋", "FAUL", true),
            new SporOlayDef("📺", "VAR İNCELEMESİ", false), new SporOlayDef("🔵", "SERBEST VURUŞ", false),
            new SporOlayDef("🧤", "KURTARIŞ", true), new SporOlayDef("⏱", "DEVRE ARASI", false),
            new SporOlayDef("🏁", "MAÇ SONU", false),
        },
    };

    private void SelectPlayer(Player p, int side)
    {
        // Clicking the selected player again deselects it, and the side is still updated.
        selPlayer = selPlayer?.Id == p.Id ? null : p;
        selPlayerSide = side;
    }

    /// <summary>Seçili maç olayı şablonunu yayına al — şablon oyuncu istiyorsa seçili oyuncuyla.</summary>
    private async Task TakeSporOlay(SporOlayDef o)
    {
        var pl = o.OyuncuIle ? selPlayer : null;
        // The side comes from the selected player, or 0 with no selection. Team colours are sent
        // only when the template carries a player; otherwise a fixed away colour is used.
        var (_, teamC) = EventTeam(pl != null ? selPlayerSide : (selPlayer != null ? selPlayerSide : 0));
        await Broadcaster.TakeTransient(new GraphicCommand(EventInst, "SporOlay",
            new { icon = o.Ikon, label = OlayEtiket(o), player = pl?.Name ?? "", number = pl is { Number: > 0 } ? pl.Number.ToString() : "",
                  colorHome = pl != null ? teamC : "", colorAway = pl != null ? teamC : "#2563eb", minute = EventMinute(), dur = EventDurMs() }));
        // ScoreDelta 0 means undoing this only clears the graphic and leaves the score unchanged.
        lastEvent = new LastEvent($"{OlayEtiket(o)}{(pl != null ? " · " + pl.Name : "")}", selPlayerSide == 0, 0);
    }

    // ---------- #264 Maç olayı masası ----------

    /// <summary>Disiplin kaydı — sarı/kırmızı kart.</summary>
    private async Task DeskCard(Player p, int side, string type)
    {
        cardSide = side; cardPlayer = p.Name;
        await TakeCard(type, p.Name, p.Number is > 0 ? p.Number.ToString() : "", side);
        lastEvent = new LastEvent((type == "red" ? L.T("akis.opt.kirmizi") : L.T("akis.opt.sari")) + " · " + p.Name, side == 0, 0);
    }

    /// <summary>Gol/sayı — skoru 1 artırır ve ekranda olay olarak gösterir.</summary>
    private async Task DeskGoal(Player p, int side)
    {
        if (side == 0) homeScore++; else awayScore++;
        await Persist();
        await PushIfOnAir();
        var (tn, tc) = EventTeam(side);
        await Broadcaster.TakeTransient(new GraphicCommand(EventInst, "Gol",
            new { glabel = "GOL!", player = p.Name, number = p.Number is > 0 ? p.Number.ToString() : "",
                  colorHome = tc, teamName = tn, minute = EventMinute(), score = $"{homeScore}–{awayScore}", dur = EventDurMs() }));
        // ScoreDelta 1 lets UndoLastEvent take the point back off the same side.
        lastEvent = new LastEvent("gol · " + p.Name, side == 0, 1);
    }

    /// <summary>Değişiklik — ilk oyuncu "çıkan", ikincisi "giren" olarak seçilir (TakeSub).</summary>
    private async Task DeskSub(Player p, int side)
    {
        // Two clicks make a substitution: the first stores the outgoing player, and a click on a
        // player from the other team starts over with that player. Clicking the pending player
        // again cancels.
        if (subPendingOut == null || subPendingOut.TeamId != p.TeamId) { subPendingOut = p; return; }
        if (subPendingOut.Id == p.Id) { subPendingOut = null; return; }
        var cikan = subPendingOut; subPendingOut = null;
        subSide = side;
        subOut = cikan.Name; subNumberOut = cikan.Number is > 0 ? cikan.Number.ToString() : "";
        subIn = p.Name; subNumberIn = p.Number is > 0 ? p.Number.ToString() : "";
        await TakeSub();
        lastEvent = new LastEvent($"{L.T("akis.opt.degisiklik")} · {cikan.Name} → {p.Name}", side == 0, 0);
    }

    private async Task UndoLastEvent()
    {
        if (lastEvent is not { } ev) return;
        await Broadcaster.ClearTransient(EventInst);
        if (ev.ScoreDelta != 0)
        {
            // The score never goes below zero. A home score of 0 undone by 1 stays 0.
            if (ev.Home) homeScore = Math.Max(0, homeScore - ev.ScoreDelta); else awayScore = Math.Max(0, awayScore - ev.ScoreDelta);
            await Persist();
            await PushIfOnAir();
        }
        // Only one step can be undone: after this, a second undo returns at once.
        lastEvent = null;
    }

    /// <summary>Masadan ilk 11 Canlı/Kapat.</summary>
    private async Task ToggleDeskLineup(int teamId)
    {
        // The same team on air toggles off, while another team replaces the one on air.
        if (lineupOnAir && lineupTeamId == teamId) { await ClearLineupGfx(); return; }
        lineupTeamId = teamId;
        await LoadLineupPlayers();
        await TakeLineup();
    }

    private IEnumerable<Player> Ilk11(int teamId) =>
        DeskPlayers(teamId).Where(p => p.IsStarter).OrderBy(p => p.Order).ThenBy(p => p.Id);

    /// <summary>
    /// Both teams must be set and each needs at least one starter.
    /// </summary>
    private bool CanTakeLineup2 => homeTeamId > 0 && awayTeamId > 0
        && Ilk11(homeTeamId).Any() && Ilk11(awayTeamId).Any();

    private object Lineup2Data() => new
    {
        title = L.T("yayin.ilk11ler"),
        home = afj(homeTeamId),
        away = afj(awayTeamId),
    };

    private async Task TakeLineup2()
    {
        if (!CanTakeLineup2) return;
        await Broadcaster.TakePersistent(new GraphicCommand("lineup-pair", "KadroCift", Lineup2Data()));
        lineup2OnAir = true;
    }

    private async Task ClearLineup2Gfx()
    {
        await Broadcaster.ClearPersistent("lineup-pair");
        lineup2OnAir = false;
    }

    private IEnumerable<Player> lineupStarters => lineupPlayers.Where(p => p.IsStarter).OrderBy(p => p.Order).ThenBy(p => p.Id);

    private async Task LoadLineupPlayers()
    {
        // Team 0 gives an empty list, which TakeLineup then refuses.
        if (lineupTeamId == 0) { lineupPlayers = new(); return; }
        await using var db = await DbFactory.CreateDbContextAsync();
        lineupPlayers = await db.Players.Where(p => p.TeamId == lineupTeamId).OrderBy(p => p.Order).ThenBy(p => p.Id).ToListAsync();
    }

    /// <summary>Takım, ilk 11 başlığı ve oyuncularla yayın verisi.</summary>
    private object LineupData()
    {
        var tm = teams.FirstOrDefault(x => x.Id == lineupTeamId);
        return new
        {
            team = tm == null ? null : new { name = tm.Name, logo = tm.LogoPath, colorHome = tm.Color1, colorAway = tm.Color2 },
            title = L.T("yayin.ilk11"),
            players = lineupStarters.Select(p => new { number = p.Number, name = p.Name, position = p.Position }).ToList(),
        };
    }

    private async Task TakeLineup()
    {
        // With no starters nothing is sent and lineupOnAir keeps its value.
        if (lineupTeamId == 0 || !lineupStarters.Any()) return;
        SceneState.SetLineupTeamId(lineupTeamId);
        await Broadcaster.TakeLineup(new GraphicCommand("lineup-1", "Lineup", LineupData()));
        lineupOnAir = true;
    }

    /// <summary>İlk 11 grafiğini yayından kaldırır.</summary>
    private async Task ClearLineupGfx()
    {
        await Broadcaster.ClearLineup("lineup-1");
        lineupOnAir = false;
    }

    private string[] StatusPresetsRaw => sport switch
    {
        Sport.Basketbol => new[] { "1. ÇEYREK", "2. ÇEYREK", "3. ÇEYREK", "4. ÇEYREK", "UZATMA", "MAÇ SONU" },
        Sport.Voleybol => new[] { "1. SET", "2. SET", "3. SET", "4. SET", "5. SET", "MAÇ SONU" },
        _ => new[] { "1. YARI", "İLK YARI", "2. YARI", "UZATMA", "MAÇ SONU" },
    };

    /// <summary>
    /// Looks up "durum." + preset and falls back to the raw text when there is no translation.
    /// </summary>
    private string[] StatusPresets => StatusPresetsRaw.Select(x => L.TOr("durum." + x, x)).ToArray();

    private string[] InfoPresetsRaw => sport switch
    {
        Sport.Basketbol => new[] { "24 SANİYE", "5 SANİYE", "MOLA", "FAUL", "SAYI!", "3'LÜK!" },
        Sport.Voleybol => new[] { "MOLA", "CHALLENGE", "ACE", "BLOK", "SET TOPU", "MAÇ TOPU" },
        _ => new[] { "GOL!", "PENALTI", "KORNER", "OFSAYT", "VAR", "SERBEST VURUŞ" },
    };

    private string[] InfoPresets => InfoPresetsRaw.Select(x => L.TOr("duyuru." + x, x)).ToArray();

    // ---------- Sahneler / pencereler ----------

    private bool windowsOnAir => liveSceneId != null;

    /// <summary>
    /// Screen order runs top-to-bottom, then left-to-right.
    /// </summary>
    private IEnumerable<LayoutWindow> OrderedLiveWindows => winOrderScreen
        ? liveWindows.OrderBy(w => w.Y).ThenBy(w => w.X)
        : liveWindows.OrderBy(w => w.Order).ThenBy(w => w.Id);

    /// <summary>
    /// Counts only windows that have a mixer source name mapped.
    /// </summary>
    private int MappedWindowCount => liveWindows.Count(w => !string.IsNullOrWhiteSpace(MixerControlService.SourceNameOf(Mix, w)));

    /// <summary>İşlem çubuğundaki ⇄ Yerleşim / ▭ Ekran düğmeleri için stil.</summary>
    private string WinTabStyle(bool screenTab) => "font-size:12px;font-weight:600;padding:7px 13px;border:none;cursor:pointer;"
        + (winOrderScreen == screenTab ? "background:#202737;color:#cfd6e4;" : "background:transparent;color:#7c8aa0;");

    private string EventMinute()
    {
        // A minute typed in by the operator always overrides the clock.
        if (!string.IsNullOrWhiteSpace(eventMinute)) return eventMinute;
        if (!ClockRunning && clockBaseSec == 0) return "";                         // saat hiç başlamadı — dakika boş kalsın
        // The minute counts the one in progress: 0 s shows 1', 59 s shows 1', and 125 s shows 3'.
        return (ClockNowSec / 60 + 1) + "'";
    }
}

/*
 * Operator desk for live broadcast graphics. Each desk object (YObj) has an on-air flag, a
 * readiness check and a take; most also have a clear. AirFor, CanTakeFor, SelTakeFor and
 * SelToggleFor route buttons, hotkeys and rundown rows to those methods. Take methods send
 * GraphicCommands through GraphicsBroadcaster and set their flag, and Update pushes new data only
 * while the flag is set. Match, clock and scene settings are written to the Matches and
 * SceneConfigs rows with Id 1, using a fresh DbContext per call, and live scene windows also go to
 * the mixer when AutoConnect is on. After the first render it subscribes to state events, starts a
 * one-second tick loop and loads JS modules for hotkeys and image panning; DisposeAsync undoes all
 * of these.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.EntityFrameworkCore;
using JalvaVik.Web.Services;
using JalvaVik.Domain;
using JalvaVik.Infrastructure.Services;
using JalvaVik.Web.Components.Layout;
using JalvaVik.Web.Components.Shared;
using JalvaVik.Infrastructure.Data;
using JalvaVik.Web.Hubs;
using static JalvaVik.Web.Services.RundownData;
using Microsoft.AspNetCore.Components.Forms;

namespace JalvaVik.Web.Components.Pages;

[Route("/panel")]
[Route("/yayin")]
[Layout(typeof(ConsoleLayout))]
public partial class Panel : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// lineupTeamId is the team whose starters the single lineup graphic shows, and 0 means none.
    /// cardSide and subSide are passed to EventTeam, where 0 picks the home team and any other
    /// value the away team.
    /// </summary>
    private int lineupTeamId, cardSide, subSide;
    /// <summary>
    /// Set by TakeLineup2 and TakeLineup, reset by their Clear methods and by ClearAllGfx; AirFor
    /// and RunItem read them to decide what to clear.
    /// </summary>
    private bool lineup2OnAir;
    private bool lineupOnAir;
    /// <summary>
    /// A team id of 0 means no team is picked: DeskPlayers returns an empty list, Persist stores
    /// null, and QuickGoal and the e/k hotkeys do nothing for that side.
    /// </summary>
    private int homeTeamId;
    private int awayTeamId;
    /// <summary>
    /// Scores never drop below 0, because ChangeScore and UndoLastEvent clamp with Math.Max.
    /// </summary>
    private int homeScore;
    private int awayScore;

    /// <summary>
    /// Reset to false whenever SelectObject picks a desk.
    /// </summary>
    private bool akisSekmesi;
    private Rundown? aktifAkis;
    /// <summary>
    /// liveItemId is the rundown row that last ran. imlecIndex points one past it, so AkisSonraki
    /// runs akisSatirlari[imlecIndex] and AkisOnceki runs akisSatirlari[imlecIndex - 2].
    /// </summary>
    private int? liveItemId;
    private int imlecIndex;
    private int? selItemId;
    private string? akisFlas;
    /// <summary>
    /// SelectPlayer toggles selPlayer off when the same player is clicked again, but selPlayerSide
    /// keeps the side of the last click even after the deselect.
    /// </summary>
    private Player? selPlayer;
    private int selPlayerSide;
    /// <summary>
    /// First player clicked for a substitution; DeskSub holds it here until a second player from
    /// the same team is clicked.
    /// </summary>
    private Player? subPendingOut;
    /// <summary>
    /// The last event-desk action, used by UndoLastEvent; ScoreDelta is 1 for goals and 0 for
    /// cards, substitutions and templates.
    /// </summary>
    private LastEvent? lastEvent;

    /// <summary>
    /// Scoreboard on-air flag. PushIfOnAir sends score, set and clock changes only while it is
    /// true.
    /// </summary>
    private bool onAir;
    /// <summary>
    /// Scene whose windows are on the output; windowsOnAir is derived from it, and ClearAllGfx and
    /// ClearWindows read its old value to hide that scene's mixer sources.
    /// </summary>
    private int? liveSceneId;
    private string? mixerBindMsg;
    private bool tickerOnAir;

    /// <summary>
    /// Media path returned by Media.SaveAsync. An empty value blocks TakeContent and the pan
    /// editor.
    /// </summary>
    private string? contentImage;
    private string? contentError;
    /// <summary>
    /// Offsets and contentZoomPct come back from content-pan.js through OnContentPan, and ResetPan
    /// sets them to 0/0/100.
    /// </summary>
    private int contentOffsetX;
    private int contentOffsetY;
    private bool contentOnAir;
    private ElementReference panEl;
    private ElementReference panImg;
    /// <summary>
    /// panModule and keysModule are JS module references imported lazily in OnAfterRenderAsync and
    /// disposed in DisposeAsync.
    /// </summary>
    private IJSObjectReference? panModule;
    /// <summary>
    /// One DotNetObjectReference is shared by both modules so JS can call OnHotkey and
    /// OnContentPan. It is created once with ??= and disposed last in DisposeAsync.
    /// </summary>
    private DotNetObjectReference<Panel>? selfRef;
    /// <summary>
    /// While false, the next render with the Gorsel desk open and an image loaded calls content-pan
    /// init; SelectObject, OnContentSelected and a JS disconnect set it back to false.
    /// </summary>
    private bool panInited;
    /// <summary>
    /// kapandi is set first thing in DisposeAsync; OnAfterRenderAsync checks it after each module
    /// import, because disposal can run while an import is awaited.
    /// </summary>
    private bool subscribed, kapandi;

    /// <summary>
    /// Clock model: clockBaseSec is the shown value at the moment clockRunningSince was taken, and
    /// a null clockRunningSince means stopped. For example, base 600 in "down" mode, started 125 s
    /// ago, shows 475 s.
    /// </summary>
    private int clockBaseSec;
    private DateTimeOffset? clockRunningSince;
    private bool clockVisible;

    /// <summary>
    /// Sets are clamped to 0–5 by ChangeSets and only appear in setText when either side is above
    /// 0.
    /// </summary>
    private int homeSets, awaySets;

    private bool mixerConnected;
    private MixerStatus? mixerStatus;
    /// <summary>
    /// Reference to the source-binding component; every use checks it for null, since it may not be
    /// rendered.
    /// </summary>
    private ObsBindPrompt? obsBind;
    private List<ObsScenePlan>? obsSetup;
    private bool obsSetupBusy;
    private string? obsSetupMsg;

    private bool bantOnAir;
    private string? bantImageError;

    /// <summary>
    /// Instance id under which the scoreboard is taken, updated and cleared.
    /// </summary>
    private const string Inst = "scoreboard-1";
    private bool isimlikOnAir;
    private YObj? sel;
    private bool profileCustomized; // Profil stili seçili kartta özelleştirildi mi?
    private bool cdOnAir;
    /// <summary>
    /// Countdown target in Unix milliseconds. TakeGeriSayim and CanTakeFor refuse a target that is
    /// not in the future.
    /// </summary>
    private long cdTargetMs;
    private bool pollOnAir;
    private bool alintiOnAir;

    /// <summary>
    /// Letters handed out in catalog order to non-transient objects for hotkeys. The pool leaves
    /// out E, K and S, which OnHotkey uses for match shortcuts.
    /// </summary>
    private const string NesneTusHavuzu = "QWRTYUOPADFGHJLZXCVBNM";

    /// <summary>
    /// Shared instance id for call-to-action transients, so a new one replaces the one showing.
    /// </summary>
    private const string CagriInst = "cagri";
    private bool reklamOnAir;
    private string? reklamLogo;
    private int reklamDk;
    /// <summary>
    /// End time of the ad graphic in Unix ms, where 0 means no end. TakeReklam and
    /// OnReklamDkChanged compute it from reklamDk.
    /// </summary>
    private long reklamUntilMs;
    private bool siradakiOnAir;
    /// <summary>
    /// Single transient instance shared by goals, cards, substitutions, info, bumpers and
    /// templates, so each new event replaces the previous one and ClearEvents or UndoLastEvent
    /// clears whichever is showing.
    /// </summary>
    private const string EventInst = "event";
    private const bool Kisayollar = true;
    private bool qaAyar;

    private IJSObjectReference? keysModule;
    /// <summary>
    /// Cancelled in DisposeAsync to end TickLoop.
    /// </summary>
    private CancellationTokenSource? tickCts;

    // ---- nesne eşlemesi ----

    /// <summary>A rundown element's kind as a desk object; null for a kind the desk has no object for.</summary>
    private static YObj? ParseYObj(string? kind) =>
        Enum.TryParse<YObj>(kind, ignoreCase: true, out var o) && Enum.IsDefined(o) ? o : null;

    /// <summary>Hidden objects come as the catalog keys' CSV; unknown keys are dropped.</summary>
    private static HashSet<YObj> ParseHidden(string? csv) =>
        BroadcastProfileCatalog.Parse(csv).Select(ParseYObj).OfType<YObj>().ToHashSet();

    /// <summary>
    /// A null object is never hidden; otherwise membership in hiddenObjs decides.
    /// </summary>
    private bool IsHidden(YObj? o) => o is { } v && hiddenObjs.Contains(v);

    /// <summary>Instant (transient) objects: shown for a moment, never held on air, so no hotkey.</summary>
    private static bool Anlik(YObj o) => o is YObj.Olay or YObj.Gecis or YObj.Cagri;

    /// <summary>
    /// The clock counts as running exactly when it has a start anchor.
    /// </summary>
    private bool ClockRunning => clockRunningSince != null;

    /// <summary>
    /// Looks up the template label under "olay." + Etiket, passing the raw Etiket as the fallback
    /// argument.
    /// </summary>
    private string OlayEtiket(SporOlayDef o) => L.TOr("olay." + o.Etiket, o.Etiket);

    /// <summary>
    /// Ticker uses the local tickerOnAir flag, while Kulak and Saat read the persisted
    /// cfg.KulakActive and cfg.ClockActive. Olay, Gecis and Cagri are transient and fall to false,
    /// so RunItem and the toggle never try to clear them.
    /// </summary>
    private bool AirFor(YObj o) => o switch
    {
        YObj.Skor => onAir, YObj.Kusak => bantOnAir, YObj.Kadro => lineupOnAir, YObj.KadroCift => lineup2OnAir,
        YObj.Gorsel => contentOnAir, YObj.Pencere => windowsOnAir, YObj.Ticker => tickerOnAir, YObj.Kulak => cfg.KulakActive,
        YObj.Isimlik => isimlikOnAir, YObj.Saat => cfg.ClockActive, YObj.GeriSayim => cdOnAir, YObj.Anket => pollOnAir,
        YObj.Alinti => alintiOnAir, YObj.Siradaki => siradakiOnAir, YObj.Reklam => reklamOnAir,
        _ => false,
    };

    /// <summary>Whether the desk holds enough to take the object on air.</summary>
    private bool CanTakeFor(YObj o) => o switch
    {
        YObj.Kusak => !string.IsNullOrWhiteSpace(bantTitle),
        YObj.Isimlik => !string.IsNullOrWhiteSpace(guestName),
        YObj.Kadro => lineupTeamId != 0 && lineupStarters.Any(),
        YObj.KadroCift => CanTakeLineup2,
        YObj.Gorsel => !string.IsNullOrEmpty(contentImage),
        YObj.Pencere => scenes.Any(),
        YObj.Ticker => !string.IsNullOrWhiteSpace(cfg.TickerText),
        YObj.Kulak => !string.IsNullOrWhiteSpace(cfg.KulakText),
        YObj.GeriSayim => cdTargetMs > DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
        YObj.Anket => CanTakePoll,
        YObj.Alinti => !string.IsNullOrWhiteSpace(alintiText),
        YObj.Siradaki => !string.IsNullOrWhiteSpace(siradakiText),
        YObj.Cagri => callToActions.Any(),
        YObj.Reklam => CanTakeReklam,
        YObj.Olay => !string.IsNullOrWhiteSpace(infoText),
        _ => true,
    };

    /// <summary>Takes the object with the desk's current values.</summary>
    private Task SelTakeFor(YObj o) => o switch
    {
        YObj.Skor => Take(), YObj.Olay => TakeInfo(infoText), YObj.Kusak => TakeBant(), YObj.Kadro => TakeLineup(),
        YObj.KadroCift => TakeLineup2(), YObj.Gorsel => TakeContent(), YObj.Pencere => ShowWindows(), YObj.Gecis => TakeBumper(),
        YObj.Ticker => ShowTicker(), YObj.Kulak => ShowKulak(), YObj.Isimlik => TakeIsimlik(), YObj.Saat => ShowClock(),
        YObj.GeriSayim => TakeGeriSayim(), YObj.Anket => TakeAnket(), YObj.Alinti => TakeAlinti(), YObj.Siradaki => TakeSiradaki(),
        YObj.Cagri => callToActions.Count > 0 ? PlayCagri(callToActions[0]) : Task.CompletedTask,
        YObj.Reklam => TakeReklam(),
        _ => Task.CompletedTask,
    };

    /// <summary>Clears the object when it is on air, else takes it.</summary>
    private Task SelToggleFor(YObj o) => !AirFor(o) ? SelTakeFor(o) : o switch
    {
        YObj.Skor => Clear(), YObj.Kusak => ClearBantGfx(), YObj.Kadro => ClearLineupGfx(), YObj.KadroCift => ClearLineup2Gfx(),
        YObj.Gorsel => ClearContentGfx(), YObj.Pencere => HideWindows(), YObj.Ticker => HideTicker(), YObj.Kulak => HideKulak(),
        YObj.Isimlik => ClearIsimlikGfx(), YObj.Saat => HideClock(), YObj.GeriSayim => ClearGeriSayimGfx(), YObj.Anket => ClearAnketGfx(),
        YObj.Alinti => ClearAlintiGfx(), YObj.Siradaki => ClearSiradakiGfx(), YObj.Reklam => ClearReklamGfx(),
        _ => Task.CompletedTask,
    };

    /// <summary>Choosing another desk; the image pan editor is set up again when its desk comes back.</summary>
    private void SelectObject(YObj o)
    {
        // Leaving the Gorsel desk drops panInited, so that OnAfterRenderAsync calls content-pan
        // init again against the new elements when the desk comes back.
        if (sel == YObj.Gorsel && o != YObj.Gorsel) panInited = false;
        sel = o;
        akisSekmesi = false;
    }

    // ---- yayın akışı ----

    private bool ShowRundown => BroadcastProfileCatalog.Find(profileId).UsesRundown;

    /// <summary>The rundown marked on air comes first; otherwise the first one.</summary>
    private async Task LoadRundowns(int? id = null)
    {
        // Each load uses its own short-lived context; rows are read untracked, so edits here never
        // write back.
        await using var db = await DbFactory.CreateDbContextAsync();
        rundowns = await db.Rundowns.OrderBy(r => r.Order).ThenBy(r => r.Id).AsNoTracking().ToListAsync();
        // Picks the requested id, else cfg.ActiveRundownId, else the first rundown. An id that
        // matches nothing also falls back to the first. With no rundowns, aktifAkis is null and
        // rows and elements become empty.
        aktifAkis = rundowns.FirstOrDefault(r => r.Id == (id ?? cfg.ActiveRundownId)) ?? rundowns.FirstOrDefault();
        (akisSatirlari, akisElemanlari) = aktifAkis is null ? (new(), new()) : await RundownData.LoadRowsAsync(db, aktifAkis.Id);
        // Switching rundowns forgets the live row and puts the cursor back at the top, so
        // AkisSonraki next runs row 0.
        liveItemId = null;
        imlecIndex = 0;
        // Selection starts on the first row, or null when the rundown has no rows.
        selItemId = akisSatirlari.FirstOrDefault()?.Id;
    }

    /// <summary>
    /// Reloads everything for the chosen rundown, which resets the live row and cursor as well.
    /// </summary>
    private Task AkisSec(int id) => LoadRundowns(id);

    /// <summary>
    /// Runs a row: a scene row first clears what is on air that neither the rundown keeps nor the
    /// row uses, then applies its window mode; every row then applies its elements in order.
    /// </summary>
    private async Task RunItem(RundownItem it)
    {
        // A row with no stored elements runs with an empty list, so a scene row can still clear
        // graphics and switch windows.
        var elemanlar = akisElemanlari.GetValueOrDefault(it.Id) ?? new();
        // Moment rows skip the clearing and window steps and only layer their elements over
        // whatever is on air.
        if (!it.IsMoment)
        {
            // Objects named in the rundown's KeepObjects CSV survive a scene change.
            var kalir = new HashSet<YObj>(ParseHidden(aktifAkis?.KeepObjects));
            // Objects this row's own elements use are kept too, so ApplyElement updates them in
            // place instead of clearing and retaking them.
            kalir.UnionWith(elemanlar.Select(e => ParseYObj(e.Kind)).OfType<YObj>());
            // Windows are never toggled by the loop below; WindowMode alone decides them.
            kalir.Add(YObj.Pencere);
            // Each on-air object not kept is passed to SelToggleFor, which clears it because
            // AirFor is true. Objects are visited in YObj declaration order.
            foreach (var o in Enum.GetValues<YObj>().Where(o => AirFor(o) && !kalir.Contains(o)))
                await SelToggleFor(o);
            // "sahne" with a SceneId takes that scene live and "kaldir" clears the windows; any
            // other WindowMode leaves the windows as they are.
            if (it.WindowMode == "sahne" && it.SceneId is int sid) await GoLive(sid);
            else if (it.WindowMode == "kaldir") await ClearWindows();
        }
        // Elements are awaited one by one in list order, so a later element sees desk fields set
        // by an earlier one.
        foreach (var el in elemanlar) await ApplyElement(el);
        liveItemId = it.Id;
        selItemId = it.Id;
        // The cursor moves one past the row that ran. Running index 2 sets it to 3, so Next runs
        // index 3 and Previous runs index 1. A row not in the list gives IndexOf -1, which puts
        // the cursor at 0.
        imlecIndex = akisSatirlari.IndexOf(it) + 1;
        // Name of the row just run, kept for the desk to show.
        akisFlas = it.Name;
    }

    /// <summary>
    /// At the end of the list nothing runs.
    /// </summary>
    private Task AkisSonraki() => imlecIndex < akisSatirlari.Count ? RunItem(akisSatirlari[imlecIndex]) : Task.CompletedTask;
    /// <summary>
    /// Previous needs at least two rows behind the cursor: with imlecIndex 1 the first row is the
    /// one just run, so nothing happens.
    /// </summary>
    private Task AkisOnceki() => imlecIndex >= 2 ? RunItem(akisSatirlari[imlecIndex - 2]) : Task.CompletedTask;


    private async Task ApplyElement(RundownElement el)
    {
        // Elements whose Kind is not a YObj name are skipped before any JSON is read.
        if (ParseYObj(el.Kind) is not { } d) return;
        string j = el.DataJson; // az sonraki yield'dan sonra el dispose edilebilir
        // The switch compares Kind exactly, while ParseYObj ignores case, so a kind that differs
        // only in case reaches default. Default takes the object with the desk's current values.
        switch (el.Kind)
        {
            case "Kusak":
                // If Read yields null, the element is skipped and the desk is left unchanged.
                if (Read<Kusak>(j) is not { } k) break;
                // Empty Style and Layout fall back to "breaking" and "left". These desk fields are
                // overwritten even when the title then turns out blank.
                bantTitle = k.Title; bantSubtitle = k.Subtitle; bantStyle = string.IsNullOrEmpty(k.Style) ? "breaking" : k.Style; bantLayout = string.IsNullOrEmpty(k.Layout) ? "left" : k.Layout;
                if (string.IsNullOrWhiteSpace(bantTitle)) break;
                // When the band is already on air it is updated in place, with no out/in
                // animation; otherwise it is taken.
                if (bantOnAir) await Broadcaster.Update("bant-1", BantData()); else await TakeBant();
                break;
            case "Isimlik":
                if (Read<Isimlik>(j) is not { } n) break;
                // Empty Variant falls back to "blok"; a blank name stops before airing but still
                // leaves the desk fields changed.
                guestName = n.Name; guestTitle = n.Title; isimlikVariant = string.IsNullOrEmpty(n.Variant) ? "blok" : n.Variant;
                if (string.IsNullOrWhiteSpace(guestName)) break;
                if (isimlikOnAir) await Broadcaster.Update("isimlik-1", IsimlikData()); else await TakeIsimlik();
                break;
            case "Ticker":
                if (Read<Ticker>(j) is not { } t) break;
                // Blank text keeps the current ticker text, and the ticker is shown either way.
                if (!string.IsNullOrWhiteSpace(t.Text)) cfg.TickerText = t.Text;
                await ShowTicker();
                break;
            case "Kulak":
                if (Read<Kulak>(j) is not { } ku) break;
                if (!string.IsNullOrWhiteSpace(ku.Text)) cfg.KulakText = ku.Text;
                // Each Kulak field replaces the config only when non-blank, so an element can
                // change just the corner or just the style.
                if (!string.IsNullOrWhiteSpace(ku.Style)) cfg.KulakStyle = ku.Style;
                if (!string.IsNullOrWhiteSpace(ku.Corner)) cfg.KulakCorner = ku.Corner;
                await ShowKulak();
                break;
            case "Saat":
                // Unreadable clock data still shows the clock with its existing corner and flags.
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
                // The four slots are reset and the first four options copied in, so a fifth option
                // is dropped. The votes are zeroed. With fewer than two non-blank options
                // CanTakePoll fails and nothing airs.
                pollOpts = new[] { "", "", "", "" };
                for (int oi = 0; oi < (an.Options?.Length ?? 0) && oi < 4; oi++) pollOpts[oi] = an.Options![oi];
                pollVotes = new[] { 0, 0, 0, 0 };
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
                // A rotation of 0 or less keeps the desk's current value.
                if (rk.RotateSec > 0) reklamDonguSn = rk.RotateSec;
                if (!string.IsNullOrWhiteSpace(rk.SponsorIds))
                    reklamSponsorIds = rk.SponsorIds.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(x => int.TryParse(x.Trim(), out var v) ? v : 0).Where(id => id > 0).ToHashSet();
                // The Update path sends even if CanTakeReklam is false; only TakeReklam checks it.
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
                // Negative minutes count as 0. That puts the target at now, so TakeGeriSayim
                // refuses it as not in the future.
                cdTargetMs = DateTimeOffset.UtcNow.AddMinutes(Math.Max(0, gs.Minutes)).ToUnixTimeMilliseconds();
                await TakeGeriSayim();
                break;
            case "Skor":
                // The status text changes only when the element carries a non-blank one; the
                // scoreboard is then updated if on air, else taken.
                if (Read<Skor>(j) is { } sk && !string.IsNullOrWhiteSpace(sk.Status))
                { statusText = sk.Status; await Persist(); }
                if (onAir) await PushIfOnAir(); else await Take();
                break;
            case "Kadro":
                // Team 0 is skipped. Players are loaded before TakeLineup because it reads
                // lineupPlayers.
                if (Read<Kadro>(j) is not { } kd || kd.TeamId == 0) break;
                lineupTeamId = kd.TeamId;
                await LoadLineupPlayers();
                await TakeLineup();
                break;
            case "Logo":
                break;
            case "Olay":
                if (Read<Olay>(j) is not { } ol) break;
                // A duration of 0 means 6 s, and the result is clamped to 2–30: 45 becomes 30, and
                // 1 becomes 2.
                eventDurationSec = Math.Clamp(ol.DurationSec == 0 ? 6 : ol.DurationSec, 2, 30);
                eventMinute = ol.Minute;
                // Type "card" airs a card (text defaults to "yellow"), "sub" a substitution, and
                // anything else an info flash whose title is the element text.
                if (ol.Type == "card")
                { cardSide = ol.Side; await TakeCard(string.IsNullOrEmpty(ol.Text) ? "yellow" : ol.Text, ol.Player, ol.Number, ol.Side); }
                else if (ol.Type == "sub")
                { subSide = ol.Side; subIn = ol.PlayerIn; subNumberIn = ol.NumberIn; subOut = ol.PlayerOut; subNumberOut = ol.NumberOut; await TakeSub(); }
                else
                { infoSubtitle = ol.Subtitle; await TakeInfo(ol.Text); }
                break;
            default:
                // Kinds without their own case are taken only if not already on air and ready,
                // using whatever the desk currently holds.
                if (!AirFor(d) && CanTakeFor(d)) await SelTakeFor(d);
                break;
        }
    }

    /// <summary>Masaüstü maç paneli görünsün mü — yayın profiline göre.</summary>
    private bool ShowMatchDesk => BroadcastProfileCatalog.Find(profileId).UsesMatchDesk;

    /// <summary>
    /// The "masa" sub-tab falls back to "skor" when the broadcast profile has no match desk.
    /// </summary>
    private string SkorTab => skorTab == "masa" && !ShowMatchDesk ? "skor" : skorTab;

    /// <summary>
    /// Returns the cached squad for the home or away id. Id 0 or any other id gets a new empty
    /// list.
    /// </summary>
    private List<Player> DeskPlayers(int teamId) =>
        teamId == 0 ? new() : teamId == homeTeamId ? deskHome : teamId == awayTeamId ? deskAway : new();

    /// <summary>
    /// Starters come first, then Order and Id; Ilk11 and the desk buttons read these caches, so
    /// they must be reloaded when teams change.
    /// </summary>
    private async Task LoadDeskSquads()
    {
        await using var db = await DbFactory.CreateDbContextAsync();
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

    /// <summary>
    /// Clicking the selected player again deselects it.
    /// </summary>
    private void SelectPlayer(Player p, int side)
    {
        selPlayer = selPlayer?.Id == p.Id ? null : p;
        selPlayerSide = side;
    }

    /// <summary>Seçili maç olayı şablonunu yayına al — şablon oyuncu istiyorsa seçili oyuncuyla.</summary>
    private async Task TakeSporOlay(SporOlayDef o)
    {
        // Templates not marked OyuncuIle ignore the selected player.
        var pl = o.OyuncuIle ? selPlayer : null;
        // Both branches give selPlayerSide whenever a player is selected; otherwise side 0. The
        // team colour is only used when a player is attached.
        var (_, teamC) = EventTeam(pl != null ? selPlayerSide : (selPlayer != null ? selPlayerSide : 0));
        await Broadcaster.TakeTransient(new GraphicCommand(EventInst, "SporOlay",
            new { icon = o.Ikon, label = OlayEtiket(o), player = pl?.Name ?? "", number = pl is { Number: > 0 } ? pl.Number.ToString() : "",
                  colorHome = pl != null ? teamC : "", colorAway = pl != null ? teamC : "#2563eb", minute = EventMinute(), dur = EventDurMs() }));
        // ScoreDelta 0, so undo only removes the transient graphic.
        lastEvent = new LastEvent($"{OlayEtiket(o)}{(pl != null ? " · " + pl.Name : "")}", selPlayerSide == 0, 0);
    }

    // ---------- Maç olayı masası ----------

    /// <summary>Disiplin kaydı — sarı/kırmızı kart.</summary>
    private async Task DeskCard(Player p, int side, string type)
    {
        // cardSide and cardPlayer are kept so a later TakeCard without arguments reuses them.
        cardSide = side; cardPlayer = p.Name;
        // A number of 0 or less is sent as an empty string.
        await TakeCard(type, p.Name, p.Number is > 0 ? p.Number.ToString() : "", side);
        lastEvent = new LastEvent((type == "red" ? L.T("akis.opt.kirmizi") : L.T("akis.opt.sari")) + " · " + p.Name, side == 0, 0);
    }

    /// <summary>Gol/sayı — skoru 1 artırır ve ekranda olay olarak gösterir.</summary>
    private async Task DeskGoal(Player p, int side)
    {
        // The score is persisted and pushed before the goal graphic, so its score text already
        // includes this goal.
        if (side == 0) homeScore++; else awayScore++;
        await Persist();
        await PushIfOnAir();
        var (tn, tc) = EventTeam(side);
        await Broadcaster.TakeTransient(new GraphicCommand(EventInst, "Gol",
            new { glabel = "GOL!", player = p.Name, number = p.Number is > 0 ? p.Number.ToString() : "",
                  colorHome = tc, teamName = tn, minute = EventMinute(), score = $"{homeScore}–{awayScore}", dur = EventDurMs() }));
        // ScoreDelta 1 lets UndoLastEvent take the goal back off this side.
        lastEvent = new LastEvent("gol · " + p.Name, side == 0, 1);
    }

    /// <summary>Değişiklik — ilk oyuncu "çıkan", ikincisi "giren" olarak seçilir (TakeSub).</summary>
    private async Task DeskSub(Player p, int side)
    {
        // First click, or a click on a player of another team, only stores the outgoing player.
        // Example: click A then B of the same team, and A goes out while B comes in.
        if (subPendingOut == null || subPendingOut.TeamId != p.TeamId) { subPendingOut = p; return; }
        // Clicking the pending player again cancels the pair.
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
        // Undo removes whatever transient event is showing, and reverts the score only for goals.
        // The score is clamped at 0 and persisted.
        if (lastEvent is not { } ev) return;
        await Broadcaster.ClearTransient(EventInst);
        if (ev.ScoreDelta != 0)
        {
            if (ev.Home) homeScore = Math.Max(0, homeScore - ev.ScoreDelta); else awayScore = Math.Max(0, awayScore - ev.ScoreDelta);
            await Persist();
            await PushIfOnAir();
        }
        // Only one step back is kept.
        lastEvent = null;
    }

    /// <summary>Masadan ilk 11 Canlı/Kapat.</summary>
    private async Task ToggleDeskLineup(int teamId)
    {
        // The same team already on air clears the graphic. Another team replaces it without a
        // clear, by loading that squad and taking again.
        if (lineupOnAir && lineupTeamId == teamId) { await ClearLineupGfx(); return; }
        lineupTeamId = teamId;
        await LoadLineupPlayers();
        await TakeLineup();
    }

    /// <summary>
    /// Reads the desk caches, so it is empty until LoadDeskSquads has run for the team.
    /// </summary>
    private IEnumerable<Player> Ilk11(int teamId) =>
        DeskPlayers(teamId).Where(p => p.IsStarter).OrderBy(p => p.Order).ThenBy(p => p.Id);

    /// <summary>
    /// Both teams must be set and each must have at least one starter.
    /// </summary>
    private bool CanTakeLineup2 => homeTeamId > 0 && awayTeamId > 0
        && Ilk11(homeTeamId).Any() && Ilk11(awayTeamId).Any();

    /// <summary>
    /// Built fresh on each take from teams and the desk caches.
    /// </summary>
    private object Lineup2Data() => new
    {
        title = L.T("yayin.ilk11ler"),
        home = TeamInfo(homeTeamId),
        away = TeamInfo(awayTeamId),
    };

    private async Task TakeLineup2()
    {
        if (!CanTakeLineup2) return;
        // Taken under its own instance id, "lineup-pair", separate from the single lineup's
        // "lineup-1".
        await Broadcaster.TakePersistent(new GraphicCommand("lineup-pair", "KadroCift", Lineup2Data()));
        lineup2OnAir = true;
    }

    private async Task ClearLineup2Gfx()
    {
        await Broadcaster.ClearPersistent("lineup-pair");
        lineup2OnAir = false;
    }

    /// <summary>
    /// Computed on each access from lineupPlayers, which LoadLineupPlayers fills.
    /// </summary>
    private IEnumerable<Player> lineupStarters => lineupPlayers.Where(p => p.IsStarter).OrderBy(p => p.Order).ThenBy(p => p.Id);

    private async Task LoadLineupPlayers()
    {
        // No team means an empty list, so TakeLineup refuses.
        if (lineupTeamId == 0) { lineupPlayers = new(); return; }
        await using var db = await DbFactory.CreateDbContextAsync();
        lineupPlayers = await db.Players.Where(p => p.TeamId == lineupTeamId).OrderBy(p => p.Order).ThenBy(p => p.Id).ToListAsync();
    }

    /// <summary>Takım, ilk 11 başlığı ve oyuncularla yayın verisi.</summary>
    private object LineupData()
    {
        // An id missing from teams sends a null team block but still sends the players.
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
        // Needs a team and at least one starter.
        if (lineupTeamId == 0 || !lineupStarters.Any()) return;
        // Scene state learns the team before the graphic is sent.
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

    /// <summary>
    /// Status buttons per sport; football is the fallback for any sport not listed.
    /// </summary>
    private string[] StatusPresetsRaw => sport switch
    {
        Sport.Basketbol => new[] { "1. ÇEYREK", "2. ÇEYREK", "3. ÇEYREK", "4. ÇEYREK", "UZATMA", "MAÇ SONU" },
        Sport.Voleybol => new[] { "1. SET", "2. SET", "3. SET", "4. SET", "5. SET", "MAÇ SONU" },
        _ => new[] { "1. YARI", "İLK YARI", "2. YARI", "UZATMA", "MAÇ SONU" },
    };

    /// <summary>
    /// Localized under "durum." + raw text, with the raw text passed as fallback.
    /// </summary>
    private string[] StatusPresets => StatusPresetsRaw.Select(x => L.TOr("durum." + x, x)).ToArray();

    /// <summary>
    /// Quick info texts per sport, localized below under "duyuru.".
    /// </summary>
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
    /// Screen order sorts top to bottom, then left to right; otherwise the stored Order, then Id.
    /// </summary>
    private IEnumerable<LayoutWindow> OrderedLiveWindows => winOrderScreen
        ? liveWindows.OrderBy(w => w.Y).ThenBy(w => w.X)
        : liveWindows.OrderBy(w => w.Order).ThenBy(w => w.Id);

    /// <summary>
    /// Counts live windows that have a non-blank source name for the current mixer kind.
    /// </summary>
    private int MappedWindowCount => liveWindows.Count(w => !string.IsNullOrWhiteSpace(MixerControlService.SourceNameOf(Mix, w)));

    /// <summary>İşlem çubuğundaki ⇄ Yerleşim / ▭ Ekran düğmeleri için stil.</summary>
    private string WinTabStyle(bool screenTab) => "font-size:12px;font-weight:600;padding:7px 13px;border:none;cursor:pointer;"
        + (winOrderScreen == screenTab ? "background:#202737;color:#cfd6e4;" : "background:transparent;color:#7c8aa0;");

    /// <summary>
    /// A typed minute wins. When the clock is running or has a base, the minute shown is elapsed
    /// minutes + 1: 754 s gives "13'", and 0 s gives "1'".
    /// </summary>
    private string EventMinute()
    {
        if (!string.IsNullOrWhiteSpace(eventMinute)) return eventMinute;
        if (!ClockRunning && clockBaseSec == 0) return "";                         // saat hiç başlamadı — dakika boş kalsın
        return (ClockNowSec / 60 + 1) + "'";
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Subscribing once is guarded by subscribed, which DisposeAsync reads to unsubscribe.
        if (firstRender && !subscribed)
        {
            OutputState.Changed += OnOutputChanged;
            SceneState.PendingChanged += OnPendingChanged;
            subscribed = true;
        }
        // TickLoop is started without awaiting, so it runs for the component's lifetime while this
        // render continues.
        if (firstRender) TickLoop();
        // Syncs the connection indicator and sources if the shared mixer controller is already
        // connected.
        if (firstRender) await MixerHazirsaYoklaAsync();
     
        // Global desk hotkeys
        if (firstRender)
        {
            try
            {
                selfRef ??= DotNetObjectReference.Create(this);
                // The module is imported only once; a failed first render leaves it null, so a
                // later first render is not attempted.
                keysModule ??= await JS.InvokeAsync<IJSObjectReference>("import", "/panel-keys.js");
                // Disposed while an await was pending: selfRef is gone and DisposeAsync found no module.
                if (kapandi) { await keysModule.DisposeAsync(); return; }
                // Passing selfRef lets the script call OnHotkey. A lost circuit is swallowed
                // below.
                await keysModule.InvokeVoidAsync("init", selfRef);
            }
            catch (JSDisconnectedException) { }
        }
        // Content editor image panning
        if (sel == YObj.Gorsel && !string.IsNullOrEmpty(contentImage) && !panInited)
        {
            // Set before any await, so a render during the import does not start a second init; a
            // disconnect sets it back so a later render retries.
            panInited = true;
            try
            {
                selfRef ??= DotNetObjectReference.Create(this);
                panModule ??= await JS.InvokeAsync<IJSObjectReference>("import", "/content-pan.js");
                if (kapandi) { await panModule.DisposeAsync(); return; }
                // The script gets the region size plus the current offsets and zoom, so the editor
                // opens where the output already is.
                await panModule.InvokeVoidAsync("init", panEl, panImg, selfRef,
                    regionW, regionH, contentOffsetX, contentOffsetY, contentZoomPct);
            }
            catch (JSDisconnectedException) { panInited = false; }
        }
    }

    /// <summary>
    /// Called from content-pan.js. Zoom is clamped to 20–500 %, and StateHasChanged is needed
    /// because the call does not come from a Blazor event.
    /// </summary>
    [JSInvokable]
    public async Task OnContentPan(int offsetX, int offsetY, int zoomPct)
    {
        contentOffsetX = offsetX;
        contentOffsetY = offsetY;
        contentZoomPct = Math.Clamp(zoomPct, 20, 500);
        await PushContentIfOnAir();
        StateHasChanged();
    }

    /// <summary>
    /// Both handlers marshal the re-render through InvokeAsync, because the state services raise
    /// their events outside this component's render context.
    /// </summary>
    private void OnOutputChanged() => InvokeAsync(StateHasChanged);
    private void OnPendingChanged() => InvokeAsync(StateHasChanged);
     
    /// <summary>
    /// A score change is clamped at 0, persisted, then pushed if the scoreboard is on air.
    /// </summary>
    private async Task ChangeScore(bool home, int delta)
    {
        if (home) homeScore = Math.Max(0, homeScore + delta);
        else awayScore = Math.Max(0, awayScore + delta);
     
        await Persist();
        await PushIfOnAir();
    }
     
    /// <summary>
    /// Preset status buttons set the text directly.
    /// </summary>
    private async Task SetStatus(string s)
    {
        statusText = s;
        await Persist();
        await PushIfOnAir();
    }

    /// <summary>
    /// Used after the bound status field changes, which already wrote statusText.
    /// </summary>
    private async Task OnStatusChanged()
    {
        await Persist();
        await PushIfOnAir();
    }
     
    /// <summary>
    /// Changing sport can change the clock mode. Basketball counts down from its first preset (10
    /// min, 600 s), others count up from 0, and the clock is stopped either way.
    /// </summary>
    private async Task OnSetupChanged()
    {
        var newMode = ModeFor(sport);
        if (newMode != clockMode)
        {
            clockMode = newMode;
            clockRunningSince = null;
            clockBaseSec = clockMode == "down" ? ClockPresets[0] * 60 : 0;
            await PersistClock();
        }
        await Persist();
        await PushIfOnAir();
        // Squads are reloaded for the possibly new teams, and any pending substitution is dropped,
        // since it may belong to an old team.
        await LoadDeskSquads();
        subPendingOut = null;
    }
     
    /// <summary>
    /// Persists first so the stored match matches what goes on air.
    /// </summary>
    private async Task Take()
    {
        await Persist();
        var data = ScoreData();
        await Broadcaster.TakePersistent(new GraphicCommand(Inst, "Scoreboard", data, true));
        onAir = true;
    }

    /// <summary>
    /// Sends even when the scoreboard is off air, unlike PushIfOnAir.
    /// </summary>
    private Task PushUpdate() => Broadcaster.Update(Inst, ScoreData());

    private async Task Clear()
    {
        await Broadcaster.ClearPersistent(Inst, true);
        onAir = false;
    }

    /// <summary>
    /// One-click emergency: clears output to a clean screen — all graphic
    /// layers and content, any windows or background image on the program
    /// scene, and flips every desk on-air flag off. Also drops the remembered
    /// scene so a restart does not restore the windows.
    /// </summary>
    private async Task ClearAllGfx()
    {
        // Captured before the reset below so the old scene's mixer sources can still be hidden.
        var previousLive = liveSceneId;

        // Graphic layers and content first, then windows, background, scene state and the saved
        // active scene.
        await Broadcaster.ClearAll();
        await Broadcaster.ClearContent();
        // Empty window + background lists so reconnecting clients do not
        // get the previous scene back.
        await Broadcaster.SetWindows(Array.Empty<object>());
        await Broadcaster.SetBackground(null);
        SceneState.SetActiveSceneId(null);
        await SaveActiveScene(null);

        // The logo, ticker, Kulak and clock are switched off through their own paths, which also
        // persist cfg flags.
        await Broadcaster.SetLogo(null);
        await HideTicker();
        await HideKulak();
        await HideClock();

        onAir = false;
        contentOnAir = false;
        lineupOnAir = false;
        bantOnAir = false;
        lineup2OnAir = false;
        // Every local flag goes false, so AirFor reports nothing on air afterwards.
        isimlikOnAir = cdOnAir = pollOnAir = alintiOnAir = reklamOnAir = siradakiOnAir = false;
        liveSceneId = null;
        liveWindows = new();

        // Hide the live window sources in the mixer program as well —
        // otherwise they would stay mixed in the program while the output
        // is supposedly clean.
        if (Mix.AutoConnect && previousLive is int previousId)
        {
            // Only reached with AutoConnect and a scene that was live; the windows are read fresh
            // from the database.
            await using var db = await DbFactory.CreateDbContextAsync();
            var previous = await db.LayoutWindows.Where(w => w.SceneId == previousId).ToListAsync();
            await Mixer.HideWindowsAsync(Mix, previous, SceneNameOf(previousId));
        }
    }

    /// <summary>
    /// No-op while the scoreboard is off air.
    /// </summary>
    private Task PushIfOnAir() => onAir ? Broadcaster.Update(Inst, ScoreData()) : Task.CompletedTask;
     
    /// <summary>
    /// setText is empty until a set is won; 2 and 1 give "2-1".
    /// </summary>
    private object ScoreData() => new
    {
        statusText,
        homeScore,
        awayScore,
        homeTeam = TeamPayload(homeTeamId),
        awayTeam = TeamPayload(awayTeamId),
        variant = scoreVariant,
        homeSets,
        awaySets,
        setText = (homeSets > 0 || awaySets > 0) ? $"{homeSets}-{awaySets}" : "",
        // clock
        clock = new
        {
            clockVisible,
            clockBaseSec,
            clockMode,
            // Millisecond timestamp; the viewer computes the running time itself.
            clockSince = clockRunningSince?.ToUnixTimeMilliseconds()
        }
    };

    // ---- Clock ----
    private static string ModeFor(Sport s) => s == Sport.Basketbol ? "down" : "up";

    /// <summary>Clock preset times (minutes), per discipline.</summary>
    private int[] ClockPresets => sport switch
    {
        Sport.Basketbol => new[] { 10, 12, 5 },
        _ => new[] { 0, 45, 90, 105 },
    };

    /// <summary>Computes the time currently shown.</summary>
    private int ClockNowSec
    {
        get
        {
            // Elapsed seconds since the start anchor, never negative, so a clock change backwards
            // cannot add time.
            var delta = clockRunningSince is { } since
                ? (int)Math.Max(0, (DateTimeOffset.UtcNow - since).TotalSeconds)
                : 0;
            // Countdown stops at 0: base 600, 700 s elapsed gives 0. Count-up adds: base 2700 plus
            // 60 s gives 2760.
            return clockMode == "down" ? Math.Max(0, clockBaseSec - delta) : clockBaseSec + delta;
        }
    }

    private string ClockText
    {
        // Minutes are not wrapped into hours: 6000 s shows "100:00".
        get { var sn = ClockNowSec; return $"{sn / 60:00}:{sn % 60:00}"; }
    }

    /// <summary>
    /// Starting also makes the clock visible; a second start is ignored so the anchor is not moved.
    /// </summary>
    private async Task ClockStart()
    {
        if (ClockRunning) return;
        clockRunningSince = DateTimeOffset.UtcNow;
        clockVisible = true;
        await PersistClock();
    }

    /// <summary>
    /// Stopping folds elapsed time into the base: base 0, running 95 s, gives base 95 and no
    /// anchor.
    /// </summary>
    private async Task ClockStop()
    {
        if (!ClockRunning) return;
        clockBaseSec = ClockNowSec;
        clockRunningSince = null;
        await PersistClock();
    }

    /// <summary>
    /// While running, the anchor restarts now, so the new value begins counting from this moment.
    /// </summary>
    private async Task ClockSet(int minutes)
    {
        clockBaseSec = Math.Max(0, minutes) * 60;
        if (ClockRunning) clockRunningSince = DateTimeOffset.UtcNow;
        await PersistClock();
    }

    /// <summary>
    /// Reset always stops the clock and returns it to the mode's starting value.
    /// </summary>
    private async Task ClockReset()
    {
        clockBaseSec = clockMode == "down" ? ClockPresets[0] * 60 : 0;
        clockRunningSince = null;
        await PersistClock();
    }

    // ---- Sets ----
    private async Task ChangeSets(bool home, int delta)
    {
        // Sets are clamped to 0–5.
        if (home) homeSets = Math.Clamp(homeSets + delta, 0, 5);
        else awaySets = Math.Clamp(awaySets + delta, 0, 5);
        await Persist();
        await PushIfOnAir();
    }

    /// <summary>
    /// Visibility travels in ScoreData, so PersistClock's push updates the output.
    /// </summary>
    private async Task ToggleClockVisible()
    {
        clockVisible = !clockVisible;
        await PersistClock();
    }

    /// <summary>
    /// The database row is updated only if it exists, but the in-memory cfg is updated regardless.
    /// </summary>
    private async Task OnScoreVariantChanged()
    {
        await using var db = await DbFactory.CreateDbContextAsync();
        var c = await db.SceneConfigs.FindAsync(1);
        if (c != null) { c.ScoreboardVariant = scoreVariant; await db.SaveChangesAsync(); }
        cfg!.ScoreboardVariant = scoreVariant;
        await PushIfOnAir();
    }

    /// <summary>
    /// Creates match 1 if missing. The push at the end is needed because the clock rides inside the
    /// scoreboard payload.
    /// </summary>
    private async Task PersistClock()
    {
        await using var db = await DbFactory.CreateDbContextAsync();
        var m = await db.Matches.FindAsync(1) ?? db.Matches.Add(new Match { Id = 1 }).Entity;
        m.ClockBaseSec = clockBaseSec;
        m.ClockRunningSinceUtc = clockRunningSince;
        m.ClockVisible = clockVisible;
        m.ClockMode = clockMode;
        m.UpdatedAt = DateTimeOffset.UtcNow;
        await db.SaveChangesAsync();
        await PushIfOnAir();
    }

    /// <summary>
    /// Unknown or 0 ids give null, so the output shows no team block.
    /// </summary>
    private object? TeamPayload(int teamId)
    {
        var t = teams.FirstOrDefault(x => x.Id == teamId);
        return t == null ? null : new { t.Name, t.ShortName, t.Color1, t.Color2, t.LogoPath };
    }

    // ---- Live window composition ----
    private int PencereSayisi(int sceneId)
        => sceneWinCounts.TryGetValue(sceneId, out var n) ? n : 0;

    /// <summary>Auto column count: 1 window → 1, 2 → 2, 4 → 2, others → 3.</summary>
    private static int PencereKolon(int n) => n switch
    {
        <= 1 => 1,
        2 or 4 => 2,
        _ => 3,
    };

    /// <summary>
    /// Windows are sent in stored Order. Background is null when the scene row no longer exists.
    /// </summary>
    private async Task GoLive(int sceneId)
    {
        var previousLive = liveSceneId;
        await using var db = await DbFactory.CreateDbContextAsync();
        var wins = await db.LayoutWindows.Where(w => w.SceneId == sceneId).OrderBy(w => w.Order).ToListAsync();
        var sc = await db.Scenes.FindAsync(sceneId);
        // Output first, then scene state and the saved active scene, then the mixer, so the
        // program follows what the output already shows.
        await Broadcaster.SetWindows(SceneMapper.Windows(wins));
        await Broadcaster.SetBackground(sc == null ? null : SceneMapper.Background(sc));
        SceneState.SetActiveSceneId(sceneId);   // also displayed in Scenes
        // Taking a scene live clears its pending mark in scene state.
        SceneState.ClearPending(sceneId);
        await SaveActiveScene(sceneId);
        liveSceneId = sceneId;
        liveWindows = wins;
        
        if (Mix.AutoConnect)
        {
            // When switching to a different scene, hide the previous scene's sources first
            // so two sets of panels do not remain mixed in the program.
            if (previousLive is int prev && prev != sceneId)
            {
                var previous = await db.LayoutWindows.Where(w => w.SceneId == prev).ToListAsync();
                await Mixer.HideWindowsAsync(Mix, previous, SceneNameOf(prev));
            }

            // live: true tells the mixer call this is the program scene.
            await Mixer.ApplyWindowsAsync(Mix, wins, sc?.Name, live: true);
        }
    }
    /// <summary>
    /// Same teardown as ClearAllGfx but for windows only; other graphics stay.
    /// </summary>
    private async Task ClearWindows()
    {
        var previousLive = liveSceneId;

        await Broadcaster.SetWindows(Array.Empty<object>());
        await Broadcaster.SetBackground(null);
        SceneState.SetActiveSceneId(null);
        await SaveActiveScene(null);
        liveSceneId = null;
        liveWindows = new();

        if (Mix.AutoConnect && previousLive is int prev)
        {
            await using var db = await DbFactory.CreateDbContextAsync();
            var previous = await db.LayoutWindows.Where(w => w.SceneId == prev).ToListAsync();
            await Mixer.HideWindowsAsync(Mix, previous, SceneNameOf(prev));
        }
    }

    /// <summary>
    /// Reapplies the live scene, or takes the first scene; with no scenes nothing happens.
    /// </summary>
    private Task ShowWindows()
    {
        var id = liveSceneId ?? scenes.FirstOrDefault()?.Id;
        return id is int v ? GoLive(v) : Task.CompletedTask;
    }

    private Task HideWindows() => ClearWindows();

    /// <summary>
    /// Creates config row 1 if missing; the local variable shadows the cfg field, which is not
    /// changed here.
    /// </summary>
    private async Task SaveActiveScene(int? id)
    {
        await using var db = await DbFactory.CreateDbContextAsync();
        var cfg = await db.SceneConfigs.FindAsync(1)
                  ?? db.SceneConfigs.Add(new SceneConfig { Id = 1 }).Entity;

        cfg.ActiveSceneId = id;
        await db.SaveChangesAsync();
    }
    // ---- Mixer ----
    private MixerSettings Mix => MixerSettings.From(cfg);

    /// <summary>
    /// Does nothing when the mixer status component is not rendered.
    /// </summary>
    private void OpenMixerModal()
    {
        mixerStatus?.Open();
    }

    /// <summary>
    /// On connect the source list is fetched only when the Pencere desk is open and the list is
    /// empty; a disconnect empties it.
    /// </summary>
    private async Task OnMixerStatus(bool connected)
    {
        mixerConnected = connected;
        // When connected and the source list is empty while the
        // Window Composition desk is open, refresh it silently.
        if (connected && sel == YObj.Pencere && mixerSources.Count == 0)
        {
            var names = await Mixer.GetSourceNamesAsync(Mix);
            if (names.Count > 0) mixerSources = names.ToList();
        }
        else if (!connected) mixerSources.Clear();
        if (obsBind is not null) await obsBind.OnMixerStatusAsync(connected);
        StateHasChanged();
    }


    /// <summary>
    /// At desk load — the mixer controller is shared across the
    /// application, so if it is already connected, sync the panel's own
    /// connection indicator and source list so nobody needs to visit the
    /// mixer panel once.
    /// </summary>
    private async Task MixerHazirsaYoklaAsync()
    {
        // Does nothing unless auto-connect is on and the shared controller already reports a
        // connection.
        if (!Mix.AutoConnect || !Mixer.Connected(Mix)) return;
        mixerConnected = true;
        if (mixerSources.Count == 0)
        {
            var names = await Mixer.GetSourceNamesAsync(Mix);
            if (names.Count > 0) mixerSources = names.ToList();
        }
        if (obsBind is not null) await obsBind.OnMixerStatusAsync(true);
        StateHasChanged();
    }

    /// <summary>
    /// Binding can rename sources, so both the source list and the live windows, which carry the
    /// names, are reloaded.
    /// </summary>
    private async Task OnObsBindApplied(string? sonuc)
    {
        mixerBindMsg = sonuc;
        var names = await Mixer.GetSourceNamesAsync(Mix);
        mixerSources = names.ToList();

        if (liveSceneId is int lid)
        {
            await using var db = await DbFactory.CreateDbContextAsync();
            liveWindows = await db.LayoutWindows
                .Where(w => w.SceneId == lid).OrderBy(w => w.Order).ToListAsync();
        }
        StateHasChanged();
    }

    /// <summary>Re-checks the mixer connection and sources.</summary>
    private async Task MixerReconnectNow()
    {
        // A failed test shows the mixer's error text; success refreshes sources and their message.
        var sonuc = await Mixer.TestAsync(Mix);
        mixerConnected = sonuc.Ok;
        if (sonuc.Ok)
            await MixerFetchSources();
        else
            mixerBindMsg = sonuc.Error;
    }

    /// <summary>
    /// Opens the source binding check against the mixer, if it is connected.
    /// </summary>
    private async Task ObsBindCheck()
    {
        // Without a connection the binding dialog does not open and a message names the mixer
        // instead.
        if (obsBind is null) return;
        if (!mixerConnected)
        {
            mixerBindMsg = L.T("yayin.mikser_bagli_degil", Mix.Label);
            return;
        }
        await obsBind.OpenAsync();
    }



    /// <summary>
    /// The message reports the count, else the mixer's last error, else a generic not-found text.
    /// </summary>
    private async Task MixerFetchSources()
    {
        var names = await Mixer.GetSourceNamesAsync(Mix);
        mixerSources = names.ToList();
        mixerBindMsg = mixerSources.Count > 0
            ? $"{mixerSources.Count} kaynak bulundu"
            : (Mixer.LastError(Mix) ?? L.T("yayin.kaynak_bulunamadi"));
    }

    /// <summary>Dropdown placeholder, following the mixer kind.</summary>
    private string SourcePlaceholder(LayoutWindow w) =>
        Mix.IsVmix ? L.T("yayin.vmix_giris_sec") : L.T("yayin.obs_kaynak_sec");

    /// <summary>
    /// Source options for a row — if the current value is outside the list
    /// (renamed on the mixer side etc.), it must be shown as well so it is seen
    /// and can be changed.
    /// </summary>
    private IEnumerable<string> SourceOptionsFor(LayoutWindow w)
    {
        // A saved name the mixer no longer lists is put first. With sources [A, B] and saved "C"
        // the options are [C, A, B].
        var mevcut = MixerControlService.SourceNameOf(Mix, w);
        return string.IsNullOrWhiteSpace(mevcut) || mixerSources.Contains(mevcut)
            ? mixerSources
            : mixerSources.Prepend(mevcut);
    }

    private string? SceneNameOf(int sceneId) => scenes.FirstOrDefault(s => s.Id == sceneId)?.Name;

    /// <summary>
    /// Saves a window's source kind (blank = type-based automatic mapping):
    /// OBS Source Kind / vMix Input Type.
    /// </summary>
    private async Task SaveWindowKind(LayoutWindow w, string kind)
    {
        // Null becomes empty. The in-memory window is changed even if its database row is gone.
        w.ObsSourceKind = (kind ?? "").Trim();
        await using var db = await DbFactory.CreateDbContextAsync();
        var row = await db.LayoutWindows.FindAsync(w.Id);
        if (row != null)
        {
            row.ObsSourceKind = w.ObsSourceKind;
            await db.SaveChangesAsync();
        }
    }

    // --- OBS kurulum doğrulaması ---

    private async Task ObsSetupOpen()
    {
        // Rows are read untracked, so the kind and name changes below stay in the plan until
        // ObsSetupRun writes them.
        obsSetupMsg = null;
        obsSetupUrl = ObsControlService.OutputUrlFor(Mix.Obs, new Uri(Nav.BaseUri));
        await using var db = await DbFactory.CreateDbContextAsync();
        var allWindows = await db.LayoutWindows.AsNoTracking()
            .OrderBy(w => w.Order).ThenBy(w => w.Id).ToListAsync();

        var plans = new List<ObsScenePlan>();
        foreach (var s in scenes)
        {
            var wins = allWindows.Where(w => w.SceneId == s.Id).ToList();
            foreach (var w in wins)
            {
                // Kinds the setup cannot create are replaced with the default setup kind.
                if (!ObsSourceKinds.Creates(w.ObsSourceKind))
                    w.ObsSourceKind = ObsSourceKinds.DefaultForSetup;
            }
            plans.Add(new ObsScenePlan(s.Name.Trim(), wins));
        }
        // Source names are assigned across all scenes' windows at once.
        ObsControlService.AssignSourceNames(plans.Select(p => p.Windows));
        obsSetup = plans;
    }

    private void ObsSetupClose()
    {
        obsSetup = null;
        obsSetupMsg = null;
    }

    private async Task ObsSetupRun()
    {
        // Ignored while a run is in progress or no plan is open.
        if (obsSetup is null || obsSetupBusy) return;
        obsSetupBusy = true;
        try
        {
            var res = await Mixer.RebuildScenesAsync(Mix, obsSetup, obsSetupUrl);
            // On failure the plan stays open with the error, and nothing is written to the
            // database.
            if (!res.Ok)
            {
                obsSetupMsg = "OBS: " + res.Error;
                return;
            }

            // Plan windows are keyed by Id so tracked rows can copy their assigned name and kind.
            var byId = obsSetup.SelectMany(p => p.Windows).ToDictionary(w => w.Id);
            var ids = byId.Keys.ToList();
            await using (var db = await DbFactory.CreateDbContextAsync())
            {
                var tracked = await db.LayoutWindows.Where(w => ids.Contains(w.Id)).ToListAsync();
                foreach (var w in tracked)
                {
                    w.ObsSourceName = byId[w.Id].ObsSourceName;
                    w.ObsSourceKind = byId[w.Id].ObsSourceKind;
                }
                await db.SaveChangesAsync();

                // Reloaded inside the same context, after saving, so the live windows carry the
                // new names.
                if (liveSceneId is int lid)
                    liveWindows = await db.LayoutWindows.Where(w => w.SceneId == lid).OrderBy(w => w.Order).ToListAsync();
            }

            // The live scene is reapplied so the program uses the newly created sources.
            if (liveSceneId is int liveId && liveWindows.Count > 0)
                await Mixer.ApplyWindowsAsync(Mix, liveWindows, SceneNameOf(liveId));

            var names = await Mixer.GetSourceNamesAsync(Mix);
            mixerSources = names.ToList();

            var skipped = res.Notes.Count > 0 ? L.T("obsbind.sonuc_atlanan", string.Join("; ", res.Notes)) : "";
            obsSetupMsg = L.T("yayin.obs_kur_sonuc", res.Scenes, res.Sources, obsSetupUrl) + skipped;
            mixerBindMsg = L.T("yayin.obs_kuruldu");
            // Clearing the plan closes the setup view; the finally block always releases the busy
            // flag.
            obsSetup = null;
        }
        finally { obsSetupBusy = false; }
    }

    private async Task SaveWindowSource(LayoutWindow w, string? name)
    {
        // The name is set on the in-memory window first, then copied from it to the tracked row,
        // so both hold the same trimmed value.
        MixerControlService.SetSourceName(Mix, w, name?.Trim());
        await using (var db = await DbFactory.CreateDbContextAsync())
        {
            var tracked = await db.LayoutWindows.FindAsync(w.Id);
            if (tracked is not null)
            {
                MixerControlService.SetSourceName(Mix, tracked, MixerControlService.SourceNameOf(Mix, w));
                await db.SaveChangesAsync();
            }
        }

        if (Mix.AutoConnect && liveSceneId == w.SceneId)
        {
            // The whole live scene is sent: with "hide unassigned" on, a single window would hide the others.
            var r = await Mixer.ApplyWindowsAsync(Mix, liveWindows, SceneNameOf(w.SceneId));
            // Success or the mixer error is reported in the same message field.
            mixerBindMsg = r.Ok ? L.T("yayin.pencere_baglandi", w.Name) : L.T("mikser.hata", Mix.Label, r.Error);
        }
    }

    /// <summary>
    /// Copies only the ticker, Kulak, band, clock, name-caption and quick-item fields;
    /// ActiveSceneId and ScoreboardVariant are written by their own methods.
    /// </summary>
    private async Task SaveSceneConfig()
    {
        await using var db = await DbFactory.CreateDbContextAsync();
        var c = await db.SceneConfigs.FindAsync(1);
        if (c is null)
        {
            c = new SceneConfig { Id = 1 };
            db.SceneConfigs.Add(c);
        }
        c.TickerText = cfg.TickerText;
        c.TickerSpeed = cfg.TickerSpeed;
        c.TickerActive = cfg.TickerActive;
        c.TickerUpper = cfg.TickerUpper;
        c.KulakActive = cfg.KulakActive;
        c.KulakText = cfg.KulakText;
        c.KulakCorner = cfg.KulakCorner;
        c.KulakStyle = cfg.KulakStyle;
        c.BantTitle = cfg.BantTitle;
        c.BantSubtitle = cfg.BantSubtitle;
        c.BantStyle = cfg.BantStyle;
        c.BantLayout = cfg.BantLayout;
        c.BantImagePath = cfg.BantImagePath;
        c.ClockActive = cfg.ClockActive;
        c.ClockCorner = cfg.ClockCorner;
        c.ClockShowDate = cfg.ClockShowDate;
        c.ClockShowSeconds = cfg.ClockShowSeconds;
        c.IsimlikVariant = cfg.IsimlikVariant;
        c.QuickItems = cfg.QuickItems;
        await db.SaveChangesAsync();
    }

    /// <summary>
    /// The active flag is persisted before broadcasting, and the ticker payload is built from cfg.
    /// </summary>
    private async Task ShowTicker()
    {
        cfg.TickerActive = true;
        await SaveSceneConfig();
        await Broadcaster.SetTicker(SceneMapper.Ticker(cfg));
        tickerOnAir = true;
    }

    /// <summary>
    /// Hiding sends the same payload with the flag off rather than a separate clear.
    /// </summary>
    private async Task HideTicker()
    {
        cfg.TickerActive = false;
        await SaveSceneConfig();
        await Broadcaster.SetTicker(SceneMapper.Ticker(cfg));
        tickerOnAir = false;
    }

    /// <summary>
    /// Text or speed edits reach the output only while the ticker is on air.
    /// </summary>
    private async Task OnTickerChanged()
    {
        await SaveSceneConfig();
        if (tickerOnAir) await Broadcaster.SetTicker(SceneMapper.Ticker(cfg));
    }

    /// <summary>
    /// Ordered by Order, then Id.
    /// </summary>
    private async Task LoadTickerMessages()
    {
        await using var db = await DbFactory.CreateDbContextAsync();
        tickerMessages = await db.TickerMessages.OrderBy(m => m.Order).ThenBy(m => m.Id).ToListAsync();
    }

    private async Task AirTickerMessage(TickerMessage m)
    {
        cfg.TickerText = m.Text;
        cfg.TickerActive = true; // ON AIR'e tıklayınca kayan şerit devreye girsin
        await SaveSceneConfig();
        await Broadcaster.SetTicker(SceneMapper.Ticker(cfg));
        tickerOnAir = true;
    }

    /// <summary>
    /// Includes the persisted band image path.
    /// </summary>
    private object BantData()
        => SceneMapper.Bant(bantTitle, bantSubtitle, bantStyle, bantLayout, cfg.BantImagePath);

    /// <summary>
    /// Takes with a non-blank title only; the band's fields are written to config after the
    /// broadcast.
    /// </summary>
    private async Task TakeBant()
    {
        if (string.IsNullOrWhiteSpace(bantTitle)) return;
        await Broadcaster.SetBant(new GraphicCommand("bant-1", "Bant", BantData(), true));
        bantOnAir = true;
        cfg.BantTitle = bantTitle;
        cfg.BantSubtitle = bantSubtitle;
        cfg.BantStyle = bantStyle;
        cfg.BantLayout = bantLayout;
        await SaveSceneConfig();
    }

    /// <summary>
    /// Files over 5 MiB are rejected before reading, and the stream cap matches.
    /// </summary>
    private async Task OnBantImageSelected(InputFileChangeEventArgs e)
    {
        bantImageError = null;
        var file = e.File;
        if (file.Size > 5 * 1024 * 1024)
        {
            bantImageError = L.T("ortak.dosya_buyuk_5");
            return;
        }
        await using var stream = file.OpenReadStream(5 * 1024 * 1024);
        // The previous image file is deleted once the new one is saved, so only the current one
        // is kept on disk and a failed save keeps the old one.
        var eskiBant = cfg.BantImagePath;
        try { cfg.BantImagePath = await Media.SaveAsync(stream, file.Name); }
        catch (Exception ex) { bantImageError = L.T("takim.yukleme_hata", ex.Message); return; }
        // The old file is removed only after the new save succeeded.
        if (!string.IsNullOrEmpty(eskiBant)) Media.Delete(eskiBant);
        await SaveSceneConfig();
        await UpdateBantIfOnAir();
    }

    /// <summary>
    /// Deletes the file, clears the path and refreshes an on-air band.
    /// </summary>
    private async Task RemoveBantImage()
    {
        if (!string.IsNullOrEmpty(cfg.BantImagePath)) Media.Delete(cfg.BantImagePath);
        cfg.BantImagePath = null;
        await SaveSceneConfig();
        await UpdateBantIfOnAir();
    }

    /// <summary>Yayındaki bantı stil/düzen/görsel değişince anlık güncelle (gizlenmez, animekaat).</summary>
    private async Task UpdateBantIfOnAir()
    {
        if (!bantOnAir) return;
        await Broadcaster.Update("bant-1", BantData());
    }

    /// <summary>
    /// Style is not written to cfg here; TakeBant persists it.
    /// </summary>
    private async Task SetBantStyle(string style)
    {
        bantStyle = style;
        await UpdateBantIfOnAir();
    }

    /// <summary>
    /// Unlike the style, the layout is persisted immediately.
    /// </summary>
    private async Task SetBantLayout(string layout)
    {
        bantLayout = layout;
        cfg.BantLayout = layout;
        await SaveSceneConfig();
        await UpdateBantIfOnAir();
    }

    /// <summary>
    /// Uses the band's own clear call and instance "bant-1".
    /// </summary>
    private async Task ClearBantGfx()
    {
        await Broadcaster.ClearBant("bant-1");
        bantOnAir = false;
    }

    /// <summary>
    /// Ordered by Order, then Id.
    /// </summary>
    private async Task LoadGuests()
    {
        await using var db = await DbFactory.CreateDbContextAsync();
        guests = await db.Guests.OrderBy(g => g.Order).ThenBy(g => g.Id).ToListAsync();
    }

    private object IsimlikData() => SceneMapper.Isimlik(guestName, guestTitle, isimlikVariant);

    /// <summary>
    /// Persisted and pushed to an on-air caption.
    /// </summary>
    private async Task SetIsimlikVariant(string v)
    {
        isimlikVariant = v;
        cfg.IsimlikVariant = v;
        await SaveSceneConfig();
        await UpdateIsimlikIfOnAir();
    }

    /// <summary>
    /// A blank name refuses the take.
    /// </summary>
    private async Task TakeIsimlik()
    {
        if (string.IsNullOrWhiteSpace(guestName)) return;
        await Broadcaster.TakePersistent(new GraphicCommand("isimlik-1", "Isimlik", IsimlikData(), true));
        isimlikOnAir = true;
    }

    private async Task UpdateIsimlikIfOnAir()
    {
        if (!isimlikOnAir) return;
        await Broadcaster.Update("isimlik-1", IsimlikData());
    }

    private async Task ClearIsimlikGfx()
    {
        await Broadcaster.ClearPersistent("isimlik-1");
        isimlikOnAir = false;
    }

    /// <summary>
    /// Replaces the desk's name and title, then takes; a blank guest name airs nothing.
    /// </summary>
    private async Task AirGuest(Guest g)
    {
        guestName = g.Name;
        guestTitle = g.Title;
        await TakeIsimlik();
    }

    /// <summary>
    /// No local flag: AirFor reads cfg.ClockActive for this object.
    /// </summary>
    private async Task ShowClock()
    {
        cfg.ClockActive = true;
        await SaveSceneConfig();
        await Broadcaster.SetClock(SceneMapper.Clock(cfg));
    }

    private async Task HideClock()
    {
        cfg.ClockActive = false;
        await SaveSceneConfig();
        await Broadcaster.SetClock(SceneMapper.Clock(cfg));
    }

    /// <summary>
    /// Clock setting changes are always saved but only sent while the clock is active.
    /// </summary>
    private async Task OnClockChanged()
    {
        await SaveSceneConfig();
        if (cfg.ClockActive) await Broadcaster.SetClock(SceneMapper.Clock(cfg));
    }

    /// <summary>
    /// Goes through OnClockChanged so the corner is persisted.
    /// </summary>
    private async Task SetClockCorner(string c)
    {
        cfg.ClockCorner = c;
        await OnClockChanged();
    }

    private object GeriSayimData() => SceneMapper.GeriSayim(cdTitle, cdTargetMs, cdDone);

    /// <summary>
    /// A value of 0 or less gives a target not in the future, so nothing airs.
    /// </summary>
    private async Task StartCountdownMinutes(int minutes)
    {
        cdTargetMs = DateTimeOffset.UtcNow.AddMinutes(minutes).ToUnixTimeMilliseconds();
        await TakeGeriSayim();
    }

    /// <summary>
    /// Target is today's local date plus the parsed time. At 21:30, "22:15" means today and "20:00"
    /// means tomorrow; unparsable input does nothing.
    /// </summary>
    private async Task StartCountdownAt()
    {
        if (!TimeSpan.TryParse(cdTargetTime, out var t)) return;
        var now = DateTimeOffset.Now;
        var target = new DateTimeOffset(now.Date, now.Offset).Add(t);
        if (target <= now) target = target.AddDays(1);
        cdTargetMs = target.ToUnixTimeMilliseconds();
        await TakeGeriSayim();
    }

    /// <summary>
    /// Taking with a past target is refused and cdOnAir stays as it was.
    /// </summary>
    private async Task TakeGeriSayim()
    {
        if (cdTargetMs <= DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()) return;
        await Broadcaster.TakePersistent(new GraphicCommand("countdown-1", "GeriSayim", GeriSayimData(), true));
        cdOnAir = true;
    }

    private async Task UpdateGeriSayimIfOnAir()
    {
        if (!cdOnAir) return;
        await Broadcaster.Update("countdown-1", GeriSayimData());
    }

    private async Task ClearGeriSayimGfx()
    {
        await Broadcaster.ClearPersistent("countdown-1");
        cdOnAir = false;
    }

    /// <summary>
    /// A question and at least two non-blank options are needed.
    /// </summary>
    private bool CanTakePoll
        => !string.IsNullOrWhiteSpace(pollQuestion) && pollOpts.Count(o => !string.IsNullOrWhiteSpace(o)) >= 2;

    /// <summary>
    /// Slots 0 and 1 use one placeholder key and slots 2–3 another; the slot is shown numbered from
    /// 1.
    /// </summary>
    private string OptPlaceholder(int i) => L.T(i < 2 ? "hazirlik.anket_sec_ph" : "hazirlik.anket_sec_ops_ph", i + 1);

    private async Task LoadPolls()
    {
        await using var db = await DbFactory.CreateDbContextAsync();
        polls = await db.Polls.OrderBy(p => p.Order).ThenBy(p => p.Id).ToListAsync();
    }

    /// <summary>
    /// Options are paired with votes by slot before blanks are dropped, so ["A", "", "C", ""] sends
    /// A and C with votes 0 and 2.
    /// </summary>
    private object AnketData()
        => SceneMapper.Anket(pollQuestion, pollOpts.Select((o, i) => (o, pollVotes[i])).Where(x => !string.IsNullOrWhiteSpace(x.Item1)));

    /// <summary>
    /// Loading a saved poll zeroes the votes and does not push to an on-air poll.
    /// </summary>
    private void LoadPoll(Poll p)
    {
        pollQuestion = p.Question;
        pollOpts = new[] { p.Opt1, p.Opt2, p.Opt3, p.Opt4 };
        pollVotes = new[] { 0, 0, 0, 0 };
    }

    /// <summary>
    /// Votes are clamped at 0 and pushed live.
    /// </summary>
    private async Task ChangeVote(int i, int delta)
    {
        pollVotes[i] = Math.Max(0, pollVotes[i] + delta);
        await UpdateAnketIfOnAir();
    }

    private async Task TakeAnket()
    {
        // Refused without a question and two options.
        if (!CanTakePoll) return;
        await Broadcaster.TakePersistent(new GraphicCommand("poll-1", "Anket", AnketData(), true));
        pollOnAir = true;
    }

    private async Task UpdateAnketIfOnAir()
    {
        if (!pollOnAir) return;
        await Broadcaster.Update("poll-1", AnketData());
    }

    private async Task ClearAnketGfx()
    {
        await Broadcaster.ClearPersistent("poll-1");
        pollOnAir = false;
    }

    private object AlintiData() => SceneMapper.Alinti(alintiAuthor, alintiText);

    /// <summary>
    /// Refused without quote text.
    /// </summary>
    private async Task TakeAlinti()
    {
        if (string.IsNullOrWhiteSpace(alintiText)) return;
        await Broadcaster.TakePersistent(new GraphicCommand("alinti-1", "Alinti", AlintiData(), true));
        alintiOnAir = true;
    }

    private async Task UpdateAlintiIfOnAir()
    {
        if (!alintiOnAir) return;
        await Broadcaster.Update("alinti-1", AlintiData());
    }

    private async Task ClearAlintiGfx()
    {
        await Broadcaster.ClearPersistent("alinti-1");
        alintiOnAir = false;
    }

    /// <summary>
    /// Ordered by Order, then Id; the Cagri hotkey plays the first.
    /// </summary>
    private async Task LoadCallToActions()
    {
        await using var db = await DbFactory.CreateDbContextAsync();
        callToActions = await db.CallToActions.OrderBy(c => c.Order).ThenBy(c => c.Id).ToListAsync();
    }

    /// <summary>
    /// Duration comes from cagriSec clamped to 3–20 s; the default 8 gives 8000 ms.
    /// </summary>
    private async Task PlayCagri(CallToAction c)
        => await Broadcaster.TakeTransient(new GraphicCommand(CagriInst, "Cagri", SceneMapper.Cagri(c.Icon, c.Title, c.Subtitle, c.Style, Math.Clamp(cagriSec, 3, 20) * 1000), true));

    /// <summary>
    /// Ordered by Order, then Id.
    /// </summary>
    private async Task LoadSponsors()
    {
        await using var db = await DbFactory.CreateDbContextAsync();
        sponsors = await db.Sponsors.OrderBy(x => x.Order).ThenBy(x => x.Id).ToListAsync();
    }

    private void DilDegisti() => InvokeAsync(StateHasChanged);
    /// <summary>
    /// kapandi is set before any await so pending imports in OnAfterRenderAsync dispose their
    /// module instead of initializing it.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        kapandi = true;
        L.CultureChanged -= DilDegisti;
        // Cancelling stops TickLoop's wait; the loop reads its token once, so disposing the source
        // here does not disturb it.
        tickCts?.Cancel(); tickCts?.Dispose();
        if (subscribed)
        {
            OutputState.Changed -= OnOutputChanged;
            SceneState.PendingChanged -= OnPendingChanged;
            subscribed = false;
        }
        if (keysModule is not null)
        {
            // varlık kapatma: devre kopmuşsa JS çağrısı atabilir
            try { await keysModule.InvokeVoidAsync("dispose"); await keysModule.DisposeAsync(); }
            catch (JSDisconnectedException) { }
        }
        if (panModule is not null)
        {
            try { await panModule.InvokeVoidAsync("dispose"); await panModule.DisposeAsync(); }
            catch (JSDisconnectedException) { }
        }
        // Disposed after the modules, which may still hold it.
        selfRef?.Dispose();
    }
    [Inject] private ILocalization L { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    /// <summary>
    /// True when no object shortcut is enabled and no quick item would render under the current
    /// profile, sport and data.
    /// </summary>
    private bool QuickBosMu(int nesneKisayolSayisi) =>
        nesneKisayolSayisi == 0
        && !(QuickOn("Skor") && ShowMatchDesk)
        && !(QuickOn("MacSaati") && ShowMatchDesk && sport != Sport.Voleybol)
        && !(QuickOn("Olay") && ShowMatchDesk)
        && !QuickOn("Bant")
        && !(QuickOn("Ticker") && tickerMessages.Any())
        && !(QuickOn("Pencere") && scenes.Any());
    /// <summary>
    /// The "bant" layout needs at least one selected sponsor that still exists; other layouts need
    /// a label or a title.
    /// </summary>
    private bool CanTakeReklam => reklamLayout == "bant" ? ReklamItems().Count > 0
        : !string.IsNullOrWhiteSpace(reklamLabel) || !string.IsNullOrWhiteSpace(reklamTitle);
    /// <summary>
    /// Selected ids not present in sponsors are ignored.
    /// </summary>
    private List<SceneMapper.ReklamItem> ReklamItems() =>
        sponsors.Where(sp => reklamSponsorIds.Contains(sp.Id))
            .Select(sp => new SceneMapper.ReklamItem(sp.BannerPath, sp.Name, sp.Text))
            .ToList();
    /// <summary>
    /// Rotation is clamped to 3–120 s in ms, and the sponsor items are sent only for the "bant"
    /// layout.
    /// </summary>
    private object ReklamData() => SceneMapper.Reklam(
        reklamLayout,
        reklamLabel, reklamTitle, reklamSubtitle, reklamLogo, reklamUntilMs,
        reklamLayout == "bant" ? ReklamItems() : null,
        Math.Clamp(reklamDonguSn, 3, 120) * 1000);
    /// <summary>
    /// Any value other than "bant" becomes "tam".
    /// </summary>
    private async Task SetReklamLayout(string l)
    {
        reklamLayout = l == "bant" ? "bant" : "tam";
        await UpdateReklamIfOnAir();
    }
    /// <summary>
    /// Remove failing means the id was absent, so it is added. The update is started without
    /// awaiting.
    /// </summary>
    private void ToggleSponsor(Sponsor sp)
    {
        if (!reklamSponsorIds.Remove(sp.Id)) reklamSponsorIds.Add(sp.Id);
        _ = UpdateReklamIfOnAir();
    }
    /// <summary>
    /// Sets logo and subtitle from the sponsor; the update is started without awaiting.
    /// </summary>
    private void PickSponsor(Sponsor sp)
    {
        reklamLogo = sp.LogoPath;
        reklamSubtitle = sp.Text;
        _ = UpdateReklamIfOnAir();
    }
    private async Task TakeReklam()
    {
        if (!CanTakeReklam) return;
        // Minutes are clamped to 1–60: 90 gives an end 60 min from now, and 0 or less means no
        // end.
        reklamUntilMs = reklamDk <= 0 ? 0 : DateTimeOffset.UtcNow.AddMinutes(Math.Clamp(reklamDk, 1, 60)).ToUnixTimeMilliseconds();
        await Broadcaster.TakePersistent(new GraphicCommand("reklam-1", "Reklam", ReklamData(), true));
        reklamOnAir = true;
    }
    private async Task UpdateReklamIfOnAir()
    {
        if (!reklamOnAir) return;
        await Broadcaster.Update("reklam-1", ReklamData());
    }
    /// <summary>
    /// Changing minutes restarts the end time from now, not from the original take.
    /// </summary>
    private async Task OnReklamDkChanged()
    {
        reklamUntilMs = reklamDk <= 0 ? 0 : DateTimeOffset.UtcNow.AddMinutes(Math.Clamp(reklamDk, 1, 60)).ToUnixTimeMilliseconds();
        await UpdateReklamIfOnAir();
    }
    /// <summary>
    /// Cleared with an out-animation.
    /// </summary>
    private async Task ClearReklamGfx()
    {
        await Broadcaster.ClearPersistent("reklam-1", animateOut: true);
        reklamOnAir = false;
    }
    private object SiradakiData() => SceneMapper.Siradaki(siradakiText);
    private async Task TakeSiradaki()
    {
        if (string.IsNullOrWhiteSpace(siradakiText)) return;
        await Broadcaster.TakePersistent(new GraphicCommand("siradaki-1", "Siradaki", SiradakiData(), true));
        siradakiOnAir = true;
    }
    private async Task UpdateSiradakiIfOnAir()
    {
        if (!siradakiOnAir) return;
        await Broadcaster.Update("siradaki-1", SiradakiData());
    }
    private async Task ClearSiradakiGfx()
    {
        await Broadcaster.ClearPersistent("siradaki-1", animateOut: true);
        siradakiOnAir = false;
    }
    // 12 Kulak: kalıcı çerçevenin Panel tarafı. Aç/kapat SceneConfig'te yaşar (cfg.KulakActive)
    private async Task ShowKulak()
    {
        // Like the ticker, the flag lives in cfg and is persisted before the broadcast.
        cfg.KulakActive = true;
        await SaveSceneConfig();
        await Broadcaster.SetKulak(SceneMapper.Kulak(cfg));
    }
    private async Task HideKulak()
    {
        cfg.KulakActive = false;
        await SaveSceneConfig();
        await Broadcaster.SetKulak(SceneMapper.Kulak(cfg));
    }
    /// <summary>
    /// Kulak setting changes are saved always and sent only while it is active.
    /// </summary>
    private async Task OnKulakChanged()
    {
        await SaveSceneConfig();
        if (cfg.KulakActive) await Broadcaster.SetKulak(SceneMapper.Kulak(cfg));
    }
    private async Task SetKulakCorner(string c) { cfg.KulakCorner = c; await OnKulakChanged(); }
    private async Task SetKulakStyle(string s) { cfg.KulakStyle = s; await OnKulakChanged(); }
    // 09 olayları: ortak takım bilgisi (her butonda yazmamak için)
    private (string Name, string Color1) EventTeam(int side)
    {
        // Side 0 is home and any other value away; a missing team gives an empty name.
        var id = side == 0 ? homeTeamId : awayTeamId;
        var t = teams.FirstOrDefault(x => x.Id == id);
        return (t?.Name ?? "", t?.Color1 ?? "#0b1f3a"); // takım yok: nötr renk
    }
    /// <summary>
    /// Clamped to 2–30 s in ms: the default 6 gives 6000.
    /// </summary>
    private int EventDurMs() => Math.Clamp(eventDurationSec, 2, 30) * 1000;
    private async Task TakeCard(string type, string? player = null, string? number = null, int? side = null)
    {
        // Without a side, cardSide is used; without a player name, cardPlayer.
        var (tn, tc) = EventTeam(side ?? cardSide);
        await Broadcaster.TakeTransient(new GraphicCommand(EventInst, "Card", new
        {
            type,
            label = string.Equals(type, "red", StringComparison.OrdinalIgnoreCase) ? "KIRMIZI KART" : "SARI KART",
            player = player ?? cardPlayer, number = number ?? "", teamName = tn, teamColor = tc,
            minute = EventMinute(), durationMs = EventDurMs()
        }, true));
    }
    private async Task TakeSub()
    {
        // Uses the sub fields set by DeskSub or ApplyElement.
        var (tn, tc) = EventTeam(subSide);
        await Broadcaster.TakeTransient(new GraphicCommand(EventInst, "Substitution", new
        {
            game = L.T("yayin.degisiklik"), playerIn = subIn, playerOut = subOut,
            numberIn = subNumberIn, numberOut = subNumberOut, teamName = tn, teamColor = tc,
            minute = EventMinute(), durationMs = EventDurMs()
        }, true));
    }
    private async Task TakeBumper()
    {
        // Duration clamped to 1–15 s; the logo comes from config.
        await Broadcaster.TakeTransient(new GraphicCommand(EventInst, "Bumper", new
        {
            logoPath = cfg.LogoPath, titleText = bumperTitle, subtitleText = bumperSubtitle,
            durationMs = Math.Clamp(bumperSec, 1, 15) * 1000
        }, true));
    }
    private async Task TakeInfo(string text)
    {
        // Blank text airs nothing.
        if (string.IsNullOrWhiteSpace(text)) return;
        await Broadcaster.TakeTransient(new GraphicCommand(EventInst, "Info", new
        {
            title = text, subtitle = infoSubtitle, teamColor = "#2563eb", durationMs = EventDurMs()
        }, true));
    }
    private Task ClearEvents() => Broadcaster.ClearTransient(EventInst);
    /// <summary>
    /// Zoom goes out as a factor: 150 % gives 1.5.
    /// </summary>
    private object ContentData() => SceneMapper.Content(contentImage ?? "", contentOffsetX, contentOffsetY, contentZoomPct / 100.0);
    // 09 görsel paneli: yükle (büyük dosya + hata) + fotoğraf editörü (taşı/zoom)
    private async Task OnContentSelected(InputFileChangeEventArgs e)
    {
        contentError = null;
        var f = e.File;
        // Files over 15 MiB are rejected before reading.
        if (f.Size > 15 * 1024 * 1024) { contentError = L.T("yayin.dosya_buyuk_15"); return; }
        await using var s = f.OpenReadStream(maxAllowedSize: 15 * 1024 * 1024);
        var eskiGorsel = contentImage;
        try { contentImage = await Media.SaveAsync(s, f.Name); }
        catch (Exception ex) { contentError = L.T("takim.yukleme_hata", ex.Message); return; }
        // The old image is deleted only after the new one saved.
        if (!string.IsNullOrEmpty(eskiGorsel)) Media.Delete(eskiGorsel);
        panInited = false; // yeni görsel → hizalayıcı başa kurulsun
        await ResetPan(); // yenisi 100%/0 ile baştan
    }
    /// <summary>
    /// The script is told the reset values so its view matches what is pushed.
    /// </summary>
    private async Task ResetPan()
    {
        contentOffsetX = 0; contentOffsetY = 0; contentZoomPct = 100;
        if (panModule is not null)
            await panModule.InvokeVoidAsync("setState", contentOffsetX, contentOffsetY, contentZoomPct, regionW, regionH);
        await PushContentIfOnAir();
    }
    private async Task TakeContent()
    {
        // Refused without an image.
        if (string.IsNullOrEmpty(contentImage)) return;
        await Broadcaster.SetContent(ContentData());
        contentOnAir = true;
    }
    private async Task ClearContentGfx()
    {
        await Broadcaster.ClearContent();
        contentOnAir = false;
    }
    /// <summary>
    /// Re-sends content with the current pan and zoom while on air.
    /// </summary>
    private Task PushContentIfOnAir()
    {
        return !contentOnAir ? Task.CompletedTask : Broadcaster.SetContent(ContentData());
    }
    [Inject] private IDbContextFactory<JalvaVikDbContext> DbFactory { get; set; } = default!;
    [Inject] private BroadcastProfileService Profiles { get; set; } = default!;
    [Inject] private MixerControlService Mixer { get; set; } = default!;
    [Inject] private MediaStorageService Media { get; set; } = default!;
    [Inject] private SceneStateService SceneState { get; set; } = default!;
    [Inject] private OutputStateService OutputState { get; set; } = default!;
    [Inject] private GraphicsBroadcaster Broadcaster { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    /// <summary>
    /// Creates match 1 if missing; a team id of 0 is stored as null.
    /// </summary>
    private async Task Persist()
    {
        await using var db = await DbFactory.CreateDbContextAsync();
        var m = await db.Matches.FindAsync(1);
        if (m is null) { m = new Match { Id = 1 }; db.Matches.Add(m); }
        m.Sport = sport;
        m.HomeTeamId = homeTeamId == 0 ? null : homeTeamId;
        m.AwayTeamId = awayTeamId == 0 ? null : awayTeamId;
        m.HomeScore = homeScore; m.AwayScore = awayScore; m.StatusText = statusText;
        m.HomeSets = homeSets; m.AwaySets = awaySets;
        m.UpdatedAt = DateTimeOffset.UtcNow;
        await db.SaveChangesAsync();
    }
    /// <summary>Maç butonlarındaki tuş rozeti.</summary>
    private string KeyBadge(string k) => $"{k} · ";
    // 05: gol butonu spor terimi: Futbol GOL, diğerleri SAYI
    private string GolLabel => sport != Sport.Futbol ? L.T("yayin.sayi_dugme") : L.T("yayin.gol_dugme");
    // kısa takım kodu (mockup TakimKodu)
    private string TeamCode(int teamId)
    {
        // ShortName is preferred, uppercased. Otherwise the first three letters of the name are
        // used, so "Ankara" gives "ANK"; unknown ids give "—".
        var t = teams.FirstOrDefault(x => x.Id == teamId);
        if (t is null) return "—";
        if (!string.IsNullOrWhiteSpace(t.ShortName)) return t.ShortName.ToUpperInvariant();
        return (t.Name.Length <= 3 ? t.Name : t.Name[..3]).ToUpperInvariant();
    }
    private string GolTitle(int side)
    {
        var id = side == 0 ? homeTeamId : awayTeamId;
        // Without a team on that side, a hint to pick one first is returned.
        if (id == 0) return L.T("yayin.once_takim");
        var t = teams.FirstOrDefault(x => x.Id == id);
        // 05: tam metin
        return L.T("yayin.gol_ipucu", t?.Name ?? "");
    }
    // 05: gol anında skor +1 + gol olayı. Seçili oyuncu aynı takımdansa oyuncu golü olarak işlenir
    private async Task QuickGoal(int side)
    {
        // No team on the side means nothing happens.
        var id = side == 0 ? homeTeamId : awayTeamId;
        if (id == 0) return;
        // A selected player from the scoring team turns this into DeskGoal, which names the
        // player.
        if (selPlayer is not null && selPlayer.TeamId == id)
        {
            await DeskGoal(selPlayer, side);
            return;
        }
        // Otherwise it is an anonymous goal: the score is raised, persisted and pushed, then the
        // event shows the new score.
        if (side == 0) homeScore++; else awayScore++;
        await Persist(); await PushIfOnAir();
        var (gtn, gtc) = EventTeam(side);
        await Broadcaster.TakeTransient(new GraphicCommand(EventInst, "Gol", new
        {
            game = sport == Sport.Futbol ? "GOL!" : "SAYI!",
            headline = "", player = "", teamName = gtn, teamColor = gtc,
            minute = EventMinute(), scoreText = $"{homeScore}–{awayScore}", durationMs = EventDurMs()
        }, true));
        // Undo reverses one point on this side.
        lastEvent = new Panel.LastEvent("gol · " + (side == 0 ? "ev" : "deplasman"), side == 0, 1);
    }
    // Ayarlar → Ana panel kısayolları: true/false bayraklar yerine tek csv. Yalnız
    // VARSAYILANDAN FARKLIYSA dolu
    private HashSet<string> QuickSet => !string.IsNullOrWhiteSpace(cfg.QuickItems)
        ? QuickActionCatalog.Parse(cfg.QuickItems) : QuickActionCatalog.Parse(QuickActionCatalog.DefaultCsv(ShowMatchDesk));
    /// <summary>
    /// Reparses the set on each call; QuickSet falls back to the profile default when
    /// cfg.QuickItems is blank.
    /// </summary>
    private bool QuickOn(string key) => QuickSet.Contains(key);
    /// <summary>
    /// Custom only when a stored value exists and differs from the default set.
    /// </summary>
    private bool QuickCustom => !string.IsNullOrWhiteSpace(cfg.QuickItems)
        && !QuickSet.SetEquals(QuickActionCatalog.Parse(QuickActionCatalog.DefaultCsv(ShowMatchDesk)));
    /// <summary>
    /// Works on a parsed copy, so nothing changes until the CSV is written back.
    /// </summary>
    private async Task QuickToggle(string key)
    {
        var s = QuickSet;
        if (!s.Remove(key)) s.Add(key);
        cfg.QuickItems = QuickActionCatalog.ToCsv(s);
        // varsayılanı tutarsa boşa çek: QuickCustom'un "varsayılandan farklı" tanımı bozulmasın
        if (QuickActionCatalog.Parse(cfg.QuickItems).SetEquals(
                QuickActionCatalog.Parse(QuickActionCatalog.DefaultCsv(ShowMatchDesk))))
            cfg.QuickItems = "";
        // Saved whether the result was custom or reset to blank.
        await SaveSceneConfig();
    }
    private async Task QuickReset()
    {
        // Blank means default, so QuickSet falls back to the catalog default.
        cfg.QuickItems = "";
        await SaveSceneConfig();
    }
    // gizli olmayan nesnelere ait kısayollar
    private List<QuickAction> GosterilebilirNesneKisayollari() =>
        QuickActionCatalog.NesneKisayollari
            .Where(q => Enum.TryParse<YObj>(q.ObjeKey, out var o) && !IsHidden(o))
            .ToList();
    // açık (seçili) nesne kısayolları: katalogdaki nesne + panel nesnesi eşleşmesi
    private List<(SceneObject Obj, YObj Nesne)> AcikNesneKisayollari() =>
        QuickActionCatalog.NesneKisayollari
            .Where(q => QuickOn(q.Key))
            .Select(q => (Obj: SceneObjectCatalog.Find(q.ObjeKey),
                          Nesne: Enum.TryParse<YObj>(q.ObjeKey, out var o) ? o : (YObj?)null))
            .Where(x => x.Obj is not null && x.Nesne.HasValue && !IsHidden(x.Nesne.Value))
            .Select(x => (x.Obj, x.Nesne!.Value))
            .ToList();
    private async Task ClockToggle()
    {
        // Starts a stopped clock, otherwise stops it.
        if (!ClockRunning) await ClockStart();
        else await ClockStop();
    }
    // Hızlı bant: "SON DAKİKA" — alan doluyken Enter'la doğrudan canlıya
    private async Task TakeSonDakika()
    {
        // Text is uppercased and aired as a full-width breaking band; the input is cleared before
        // the take.
        if (string.IsNullOrWhiteSpace(sonDakika)) return;
        bantTitle = sonDakika.Trim().ToUpperInvariant(); bantStyle = "breaking"; bantLayout = "full";
        sonDakika = "";
        await TakeBant();
    }
    private async Task SonDakikaKey(KeyboardEventArgs e)
    {
        // Only Enter triggers the take.
        if (e.Key == "Enter") await TakeSonDakika();
    }

    /// <summary>Global kısayollar: maç sekmesi + nesne tuşları.</summary>
    [JSInvokable]
    public async Task OnHotkey(string key)
    {
        // Empty keys are ignored.
        if (string.IsNullOrEmpty(key)) return;
        // maç sekmesi kısayolları
        if (ShowMatchDesk)
        {
            // Match keys are compared case-sensitively and only apply with a match desk;
            // everything else falls through to the object map.
            switch (key)
            {
                case "e": // ev takımına gol
                    if (homeTeamId != 0) await QuickGoal(0);
                    StateHasChanged();
                    return;
                case "k": // deplasman
                    if (awayTeamId != 0) await QuickGoal(1);
                    StateHasChanged();
                    return;
                case "s": // saat duraklat/devam
                    // The clock is never toggled for volleyball, which has no game clock.
                    if (sport != Sport.Voleybol) await ClockToggle();
                    StateHasChanged();
                    return;
                default:
                    // 1-6: sporun olay listesindeki sıradaki olay
                    if (key.Length == 1 && key[0] is >= '1' and <= '6')
                    {
                        // Keys 1–6 index the sport's template list; a key beyond the list does
                        // nothing.
                        var dizi = SporOlaylari; var i = key[0] - '1';
                        if (i < dizi.Length) await TakeSporOlay(dizi[i]);
                        StateHasChanged();
                        return;
                    }
                    break;
            }
        }
        // Object keys are case-insensitive; hidden objects and objects neither on air nor ready
        // are ignored.
        if (TusNesnesi.TryGetValue(key, out var tus) && !IsHidden(tus))
            if (AirFor(tus) || CanTakeFor(tus)) await SelToggleFor(tus);
        StateHasChanged();
    }
    /// <summary>
    /// Ticks once a second. It re-renders on every tick while the clock runs, otherwise only when
    /// the local minute changes.
    /// </summary>
    private async Task TickLoop()
    {
        tickCts = new();
        // The token is read once, so a wait after DisposeAsync sees it cancelled rather than a
        // disposed source.
        var token = tickCts.Token;
        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(1));
        try
        {
            int sonDk = -1;
            while (await timer.WaitForNextTickAsync(token))
            {
                // Local wall-clock minute; sonDk starts at -1 so the first tick always renders.
                var dk = DateTime.Now.Minute;
                if (ClockRunning || dk != sonDk) { sonDk = dk; await InvokeAsync(StateHasChanged); }
            }
        }
        catch (OperationCanceledException) { }
    }

    /// <summary>
    /// Group order comes from the catalog.
    /// </summary>
    static readonly string[] GroupOrder = SceneObjectCatalog.Groups;

    // Grafik nesneleri — tek doğruluk kabında (SceneObjectCatalog).

    record ObjDef(YObj Obj, string Grup, string Tag, string Color, string Name, string Fg);

    /// <summary>
    /// Every catalog key must be a YObj name, or Enum.Parse throws when the component is
    /// constructed.
    /// </summary>
    private List<ObjDef> Objects = SceneObjectCatalog.All
        .Select(o => new ObjDef(Enum.Parse<YObj>(o.Key), o.Grup, o.Tag, o.Color, o.Ad, o.Fg)).ToList();

    /// <summary>
    /// Unknown ids give null; the lineup comes from the desk caches.
    /// </summary>
    private object? TeamInfo(int teamId)
    {
        var t = teams.FirstOrDefault(x => x.Id == teamId); if (t == null) return null;
        var lineup = Ilk11(teamId).Select(p => new { p.Number, p.Name }).ToList();
        return new { name = t.Name, logo = t.LogoPath, c1 = t.Color1, c2 = t.Color2, lineup };
    }

    /// <summary>
    /// Selects the broadcast profile for ShowRundown and ShowMatchDesk.
    /// </summary>
    private string profileId = "";

    // ---- Gizlenen nesneler ----
    private HashSet<YObj> hiddenObjs = new();

    // ---- Yayın akışı sürüklemesi ----
    private int dragIndex = -1, dragOverIndex = -1;

    // ---- Yayın Akışı ----
    private List<Rundown> rundowns = new();
    /// <summary>
    /// Rows of the active rundown in order, and elements keyed by row id.
    /// </summary>
    private List<RundownItem> akisSatirlari = new();
    private Dictionary<int, List<RundownElement>> akisElemanlari = new();

    // Skorlar sekmesi alt sekmeleri + oyuncuya bağlı grafiklerin ilk 11'i
    private string skorTab = "skor";
    /// <summary>
    /// Desk caches filled by LoadDeskSquads, starters first.
    /// </summary>
    private List<Player> deskHome = new();
    private List<Player> deskAway = new();
    private List<Player> lineupPlayers = new();
    private List<Team> teams = new();
    private string statusText = "";

    /// <summary>
    /// Used to filter the desk's object list.
    /// </summary>
    private bool IsVisible(ObjDef o) => !IsHidden(o.Obj);

    private Sport sport = Sport.Futbol;
    private List<Scene> scenes = new();
    private Dictionary<int, int> sceneWinCounts = new();
    private List<LayoutWindow> liveWindows = new();
    private List<string> mixerSources = new();
    private bool winOrderScreen = true;
    /// <summary>
    /// In-memory copy of scene config; SaveSceneConfig copies part of it back to row 1.
    /// </summary>
    private SceneConfig cfg = new();
    // İçerik çerçevesi ölçeği (yüzde).
    private int contentZoomPct = 100;
    // Yayın penceresi bölge boyutu
    private int regionW = 1180, regionH = 740;

    /// <summary>
    /// Desk fields for cards, substitutions and the typed event minute.
    /// </summary>
    private string cardPlayer = "", subIn = "", subOut = "", eventMinute = "";
    private string infoText = "", infoSubtitle = "";
    private string subNumberIn = "", subNumberOut = "";
    /// <summary>
    /// Event duration in seconds, clamped when used.
    /// </summary>
    private int eventDurationSec = 6;
    private string clockMode = "up";
    private string scoreVariant = "genis"; // Yatay skor levhası — varsayılan: Geniş
    private string obsSetupUrl = "";

    private List<TickerMessage> tickerMessages = new();

    // Sıradaki / Hazırlanın Bandı
    private string bantTitle = "", bantSubtitle = "", bantStyle = "breaking", bantLayout = "left";
    private string guestName = "", guestTitle = "", isimlikVariant = "blok";
    private List<Guest> guests = new();

    // Geri Sayım
    private string cdTitle = "", cdDone = "", cdTargetTime = "";

    // Anket
    private string pollQuestion = "";
    /// <summary>
    /// Four fixed slots whose indexes line up with pollVotes.
    /// </summary>
    private string[] pollOpts = new[] { "", "", "", "" };

    // Anket (canlı oylu)
    private int[] pollVotes = new int[4];
    private List<Poll> polls = new();
    // Alıntı
    private string alintiText = "", alintiAuthor = "";

    // Çağrı
    private List<CallToAction> callToActions = new();
    /// <summary>
    /// Seconds a call-to-action stays, clamped to 3–20 when played.
    /// </summary>
    private int cagriSec = 8;

    // Reklam
    private string reklamLayout = "bant", reklamLabel = "", reklamTitle = "", reklamSubtitle = "";
    /// <summary>
    /// Sponsor ids shown by the "bant" ad layout.
    /// </summary>
    private HashSet<int> reklamSponsorIds = new();
    private int reklamDonguSn = 8; // döngü süresi (sn)
    private List<Sponsor> sponsors = new();

    private string siradakiText = "";
    private string bumperTitle = "", bumperSubtitle = "";
    private int bumperSec = 3;
    private string sonDakika = "";

    /// <summary>
    /// Match event template: icon, label, and whether the selected player is attached.
    /// </summary>
    record SporOlayDef(string Ikon, string Etiket, bool OyuncuIle = false);

    /// <summary>
    /// ScoreDelta is how many points UndoLastEvent removes from the Home or away side.
    /// </summary>
    record LastEvent(string Label, bool Home, int ScoreDelta);

    // Klavye kısayolları: nesne kodu → tuş. Anlık nesnelere tuş verilmez;
    // harfler bittikten sonraki grafikler tuşsuz kalır.
    static readonly Dictionary<YObj, string> NesneTuslari = SceneObjectCatalog.All
        .Where(o => !Anlik(Enum.Parse<YObj>(o.Key)))
        .Select((o, i) => (o: Enum.Parse<YObj>(o.Key), tus: i < NesneTusHavuzu.Length
                               ? NesneTusHavuzu[i].ToString() : null))
        .Where(x => x.tus != null)          // harfler bitince tuş yok
        .ToDictionary(x => x.o, x => x.tus!);

    // Tuş → nesne ters haritası (büyük/küçük harf duyarsız).
    static readonly Dictionary<string, YObj> TusNesnesi =
        NesneTuslari.ToDictionary(kv => kv.Value, kv => kv.Key, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Names must match catalog and rundown kinds. RunItem clears in this declaration order.
    /// </summary>
    private enum YObj { Skor, Olay, Kusak, Kadro, KadroCift, Gorsel, Pencere, Gecis, Ticker, Kulak, Isimlik, Saat, GeriSayim, Anket, Alinti, Siradaki, Cagri, Reklam }
}

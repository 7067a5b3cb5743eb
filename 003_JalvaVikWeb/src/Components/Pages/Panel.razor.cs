using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.EntityFrameworkCore;
using JalvaVik.Web.Services;
using JalvaVik.Domain;
using JalvaVik.Infrastructure.Services;
using JalvaVik.Web.Components.Layout;
using JalvaVik.Web.Components.Shared;

namespace JalvaVik.Web.Components.Pages
{
    [Route("/panel")]
    [Route("/yayin")]
    [Layout(typeof(ConsoleLayout))]
    public partial class Panel : ComponentBase, IAsyncDisposable
    {
        private int lineupTeamId, cardSide, subSide;
        private bool lineup2OnAir;
        private bool lineupOnAir;
        private int homeTeamId;
        private int awayTeamId;
        private int homeScore;
        private int awayScore;

        private bool akisSekmesi;
        private Rundown? aktifAkis;
        /// <summary>
        /// A null value means no rundown item is live.
        /// </summary>
        private int? liveItemId;
        private int imlecIndex;
        private int? selItemId;
        private string? akisFlas;
        private Player? selPlayer;
        private int selPlayerSide;
        private Player? subPendingOut;
        private LastEvent? lastEvent;

        private bool onAir;
        /// <summary>
        /// A null value means no mixer scene is marked live.
        /// </summary>
        private int? liveSceneId;
        private string? mixerBindMsg;
        private bool tickerOnAir;

        private string? contentImage;
        private string? contentError;
        private int contentOffsetX;
        private int contentOffsetY;
        private bool contentOnAir;
        private ElementReference panEl;
        private ElementReference panImg;
        private IJSObjectReference? panModule;
        private DotNetObjectReference<Panel>? selfRef;
        private bool panInited;
        private bool subscribed;

        /// <summary>
        /// The clock state is split into a base value and a start stamp, where a null stamp means
        /// the clock is stopped. While running, the shown time would be clockBaseSec plus the
        /// seconds since clockRunningSince, so 90 plus 15 elapsed gives 105.
        /// </summary>
        private int clockBaseSec;
        private DateTimeOffset? clockRunningSince;
        private bool clockVisible;

        private int homeSets, awaySets;

        private bool mixerConnected;
        private MixerStatus? mixerStatus;
        private ObsBindPrompt? obsBind;
        private List<ObsScenePlan>? obsSetup;
        private bool obsSetupBusy;
        private string? obsSetupMsg;

        private bool bantOnAir;
        private string? bantImageError;

        private const string Inst = "scoreboard-1";
        private bool isimlikOnAir;
        private YObj? sel;
        private bool profileCustomized; // Profil stili seçili kartta özelleştirildi mi?
        private bool cdOnAir;
        /// <summary>
        /// This holds milliseconds, so compare it with millisecond timestamps, not seconds.
        /// </summary>
        private long cdTargetMs;
        private bool pollOnAir;
        private bool alintiOnAir;

        /// <summary>
        /// These 22 letters are the only ones offered as object shortcut keys. Letters left out of
        /// this string are never handed out, so adding one here makes it available.
        /// </summary>
        private const string NesneTusHavuzu = "QWRTYUOPADFGHJLZXCVBNM";

        private const string CagriInst = "cagri";
        private bool reklamOnAir;
        private string? reklamLogo;
        private int reklamDk;
        /// <summary>
        /// This is also in milliseconds, the same unit as cdTargetMs.
        /// </summary>
        private long reklamUntilMs;
        private bool siradakiOnAir;
        private const string EventInst = "event";
        private const bool Kisayollar = true;
        private bool qaAyar;

        private Microsoft.JSInterop.IJSObjectReference? keysModule;
        private CancellationTokenSource? tickCts;

        // ---- nesne eşlemesi ----

        /// <summary>A rundown element's kind as a desk object; null for a kind the desk has no object for.</summary>
        private static YObj? ParseYObj(string? kind) =>
            Enum.TryParse<YObj>(kind, ignoreCase: true, out var o) && Enum.IsDefined(o) ? o : null;

        /// <summary>Hidden objects come as the catalog keys' CSV; unknown keys are dropped.</summary>
        private static HashSet<YObj> ParseHidden(string? csv) =>
            (csv ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(ParseYObj).OfType<YObj>().ToHashSet();

        private bool IsHidden(YObj? o) => o is { } v && hiddenObjs.Contains(v);

        /// <summary>Instant (transient) objects: shown for a moment, never held on air, so no hotkey.</summary>
        private static bool Anlik(YObj o) => o is YObj.Olay or YObj.Gecis or YObj.Cagri;

        private bool ClockRunning => clockRunningSince != null;

        /// <summary>The KadroCift side payload.</summary>
        private object? afj(int teamId) => TeamInfo(teamId);

        private string OlayEtiket(SporOlayDef o) => L.TOr("olay." + o.Etiket, o.Etiket);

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
            if (sel == YObj.Gorsel && o != YObj.Gorsel) panInited = false;
            sel = o;
            akisSekmesi = false;
        }

        // ---- yayın akışı ----

        private bool ShowRundown => BroadcastProfileCatalog.Find(profileId).UsesRundown;

        /// <summary>The rundown marked on air comes first; otherwise the first one.</summary>
        private async Task LoadRundowns(int? id = null)
        {
            await using var db = await DbFactory.CreateDbContextAsync();
            rundowns = await db.Rundowns.OrderBy(r => r.Order).ThenBy(r => r.Id).AsNoTracking().ToListAsync();
            aktifAkis = rundowns.FirstOrDefault(r => r.Id == (id ?? cfg.ActiveRundownId)) ?? rundowns.FirstOrDefault();
            akisSatirlari = aktifAkis is null ? new() : await db.RundownItems.Where(i => i.RundownId == aktifAkis.Id)
                .OrderBy(i => i.Order).ThenBy(i => i.Id).AsNoTracking().ToListAsync();
            var ids = akisSatirlari.Select(i => i.Id).ToList();
            akisElemanlari = (await db.RundownElements.Where(e => ids.Contains(e.ItemId)).OrderBy(e => e.Order).ThenBy(e => e.Id)
                .AsNoTracking().ToListAsync()).GroupBy(e => e.ItemId).ToDictionary(g => g.Key, g => g.ToList());
            liveItemId = null;
            imlecIndex = 0;
            selItemId = akisSatirlari.FirstOrDefault()?.Id;
        }

        private Task AkisSec(int id) => LoadRundowns(id);

        /// <summary>
        /// Runs a row: a scene row first clears what is on air that neither the rundown keeps nor the
        /// row uses, then applies its window mode; every row then applies its elements in order.
        /// </summary>
        private async Task RunItem(RundownItem it)
        {
            var elemanlar = akisElemanlari.GetValueOrDefault(it.Id) ?? new();
            if (!it.IsMoment)
            {
                var kalir = new HashSet<YObj>(ParseHidden(aktifAkis?.KeepObjects));
                kalir.UnionWith(elemanlar.Select(e => ParseYObj(e.Kind)).OfType<YObj>());
                kalir.Add(YObj.Pencere);
                foreach (var o in Enum.GetValues<YObj>().Where(o => AirFor(o) && !kalir.Contains(o)))
                    await SelToggleFor(o);
                if (it.WindowMode == "sahne" && it.SceneId is int sid) await GoLive(sid);
                else if (it.WindowMode == "kaldir") await ClearWindows();
            }
            foreach (var el in elemanlar) await ApplyElement(el);
            liveItemId = it.Id;
            selItemId = it.Id;
            imlecIndex = akisSatirlari.IndexOf(it) + 1;
            akisFlas = it.Name;
        }

        private Task AkisSonraki() => imlecIndex < akisSatirlari.Count ? RunItem(akisSatirlari[imlecIndex]) : Task.CompletedTask;
        private Task AkisOnceki() => imlecIndex >= 2 ? RunItem(akisSatirlari[imlecIndex - 2]) : Task.CompletedTask;
    }
}

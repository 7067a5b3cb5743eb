using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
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
    }
}

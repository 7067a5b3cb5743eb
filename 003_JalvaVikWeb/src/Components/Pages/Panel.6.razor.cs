using Microsoft.AspNetCore.Components;
using JalvaVik.Domain;
using JalvaVik.Web.Hubs;
using JalvaVik.Web.Components.Shared;
using JalvaVik.Web.Services;

namespace JalvaVik.Web.Components.Pages;

public partial class Panel : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// This is the catalog's own array instance, so writing into it changes the catalog's group
    /// order too.
    /// </summary>
    static readonly string[] GroupOrder = SceneObjectCatalog.Groups;

    // Grafik nesneleri — tek doğruluk kabında (SceneObjectCatalog).

    record ObjDef(YObj Obj, string Grup, string Tag, string Color, string Name, string Fg);

    /// <summary>
    /// Enum.Parse is case-sensitive and throws if a catalog Key names no YObj member, so a bad key
    /// fails when the panel is created.
    /// </summary>
    private List<ObjDef> Objects = SceneObjectCatalog.All
        .Select(o => new ObjDef(Enum.Parse<YObj>(o.Key), o.Grup, o.Tag, o.Color, o.Ad, o.Fg)).ToList();

    /// <summary>
    /// Returns null for an unknown team id; callers must handle that before using the lineup or
    /// colours.
    /// </summary>
    private object? TeamInfo(int teamId)
    {
        // With duplicate ids, only the first matching team is used.
        var t = teams.FirstOrDefault(x => x.Id == teamId); if (t == null) return null;
        var lineup = Ilk11(teamId).Select(p => new { p.Number, p.Name }).ToList();
        return new { name = t.Name, logo = t.LogoPath, c1 = t.Color1, c2 = t.Color2, lineup };
    }

    private string profileId = "";

    // ---- Gizlenen nesneler ----
    private HashSet<YObj> hiddenObjs = new();

    // ---- Yayın akışı sürüklemesi ----
    private int dragIndex = -1, dragOverIndex = -1;

    // ---- Yayın Akışı ----
    private List<Rundown> rundowns = new();
    private List<RundownItem> akisSatirlari = new();
    private Dictionary<int, List<RundownElement>> akisElemanlari = new();

    // Skorlar sekmesi alt sekmeleri + oyuncuya bağlı grafiklerin ilk 11'i
    private string skorTab = "skor";
    private List<Player> deskHome = new();
    private List<Player> deskAway = new();
    private List<Player> lineupPlayers = new();
    private List<Team> teams = new();
    private string statusText = "";

    /// <summary>
    /// Visible means exactly "not hidden".
    /// </summary>
    private bool IsVisible(ObjDef o) => !IsHidden(o.Obj);

    private Sport sport = Sport.Futbol;
    private List<Scene> scenes = new();
    private Dictionary<int, int> sceneWinCounts = new();
    private List<LayoutWindow> liveWindows = new();
    private List<string> mixerSources = new();
    private bool winOrderScreen = true;
    private SceneConfig cfg = new();
    // İçerik çerçevesi ölçeği (yüzde).
    private int contentZoomPct = 100;
    // Yayın penceresi bölge boyutu
    private int regionW = 1180, regionH = 740;

    private string cardPlayer = "", subIn = "", subOut = "", eventMinute = "";
    private string infoText = "", infoSubtitle = "";
    private string subNumberIn = "", subNumberOut = "";
    /// <summary>
    /// Event graphic duration in seconds, default 6.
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
    /// Four option slots, matching the four counters in pollVotes.
    /// </summary>
    private string[] pollOpts = new[] { "", "", "", "" };

    // Anket (canlı oylu)
    private int[] pollVotes = new int[4];
    private List<Poll> polls = new();
    // Alıntı
    private string alintiText = "", alintiAuthor = "";

    // Çağrı
    private List<CallToAction> callToActions = new();
    private int cagriSec = 8;

    // Reklam
    private string reklamLayout = "bant", reklamLabel = "", reklamTitle = "", reklamSubtitle = "";
    /// <summary>
    /// A set, so each sponsor id is held at most once however often it is toggled.
    /// </summary>
    private HashSet<int> reklamSponsorIds = new();
    /// <summary>
    /// Cycle length in seconds, default 8.
    /// </summary>
    private int reklamDonguSn = 8; // döngü süresi (sn)
    private List<Sponsor> sponsors = new();

    private string siradakiText = "";
    private string bumperTitle = "", bumperSubtitle = "";
    private int bumperSec = 3;
    private string sonDakika = "";

    record SporOlayDef(string Ikon, string Etiket, bool OyuncuIle = false);

    record LastEvent(string Label, bool Home, int ScoreDelta);

    // Klavye kısayolları: nesne kodu → tuş. Anlık nesnelere tuş verilmez;
    // harfler bittikten sonraki grafikler tuşsuz kalır.
    static readonly Dictionary<YObj, string> NesneTuslari = SceneObjectCatalog.All
        .Where(o => !Anlik(Enum.Parse<YObj>(o.Key)))
        .Select((o, i) => (o: Enum.Parse<YObj>(o.Key), tus: i < "QWRTYUOPADFGHJLZXCVBNM".Length
                               ? "QWRTYUOPADFGHJLZXCVBNM"[i].ToString() : null))
        .Where(x => x.tus != null)          // harfler bitince tuş yok
        .ToDictionary(x => x.o, x => x.tus!);

    // Tuş → nesne ters haritası (büyük/küçük harf duyarsız).
    static readonly Dictionary<string, YObj> TusNesnesi =
        NesneTuslari.ToDictionary(kv => kv.Value, kv => kv.Key, StringComparer.OrdinalIgnoreCase);
}

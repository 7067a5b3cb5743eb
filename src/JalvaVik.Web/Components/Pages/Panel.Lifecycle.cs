/*
 * Loads the control panel's starting state when the page opens: query-string selection, scene
 * config, teams, scenes, window counts, the match row and several lists, then overlays whatever
 * frames are already on air. The database and config values are read first and the live snapshot
 * from SceneState is applied last, so on-air content wins over stored defaults. The LoadX helpers
 * run in sequence on this component, and later steps read what earlier ones filled, such as the
 * sponsors list and the selected lineup team.
 */
using Microsoft.EntityFrameworkCore;
using JalvaVik.Domain;
using JalvaVik.Web.Hubs;
using JalvaVik.Web.Services;

namespace JalvaVik.Web.Components.Pages;

// ---------------------------------------------------------------
// Yaşam döngüsü: verilerin yüklenmesi ve yayındaki çerçevelerden
// bileşen durumunun eşitlenmesi.
// ---------------------------------------------------------------
public partial class Panel : IAsyncDisposable
{
    protected override async Task OnInitializedAsync()
    {
        // Dil değişince ekranı yenile.
        L.CultureChanged += DilDegisti;

        // Varsayılan gösterge metinleri arayüz dilinde okunsun.
        cdTitle = L.T("icerik.yayin_basliyor");
        // These defaults are set before the snapshot is read, so a live countdown or ad frame
        // later replaces them with its own text.
        cdDone = L.T("icerik.basliyor");
        reklamLabel = L.T("icerik.mola");
        reklamTitle = L.T("icerik.hemen_donuyoruz");

        // ?sel= hedef nesneyi doğrudan açar.
        var sel = System.Web.HttpUtility
            .ParseQueryString(new Uri(Nav.Uri).Query).Get("sel");
        // The match ignores case. For example, ?sel=Skor gives YObj.Skor. A missing or unknown
        // value keeps the current selection. CagriInst is a constant pattern compared like the
        // literal strings.
        this.sel = sel?.ToLowerInvariant() switch
        {
            "skor" => YObj.Skor,
            "olay" => YObj.Olay,
            "kadro" => YObj.Kadro,
            "kadrocift" => YObj.KadroCift,
            "gorsel" => YObj.Gorsel,
            "pencere" => YObj.Pencere,
            "gecis" => YObj.Gecis,
            "ticker" => YObj.Ticker,
            "kusak" => YObj.Kusak,
            "kulak" => YObj.Kulak,
            "isimlik" => YObj.Isimlik,
            "saat" => YObj.Saat,
            "gerisayim" => YObj.GeriSayim,
            "anket" => YObj.Anket,
            "alinti" => YObj.Alinti,
            "siradaki" => YObj.Siradaki,
            CagriInst => YObj.Cagri,
            "reklam" => YObj.Reklam,
            _ => this.sel,
        };

        // A single context serves every query below and is disposed when the method ends.
        await using var db = await DbFactory.CreateDbContextAsync();
        teams = await db.Teams.OrderBy(t => t.Name).ToListAsync();
        // If config row 1 is missing, an unsaved default with Id 1 is used, so the page still
        // works on an empty database.
        cfg = await db.SceneConfigs.FindAsync(1) ?? new SceneConfig { Id = 1 };
        hiddenObjs = ParseHidden(cfg.HiddenObjects);
        profileId = BroadcastProfileCatalog.Find(cfg.BroadcastProfile).Id;
        profileCustomized = BroadcastProfileCatalog.IsCustomized(profileId, cfg.HiddenObjects);
        // A selection that points at a hidden object falls back to the first visible object. If
        // every object is hidden, the selection stays as it was.
        if (IsHidden(this.sel))
        {
            var first = Objects.FirstOrDefault(o => !IsHidden(o.Obj));
            if (first != null) this.sel = first.Obj;
        }
        // Id breaks ties between scenes that share the same Order value, so the order is stable.
        scenes = await db.Scenes.OrderBy(s => s.Order).ThenBy(s => s.Id).ToListAsync();
        // Sahne başına kaç pencere.
        sceneWinCounts = await db.LayoutWindows
            .GroupBy(w => w.SceneId)
            .Select(g => new { SceneId = g.Key, N = g.Count() })
            .ToDictionaryAsync(x => x.SceneId, x => x.N);

        // Yayındaki sahnenin pencereleri.
        liveSceneId = SceneState.ActiveSceneId;
        // If no scene is active, liveWindows is not touched here.
        if (liveSceneId is int lid)
            liveWindows = await db.LayoutWindows.Where(w => w.SceneId == lid).OrderBy(w => w.Order).ToListAsync();

        regionW = cfg.ContentW;
        regionH = cfg.ContentH;

        // Mixer.Connected is only called when AutoConnect is on, because && short-circuits.
        mixerConnected = Mix.AutoConnect && Mixer.Connected(Mix);

        tickerOnAir = cfg.TickerActive;
        bantTitle = cfg.BantTitle;
        bantSubtitle = cfg.BantSubtitle;
        // Both null and empty stored values fall back to the built-in default style, layout and
        // variant.
        bantStyle = string.IsNullOrEmpty(cfg.BantStyle) ? "breaking" : cfg.BantStyle;
        bantLayout = string.IsNullOrEmpty(cfg.BantLayout) ? "left" : cfg.BantLayout;
        isimlikVariant = string.IsNullOrEmpty(cfg.IsimlikVariant) ? "blok" : cfg.IsimlikVariant;

        await LoadTickerMessages();
        await LoadCallToActions();
        await LoadSponsors();
        await LoadGuests();
        await LoadPolls();

        // Only the match with Id 1 is read. If it is missing, the score and clock fields keep
        // their prior values.
        var match = await db.Matches.FirstOrDefaultAsync(x => x.Id == 1);
        if (match != null)
        {
            // A match with no team assigned maps to id 0.
            homeTeamId = match.HomeTeamId ?? 0;
            awayTeamId = match.AwayTeamId ?? 0;
            homeScore = match.HomeScore;
            awayScore = match.AwayScore;
            statusText = match.StatusText;
            sport = match.Sport;
            clockBaseSec = match.ClockBaseSec;
            clockRunningSince = match.ClockRunningSinceUtc;
            clockVisible = match.ClockVisible;
            // Eski kayıtta mod boş kalabiliyor — spora göre türet.
            clockMode = string.IsNullOrEmpty(match.ClockMode) ? ModeFor(match.Sport) : match.ClockMode;
            homeSets = match.HomeSets;
            awaySets = match.AwaySets;
        }
        scoreVariant = string.IsNullOrEmpty(cfg.ScoreboardVariant) ? "genis" : cfg.ScoreboardVariant;
        await LoadDeskSquads();
        await LoadRundowns();
        // Akış sekmesi yalnızca bayrak açıkken açılabilsin.
        akisSekmesi = ShowRundown && sel?.ToLowerInvariant() == "akis";

        // Sayfa bu ekrana geldiğinde zaten yayında olan bir çerçeve varsa butonların
        // doğru durumda görünsün diye durumu buradan da eşitle.
        var snap = SceneState.Capture();
        onAir = snap.Scoreboard != null;
        lineupOnAir = snap.Lineup != null;
        bantOnAir = snap.Bant != null;
        // Persistent frames are found by their Kind string. A frame whose Data is not the expected
        // payload type is skipped by the pattern match.
        lineup2OnAir = snap.Persistent.Values.Any(c => c.Kind == "KadroCift");
        if (snap.Persistent.Values.FirstOrDefault(c => c.Kind == "Isimlik")?.Data is SceneMapper.IsimlikPayload ig)
        {
            guestName = ig.name;
            guestTitle = ig.title;
            isimlikVariant = string.IsNullOrEmpty(ig.variant) ? "blok" : ig.variant;
            isimlikOnAir = true;
        }
        if (snap.Persistent.Values.FirstOrDefault(c => c.Kind == "GeriSayim")?.Data is SceneMapper.GeriSayimPayload gg)
        {
            cdTitle = gg.title;
            cdDone = gg.doneText;
            cdTargetMs = gg.targetMs;
            cdOnAir = true;
        }
        if (snap.Persistent.Values.FirstOrDefault(c => c.Kind == "Anket")?.Data is SceneMapper.AnketPayload gp)
        {
            pollQuestion = gp.question;
            // The four slots are reset first. For example, three options fill slots 0–2, and slot
            // 3 stays "" with 0 votes. Any options past four are dropped.
            pollOpts = new[] { "", "", "", "" }; pollVotes = new[] { 0, 0, 0, 0 };
            for (int ai = 0; ai < gp.options.Length && ai < 4; ai++) { pollOpts[ai] = gp.options[ai].text; pollVotes[ai] = gp.options[ai].votes; }
            pollOnAir = true;
        }
        if (snap.Persistent.Values.FirstOrDefault(c => c.Kind == "Alinti")?.Data is SceneMapper.AlintiPayload gq)
        {
            alintiAuthor = gq.author;
            alintiText = gq.text;
            alintiOnAir = true;
        }
        if (snap.Persistent.Values.FirstOrDefault(c => c.Kind == "Siradaki")?.Data is SceneMapper.SiradakiPayload gsd)
        {
            siradakiText = gsd.text;
            siradakiOnAir = true;
        }
        if (snap.Persistent.Values.FirstOrDefault(c => c.Kind == "Reklam")?.Data is SceneMapper.ReklamPayload gr)
        {
            reklamLayout = gr.layout;
            reklamLabel = gr.label;
            reklamTitle = gr.title;
            reklamSubtitle = gr.subtitle;
            reklamLogo = gr.logo;
            reklamUntilMs = gr.untilMs;
            // Remaining time is rounded up to whole minutes. For example, 90,000 ms gives
            // ceil(1.5) = 2. An ad that is already over gives 0.
            long remaining = gr.untilMs - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            reklamDk = remaining > 0 ? (int)Math.Ceiling(remaining / 60000.0) : 0;
            // Integer division truncates, so 7,500 ms becomes 7 s. A value of zero or less keeps
            // the previous rotation setting.
            if (gr.rotateMs > 0) reklamDonguSn = gr.rotateMs / 1000;
            // This needs the sponsors list filled by LoadSponsors above. Only sponsors whose logo
            // file exists are selected.
            reklamSponsorIds = sponsors.Where(sp => sp.LogoPath != null && Media.Exists(sp.LogoPath)).Select(sp => sp.Id).ToHashSet();
            reklamOnAir = true;
        }
        // The lineup team is restored only if that team still exists. lineupTeamId must be set
        // before LoadLineupPlayers, which reads it.
        if (lineupOnAir && snap.LineupTeamId is int sLtid && teams.Any(t => t.Id == sLtid))
        {
            lineupTeamId = sLtid;
            await LoadLineupPlayers();
        }
        // The content image is restored only if its media file still exists.
        if (snap.Content is SceneMapper.ContentPayload gc && !string.IsNullOrEmpty(gc.image) && Media.Exists(gc.image))
        {
            contentImage = gc.image;
            contentOffsetX = gc.offsetX;
            contentOffsetY = gc.offsetY;
            // The zoom factor becomes a percentage clamped to 20–500. For example, 1.25 gives 125,
            // and 0.1 gives 10, which is raised to 20.
            contentZoomPct = Math.Clamp((int)Math.Round(gc.zoom * 100), 20, 500);
            contentOnAir = true;
        }
    }
}

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using JalvaVik.Domain;
using JalvaVik.Infrastructure.Data;
using JalvaVik.Infrastructure.Services;
using JalvaVik.Web.Hubs;
using JalvaVik.Web.Services;

namespace JalvaVik.Web.Components.Pages;

public partial class Panel : IAsyncDisposable
{
    private void DilDegisti() => InvokeAsync(StateHasChanged);
    public async ValueTask DisposeAsync()
    {
        L.CultureChanged -= DilDegisti;
        // Cancelling ends TickLoop's wait with OperationCanceledException, which the loop catches.
        tickCts?.Cancel(); tickCts?.Dispose();
        // Unhooking these handlers stops service events from calling into a disposed component.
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
            catch (Microsoft.JSInterop.JSDisconnectedException) { }
        }
        if (panModule is not null)
        {
            try { await panModule.InvokeVoidAsync("dispose"); await panModule.DisposeAsync(); }
            catch (Microsoft.JSInterop.JSDisconnectedException) { }
        }
        selfRef?.Dispose();
    }
    [Microsoft.AspNetCore.Components.Inject] private ILocalization L { get; set; } = default!;
    [Microsoft.AspNetCore.Components.Inject] private Microsoft.AspNetCore.Components.NavigationManager Nav { get; set; } = default!;
    /// <summary>
    /// True only when there are no object shortcuts and every enabled quick item would show
    /// nothing. For example, Skor being enabled while the match desk is hidden still counts as
    /// empty.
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
    /// The band layout needs at least one selected sponsor. The full layout needs a label or a
    /// title.
    /// </summary>
    private bool CanTakeReklam => reklamLayout == "bant" ? ReklamItems().Count > 0
        : !string.IsNullOrWhiteSpace(reklamLabel) || !string.IsNullOrWhiteSpace(reklamTitle);
    /// <summary>
    /// Items follow the order of the sponsors list, not the order in which they were selected.
    /// </summary>
    private List<JalvaVik.Web.Hubs.SceneMapper.ReklamItem> ReklamItems() =>
        sponsors.Where(sp => reklamSponsorIds.Contains(sp.Id))
            .Select(sp => new JalvaVik.Web.Hubs.SceneMapper.ReklamItem(sp.BannerPath, sp.Name, sp.Text))
            .ToList();
    /// <summary>
    /// Cycle seconds are clamped to 3..120 and sent in milliseconds (2 → 3000, 200 → 120000). Items
    /// are sent only for the band layout.
    /// </summary>
    private object ReklamData() => JalvaVik.Web.Hubs.SceneMapper.Reklam(
        reklamLayout,
        reklamLabel, reklamTitle, reklamSubtitle, reklamLogo, reklamUntilMs,
        reklamLayout == "bant" ? ReklamItems() : null,
        Math.Clamp(reklamDonguSn, 3, 120) * 1000);
    private async Task SetReklamLayout(string l)
    {
        // Any value other than "bant" falls back to "tam".
        reklamLayout = l == "bant" ? "bant" : "tam";
        await UpdateReklamIfOnAir();
    }
    private void ToggleSponsor(Sponsor sp)
    {
        // If Remove finds nothing, the id was absent and is added, so each call flips the
        // selection.
        if (!reklamSponsorIds.Remove(sp.Id)) reklamSponsorIds.Add(sp.Id);
        _ = UpdateReklamIfOnAir();
    }
    private void PickSponsor(Sponsor sp)
    {
        reklamLogo = sp.LogoPath;
        reklamSubtitle = sp.Text;
        _ = UpdateReklamIfOnAir();
    }
    private async Task TakeReklam()
    {
        if (!CanTakeReklam) return;
        // A value of zero or less means no end time (0). Otherwise the minutes are clamped to
        // 1..60 from now, so 90 gives one hour. Changing the minutes restarts the countdown from
        // the current time.
        reklamUntilMs = reklamDk <= 0 ? 0 : DateTimeOffset.UtcNow.AddMinutes(Math.Clamp(reklamDk, 1, 60)).ToUnixTimeMilliseconds();
        await Broadcaster.TakePersistent(new GraphicCommand("reklam-1", "Reklam", ReklamData(), true));
        // The flag is set only after the take completes, so a failed take leaves it false and
        // later updates are skipped.
        reklamOnAir = true;
    }
    private async Task UpdateReklamIfOnAir()
    {
        if (!reklamOnAir) return;
        await Broadcaster.Update("reklam-1", ReklamData());
    }
    private async Task OnReklamDkChanged()
    {
        reklamUntilMs = reklamDk <= 0 ? 0 : DateTimeOffset.UtcNow.AddMinutes(Math.Clamp(reklamDk, 1, 60)).ToUnixTimeMilliseconds();
        await UpdateReklamIfOnAir();
    }
    private async Task ClearReklamGfx()
    {
        await Broadcaster.ClearPersistent("reklam-1", animateOut: true);
        reklamOnAir = false;
    }
    private object SiradakiData() => JalvaVik.Web.Hubs.SceneMapper.Siradaki(siradakiText);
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
        // The config is saved before broadcasting, so the stored and on-air states match.
        cfg.KulakActive = true;
        await SaveSceneConfig();
        await Broadcaster.SetKulak(JalvaVik.Web.Hubs.SceneMapper.Kulak(cfg));
    }
    private async Task HideKulak()
    {
        cfg.KulakActive = false;
        await SaveSceneConfig();
        await Broadcaster.SetKulak(JalvaVik.Web.Hubs.SceneMapper.Kulak(cfg));
    }
    private async Task OnKulakChanged()
    {
        await SaveSceneConfig();
        // Style or corner changes are always saved but pushed only while the frame is active.
        if (cfg.KulakActive) await Broadcaster.SetKulak(JalvaVik.Web.Hubs.SceneMapper.Kulak(cfg));
    }
    private async Task SetKulakCorner(string c) { cfg.KulakCorner = c; await OnKulakChanged(); }
    private async Task SetKulakStyle(string s) { cfg.KulakStyle = s; await OnKulakChanged(); }
    // 09 olayları: ortak takım bilgisi (her butonda yazmamak için)
    private (string Name, string Color1) EventTeam(int side)
    {
        var id = side == 0 ? homeTeamId : awayTeamId;
        var t = teams.FirstOrDefault(x => x.Id == id);
        // A missing team gives an empty name and a neutral color.
        return (t?.Name ?? "", t?.Color1 ?? "#0b1f3a"); // takım yok: nötr renk
    }
    /// <summary>
    /// Clamped to 2..30 seconds, so 45 gives 30000 ms.
    /// </summary>
    private int EventDurMs() => Math.Clamp(eventDurationSec, 2, 30) * 1000;
    private async Task TakeCard(string type, string? player = null, string? number = null, int? side = null)
    {
        // A null side falls back to cardSide and a null player to cardPlayer. Any type other than
        // "red" (case-insensitive) is labelled as a yellow card.
        var (tn, tc) = EventTeam(side ?? cardSide);
        await Broadcaster.TakeTransient(new GraphicCommand("event", "Card", new
        {
            type,
            label = string.Equals(type, "red", StringComparison.OrdinalIgnoreCase) ? "KIRMIZI KART" : "SARI KART",
            player = player ?? cardPlayer, number = number ?? "", teamName = tn, teamColor = tc,
            minute = EventMinute(), durationMs = EventDurMs()
        }, true));
    }
    private async Task TakeSub()
    {
        var (tn, tc) = EventTeam(subSide);
        await Broadcaster.TakeTransient(new GraphicCommand("event", "Substitution", new
        {
            game = L.T("yayin.degisiklik"), playerIn = subIn, playerOut = subOut,
            numberIn = subNumberIn, numberOut = subNumberOut, teamName = tn, teamColor = tc,
            minute = EventMinute(), durationMs = EventDurMs()
        }, true));
    }
    private async Task TakeBumper()
    {
        // Bumper duration is clamped to 1..15 seconds.
        await Broadcaster.TakeTransient(new GraphicCommand("event", "Bumper", new
        {
            logoPath = cfg.LogoPath, titleText = bumperTitle, subtitleText = bumperSubtitle,
            durationMs = Math.Clamp(bumperSec, 1, 15) * 1000
        }, true));
    }
    private async Task TakeInfo(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return;
        await Broadcaster.TakeTransient(new GraphicCommand("event", "Info", new
        {
            title = text, subtitle = infoSubtitle, teamColor = "#2563eb", durationMs = EventDurMs()
        }, true));
    }
    /// <summary>
    /// Cards, substitutions, bumpers, info and goals all share the "event" id, so this one call
    /// clears whichever of them is showing.
    /// </summary>
    private Task ClearEvents() => Broadcaster.ClearTransient("event");
    /// <summary>
    /// The zoom percent becomes a factor (150 → 1.5). A missing image is sent as an empty string.
    /// </summary>
    private object ContentData() => JalvaVik.Web.Hubs.SceneMapper.Content(contentImage ?? "", contentOffsetX, contentOffsetY, contentZoomPct / 100.0);
    // 09 görsel paneli: yükle (büyük dosya + hata) + fotoğraf editörü (taşı/zoom)
    private async Task OnContentSelected(InputFileChangeEventArgs e)
    {
        contentError = null;
        var f = e.File;
        // The size is checked first because OpenReadStream throws above the same limit of 15 ×
        // 1024 × 1024 = 15,728,640 bytes.
        if (f.Size > 15 * 1024 * 1024) { contentError = L.T("yayin.dosya_buyuk_15"); return; }
        await using var s = f.OpenReadStream(maxAllowedSize: 15 * 1024 * 1024);
        if (!string.IsNullOrEmpty(contentImage)) Media.Delete(contentImage);
        contentImage = await Media.SaveAsync(s, f.Name);
        // The aligner is marked for a fresh setup before ResetPan, so the new image starts at 100%
        // zoom with zero offsets.
        panInited = false; // yeni görsel → hizalayıcı başa kurulsun
        await ResetPan(); // yenisi 100%/0 ile baştan
    }
    private async Task ResetPan()
    {
        contentOffsetX = 0; contentOffsetY = 0; contentZoomPct = 100;
        if (panModule is not null)
            await panModule.InvokeVoidAsync("setState", contentOffsetX, contentOffsetY, contentZoomPct, regionW, regionH);
        await PushContentIfOnAir();
    }
    private async Task TakeContent()
    {
        if (string.IsNullOrEmpty(contentImage)) return;
        await Broadcaster.SetContent(ContentData());
        contentOnAir = true;
    }
    private async Task ClearContentGfx()
    {
        await Broadcaster.ClearContent();
        contentOnAir = false;
    }
    private Task PushContentIfOnAir()
    {
        return !contentOnAir ? Task.CompletedTask : Broadcaster.SetContent(ContentData());
    }
    [Microsoft.AspNetCore.Components.Inject] private Microsoft.EntityFrameworkCore.IDbContextFactory<JalvaVikDbContext> DbFactory { get; set; } = default!;
    [Microsoft.AspNetCore.Components.Inject] private BroadcastProfileService Profiles { get; set; } = default!;
    [Microsoft.AspNetCore.Components.Inject] private MixerControlService Mixer { get; set; } = default!;
    [Microsoft.AspNetCore.Components.Inject] private MediaStorageService Media { get; set; } = default!;
    [Microsoft.AspNetCore.Components.Inject] private SceneStateService SceneState { get; set; } = default!;
    [Microsoft.AspNetCore.Components.Inject] private OutputStateService OutputState { get; set; } = default!;
    [Microsoft.AspNetCore.Components.Inject] private GraphicsBroadcaster Broadcaster { get; set; } = default!;
    [Microsoft.AspNetCore.Components.Inject] private IJSRuntime JS { get; set; } = default!;
    private async Task Persist()
    {
        await using var db = await DbFactory.CreateDbContextAsync();
        // All match state lives in the single row with Id 1, which is created on the first save.
        var m = await db.Matches.FindAsync(1);
        if (m is null) { m = new Match { Id = 1 }; db.Matches.Add(m); }
        m.Sport = sport;
        // A team id of 0 means no team and is stored as null.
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
        var t = teams.FirstOrDefault(x => x.Id == teamId);
        if (t is null) return "—";
        if (!string.IsNullOrWhiteSpace(t.ShortName)) return t.ShortName.ToUpperInvariant();
        // A name of three characters or fewer is used whole, and a longer one is cut to three
        // ("Lions" → "LIO").
        return (t.Name.Length <= 3 ? t.Name : t.Name[..3]).ToUpperInvariant();
    }
    private string GolTitle(int side)
    {
        var id = side == 0 ? homeTeamId : awayTeamId;
        if (id == 0) return L.T("yayin.once_takim");
        var t = teams.FirstOrDefault(x => x.Id == id);
        // 05: tam metin
        return L.T("yayin.gol_ipucu", t?.Name ?? "");
    }
    // 05: gol anında skor +1 + gol olayı. Seçili oyuncu aynı takımdansa oyuncu golü olarak işlenir
    private async Task QuickGoal(int side)
    {
        var id = side == 0 ? homeTeamId : awayTeamId;
        if (id == 0) return;
        // A selected player from the scoring team is handed to DeskGoal, and the early return
        // keeps the score from being raised a second time here.
        if (selPlayer is not null && selPlayer.TeamId == id)
        {
            await DeskGoal(selPlayer, side);
            return;
        }
        // The score is raised and saved before the graphic is taken, so scoreText already shows
        // the new score (1–0 becomes 2–0).
        if (side == 0) homeScore++; else awayScore++;
        await Persist(); await PushIfOnAir();
        var (gtn, gtc) = EventTeam(side);
        await Broadcaster.TakeTransient(new GraphicCommand("event", "Gol", new
        {
            game = sport == Sport.Futbol ? "GOL!" : "SAYI!",
            headline = "", player = "", teamName = gtn, teamColor = gtc,
            minute = EventMinute(), scoreText = $"{homeScore}–{awayScore}", durationMs = EventDurMs()
        }, true));
        lastEvent = new Panel.LastEvent("gol · " + (side == 0 ? "ev" : "deplasman"), side == 0, 1);
    }
    // Ayarlar → Ana panel kısayolları: true/false bayraklar yerine tek csv. Yalnız
    // VARSAYILANDAN FARKLIYSA dolu
    private HashSet<string> QuickSet => !string.IsNullOrWhiteSpace(cfg.QuickItems)
        ? QuickActionCatalog.Parse(cfg.QuickItems) : QuickActionCatalog.Parse(QuickActionCatalog.DefaultCsv(ShowMatchDesk));
    private bool QuickOn(string key) => QuickSet.Contains(key);
    private bool QuickCustom => !string.IsNullOrWhiteSpace(cfg.QuickItems)
        && !QuickSet.SetEquals(QuickActionCatalog.Parse(QuickActionCatalog.DefaultCsv(ShowMatchDesk)));
    private async Task QuickToggle(string key)
    {
        var s = QuickSet;
        if (!s.Remove(key)) s.Add(key);
        cfg.QuickItems = QuickActionCatalog.ToCsv(s);
        // varsayılanı tutarsa boşa çek: QuickCustom'un "varsayılandan farklı" tanımı bozulmasın
        if (QuickActionCatalog.Parse(cfg.QuickItems).SetEquals(
                QuickActionCatalog.Parse(QuickActionCatalog.DefaultCsv(ShowMatchDesk))))
            cfg.QuickItems = "";
        await SaveSceneConfig();
    }
    private async Task QuickReset()
    {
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
        if (!ClockRunning) await ClockStart();
        else await ClockStop();
    }
    // Hızlı bant: "SON DAKİKA" — alan doluyken Enter'la doğrudan canlıya
    private async Task TakeSonDakika()
    {
        if (string.IsNullOrWhiteSpace(sonDakika)) return;
        // The text is trimmed and upper-cased, and the field is cleared before the take.
        bantTitle = sonDakika.Trim().ToUpperInvariant(); bantStyle = "breaking"; bantLayout = "full";
        sonDakika = "";
        await TakeBant();
    }
    private async Task SonDakikaKey(KeyboardEventArgs e)
    {
        if (e.Key == "Enter") await TakeSonDakika();
    }

    /// <summary>Global kısayollar: maç sekmesi + nesne tuşları.</summary>
    [JSInvokable]
    public async Task OnHotkey(string key)
    {
        // The desk keys return early so they never also trigger an object shortcut. Every path
        // redraws because this call comes from JS.
        if (string.IsNullOrEmpty(key)) return;
        // maç sekmesi kısayolları
        if (ShowMatchDesk)
        {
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
                        var dizi = SporOlaylari; var i = key[0] - '1';
                        if (i < dizi.Length) await TakeSporOlay(dizi[i]);
                        StateHasChanged();
                        return;
                    }
                    break;
            }
        }
        if (TusNesnesi.TryGetValue(key, out var tus) && !IsHidden(tus))
            if (AirFor(tus) || CanTakeFor(tus)) await SelToggleFor(tus);
        StateHasChanged();
    }
    private async Task TickLoop()
    {
        // The token is created here, so DisposeAsync can stop only a loop that has already
        // started.
        tickCts = new();
        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(1));
        try
        {
            int sonDk = -1;
            while (await timer.WaitForNextTickAsync(tickCts.Token))
            {
                var dk = DateTime.Now.Minute;
                // Redraws every second while the clock runs, otherwise only when the local minute
                // changes. The first tick always redraws because sonDk starts at -1.
                if (ClockRunning || dk != sonDk) { sonDk = dk; await InvokeAsync(StateHasChanged); }
            }
        }
        catch (OperationCanceledException) { }
    }
}

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.EntityFrameworkCore;
using JalvaVik.Domain;
using JalvaVik.Web.Hubs;
using JalvaVik.Infrastructure.Services;

namespace JalvaVik.Web.Components.Pages;

public partial class Panel : ComponentBase, IAsyncDisposable
{
    // --- OBS kurulum doğrulaması ---

    private async Task ObsSetupOpen()
    {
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
                // Windows whose source kind ObsSourceKinds.Creates does not accept fall back to
                // "dshow". The rows are untracked copies, so this stays in memory until
                // ObsSetupRun writes it back.
                if (!ObsSourceKinds.Creates(w.ObsSourceKind))
                    w.ObsSourceKind = "dshow";
            }
            plans.Add(new ObsScenePlan(s.Name.Trim(), wins));
        }
        // This is called once over every scene's windows, so names are assigned across all scenes
        // together rather than scene by scene.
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
        // The busy flag stops a second click from starting another rebuild while one is awaiting.
        // The finally block always clears it.
        if (obsSetup is null || obsSetupBusy) return;
        obsSetupBusy = true;
        try
        {
            var res = await Mixer.RebuildScenesAsync(Mix, obsSetup, obsSetupUrl);
            // On failure nothing is written to the database and obsSetup is kept, so the same plan
            // can be run again.
            if (!res.Ok)
            {
                obsSetupMsg = "OBS: " + res.Error;
                return;
            }

            // ToDictionary throws on a duplicate Id. Each window sits in only one plan as long as
            // scene Ids are distinct.
            var byId = obsSetup.SelectMany(p => p.Windows).ToDictionary(w => w.Id);
            var ids = byId.Keys.ToList();
            await using (var db = await DbFactory.CreateDbContextAsync())
            {
                // The plan windows are untracked, so the rows are reloaded with tracking. Only the
                // source name and kind are copied onto them.
                var tracked = await db.LayoutWindows.Where(w => ids.Contains(w.Id)).ToListAsync();
                foreach (var w in tracked)
                {
                    w.ObsSourceName = byId[w.Id].ObsSourceName;
                    w.ObsSourceKind = byId[w.Id].ObsSourceKind;
                }
                await db.SaveChangesAsync();

                // The live scene's windows are reloaded after saving, so the reapply below uses
                // the new source names.
                if (liveSceneId is int lid)
                    liveWindows = await db.LayoutWindows.Where(w => w.SceneId == lid).OrderBy(w => w.Order).ToListAsync();
            }

            if (liveSceneId is int liveId && liveWindows.Count > 0)
                await Mixer.ApplyWindowsAsync(Mix, liveWindows, SceneNameOf(liveId));

            var names = await Mixer.GetSourceNamesAsync(Mix);
            mixerSources = names.ToList();

            var skipped = res.Notes.Count > 0 ? L.T("obsbind.sonuc_atlanan", string.Join("; ", res.Notes)) : "";
            obsSetupMsg = L.T("yayin.obs_kur_sonuc", res.Scenes, res.Sources, obsSetupUrl) + skipped;
            mixerBindMsg = L.T("yayin.obs_kuruldu");
            obsSetup = null;
        }
        finally { obsSetupBusy = false; }
    }

    private async Task SaveWindowSource(LayoutWindow w, string? name)
    {
        // The name is set on the shown window first. The stored row then receives whatever
        // SourceNameOf reads back, so both hold the same value.
        MixerControlService.SetSourceName(Mix, w, name?.Trim());
        await using (var db = await DbFactory.CreateDbContextAsync())
        {
            var tracked = await db.LayoutWindows.FindAsync(w.Id);
            // If the row no longer exists, only the in-memory window changes.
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
            mixerBindMsg = r.Ok ? L.T("yayin.pencere_baglandi", w.Name) : L.T("mikser.hata", Mix.Label, r.Error);
        }
    }

    private async Task SaveSceneConfig()
    {
        await using var db = await DbFactory.CreateDbContextAsync();
        // Scene settings live in a single row with Id 1, which is created on the first save.
        var c = await db.SceneConfigs.FindAsync(1);
        if (c is null)
        {
            c = new SceneConfig { Id = 1 };
            db.SceneConfigs.Add(c);
        }
        // Only the fields listed here are persisted. A cfg field missing from this list is lost on
        // reload.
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

    private async Task ShowTicker()
    {
        cfg.TickerActive = true;
        await SaveSceneConfig();
        await Broadcaster.SetTicker(SceneMapper.Ticker(cfg));
        tickerOnAir = true;
    }

    private async Task HideTicker()
    {
        cfg.TickerActive = false;
        await SaveSceneConfig();
        await Broadcaster.SetTicker(SceneMapper.Ticker(cfg));
        tickerOnAir = false;
    }

    private async Task OnTickerChanged()
    {
        await SaveSceneConfig();
        // While the ticker is off air, edits are only saved and not broadcast.
        if (tickerOnAir) await Broadcaster.SetTicker(SceneMapper.Ticker(cfg));
    }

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

    private object BantData()
        => SceneMapper.Bant(bantTitle, bantSubtitle, bantStyle, bantLayout, cfg.BantImagePath);

    private async Task TakeBant()
    {
        // A blank title takes nothing on air and saves nothing. The banner fields in cfg change
        // only once a take goes out.
        if (string.IsNullOrWhiteSpace(bantTitle)) return;
        await Broadcaster.SetBant(new GraphicCommand("bant-1", "Bant", BantData(), true));
        bantOnAir = true;
        cfg.BantTitle = bantTitle;
        cfg.BantSubtitle = bantSubtitle;
        cfg.BantStyle = bantStyle;
        cfg.BantLayout = bantLayout;
        await SaveSceneConfig();
    }

    private async Task OnBantImageSelected(InputFileChangeEventArgs e)
    {
        bantImageError = null;
        var file = e.File;
        // The limit is 5 * 1024 * 1024 = 5,242,880 bytes, the same as the read limit below.
        // Checking first shows a message instead of the stream throwing.
        if (file.Size > 5 * 1024 * 1024)
        {
            bantImageError = L.T("ortak.dosya_buyuk_5");
            return;
        }
        await using var stream = file.OpenReadStream(5 * 1024 * 1024);
        // The previous image file is deleted so only the current one is kept on disk.
        if (!string.IsNullOrEmpty(cfg.BantImagePath)) Media.Delete(cfg.BantImagePath);
        cfg.BantImagePath = await Media.SaveAsync(stream, file.Name);
        await SaveSceneConfig();
        await UpdateBantIfOnAir();
    }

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

    private async Task SetBantStyle(string style)
    {
        // Unlike the layout, the style is not copied into cfg here. It is persisted on the next
        // TakeBant.
        bantStyle = style;
        await UpdateBantIfOnAir();
    }

    private async Task SetBantLayout(string layout)
    {
        bantLayout = layout;
        cfg.BantLayout = layout;
        await SaveSceneConfig();
        await UpdateBantIfOnAir();
    }

    private async Task ClearBantGfx()
    {
        await Broadcaster.ClearBant("bant-1");
        bantOnAir = false;
    }

    private async Task LoadGuests()
    {
        await using var db = await DbFactory.CreateDbContextAsync();
        guests = await db.Guests.OrderBy(g => g.Order).ThenBy(g => g.Id).ToListAsync();
    }

    private object IsimlikData() => SceneMapper.Isimlik(guestName, guestTitle, isimlikVariant);

    private async Task SetIsimlikVariant(string v)
    {
        isimlikVariant = v;
        cfg.IsimlikVariant = v;
        await SaveSceneConfig();
        await UpdateIsimlikIfOnAir();
    }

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

    private async Task AirGuest(Guest g)
    {
        guestName = g.Name;
        guestTitle = g.Title;
        await TakeIsimlik();
    }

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

    private async Task OnClockChanged()
    {
        await SaveSceneConfig();
        // Edits reach the overlay only while the clock is active. HideClock still sends once so
        // the overlay receives the inactive state.
        if (cfg.ClockActive) await Broadcaster.SetClock(SceneMapper.Clock(cfg));
    }

    private async Task SetClockCorner(string c)
    {
        cfg.ClockCorner = c;
        await OnClockChanged();
    }

    private object GeriSayimData() => SceneMapper.GeriSayim(cdTitle, cdTargetMs, cdDone);

    private async Task StartCountdownMinutes(int minutes)
    {
        // For example, 5 minutes at 12:00:00 UTC gives the Unix milliseconds of 12:05:00 UTC. Zero
        // or negative minutes give a past target, which TakeGeriSayim refuses.
        cdTargetMs = DateTimeOffset.UtcNow.AddMinutes(minutes).ToUnixTimeMilliseconds();
        await TakeGeriSayim();
    }

    private async Task StartCountdownAt()
    {
        // The entered time is a local time of day. At 19:00, a target of "18:30" has already
        // passed and moves to 18:30 the next day.
        if (!TimeSpan.TryParse(cdTargetTime, out var t)) return;
        var now = DateTimeOffset.Now;
        var target = new DateTimeOffset(now.Date, now.Offset).Add(t);
        if (target <= now) target = target.AddDays(1);
        cdTargetMs = target.ToUnixTimeMilliseconds();
        await TakeGeriSayim();
    }

    private async Task TakeGeriSayim()
    {
        // A target at or before now is never taken on air.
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

    private bool CanTakePoll
        => !string.IsNullOrWhiteSpace(pollQuestion) && pollOpts.Count(o => !string.IsNullOrWhiteSpace(o)) >= 2;

    private string OptPlaceholder(int i) => L.T(i < 2 ? "hazirlik.anket_sec_ph" : "hazirlik.anket_sec_ops_ph", i + 1);

    private async Task LoadPolls()
    {
        await using var db = await DbFactory.CreateDbContextAsync();
        polls = await db.Polls.OrderBy(p => p.Order).ThenBy(p => p.Id).ToListAsync();
    }

    private object AnketData()
        => SceneMapper.Anket(pollQuestion, pollOpts.Select((o, i) => (o, pollVotes[i])).Where(x => !string.IsNullOrWhiteSpace(x.Item1)));

    private void LoadPoll(Poll p)
    {
        pollQuestion = p.Question;
        pollOpts = new[] { p.Opt1, p.Opt2, p.Opt3, p.Opt4 };
        // Loading a poll always resets the counts to zero.
        pollVotes = new[] { 0, 0, 0, 0 };
    }

    private async Task ChangeVote(int i, int delta)
    {
        // Counts never go below zero; for example, 0 plus -1 stays 0.
        pollVotes[i] = Math.Max(0, pollVotes[i] + delta);
        await UpdateAnketIfOnAir();
    }

    private async Task TakeAnket()
    {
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

    private async Task LoadCallToActions()
    {
        await using var db = await DbFactory.CreateDbContextAsync();
        callToActions = await db.CallToActions.OrderBy(c => c.Order).ThenBy(c => c.Id).ToListAsync();
    }

    private async Task PlayCagri(CallToAction c)
        => await Broadcaster.TakeTransient(new GraphicCommand(CagriInst, "Cagri", SceneMapper.Cagri(c.Icon, c.Title, c.Subtitle, c.Style, Math.Clamp(cagriSec, 3, 20) * 1000), true));

    private async Task LoadSponsors()
    {
        await using var db = await DbFactory.CreateDbContextAsync();
        sponsors = await db.Sponsors.OrderBy(x => x.Order).ThenBy(x => x.Id).ToListAsync();
    }
}

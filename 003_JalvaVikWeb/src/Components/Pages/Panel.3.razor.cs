using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using JalvaVik.Domain;
using JalvaVik.Infrastructure.Data;
using JalvaVik.Infrastructure.Services;
using JalvaVik.Web.Components.Shared;
using JalvaVik.Web.Hubs;
using JalvaVik.Web.Components.Layout;
using JalvaVik.Web.Services;

namespace JalvaVik.Web.Components.Pages;

public partial class Panel
{
    /// <summary>
    /// Handlers are attached once per component instance; the flag stops a repeated first render
    /// from subscribing twice to the shared state events.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender && !subscribed)
        {
            OutputState.Changed += OnOutputChanged;
            SceneState.PendingChanged += OnPendingChanged;
            subscribed = true;
        }
        // The tick loop and the mixer check start only on the first render; later renders must not
        // start another loop.
        if (firstRender) TickLoop();
        if (firstRender) await MixerHazirsaYoklaAsync();
 
        // Global desk hotkeys
        if (firstRender)
        {
            try
            {
                // One .NET reference is shared by the hotkey and panning modules, so whichever
                // runs first creates it.
                selfRef ??= DotNetObjectReference.Create(this);
                keysModule ??= await JS.InvokeAsync<IJSObjectReference>("import", "/panel-keys.js");
                await keysModule.InvokeVoidAsync("init", selfRef);
            }
            catch (JSDisconnectedException) { }
        }
        // Content editor image panning
        if (sel == YObj.Gorsel && !string.IsNullOrEmpty(contentImage) && !panInited)
        {
            // Set before the awaits so a re-render during JS setup cannot init panning twice; it
            // is reset on disconnect so a later render retries.
            panInited = true;
            try
            {
                selfRef ??= DotNetObjectReference.Create(this);
                panModule ??= await JS.InvokeAsync<IJSObjectReference>("import", "/content-pan.js");
                await panModule.InvokeVoidAsync("init", panEl, panImg, selfRef,
                    regionW, regionH, contentOffsetX, contentOffsetY, contentZoomPct);
            }
            catch (JSDisconnectedException) { panInited = false; }
        }
    }

    [JSInvokable]
    public async Task OnContentPan(int offsetX, int offsetY, int zoomPct)
    {
        contentOffsetX = offsetX;
        contentOffsetY = offsetY;
        // Zoom is kept to 20–500 percent, but offsets pass through unchanged.
        contentZoomPct = Math.Clamp(zoomPct, 20, 500);
        await PushContentIfOnAir();
        StateHasChanged();
    }

    /// <summary>
    /// State events may fire off the render thread, so the re-render is marshalled through
    /// InvokeAsync.
    /// </summary>
    private void OnOutputChanged() => InvokeAsync(StateHasChanged);
    private void OnPendingChanged() => InvokeAsync(StateHasChanged);
 
    private async Task ChangeScore(bool home, int delta)
    {
        // Scores never go below zero: 0 with delta -1 stays 0.
        if (home) homeScore = Math.Max(0, homeScore + delta);
        else awayScore = Math.Max(0, awayScore + delta);
 
        await Persist();
        await PushIfOnAir();
    }
 
    private async Task SetStatus(string s)
    {
        statusText = s;
        await Persist();
        await PushIfOnAir();
    }

    private async Task OnStatusChanged()
    {
        await Persist();
        await PushIfOnAir();
    }
 
    private async Task OnSetupChanged()
    {
        var newMode = ModeFor(sport);
        // Only a change of clock direction resets the clock, e.g. switching to basketball counts
        // down from 10 × 60 = 600 s, while other sports count up from 0.
        if (newMode != clockMode)
        {
            clockMode = newMode;
            clockRunningSince = null;
            clockBaseSec = clockMode == "down" ? ClockPresets[0] * 60 : 0;
            // PersistClock also pushes when on air, so a mode change sends two updates.
            await PersistClock();
        }
        await Persist();
        await PushIfOnAir();
        await LoadDeskSquads();
        // Cleared after the squads reload because any pending substitution refers to the old
        // line-up.
        subPendingOut = null;
    }
 
    private async Task Take()
    {
        // Saved before taking so the stored match matches what goes on air.
        await Persist();
        var data = ScoreData();
        await Broadcaster.Take(new GraphicCommand(Inst, "Scoreboard", data, true));
        // Set only after the take, so PushIfOnAir cannot send an update for a graphic not yet
        // shown.
        onAir = true;
    }

    private Task PushUpdate() => Broadcaster.Update(Inst, ScoreData());

    private async Task Clear()
    {
        await Broadcaster.Clear(Inst, true);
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
        // Captured before liveSceneId is nulled below; the mixer cleanup needs the scene that was
        // live.
        var previousLive = liveSceneId;

        await Broadcaster.ClearAll();
        await Broadcaster.ClearContent();
        // Empty window + background lists so reconnecting clients do not
        // get the previous scene back.
        await Broadcaster.SetWindows(Array.Empty<object>());
        await Broadcaster.SetBackground(null);
        SceneState.SetActiveSceneId(null);
        await SaveActiveScene(null);

        await Broadcaster.SetLogo(null);
        await HideTicker();
        await HideKulak();
        await HideClock();

        onAir = false;
        contentOnAir = false;
        lineupOnAir = false;
        bantOnAir = false;
        lineup2OnAir = false;
        isimlikOnAir = cdOnAir = pollOnAir = alintiOnAir = reklamOnAir = siradakiOnAir = false;
        liveSceneId = null;
        liveWindows = new();

        // Hide the live window sources in the mixer program as well —
        // otherwise they would stay mixed in the program while the output
        // is supposedly clean.
        if (Mix.AutoConnect && previousLive is int previousId)
        {
            await using var db = await DbFactory.CreateDbContextAsync();
            var previous = await db.LayoutWindows.Where(w => w.SceneId == previousId).ToListAsync();
            await Mixer.HideWindowsAsync(Mix, previous, SceneNameOf(previousId));
        }
    }

    private Task PushIfOnAir() => onAir ? Broadcaster.Update(Inst, ScoreData()) : Task.CompletedTask;
 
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
            // Elapsed seconds are floored at zero so a start time slightly in the future cannot
            // add time.
            var delta = clockRunningSince is { } since
                ? (int)Math.Max(0, (DateTimeOffset.UtcNow - since).TotalSeconds)
                : 0;
            // Example: count-down base 600 after 75 s shows 525 ("08:45") and stops at 0; count-up
            // base 2700 after 30 s shows 2730 ("45:30").
            return clockMode == "down" ? Math.Max(0, clockBaseSec - delta) : clockBaseSec + delta;
        }
    }

    /// <summary>
    /// Minutes are not capped, so 6300 s shows "105:00".
    /// </summary>
    private string ClockText => $"{ClockNowSec / 60:00}:{ClockNowSec % 60:00}";

    private async Task ClockStart()
    {
        if (ClockRunning) return;
        clockRunningSince = DateTimeOffset.UtcNow;
        clockVisible = true;
        await PersistClock();
    }

    private async Task ClockStop()
    {
        if (!ClockRunning) return;
        // The shown time is frozen into the base before the start stamp is dropped, so the next
        // start continues from it.
        clockBaseSec = ClockNowSec;
        clockRunningSince = null;
        await PersistClock();
    }

    private async Task ClockSet(int minutes)
    {
        clockBaseSec = Math.Max(0, minutes) * 60;
        // A running clock restarts its stamp so time already elapsed is not applied to the new
        // base.
        if (ClockRunning) clockRunningSince = DateTimeOffset.UtcNow;
        await PersistClock();
    }

    private async Task ClockReset()
    {
        // Reset also stops the clock: back to the first preset when counting down, to 0 when
        // counting up.
        clockBaseSec = clockMode == "down" ? ClockPresets[0] * 60 : 0;
        clockRunningSince = null;
        await PersistClock();
    }

    // ---- Sets ----
    private async Task ChangeSets(bool home, int delta)
    {
        // Sets stay within 0–5 for each side.
        if (home) homeSets = Math.Clamp(homeSets + delta, 0, 5);
        else awaySets = Math.Clamp(awaySets + delta, 0, 5);
        await Persist();
        await PushIfOnAir();
    }

    private async Task ToggleClockVisible()
    {
        clockVisible = !clockVisible;
        await PersistClock();
    }

    private async Task OnScoreVariantChanged()
    {
        await using var db = await DbFactory.CreateDbContextAsync();
        var c = await db.SceneConfigs.FindAsync(1);
        if (c != null) { c.ScoreboardVariant = scoreVariant; await db.SaveChangesAsync(); }
        // The in-memory config is updated even when no row exists, because Mix and later reads use
        // it.
        cfg!.ScoreboardVariant = scoreVariant;
        await PushIfOnAir();
    }

    private async Task PersistClock()
    {
        await using var db = await DbFactory.CreateDbContextAsync();
        // All clock state lives on the single match row with Id 1, created on first save.
        var m = await db.Matches.FindAsync(1) ?? db.Matches.Add(new Match { Id = 1 }).Entity;
        m.ClockBaseSec = clockBaseSec;
        m.ClockRunningSinceUtc = clockRunningSince;
        m.ClockVisible = clockVisible;
        m.ClockMode = clockMode;
        m.UpdatedAt = DateTimeOffset.UtcNow;
        await db.SaveChangesAsync();
        await PushIfOnAir();
    }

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

    private async Task GoLive(int sceneId)
    {
        // Captured before liveSceneId is overwritten so the previous scene's mixer sources can be
        // hidden.
        var previousLive = liveSceneId;
        await using var db = await DbFactory.CreateDbContextAsync();
        var wins = await db.LayoutWindows.Where(w => w.SceneId == sceneId).OrderBy(w => w.Order).ToListAsync();
        var sc = await db.Scenes.FindAsync(sceneId);
        await Broadcaster.SetWindows(SceneMapper.Windows(wins));
        await Broadcaster.SetBackground(sc == null ? null : SceneMapper.Background(sc));
        SceneState.SetActiveSceneId(sceneId);   // also displayed in Scenes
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

            // Runs after the hide so the program never carries both scenes' sources.
            await Mixer.ApplyWindowsAsync(Mix, wins, sc?.Name, live: true);
        }
    }
    private async Task ClearWindows()
    {
        // Captured before liveSceneId is cleared; the mixer hide below needs it.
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

    private Task ShowWindows()
    {
        // With no live scene the first scene is used; with no scenes nothing happens.
        var id = liveSceneId ?? scenes.FirstOrDefault()?.Id;
        return id is int v ? GoLive(v) : Task.CompletedTask;
    }

    private Task HideWindows() => ClearWindows();

    private async Task SaveActiveScene(int? id)
    {
        await using var db = await DbFactory.CreateDbContextAsync();
        // This local config shadows the page's cfg, so the in-memory config's ActiveSceneId is not
        // changed here.
        var cfg = await db.SceneConfigs.FindAsync(1)
                  ?? db.SceneConfigs.Add(new SceneConfig { Id = 1 }).Entity;

        cfg.ActiveSceneId = id;
        await db.SaveChangesAsync();
    }
    // ---- Mixer ----
    private MixerSettings Mix => MixerSettings.From(cfg);

    private void OpenMixerModal()
    {
        mixerStatus?.Open();
    }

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
        // Without auto-connect or an open connection the indicator is left as it is.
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

    private async Task OnObsBindApplied(string? sonuc)
    {
        mixerBindMsg = sonuc;
        // The source list is refetched and the live windows re-read, so the desk does not keep
        // rows from before the binding was applied.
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
        if (obsBind is null) return;
        if (!mixerConnected)
        {
            mixerBindMsg = L.T("yayin.mikser_bagli_degil", Mix.Label);
            return;
        }
        await obsBind.OpenAsync();
    }



    private async Task MixerFetchSources()
    {
        var names = await Mixer.GetSourceNamesAsync(Mix);
        mixerSources = names.ToList();
        // Without sources the mixer's last error is shown, falling back to the generic message.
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
        // A saved name missing from the mixer list is put first so it stays visible and
        // selectable.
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
        // A null kind is stored as empty, which means type-based mapping; the in-memory window
        // changes even if its row is gone.
        w.ObsSourceKind = (kind ?? "").Trim();
        await using var db = await DbFactory.CreateDbContextAsync();
        var row = await db.LayoutWindows.FindAsync(w.Id);
        if (row != null)
        {
            row.ObsSourceKind = w.ObsSourceKind;
            await db.SaveChangesAsync();
        }
    }
}

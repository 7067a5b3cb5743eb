/*
 * A Blazor modal that links each scene's layout windows to OBS sources, either when an OBS
 * connection comes up by itself or when opened by hand. BuildPlanAsync reads the source names the
 * mixer reports and the scenes and windows stored in the database, and builds an ObsBindPlan.
 * BuildRenderTree draws that plan as one card per scene, with a status row for each window. The
 * buttons lead to RunAsync, which copies the planned source names onto the windows and, if asked,
 * has the mixer set up scenes that have missing sources. It then saves the names, kinds and OBS
 * identity key, reapplies the active scene's windows and reports a summary through OnApplied.
 * askedKey keeps the automatic prompt from returning for the same OBS until a disconnect clears
 * it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using JalvaVik.Domain;
using JalvaVik.Infrastructure.Data;
using JalvaVik.Infrastructure.Services;
using JalvaVik.Web.Hubs;
using JalvaVik.Web.Services;

namespace JalvaVik.Web.Components.Shared;

/// <summary>
/// OBS bağlantısı kurulunca sahnelerdeki pencereleri OBS kaynaklarıyla eşleştirir:
/// kaynaklar OBS'te <b>zaten var</b> mı diye bakar, ada göre eşleştirip pencerelere
/// bağlar; eksikleri yalnızca istenirse oluşturur.
///
/// <c>OnMixerStatusAsync</c>, OBS <b>kendiliğinden</b> bağlanınca; <c>OpenAsync</c>,
/// elle açılınca.
/// </summary>
public class ObsBindPrompt : ComponentBase, IDisposable
{
    /// <summary>
    /// The parent's scene configuration; Mix is derived from it, and RunAsync writes ObsKnownKey
    /// back into it as well as into the database.
    /// </summary>
    [Parameter, EditorRequired] public SceneConfig Cfg { get; set; } = default!;
    /// <summary>
    /// Receives the localized result summary after a run, or the empty-plan message from OpenAsync;
    /// the modal is already closed when a run's summary is sent.
    /// </summary>
    [Parameter] public EventCallback<string> OnApplied { get; set; }

    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IDbContextFactory<JalvaVikDbContext> DbFactory { get; set; } = default!;
    [Inject] private SceneStateService SceneState { get; set; } = default!;
    [Inject] private MixerControlService Mixer { get; set; } = default!;
    [Inject] private ILocalization L { get; set; } = default!;

    /// <summary>
    /// Recomputed on every read, so later changes to Cfg are picked up without any cache to
    /// refresh.
    /// </summary>
    private MixerSettings Mix => MixerSettings.From(Cfg);
    /// <summary>
    /// Identity key of the OBS for which the prompt was last evaluated; an empty string means no
    /// OBS has been asked about since the last disconnect.
    /// </summary>
    private string askedKey = "";

    /// <summary>
    /// OBS <b>kendiliğinden</b> bağlanınca — bu OBS için daha önce sorulmadıysa.
    /// </summary>
    public async Task OnMixerStatusAsync(bool connected)
    {
        // A disconnect forgets the asked OBS, so the next connection, even to the same OBS, is
        // evaluated again.
        if (!connected) { askedKey = ""; return; }

        // vMix'te ya da otomatik bağlanma kapalıysa sorulmaz
        if (Mix.IsVmix || !Mix.AutoConnect) return;

        string key = ObsControlService.IdentityKey(Mix.Obs);
        // The key is stored before the plan is built, so an OBS counts as asked even when its plan
        // turns out empty and no modal opens.
        if (askedKey == key) return;
        askedKey = key;

        await BuildPlanAsync();
        // The automatic path stays silent when nothing is left to do: no windows at all, or every
        // window already bound (Match and Missing both zero). Clearing plan keeps the render
        // empty.
        if (plan is null || plan.Total == 0 || (plan.Match == 0 && plan.Missing == 0))
        { plan = null; return; }

        msg = null;
        open = true;
        StateHasChanged();
    }

    /// <summary>
    /// open and plan together gate rendering; busy disables every button and stops RunAsync from
    /// starting twice; ok picks the green or red message colour.
    /// </summary>
    private bool open, busy, ok;
    private string? msg;
    private ObsBindPlan? plan;
    /// <summary>
    /// True when the saved ObsKnownKey equals the current OBS identity, compared
    /// case-insensitively; set in BuildPlanAsync and used only by Basli.
    /// </summary>
    private bool knownObs;

    private const string Ghost = "padding:9px 16px;background:#131722;color:#c6cede;border:1px solid #262e42;border-radius:7px;font-weight:600;font-size:13px;cursor:pointer";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Dismiss and a finished run hide the modal by clearing open and plan, so this early
        // return is the only close mechanism.
        if (!open || plan is null) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "hz2-modal-back");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "hz2-modal");
        builder.AddAttribute(4, "style", "width:min(720px,94vw);max-height:88vh;overflow-y:auto");
        // Stops clicks inside the dialog from bubbling to the backdrop element.
        builder.AddEventStopPropagationAttribute(5, "onclick", true);

        builder.OpenElement(6, "h3");
        builder.AddAttribute(7, "style", "font-family:var(--font-ui);font-weight:700;font-size:19px;letter-spacing:.5px;margin:0 0 6px;color:#e9ecf5");
        builder.AddContent(8, L.T("obsbind.baslik"));
        builder.CloseElement();

        builder.OpenElement(10, "p");
        builder.AddAttribute(11, "style", "font-size:13px;color:#c6cede;margin:0 0 4px;line-height:1.55");
        builder.AddContent(12, Basli);
        builder.CloseElement();

        builder.OpenElement(14, "p");
        builder.AddAttribute(15, "style", "font-size:12px;color:#8e97ac;margin:0 0 14px;line-height:1.55");
        builder.AddContent(16, Aciklama);
        builder.CloseElement();

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "style", "display:flex;flex-direction:column;gap:10px;margin-bottom:14px");
        // RenderScene and RenderWindow use sequence numbers 20–58 inside this loop; SetKey on
        // scene and window ids lets the diff keep rows matched across re-renders.
        foreach (ObsSceneBind c in plan.Scenes)
            RenderScene(builder, c);
        builder.CloseElement();

        if (msg is not null)
        {
            builder.OpenElement(59, "div");
            builder.AddAttribute(60, "style", "font-size:12px;margin:0 0 12px;color:" + (ok ? "#6ce8a0" : "#ff7585") + ";line-height:1.5");
            builder.AddContent(61, msg);
            builder.CloseElement();
        }

        RenderButtons(builder);

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderScene(RenderTreeBuilder builder, ObsSceneBind c)
    {
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "style", "background:#0e121b;border:1px solid #1e2534;border-radius:8px;padding:10px 12px");
        builder.SetKey(c.SceneId);

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "style", "font-size:12px;font-weight:700;color:#cfd6e4;margin-bottom:7px");
        builder.AddContent(24, L.T("obsbind.sahne", new object[] { c.SceneName }));
        builder.AddContent(25, " ");
        builder.OpenElement(26, "span");
        builder.AddAttribute(27, "style", "font-weight:400;color:#5b6478");
        builder.AddContent(28, L.T("obsbind.pencere_sayisi", new object[] { c.Windows.Count }));
        builder.CloseElement();
        if (c.MissingCount > 0)
        {
            builder.OpenElement(29, "span");
            builder.AddAttribute(30, "style", "font-weight:600;color:#ffd25e");
            builder.AddContent(31, L.T("obsbind.eksik_sayisi", new object[] { c.MissingCount }));
            builder.CloseElement();
        }
        builder.CloseElement();

        foreach (ObsWindowBind b in c.Windows)
            RenderWindow(builder, b);

        builder.CloseElement();
    }

    private void RenderWindow(RenderTreeBuilder builder, ObsWindowBind b)
    {
        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "style", "display:grid;grid-template-columns:18px 1fr 230px;gap:8px;align-items:center;margin-top:5px");
        builder.SetKey(b.Window.Id);

        builder.OpenElement(34, "span");
        builder.AddAttribute(35, "style", "font-size:13px;color:" + DurumRenk(b.State) + ";text-align:center");
        builder.AddAttribute(36, "title", DurumIpucu(b.State));
        builder.AddContent(37, DurumIkon(b.State));
        builder.CloseElement();

        builder.OpenElement(39, "span");
        builder.AddAttribute(40, "style", "font-size:12px;color:#c6cede;overflow:hidden;text-overflow:ellipsis;white-space:nowrap");
        builder.OpenElement(41, "b");
        // Unnamed windows show a 1-based position: a window with Order 0 is shown as window number
        // 1.
        builder.AddContent(42, string.IsNullOrWhiteSpace(b.Window.Name)
            ? L.T("obsbind.pencere_no", new object[] { b.Window.Order + 1 })
            : b.Window.Name);
        builder.CloseElement();
        builder.AddContent(43, " ");
        builder.AddMarkupContent(44, "<span style=\"color:#5b6478\">→</span> ");
        builder.OpenElement(45, "span");
        builder.AddAttribute(46, "style", "font-family:ui-monospace,'SF Mono',monospace");
        builder.AddContent(47, b.SourceName);
        builder.CloseElement();
        builder.CloseElement();

        // Only missing windows get a kind picker, because a kind matters only for a source that
        // may be created; bound and matched rows show their status text instead.
        if (b.State == ObsBindState.Missing)
        {
            builder.OpenElement(48, "select");
            // KindOf maps an empty or non-creatable stored kind to the setup default, so the
            // select always shows a listed option.
            builder.AddAttribute(49, "value", KindOf(b.Window));
            // The handler writes the chosen kind onto the planned window object itself; it reaches
            // the database only when RunAsync saves.
            builder.AddAttribute(50, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => SetKind(b.Window, e.Value?.ToString())));
            builder.AddAttribute(51, "title", L.T("obsbind.tur_ipucu"));
            builder.AddAttribute(52, "style", "background:#0b0e15;border:1px solid #262e42;border-radius:6px;padding:6px 8px;color:#c6cede;font-size:12px;outline:none");
            foreach (ObsSourceKindDef k in ObsSourceKinds.Creatable)
            {
                builder.OpenElement(53, "option");
                builder.AddAttribute(54, "value", k.Key);
                builder.AddContent(55, KaynakTuru(k));
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(56, "span");
            builder.AddAttribute(57, "style", "font-size:11px;color:#5b6478");
            builder.AddContent(58, DurumIpucu(b.State));
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderButtons(RenderTreeBuilder builder)
    {
        builder.OpenElement(62, "div");
        builder.AddAttribute(63, "style", "display:flex;gap:8px;flex-wrap:wrap");

        builder.OpenElement(64, "button");
        builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ApplyAll));
        builder.AddAttribute(66, "disabled", busy);
        builder.AddAttribute(67, "style", "padding:9px 16px;background:#2f6df6;color:#fff;border:none;border-radius:7px;font-weight:700;font-size:13px;cursor:pointer");
        builder.AddContent(68, busy ? L.T("obsbind.uygulaniyor") : AnaDugme);
        builder.CloseElement();

        // The bind-only button appears only when some windows match and some are missing; in every
        // other case the main button already does the same work.
        if (plan is not null && plan.Match > 0 && plan.Missing > 0)
        {
            builder.OpenElement(69, "button");
            builder.AddAttribute(70, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BindOnly));
            builder.AddAttribute(71, "disabled", busy);
            builder.AddAttribute(72, "style", Ghost);
            builder.AddContent(73, L.T("obsbind.yalniz_eslesen"));
            builder.CloseElement();
        }

        builder.OpenElement(74, "button");
        builder.AddAttribute(75, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Dismiss));
        builder.AddAttribute(76, "disabled", busy);
        builder.AddAttribute(77, "style", Ghost);
        builder.AddContent(78, L.T("obsbind.simdilik_hayir"));
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>Elle açılış — sessizlik yok.</summary>
    public async Task OpenAsync()
    {
        if (Mix.IsVmix) return;
        await BuildPlanAsync();
        // A manual open also marks this OBS as asked, so a later automatic connection notification
        // for it stays quiet until a disconnect.
        askedKey = ObsControlService.IdentityKey(Mix.Obs);
        // Unlike the automatic path, a fully bound plan still opens here; only a plan with no
        // windows is reported through OnApplied instead.
        if (plan is null || plan.Total == 0) { await OnApplied.InvokeAsync(L.T("obsbind.bos")); return; }
        msg = null;
        open = true;
        StateHasChanged();
    }

    private async Task BuildPlanAsync()
    {
        // Cleared first, so if the mixer call or a query throws, a previous plan is not left
        // behind for rendering.
        plan = null;

        IReadOnlyList<string> sources = await Mixer.GetSourceNamesAsync(Mix);
        await using var db = await DbFactory.CreateDbContextAsync();
        // Both lists sort by Order and then Id, so the order stays stable when Order values tie.
        List<Scene> scenes = await db.Scenes.AsNoTracking().OrderBy(s => s.Order).ThenBy(s => s.Id).ToListAsync();
        List<LayoutWindow> wins = await db.LayoutWindows.AsNoTracking().OrderBy(w => w.Order).ThenBy(w => w.Id).ToListAsync();

        // Each scene is planned with its trimmed name, its own windows in order, and the full OBS
        // source list; scenes without windows are dropped from the plan.
        List<ObsSceneBind> perScene = scenes.Select(s =>
            ObsControlService.PlanScene(s.Id, s.Name.Trim(),
                wins.Where(w => w.SceneId == s.Id).ToList(), sources))
            .Where(b => b.Windows.Count > 0).ToList();
        plan = new ObsBindPlan(perScene);

        knownObs = string.Equals(Cfg.ObsKnownKey, ObsControlService.IdentityKey(Mix.Obs), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Soru metni — bu OBS'in daha önce bağlanıp bağlanmadığına göre.</summary>
    private string Basli
    {
        get
        {
            // Unknown OBS or no known bindings gives the missing question when HasKnown is false,
            // otherwise the matched question. Only a known OBS with HasKnown true gives the
            // familiar question.
            return plan is null ? ""
                : !knownObs || !plan.HasKnown
                    ? (!plan.HasKnown
                        ? L.T("obsbind.soru_eksik")
                        : L.T("obsbind.soru_eslesen"))
                    : L.T("obsbind.soru_tanidik");
        }
    }

    private string Aciklama
    {
        get
        {
            // Counts appear as bound, matched, missing; the suffix depends only on whether
            // anything is missing.
            return plan is null ? "" :
                L.T("obsbind.ozet", new object[]{plan.Bound, plan.Match, plan.Missing}) +
                (plan.Missing > 0
                    ? L.T("obsbind.ozet_eksik")
                    : L.T("obsbind.ozet_tam"));
        }
    }

    /// <summary>Ana düğme etiketi — eksik yoksa yalnız bağla; eksik varsa eşleşen
    /// de olduğunda ikisi birden, olmadığında oluştur.</summary>
    private string AnaDugme => plan is null ? "" : plan.Missing == 0 ? L.T("obsbind.dugme_bagla") : plan.Match != 0
        ? L.T("obsbind.dugme_ikisi")
        : L.T("obsbind.dugme_olustur");

    /// <summary>
    /// An empty key stands for the existing-source option and is looked up as kaynaktur.mevcut; the
    /// kind's own label is the fallback text.
    /// </summary>
    private string KaynakTuru(ObsSourceKindDef k) =>
        L.TOr($"kaynaktur.{(k.Key.Length == 0 ? "mevcut" : k.Key)}", k.Label);

    /// <summary>
    /// Re-renders on culture change; Dispose removes the handler, and InvokeAsync moves the
    /// re-render onto the component's dispatcher.
    /// </summary>
    protected override void OnInitialized() => L.CultureChanged += DilDegisti;
    private void DilDegisti() => InvokeAsync(StateHasChanged);
    public void Dispose() => L.CultureChanged -= DilDegisti;

    /// <summary>
    /// Any state other than Bound or Match is shown as missing here and in the two mappings below.
    /// </summary>
    private static string DurumIkon(ObsBindState s) => s switch
    {
        ObsBindState.Bound => "✓",
        ObsBindState.Match => "⟲",
        _ => "+"
    };

    private static string DurumRenk(ObsBindState s) => s switch
    {
        ObsBindState.Bound => "#2fd06a",
        ObsBindState.Match => "#5aa2ff",
        _ => "#ffd25e"
    };

    private string DurumIpucu(ObsBindState s) => s switch
    {
        ObsBindState.Bound => L.T("obsbind.durum_bagli"),
        ObsBindState.Match => L.T("obsbind.durum_eslesti"),
        _ => L.T("obsbind.durum_eksik")
    };

    /// <summary>Açılırken pencerenin mevcut türünü listede denk tut; hiç
    /// seçilmediyse varsayılan.</summary>
    private string KindOf(LayoutWindow w) =>
        ObsSourceKinds.Creates(w.ObsSourceKind) ? w.ObsSourceKind : ObsSourceKinds.DefaultForSetup;

    private void SetKind(LayoutWindow w, string? kind)
    {
        // A blank choice falls back to the setup default rather than storing an empty kind.
        w.ObsSourceKind = string.IsNullOrWhiteSpace(kind) ? ObsSourceKinds.DefaultForSetup : kind;
    }

    private Task BindOnly() => RunAsync(createMissing: false);
    private Task ApplyAll() => RunAsync(createMissing: true);

    private async Task RunAsync(bool createMissing)
    {
        // A second click while a run is in progress returns here without doing anything.
        if (plan is null || busy) return;
        busy = true;
        msg = null;
        try
        {
            // The output URL comes from the OBS settings and the app's base URI; it is passed to
            // scene setup and shown in the full summary.
            string url = ObsControlService.OutputUrlFor(Mix.Obs, new Uri(Nav.BaseUri));

            int created = 0, linked = 0, kept = 0, bound = 0;
            List<string> notes = new();
            foreach (ObsSceneBind sc in plan.Scenes)
            {
                foreach (ObsWindowBind b in sc.Windows)
                {
                    // bound counts only windows newly linked to an existing OBS source; windows
                    // already in the Bound state are not counted.
                    if (b.State == ObsBindState.Match) bound++;
                    // Every window gets its planned source name, missing ones too, so bind-only
                    // mode still saves the name a later setup will use.
                    b.Window.ObsSourceName = b.SourceName;
                    if (b.State == ObsBindState.Missing)
                        b.Window.ObsSourceKind = KindOf(b.Window);
                }

                // Only scenes with missing sources are sent to the mixer, but each is sent with
                // its whole window list.
                if (createMissing && sc.MissingCount > 0)
                {
                    List<LayoutWindow> pending = sc.Windows.Select(b => b.Window).ToList();
                    ObsSceneSetupResult result = await Mixer.SetupSceneAsync(Mix,
                        new ObsScenePlan(sc.SceneName, pending), url, false);
                    // A failed scene adds a note and the loop goes on to the next scene; its
                    // counts are not added.
                    if (!result.Ok)
                    {
                        notes.Add("\"" + sc.SceneName + "\": " + result.Error);
                    }
                    else
                    {
                        created += result.Created;
                        linked += result.Linked;
                        kept += result.Kept;
                        if (result.Notes.Count > 0) notes.AddRange(result.Notes);
                    }
                }
            }

            // Plan windows were loaded without tracking, so their edited values are keyed by id
            // and copied onto freshly loaded tracked rows below.
            Dictionary<int, LayoutWindow> byId = plan.Scenes.SelectMany(s => s.Windows)
                .ToDictionary(b => b.Window.Id, b => b.Window);
            List<int> ids = byId.Keys.ToList();

            await using (var db = await DbFactory.CreateDbContextAsync())
            {
                List<LayoutWindow> stored = await db.LayoutWindows.Where(w => ids.Contains(w.Id)).ToListAsync();
                foreach (LayoutWindow w in stored)
                {
                    w.ObsSourceName = byId[w.Id].ObsSourceName;
                    w.ObsSourceKind = byId[w.Id].ObsSourceKind;
                }

                // Saving this identity makes knownObs true the next time a plan is built for this
                // OBS.
                Cfg.ObsKnownKey = ObsControlService.IdentityKey(Mix.Obs);
                // Only the config row with key 1 is updated; if it is absent, only the in-memory
                // Cfg carries the key.
                SceneConfig? savedCfg = await db.SceneConfigs.FindAsync(1);
                if (savedCfg is not null) savedCfg.ObsKnownKey = Cfg.ObsKnownKey;
                await db.SaveChangesAsync();

                // etkin sahnenin pencerelerini OBS'e yeniden uygula
                if (SceneState.ActiveSceneId is { } sid)
                {
                    // The saved windows of the active scene are pushed to OBS again, in Order, and
                    // only if that scene has any.
                    List<LayoutWindow> live = await db.LayoutWindows.Where(w => w.SceneId == sid)
                        .OrderBy(w => w.Order).ToListAsync();
                    Scene? scene = await db.Scenes.FindAsync(sid);
                    if (live.Count > 0)
                        await Mixer.ApplyWindowsAsync(Mix, live, scene?.Name, true);
                }
            }

            ok = notes.Count == 0;
            // Example: a full run that links 2 matches and creates 3 sources builds sonuc_tam with
            // 2, 3 and the linked, kept and URL values. sonuc_icerik is added only because
            // something was created.
            string summary = createMissing
                ? L.T("obsbind.sonuc_tam", new object[]{bound, created, linked, kept, url})
                : L.T("obsbind.sonuc_bagla", new object[]{bound});
            if (created > 0)
            {
                summary += L.T("obsbind.sonuc_icerik");
            }
            if (notes.Count > 0)
            {
                summary += L.T("obsbind.sonuc_atlanan", new object[]{string.Join("; ", notes)});
            }

            // The modal is closed and the plan dropped before the summary goes to the parent.
            open = false;
            plan = null;
            await OnApplied.InvokeAsync(summary);
        }
        catch (Exception ex)
        {
            // On an exception the modal stays open with the plan intact and a red message, so the
            // user can retry; window edits stay in memory.
            ok = false;
            msg = "OBS: " + ex.Message;
        }
        finally { busy = false; }
    }

    /// <summary>
    /// askedKey is not reset, so the automatic prompt stays away for this OBS until a disconnect.
    /// </summary>
    private void Dismiss()
    {
        open = false;
        plan = null;
        msg = null;
    }
}

/*
 * Blazor page component, built by hand as a render tree, for listing teams, viewing one team's
 * details and squad, creating or editing a team and its squad in a modal, and importing teams and
 * players from TheSportsDB or from uploaded files. Every handler works on shared component fields
 * (selection, mode, draft, messages), and each one ends in a re-render because its EventCallback
 * is created with this component as receiver. Database work opens a short-lived context from the
 * factory for each operation. Load and LoadPlayers then refresh the cached teams, counts and
 * players that the render methods read. Logo files uploaded in the modal are tracked in
 * yeniLogolar until a save adopts one, or a cancel, a replacement or disposal deletes them.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using JalvaVik.Domain;
using JalvaVik.Infrastructure.Data;
using JalvaVik.Infrastructure.Services;
using JalvaVik.Web.Services;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace JalvaVik.Web.Components.Pages;

/// <summary>
/// The page answers at /takimlar. The render-mode attribute below resolves to the nested attribute
/// class declared further down, so the component runs interactively on the server and its event
/// handlers execute there.
/// </summary>
[Route("/takimlar")]
[Teams.InteractiveServerRenderMode]
public class Teams : ComponentBase, IDisposable
{
    /// <summary>
    /// The order of this array sets the order of the sport pills, the sport select in the import
    /// pane and the sport buttons in the modal. Every entry also needs a position list in Mevkiler,
    /// because new squad rows index that dictionary directly.
    /// </summary>
    private static readonly Sport[] Branslar =
        { Sport.Futbol, Sport.Basketbol, Sport.Voleybol };

    /// <summary>
    /// selectedId and secili are set together by Select and cleared together after a delete.
    /// LoadPlayers keys on selectedId, while the detail pane renders secili.
    /// </summary>
    private int selectedId;
    private Team? secili;
    /// <summary>
    /// For each sport, the first code is the default position for new squad rows and for rows whose
    /// position does not exist in a newly picked sport. MevkiSecenekleri also builds each row's
    /// drop-down from these lists.
    /// </summary>
    private static readonly Dictionary<Sport, string[]> Mevkiler = new()
    {
        [Sport.Futbol]   = ["K", "D", "O", "F"],
        [Sport.Basketbol] = ["PG", "SG", "SF", "PF", "C"],
        [Sport.Voleybol] = ["P", "SM", "OO", "PÇ", "L"],
    };

    /// <summary>
    /// RenderModal runs only when modalAcik is true and taslak is set. taslak is a detached copy,
    /// so edits touch nothing in teams or the database until ModalKaydet.
    /// </summary>
    private bool modalAcik;
    private Team? taslak;
    /// <summary>
    /// True once the short name was typed by hand. While it is false, AdDegisti keeps regenerating
    /// the short name from the team name.
    /// </summary>
    private bool kodElle;
    /// <summary>
    /// Arms the two-step delete: the first click on the delete button only sets this flag, and the
    /// second click deletes. ModalKapat, OpenNew and OpenEdit reset it.
    /// </summary>
    private bool silOnay;
    /// <summary>
    /// Set for the duration of ModalKaydet. It disables the save button and makes a second call
    /// return early while a save is running.
    /// </summary>
    private bool kaydediliyor;
    private string? modalHata;

    /// <summary>
    /// Shared culture for upper-casing short names, so Turkish casing rules apply. For example,
    /// "izm" becomes "İZM" here, where invariant upper-casing would give "IZM".
    /// </summary>
    private static readonly CultureInfo TrKultur = CultureInfo.GetCultureInfo("tr-TR");

    /// <summary>
    /// One editable squad row in the modal. Values stay as the user typed them, with the number
    /// kept as text, until ModalKaydet converts them and writes them to Player entities.
    /// </summary>
    private sealed class OyuncuSatiri
    {
        /// <summary>
        /// Zero marks a row added in the modal. A non-zero value ties the row to a stored Player,
        /// so saving updates that player instead of inserting a new one.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Kept as text so the input can be empty. SadeceRakam limits it to at most two digits, and
        /// ModalKaydet parses it, storing 0 when it is empty.
        /// </summary>
        public string No { get; set; } = "";
        public string Ad { get; set; } = "";
        public string Mevki { get; set; } = "";
        public bool Ilk { get; set; }
    }

    /// <summary>
    /// Render-mode attribute applied to this class; its Mode property always returns the
    /// framework's interactive-server mode.
    /// </summary>
    private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
    }

    [Inject] private ILocalization L { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private TheSportsDbClient SportsDb { get; set; } = default!;
    [Inject] private MediaStorageService Media { get; set; } = default!;
    /// <summary>
    /// A factory instead of one injected context: each handler creates and disposes its own
    /// context, so handlers do not share one long-lived context or its tracked entities.
    /// </summary>
    [Inject] private IDbContextFactory<JalvaVikDbContext> DbFactory { get; set; } = default!;

    // -- import state ---------------------------------------------------------
    private bool importing;
    /// <summary>
    /// Message shown under the squad toolbar after a SportsDB or file import of players. msgOk
    /// chooses between the normal and the error style, and Select clears the message.
    /// </summary>
    private string? msg;
    private bool msgOk;

    /// <summary>
    /// When checked, a squad file replaces every stored player of the selected team instead of
    /// being merged with the existing squad.
    /// </summary>
    private bool csvReplace;
    /// <summary>
    /// Result line for the team file import, with csvOk choosing its style. OpenImport clears it.
    /// </summary>
    private string? csvMsg;
    private bool csvOk;

    /// <summary>
    /// Cached list of all teams ordered by name, refreshed only by Load. The team list, the pill
    /// counts, the duplicate check for SportsDB imports and the deep-link lookup all read this
    /// snapshot.
    /// </summary>
    private List<Team> teams = [];
    /// <summary>
    /// Player count per team id. Teams without players have no entry, and PlayerCount treats a
    /// missing key as zero. LoadPlayers overwrites the entry for the selected team.
    /// </summary>
    private Dictionary<int, int> playerCounts = new();
    /// <summary>
    /// Players of the selected team, ordered by Order and then Id. Both the detail pane and
    /// OpenEdit read this list.
    /// </summary>
    private List<Player> players = [];
    /// <summary>
    /// Detail tab, either "takim" or "kadro". Select does not reset it, so the chosen tab carries
    /// over when another team is picked.
    /// </summary>
    private string tab = "takim";

    /// <summary>
    /// Either "view" or "import". "import" swaps the detail pane for the import pane and removes
    /// the selection highlight from the list.
    /// </summary>
    private string mode = "view";
    private string search = "";
    private string sportFilter = "";          // "" = hepsi, else enum isim
    /// <summary>
    /// Rows of the squad being edited in the modal. OpenNew and OpenEdit rebuild the list, and
    /// ModalKaydet reads it.
    /// </summary>
    private List<OyuncuSatiri> taslakOyuncular = [];
    // Modal'da yüklenip henüz kaydedilmemiş logolar; vazgeçilince ya da
    // sayfa kapanınca diskte boşa kalmasın diye oturum boyunca biriktirilir.
    private readonly List<string> yeniLogolar = [];

    /// <summary>
    /// Team list filter, evaluated on every render. A team's sport must match the enum name in
    /// sportFilter unless the filter is empty, and the trimmed search text must occur, ignoring
    /// case, in either the name or the short name. For example, filter "Basketbol" with search "
    /// ana " keeps a basketball team whose name contains "Ana", and a blank search keeps every team
    /// of that sport.
    /// </summary>
    private IEnumerable<Team> Filtered => teams.Where(t =>
        (sportFilter.Length == 0 || t.Sport.ToString() == sportFilter)
        && (string.IsNullOrWhiteSpace(search)
            || t.Name.Contains(search.Trim(), StringComparison.OrdinalIgnoreCase)
            || t.ShortName.Contains(search.Trim(), StringComparison.OrdinalIgnoreCase)));

    /// <summary>
    /// Sequence numbers identify source positions for the renderer's diff, so each literal must
    /// stay constant. Inside loops the same numbers repeat for every item, which is expected, and
    /// SetKey marks item identity where rows can move.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        // The title text is passed as a RenderFragment for the ChildContent parameter, which is
        // how PageTitle takes its content when built in code.
        b.OpenComponent<PageTitle>(0);
        b.AddComponentParameter(1, "ChildContent", (RenderFragment)(t => t.AddContent(2, L.T("takim.sayfa_basligi"))));
        b.CloseComponent();

        b.OpenElement(3, "div");
        b.AddAttribute(4, "class", "lt");
        RenderTopBar(b);

        b.OpenElement(30, "div");
        b.AddAttribute(31, "class", "lt-tk");
        RenderTeamList(b);

        b.OpenElement(200, "section");
        b.AddAttribute(201, "class", "lt-card lt-detail");
        // Import mode wins over the selection. A selected team stays selected in the background
        // while the import pane is open and shows again when CloseImport sets the mode back to
        // "view".
        if (mode == "import")
        {
            RenderImportPane(b);
        }
        else if (secili is null)
        {
            b.OpenElement(400, "div");
            b.AddAttribute(401, "class", "lt-blank");
            b.OpenElement(402, "div");
            b.AddAttribute(403, "class", "lt-blank-t");
            b.AddContent(404, L.T("takim.bos_baslik"));
            b.CloseElement();
            b.OpenElement(405, "div");
            b.AddAttribute(406, "class", "lt-blank-d");
            // Wrapping the value in MarkupString renders it as raw HTML instead of escaped text,
            // so this key's value may contain tags.
            b.AddContent(407, (MarkupString)L.T("takim.sec_metin"));
            b.CloseElement();
            b.CloseElement();
        }
        else
        {
            RenderDetail(b, secili);
        }
        b.CloseElement();
        b.CloseElement();

        // The modal is emitted last inside the page container, after the list and the detail pane.
        if (modalAcik && taslak is not null)
            RenderModal(b, taslak);

        b.CloseElement();
    }

    /// <summary>
    /// Header with the team total and two buttons: one switches to import mode, the other opens the
    /// create modal. The import button is highlighted while import mode is active.
    /// </summary>
    private void RenderTopBar(RenderTreeBuilder b)
    {
        b.OpenElement(10, "div");
        b.AddAttribute(11, "class", "lt-tk-top");
        b.OpenElement(12, "div");
        b.AddAttribute(13, "class", "ttl");
        b.OpenElement(14, "h1");
        b.AddContent(15, L.T("nav.takimlar"));
        b.CloseElement();
        b.OpenElement(16, "span");
        b.AddAttribute(17, "class", "cnt");
        b.AddContent(18, teams.Count);
        b.CloseElement();
        b.CloseElement();
        b.OpenElement(19, "div");
        b.AddAttribute(20, "class", "acts");
        b.OpenElement(21, "button");
        b.AddAttribute(22, "class", "lt-btn " + (mode == "import" ? "on" : ""));
        // An EventCallback created with this component as receiver triggers a re-render after the
        // handler finishes. That is why the handlers here only set fields and never call
        // StateHasChanged themselves.
        b.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenImport));
        b.AddContent(24, L.T("takim.ice_aktar_kisa"));
        b.CloseElement();
        b.OpenElement(25, "button");
        b.AddAttribute(26, "class", "lt-btn-primary");
        b.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenNew));
        b.AddContent(28, L.T("takim.yeni_takim_dugme"));
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>
    /// Left column: a search box, sport pills with counts, and one row per filtered team showing
    /// the logo or short name, the sport and the player count.
    /// </summary>
    private void RenderTeamList(RenderTreeBuilder b)
    {
        b.OpenElement(100, "section");
        b.AddAttribute(101, "class", "lt-card lt-tk-list");
        b.OpenElement(102, "div");
        b.AddAttribute(103, "class", "lt-tk-filter");
        b.OpenElement(104, "input");
        b.AddAttribute(105, "class", "lt-input");
        b.AddAttribute(106, "placeholder", L.T("takim.ara_ph2"));
        b.AddAttribute(107, "value", BindConverter.FormatValue(search));
        // Binding on "oninput" updates search on every keystroke, so Filtered and the list change
        // as the user types.
        b.AddAttribute(108, "oninput", EventCallback.Factory.CreateBinder(this, v => search = v, search));
        // Tells the renderer that the binder owns "value", so the diff does not overwrite text the
        // user is still typing.
        b.SetUpdatesAttributeName("value");
        b.CloseElement();

        b.OpenElement(109, "div");
        b.AddAttribute(110, "class", "lt-pills");
        b.AddAttribute(111, "title", L.T("takim.suz_ipucu"));
        b.OpenElement(112, "button");
        b.AddAttribute(113, "class", "lt-pill " + (sportFilter.Length == 0 ? "on" : ""));
        b.AddAttribute(114, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => sportFilter = ""));
        b.AddContent(115, L.T("takim.hepsi"));
        b.AddContent(116, " ");
        b.OpenElement(117, "span");
        b.AddContent(118, teams.Count);
        b.CloseElement();
        b.CloseElement();
        foreach (var s in Branslar)
        {
            // Copied into a local on each iteration so that each pill's lambda sets its own sport
            // name.
            var kod = s.ToString();
            b.OpenElement(119, "button");
            b.AddAttribute(120, "class", "lt-pill " + (sportFilter == kod ? "on" : ""));
            b.AddAttribute(121, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => sportFilter = kod));
            b.AddContent(122, SporAd(s));
            b.AddContent(123, " ");
            b.OpenElement(124, "span");
            // Pill counts come from all teams, not from Filtered, so the search text does not
            // change them.
            b.AddContent(125, teams.Count(t => t.Sport == s));
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(126, "ul");
        b.AddAttribute(127, "class", "lt-rows");
        // Filtered is a lazily evaluated query, so the Any check below evaluates it again over the
        // cached list.
        foreach (var t in Filtered)
        {
            var g = PlayerCount(t.Id);
            b.OpenElement(128, "li");
            // The highlight appears only in view mode, so an open import pane hides which team is
            // selected.
            b.AddAttribute(129, "class", "lt-row " + (mode == "view" && t.Id == selectedId ? "sel" : ""));
            // The callback awaits the Task returned by Select, so the detail pane re-renders after
            // the players have loaded.
            b.AddAttribute(130, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Select(t)));
            // Keyed by team id, so rows keep their DOM elements when filtering or reloading
            // reorders the list.
            b.SetKey(t.Id);
            b.OpenElement(131, "span");
            b.AddAttribute(132, "class", "lt-av");
            b.AddAttribute(133, "style", AvatarStil(t));
            if (!string.IsNullOrEmpty(t.LogoPath))
            {
                b.OpenElement(134, "img");
                b.AddAttribute(135, "src", t.LogoPath);
                b.AddAttribute(136, "alt");
                b.AddAttribute(137, "loading", "lazy");
                b.CloseElement();
            }
            else
            {
                b.AddContent(138, ShortOrDash(t));
            }
            b.CloseElement();
            b.OpenElement(139, "span");
            b.AddAttribute(140, "style", "min-width:0");
            b.OpenElement(141, "div");
            b.AddAttribute(142, "class", "lt-row-name");
            b.AddContent(143, t.Name);
            b.CloseElement();
            b.OpenElement(144, "div");
            b.AddAttribute(145, "class", "lt-row-sub");
            b.AddContent(146, SporAd(t.Sport));
            b.CloseElement();
            b.CloseElement();
            b.OpenElement(147, "span");
            b.AddAttribute(148, "class", "lt-row-cnt " + (g == 0 ? "zero" : ""));
            b.AddContent(149, L.T("takim.oyuncu_sayisi", g));
            b.CloseElement();
            b.CloseElement();
        }
        // There are two empty states: no teams at all, or teams hidden by the current search or
        // sport filter.
        if (teams.Count == 0)
        {
            b.OpenElement(150, "li");
            b.AddAttribute(151, "class", "lt-empty");
            b.AddContent(152, (MarkupString)L.T("takim.bos2"));
            b.CloseElement();
        }
        else if (!Filtered.Any())
        {
            b.OpenElement(153, "li");
            b.AddAttribute(154, "class", "lt-empty");
            b.AddContent(155, L.T("takim.suzgec_bos"));
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>
    /// Import pane with two sections. The TheSportsDB section lets the user pick a sport and a
    /// league, or find leagues by country, then choose teams to add. The file section imports
    /// teams. The list of found teams appears only after LoadTeams has filled foundTeams.
    /// </summary>
    private void RenderImportPane(RenderTreeBuilder b)
    {
        b.OpenElement(210, "div");
        b.AddAttribute(211, "class", "lt-card-head");
        b.OpenElement(212, "div");
        b.OpenElement(213, "div");
        b.AddAttribute(214, "class", "lt-dhead-name");
        b.AddAttribute(215, "style", "font-size:17px");
        b.AddContent(216, L.T("takim.ice_aktar"));
        b.CloseElement();
        b.OpenElement(217, "div");
        b.AddAttribute(218, "class", "lt-hint");
        b.AddContent(219, L.T("takim.ice_aktar_metin"));
        b.CloseElement();
        b.CloseElement();
        b.OpenElement(220, "button");
        b.AddAttribute(221, "class", "lt-btn sm");
        b.AddAttribute(222, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseImport));
        b.AddContent(223, L.T("takim.geri_don"));
        b.CloseElement();
        b.CloseElement();

        // TheSportsDB
        b.OpenElement(224, "div");
        b.AddAttribute(225, "class", "lt-imp");
        b.AddMarkupContent(226, "<h3>TheSportsDB</h3>");
        b.OpenElement(227, "p");
        b.AddAttribute(228, "class", "lt-hint");
        b.AddContent(229, (MarkupString)L.T("takim.sportsdb_metin"));
        b.CloseElement();

        b.OpenElement(230, "div");
        b.AddAttribute(231, "class", "lt-imp-row");
        b.OpenElement(232, "label");
        b.AddAttribute(233, "class", "lt-field");
        b.AddContent(234, L.T("takim.brans"));
        b.OpenElement(235, "select");
        b.AddAttribute(236, "class", "lt-select");
        // The select shows importSport. Changing it runs OnImportSportPicked, which clears the
        // leagues, the chosen league and the found teams, because they belong to the previous
        // sport.
        b.AddAttribute(237, "value", importSport);
        b.AddAttribute(238, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnImportSportPicked));
        foreach (var k in Branslar)
        {
            b.OpenElement(239, "option");
            b.AddAttribute(240, "value", k);
            b.AddContent(241, SporAd(k));
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();
        b.OpenElement(242, "label");
        b.AddAttribute(243, "class", "lt-field");
        b.AddAttribute(244, "style", "flex:1");
        b.AddContent(245, L.T("takim.lig"));
        b.OpenElement(246, "input");
        b.AddAttribute(247, "class", "lt-input");
        b.AddAttribute(248, "list", "league-suggest");
        b.AddAttribute(249, "placeholder", "Turkish Super Lig");
        b.AddAttribute(250, "value", BindConverter.FormatValue(selectedLeague));
        // The league field commits on change, not on each keystroke. The datalist below offers the
        // curated names for the current sport plus any leagues LoadLeagues found.
        b.AddAttribute(251, "onchange", EventCallback.Factory.CreateBinder(this, v => selectedLeague = v, selectedLeague));
        b.SetUpdatesAttributeName("value");
        b.CloseElement();
        b.OpenElement(252, "datalist");
        b.AddAttribute(253, "id", "league-suggest");
        foreach (var m in LeagueSuggestions())
        {
            b.OpenElement(254, "option");
            b.AddAttribute(255, "value", m);
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();
        b.OpenElement(256, "button");
        b.AddAttribute(257, "class", "lt-btn-primary");
        b.AddAttribute(258, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadTeams));
        // The fetch button stays disabled while any import request runs or while the league field
        // is blank. LoadTeams repeats the blank check itself.
        b.AddAttribute(259, "disabled", importBusy || string.IsNullOrWhiteSpace(selectedLeague));
        b.AddContent(260, L.T("takim.takimlari_getir"));
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(261, "details");
        b.OpenElement(262, "summary");
        b.AddContent(263, L.T("takim.ulkeden_lig"));
        b.CloseElement();
        b.OpenElement(264, "div");
        b.AddAttribute(265, "class", "lt-imp-row");
        b.OpenElement(266, "label");
        b.AddAttribute(267, "class", "lt-field");
        b.AddContent(268, L.T("takim.ulke"));
        b.OpenElement(269, "input");
        b.AddAttribute(270, "class", "lt-input");
        b.AddAttribute(271, "list", "country-suggest");
        b.AddAttribute(272, "placeholder", "Turkey");
        b.AddAttribute(273, "value", BindConverter.FormatValue(importCountry));
        b.AddAttribute(274, "onchange", EventCallback.Factory.CreateBinder(this, v => importCountry = v, importCountry));
        b.SetUpdatesAttributeName("value");
        b.CloseElement();
        // Fixed country suggestions only. The field accepts any text, which LoadLeagues passes to
        // the client as typed.
        b.AddMarkupContent(275, "<datalist id=\"country-suggest\"><option value=\"Turkey\"></option>"
            + "<option value=\"England\"></option><option value=\"Spain\"></option>"
            + "<option value=\"Italy\"></option><option value=\"Germany\"></option>"
            + "<option value=\"France\"></option><option value=\"Netherlands\"></option>"
            + "<option value=\"USA\"></option></datalist>");
        b.CloseElement();
        b.OpenElement(276, "button");
        b.AddAttribute(277, "class", "lt-btn");
        b.AddAttribute(278, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadLeagues));
        b.AddAttribute(279, "disabled", importBusy);
        b.AddContent(280, L.T("takim.ligleri_getir"));
        b.CloseElement();
        b.CloseElement();
        b.OpenElement(281, "p");
        b.AddAttribute(282, "class", "lt-hint");
        b.AddAttribute(283, "style", "margin-top:8px");
        b.AddContent(284, (MarkupString)L.T("takim.ulkeden_lig_metin"));
        b.CloseElement();
        b.CloseElement();

        // importBusy is shared by LoadLeagues, LoadTeams and ImportSelected, and each clears it in
        // a finally block.
        if (importBusy)
        {
            b.OpenElement(285, "div");
            b.AddAttribute(286, "class", "lt-hint");
            b.AddContent(287, L.T("takim.cekiliyor"));
            b.CloseElement();
        }
        if (importError != null)
        {
            b.OpenElement(288, "div");
            b.AddAttribute(289, "class", "lt-msg err");
            b.AddContent(290, importError);
            b.AddContent(291, " ");
            b.OpenElement(292, "span");
            b.AddAttribute(293, "class", "lt-hint");
            b.AddContent(294, L.T("takim.elle_etkilenmez"));
            b.CloseElement();
            b.CloseElement();
        }
        if (importInfo != null)
        {
            b.OpenElement(295, "div");
            b.AddAttribute(296, "class", "lt-msg");
            b.AddContent(297, importInfo);
            b.CloseElement();
        }
        if (foundTeams.Count > 0)
        {
            // Rows for teams that already exist are never counted, even if marked, so the label
            // and the add button use the same number ImportSelected acts on.
            var secilen = foundTeams.Count(r => r.Selected && !r.AlreadyExists);
            b.OpenElement(298, "div");
            b.AddAttribute(299, "class", "lt-toolbar");
            b.OpenElement(300, "button");
            b.AddAttribute(301, "class", "lt-btn sm");
            b.AddAttribute(302, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SelectAllImport));
            b.AddContent(303, L.T("takim.tumunu_sec"));
            b.CloseElement();
            b.OpenElement(304, "button");
            b.AddAttribute(305, "class", "lt-btn sm");
            b.AddAttribute(306, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SelectNoneImport));
            b.AddContent(307, L.T("takim.hicbiri"));
            b.CloseElement();
            b.OpenElement(308, "span");
            b.AddAttribute(309, "class", "lt-hint");
            b.AddContent(310, L.T("takim.eklenecek", secilen, foundTeams.Count));
            b.CloseElement();
            b.CloseElement();

            b.OpenElement(311, "ul");
            b.AddAttribute(312, "class", "lt-imp-list");
            foreach (var r in foundTeams)
            {
                b.OpenElement(313, "li");
                // Rows matching an existing team get the "exists" class and a disabled checkbox.
                // LoadTeams creates them unselected.
                b.AddAttribute(314, "class", r.AlreadyExists ? "exists" : "");
                b.OpenElement(315, "input");
                b.AddAttribute(316, "type", "checkbox");
                b.AddAttribute(317, "disabled", r.AlreadyExists);
                b.AddAttribute(318, "checked", BindConverter.FormatValue(r.Selected));
                // The binder captures this row object, so toggling the box flips Selected on that
                // row inside foundTeams.
                b.AddAttribute(319, "onchange", EventCallback.Factory.CreateBinder(this, v => r.Selected = v, r.Selected));
                b.SetUpdatesAttributeName("checked");
                b.CloseElement();
                b.OpenElement(320, "span");
                b.AddAttribute(321, "class", "lt-av");
                b.AddAttribute(322, "style", "background:#1b2130");
                // The preview shows the remote badge URL directly; only ImportSelected copies the
                // image into local storage.
                if (!string.IsNullOrEmpty(r.Team.BadgeUrl))
                {
                    b.OpenElement(323, "img");
                    b.AddAttribute(324, "src", r.Team.BadgeUrl);
                    b.AddAttribute(325, "alt");
                    b.AddAttribute(326, "loading", "lazy");
                    b.CloseElement();
                }
                else
                {
                    b.AddContent(327, ShortFromName(r.Team));
                }
                b.CloseElement();
                b.OpenElement(328, "span");
                b.AddContent(329, r.Team.Name);
                b.AddContent(330, " ");
                b.OpenElement(331, "span");
                b.AddAttribute(332, "class", "lt-hint");
                b.AddContent(333, r.Team.ShortName);
                b.CloseElement();
                b.CloseElement();
                if (r.AlreadyExists)
                {
                    b.OpenElement(334, "span");
                    b.AddAttribute(335, "class", "ex");
                    b.AddContent(336, L.T("takim.zaten_var"));
                    b.CloseElement();
                }
                b.CloseElement();
            }
            b.CloseElement();

            b.OpenElement(337, "div");
            b.OpenElement(338, "button");
            b.AddAttribute(339, "class", "lt-btn-primary");
            b.AddAttribute(340, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ImportSelected));
            // Disabled while busy or when nothing addable is selected, for example when every
            // found team already exists.
            b.AddAttribute(341, "disabled", importBusy || secilen == 0);
            b.AddContent(342, L.T("takim.secilenleri_ekle", secilen));
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();

        // CSV / JSON
        b.OpenElement(343, "div");
        b.AddAttribute(344, "class", "lt-imp");
        b.OpenElement(345, "h3");
        b.AddContent(346, L.T("takim.csv_baslik"));
        b.CloseElement();
        b.OpenElement(347, "p");
        b.AddAttribute(348, "class", "lt-hint");
        b.AddContent(349, (MarkupString)L.T("takim.csv_metin"));
        b.CloseElement();
        b.OpenElement(350, "div");
        b.AddAttribute(351, "class", "lt-toolbar");
        b.OpenElement(352, "label");
        b.AddAttribute(353, "class", "lt-btn");
        b.AddAttribute(354, "style", "cursor:pointer");
        b.AddContent(355, L.T("takim.csv_sec"));
        b.OpenComponent<InputFile>(356);
        // The file input is hidden and nested in a label styled as a button, so clicking the label
        // opens the file picker.
        b.AddComponentParameter(357, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnTeamCsvSelected));
        b.AddComponentParameter(358, "accept", ".csv,.txt,.json");
        b.AddComponentParameter(359, "style", "display:none");
        b.CloseComponent();
        b.CloseElement();
        b.OpenElement(360, "a");
        b.AddAttribute(361, "class", "lt-btn");
        b.AddAttribute(362, "href", "/api/ornek/takimlar.csv");
        b.AddAttribute(363, "download");
        b.AddContent(364, L.T("takim.ornek_csv"));
        b.CloseElement();
        if (csvMsg != null)
        {
            b.OpenElement(365, "span");
            b.AddAttribute(366, "class", "lt-msg " + (csvOk ? "" : "err"));
            b.AddContent(367, csvMsg);
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>
    /// Detail pane for the selected team: a header, a tab bar, then either the team info tab (which
    /// returns early) or the squad tab with its import tools and a read-only table.
    /// </summary>
    private void RenderDetail(RenderTreeBuilder b, Team takim)
    {
        b.OpenElement(410, "div");
        b.AddAttribute(411, "class", "lt-dhead");
        b.OpenElement(412, "span");
        b.AddAttribute(413, "class", "lt-av lg");
        b.AddAttribute(414, "style", AvatarStil(takim));
        if (!string.IsNullOrEmpty(takim.LogoPath))
        {
            b.OpenElement(415, "img");
            b.AddAttribute(416, "src", takim.LogoPath);
            b.AddAttribute(417, "alt");
            b.CloseElement();
        }
        else
        {
            b.AddContent(418, ShortOrDash(takim));
        }
        b.CloseElement();
        b.OpenElement(419, "div");
        b.AddAttribute(420, "style", "min-width:0");
        b.OpenElement(421, "div");
        b.AddAttribute(422, "class", "lt-dhead-name");
        b.AddContent(423, takim.Name);
        b.CloseElement();
        b.OpenElement(424, "div");
        b.AddAttribute(425, "class", "lt-dhead-meta");
        b.AddContent(426, SporAd(takim.Sport));
        b.AddMarkupContent(427, " · ");
        // The header counts the freshly loaded players list, while the left column uses
        // playerCounts. LoadPlayers keeps both in step for this team.
        b.AddContent(428, L.T("takim.oyuncu_sayisi", players.Count));
        b.CloseElement();
        b.CloseElement();
        b.OpenElement(429, "div");
        b.AddAttribute(430, "class", "acts");
        b.OpenElement(431, "button");
        b.AddAttribute(432, "class", "lt-btn");
        b.AddAttribute(433, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenEdit));
        b.AddContent(434, L.T("takim.duzenle"));
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(435, "div");
        b.AddAttribute(436, "class", "lt-tabs");
        b.OpenElement(437, "button");
        b.AddAttribute(438, "class", tab == "takim" ? "on" : "");
        b.AddAttribute(439, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => tab = "takim"));
        b.AddContent(440, L.T("takim.sekme_takim2"));
        b.CloseElement();
        b.OpenElement(441, "button");
        b.AddAttribute(442, "class", tab == "kadro" ? "on" : "");
        b.AddAttribute(443, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => tab = "kadro"));
        b.AddContent(444, L.T("takim.sekme_kadro2"));
        b.CloseElement();
        b.CloseElement();

        if (tab == "takim")
        {
            b.OpenElement(445, "div");
            b.AddAttribute(446, "class", "lt-pane");
            b.OpenElement(447, "div");
            b.AddAttribute(448, "class", "lt-info");
            b.OpenElement(449, "div");
            b.AddAttribute(450, "class", "lt-field");
            b.AddContent(451, L.T("takim.ad"));
            b.OpenElement(452, "div");
            b.AddAttribute(453, "class", "lt-info-v");
            b.AddContent(454, takim.Name);
            b.CloseElement();
            b.CloseElement();
            b.OpenElement(455, "div");
            b.AddAttribute(456, "class", "lt-field");
            b.AddContent(457, L.T("takim.kisa_ad2"));
            b.OpenElement(458, "div");
            b.AddAttribute(459, "class", "lt-info-v lt-mono");
            b.AddContent(460, takim.ShortName);
            b.CloseElement();
            b.CloseElement();
            b.OpenElement(461, "div");
            b.AddAttribute(462, "class", "lt-field");
            b.AddContent(463, L.T("takim.brans"));
            b.OpenElement(464, "div");
            b.AddAttribute(465, "class", "lt-info-v");
            b.AddContent(466, SporAd(takim.Sport));
            b.CloseElement();
            b.CloseElement();
            b.OpenElement(467, "div");
            b.AddAttribute(468, "class", "lt-field");
            b.AddContent(469, L.T("takim.renkler"));
            b.OpenElement(470, "div");
            b.AddAttribute(471, "class", "lt-info-v");
            b.OpenElement(472, "span");
            b.AddAttribute(473, "class", "sw");
            b.AddAttribute(474, "style", "background:" + takim.Color1);
            b.CloseElement();
            b.OpenElement(475, "span");
            b.AddAttribute(476, "class", "lt-mono");
            b.AddAttribute(477, "style", "font-size:12px");
            b.AddContent(478, takim.Color1);
            b.CloseElement();
            b.OpenElement(479, "span");
            b.AddAttribute(480, "class", "sw");
            b.AddAttribute(481, "style", "background:" + takim.Color2 + ";margin-left:8px");
            b.CloseElement();
            b.OpenElement(482, "span");
            b.AddAttribute(483, "class", "lt-mono");
            b.AddAttribute(484, "style", "font-size:12px");
            b.AddContent(485, takim.Color2);
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
            b.OpenElement(486, "div");
            b.AddAttribute(487, "class", "lt-hint");
            b.AddContent(488, (MarkupString)L.T("takim.duzenle_ipucu"));
            b.CloseElement();
            b.CloseElement();
            // Returning here skips the squad markup. The pane element opened above has already
            // been closed, so the tree stays balanced.
            return;
        }

        b.OpenElement(489, "div");
        b.AddAttribute(490, "class", "lt-pane");
        b.OpenElement(491, "div");
        b.AddAttribute(492, "class", "lt-toolbar");
        b.OpenElement(493, "button");
        b.AddAttribute(494, "class", "lt-btn");
        b.AddAttribute(495, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenEdit));
        b.AddContent(496, L.T("takim.kadro_duzenle"));
        b.CloseElement();
        b.OpenElement(497, "button");
        b.AddAttribute(498, "class", "lt-btn");
        b.AddAttribute(499, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ImportPlayersFromSportsDb));
        // While the SportsDB player fetch runs, the button is disabled and shows the in-progress
        // text.
        b.AddAttribute(500, "disabled", importing);
        b.AddContent(501, importing ? L.T("kadro.aktariliyor") : L.T("kadro.sportsdb_aktar"));
        b.CloseElement();
        b.OpenElement(502, "label");
        b.AddAttribute(503, "class", "lt-btn");
        b.AddAttribute(504, "style", "cursor:pointer");
        b.AddContent(505, L.T("kadro.csv_aktar"));
        b.OpenComponent<InputFile>(506);
        b.AddComponentParameter(507, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnPlayerCsvSelected));
        b.AddComponentParameter(508, "accept", ".csv,.txt,.json");
        b.AddComponentParameter(509, "style", "display:none");
        b.CloseComponent();
        b.CloseElement();
        b.OpenElement(510, "a");
        b.AddAttribute(511, "class", "lt-btn");
        b.AddAttribute(512, "href", "/api/ornek/kadro.csv");
        b.AddAttribute(513, "download");
        b.AddContent(514, L.T("takim.ornek_csv"));
        b.CloseElement();
        b.OpenElement(515, "label");
        b.AddAttribute(516, "class", "lt-cb");
        b.AddAttribute(517, "title", L.T("kadro.degistir_ipucu"));
        b.OpenElement(518, "input");
        b.AddAttribute(519, "type", "checkbox");
        // Replace mode is read only when a squad file arrives; the SportsDB player import ignores
        // it.
        b.AddAttribute(520, "checked", BindConverter.FormatValue(csvReplace));
        b.AddAttribute(521, "onchange", EventCallback.Factory.CreateBinder(this, v => csvReplace = v, csvReplace));
        b.SetUpdatesAttributeName("checked");
        b.CloseElement();
        b.AddContent(522, " ");
        b.AddContent(523, L.T("kadro.degistir"));
        b.CloseElement();
        b.CloseElement();

        if (msg != null)
        {
            b.OpenElement(524, "div");
            b.AddAttribute(525, "class", "lt-msg " + (msgOk ? "" : "err"));
            b.AddContent(526, msg);
            b.CloseElement();
        }

        if (players.Count == 0)
        {
            b.OpenElement(527, "div");
            b.AddAttribute(528, "class", "lt-empty");
            b.AddContent(529, (MarkupString)L.T("kadro.bos2"));
            b.CloseElement();
        }
        else
        {
            // ilk counts starters and sinir is the starter count for the sport. The class is
            // "full" when the two are equal and "over" when ilk is higher. For example, 12
            // football starters against a limit of 11 give "over", and 3 basketball starters
            // against 5 give no extra class.
            var ilk = players.Count(p => p.IsStarter);
            var sinir = IlkKadroSiniri(takim.Sport);
            b.OpenElement(530, "div");
            b.AddAttribute(531, "class", "lt-squad-h");
            b.OpenElement(532, "div");
            b.AddAttribute(533, "class", "t");
            b.AddContent(534, L.T("takim.kadro_baslik"));
            b.AddContent(535, " ");
            b.OpenElement(536, "span");
            b.AddContent(537, players.Count);
            b.CloseElement();
            b.CloseElement();
            b.OpenElement(538, "div");
            b.AddAttribute(539, "class", "s " + (ilk == sinir ? "full" : ilk > sinir ? "over" : ""));
            b.AddContent(540, L.T("takim.ilk_kadro", ilk, sinir));
            b.CloseElement();
            b.CloseElement();

            b.OpenElement(541, "div");
            b.AddAttribute(542, "class", "lt-table");
            b.OpenElement(543, "div");
            b.AddAttribute(544, "class", "lt-tr ro th");
            b.OpenElement(545, "div");
            b.AddContent(546, L.T("kadro.col_no"));
            b.CloseElement();
            b.OpenElement(547, "div");
            b.AddContent(548, L.T("kadro.col_ad"));
            b.CloseElement();
            b.OpenElement(549, "div");
            b.AddContent(550, L.T("kadro.col_poz"));
            b.CloseElement();
            b.OpenElement(551, "div");
            b.AddAttribute(552, "class", "c");
            b.AddContent(553, L.T("kadro.col_ilk"));
            b.CloseElement();
            b.CloseElement();
            // Same ordering as LoadPlayers: Order decides the row order and Id breaks ties.
            foreach (var o in players.OrderBy(x => x.Order).ThenBy(x => x.Id))
            {
                b.OpenElement(554, "div");
                b.AddAttribute(555, "class", "lt-tr ro");
                b.SetKey(o.Id);
                b.OpenElement(556, "div");
                b.AddAttribute(557, "class", "num");
                // A number of 0 or less shows as a dash. ModalKaydet stores 0 for an empty or
                // unparsable number.
                b.AddContent(558, o.Number > 0 ? o.Number.ToString() : "–");
                b.CloseElement();
                b.OpenElement(559, "div");
                b.AddAttribute(560, "style", "overflow:hidden;text-overflow:ellipsis;white-space:nowrap");
                b.AddContent(561, o.Name);
                b.CloseElement();
                b.OpenElement(562, "div");
                b.AddAttribute(563, "style", "color:var(--lt-muted)");
                b.AddContent(564, MevkiAd(o.Position));
                b.CloseElement();
                b.OpenElement(565, "div");
                b.AddAttribute(566, "class", "c");
                if (o.IsStarter)
                    b.AddMarkupContent(567, "<span class=\"lt-star\">✓</span>");
                b.CloseElement();
                b.CloseElement();
            }
            b.CloseElement();
        }

        b.OpenElement(568, "div");
        b.AddAttribute(569, "class", "lt-hint");
        b.AddContent(570, (MarkupString)L.T("kadro.kolonlar2"));
        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>
    /// Create-or-edit dialog bound to the draft, with a logo upload, name, short name, sport, two
    /// colours and an editable squad table. Inputs use plain value attributes with change handlers
    /// instead of two-way binders, so each handler can apply its own rule, such as regenerating the
    /// short name or stripping non-digits.
    /// </summary>
    private void RenderModal(RenderTreeBuilder b, Team form)
    {
        b.OpenElement(600, "div");
        b.AddAttribute(601, "class", "lt-modal-bg");
        b.OpenElement(602, "div");
        b.AddAttribute(603, "class", "lt-modal");
        b.AddAttribute(604, "role", "dialog");
        b.AddAttribute(605, "aria-modal", "true");

        b.OpenElement(606, "div");
        b.AddAttribute(607, "class", "lt-modal-head");
        b.OpenElement(608, "div");
        b.AddAttribute(609, "class", "lt-modal-title");
        // Id 0 means a draft from OpenNew; OpenEdit copies the saved team's id into the draft.
        b.AddContent(610, form.Id == 0 ? L.T("takim.yeni_takim") : L.T("takim.modal_duzenle"));
        b.CloseElement();
        b.OpenElement(611, "button");
        b.AddAttribute(612, "class", "lt-modal-x");
        b.AddAttribute(613, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ModalKapat));
        b.AddAttribute(614, "aria-label", L.T("ortak.kapat"));
        b.AddMarkupContent(615, "×");
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(616, "div");
        b.AddAttribute(617, "class", "lt-modal-body");
        b.OpenElement(618, "div");
        b.AddAttribute(619, "class", "lt-mform");

        b.OpenElement(620, "div");
        b.AddAttribute(621, "class", "lt-logo-col");
        b.OpenElement(622, "label");
        b.AddAttribute(623, "class", "lt-logo-drop " + (string.IsNullOrEmpty(form.LogoPath) ? "" : "has"));
        if (!string.IsNullOrEmpty(form.LogoPath))
        {
            b.OpenElement(624, "img");
            b.AddAttribute(625, "src", form.LogoPath);
            b.AddAttribute(626, "alt");
            b.CloseElement();
        }
        else
        {
            b.OpenElement(627, "span");
            b.AddAttribute(628, "class", "lt-logo-ph");
            b.AddContent(629, L.T("takim.logo_kelime"));
            b.AddMarkupContent(630, "<br>");
            b.OpenElement(631, "span");
            b.AddContent(632, L.T("takim.logo_yukle"));
            b.CloseElement();
            b.CloseElement();
        }
        // The file input sits inside the label that shows the logo or placeholder, so clicking the
        // preview opens the picker. accept limits the picker to images, and ModalLogoSecildi
        // checks the content type again.
        b.OpenComponent<InputFile>(633);
        b.AddComponentParameter(634, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, ModalLogoSecildi));
        b.AddComponentParameter(635, "accept", "image/*");
        b.AddComponentParameter(636, "title", "");
        b.CloseComponent();
        b.CloseElement();
        if (!string.IsNullOrEmpty(form.LogoPath))
        {
            b.OpenElement(637, "button");
            b.AddAttribute(638, "class", "lt-logo-rm");
            b.AddAttribute(639, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ModalLogoKaldir));
            b.AddContent(640, L.T("ortak.kaldir"));
            b.CloseElement();
        }
        else
        {
            b.OpenElement(641, "div");
            b.AddAttribute(642, "class", "lt-logo-tip");
            b.AddContent(643, L.T("takim.logo_ipucu"));
            b.CloseElement();
        }
        b.CloseElement();

        b.OpenElement(644, "div");
        b.AddAttribute(645, "class", "lt-mfields");
        b.OpenElement(646, "label");
        b.AddAttribute(647, "class", "lt-field");
        b.AddContent(648, L.T("takim.ad"));
        b.OpenElement(649, "input");
        b.AddAttribute(650, "class", "lt-input");
        // No binder here: AdDegisti sets the name and, unless the short name was typed by hand,
        // regenerates the short name.
        b.AddAttribute(651, "value", form.Name);
        b.AddAttribute(652, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, AdDegisti));
        b.AddAttribute(653, "placeholder", L.T("takim.ad_ph"));
        b.CloseElement();
        b.CloseElement();
        b.OpenElement(654, "label");
        b.AddAttribute(655, "class", "lt-field");
        b.AddContent(656, L.T("takim.kisa_ad2"));
        b.OpenElement(657, "input");
        b.AddAttribute(658, "class", "lt-input code");
        b.AddAttribute(659, "value", form.ShortName);
        b.AddAttribute(660, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, KodDegisti));
        // The browser caps typed input at six characters, and KodDegisti upper-cases whatever
        // arrives.
        b.AddAttribute(661, "maxlength", "6");
        b.AddAttribute(662, "placeholder", "BJK");
        b.CloseElement();
        b.CloseElement();
        b.OpenElement(663, "div");
        b.AddAttribute(664, "class", "lt-field full");
        b.AddContent(665, L.T("takim.brans"));
        b.OpenElement(666, "div");
        b.AddAttribute(667, "class", "lt-seg wide");
        foreach (var s in Branslar)
        {
            b.OpenElement(668, "button");
            b.AddAttribute(669, "class", form.Sport == s ? "on" : "");
            // Switching the sport also remaps squad positions that belong only to other sports;
            // see BransSec.
            b.AddAttribute(670, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => BransSec(s)));
            b.AddContent(671, SporAd(s));
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();
        b.OpenElement(672, "div");
        b.AddAttribute(673, "class", "lt-field full");
        b.AddContent(674, L.T("takim.renkler"));
        b.OpenElement(675, "div");
        b.AddAttribute(676, "class", "lt-colors");
        b.OpenElement(677, "label");
        b.AddAttribute(678, "title", L.T("takim.renk1"));
        b.OpenElement(679, "input");
        b.AddAttribute(680, "type", "color");
        b.AddAttribute(681, "value", form.Color1);
        // Colours change on "onchange", once the picker value is committed. RenkSec receives which
        // of the two slots to set.
        b.AddAttribute(682, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => RenkSec(1, e)));
        b.CloseElement();
        b.OpenElement(683, "span");
        b.AddAttribute(684, "class", "lt-hex");
        b.AddContent(685, form.Color1);
        b.CloseElement();
        b.AddContent(686, L.T("takim.renk1"));
        b.CloseElement();
        b.OpenElement(687, "label");
        b.AddAttribute(688, "title", L.T("takim.renk2"));
        b.OpenElement(689, "input");
        b.AddAttribute(690, "type", "color");
        b.AddAttribute(691, "value", form.Color2);
        b.AddAttribute(692, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => RenkSec(2, e)));
        b.CloseElement();
        b.OpenElement(693, "span");
        b.AddAttribute(694, "class", "lt-hex");
        b.AddContent(695, form.Color2);
        b.CloseElement();
        b.AddContent(696, L.T("takim.renk2"));
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(697, "div");
        b.AddAttribute(698, "class", "lt-squad");
        // Counts come from the draft rows, so the starter badge updates as the user toggles
        // checks, before anything is saved.
        var ilk = taslakOyuncular.Count(p => p.Ilk);
        var sinir = IlkKadroSiniri(form.Sport);
        b.OpenElement(699, "div");
        b.AddAttribute(700, "class", "lt-squad-h");
        b.OpenElement(701, "div");
        b.AddAttribute(702, "class", "t");
        b.AddContent(703, L.T("takim.kadro_baslik"));
        b.AddContent(704, " ");
        b.OpenElement(705, "span");
        b.AddContent(706, taslakOyuncular.Count);
        b.CloseElement();
        b.CloseElement();
        b.OpenElement(707, "div");
        b.AddAttribute(708, "class", "s " + (ilk == sinir ? "full" : ilk > sinir ? "over" : ""));
        b.AddContent(709, L.T("takim.ilk_kadro", ilk, sinir));
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(710, "div");
        b.AddAttribute(711, "class", "lt-table");
        b.OpenElement(712, "div");
        b.AddAttribute(713, "class", "lt-tr th");
        b.OpenElement(714, "div");
        b.AddContent(715, L.T("kadro.col_no"));
        b.CloseElement();
        b.OpenElement(716, "div");
        b.AddContent(717, L.T("kadro.col_ad"));
        b.CloseElement();
        b.OpenElement(718, "div");
        b.AddContent(719, L.T("kadro.col_poz"));
        b.CloseElement();
        b.OpenElement(720, "div");
        b.AddAttribute(721, "class", "c");
        b.AddContent(722, L.T("kadro.col_ilk"));
        b.CloseElement();
        b.AddMarkupContent(723, "<div></div>");
        b.CloseElement();
        foreach (var r in taslakOyuncular)
        {
            b.OpenElement(724, "div");
            b.AddAttribute(725, "class", "lt-tr");
            // Rows are keyed by the row object itself because every new row has Id 0. Removing one
            // row then leaves the DOM of the other rows in place.
            b.SetKey(r);
            b.OpenElement(726, "input");
            b.AddAttribute(727, "class", "no");
            b.AddAttribute(728, "value", r.No);
            // The field re-renders with the filtered value, so typed letters are dropped; "1a23"
            // becomes "12".
            b.AddAttribute(729, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => r.No = SadeceRakam(e)));
            b.AddAttribute(730, "placeholder", "#");
            b.AddAttribute(731, "inputmode", "numeric");
            b.CloseElement();
            b.OpenElement(732, "input");
            b.AddAttribute(733, "value", r.Ad);
            b.AddAttribute(734, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => r.Ad = e.Value?.ToString() ?? string.Empty));
            b.AddAttribute(735, "placeholder", L.T("kadro.oyuncu_adi"));
            b.CloseElement();
            b.OpenElement(736, "select");
            b.AddAttribute(737, "value", r.Mevki);
            b.AddAttribute(738, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => r.Mevki = e.Value?.ToString() ?? string.Empty));
            b.OpenElement(739, "option");
            b.AddAttribute(740, "value", "");
            b.AddMarkupContent(741, "—");
            b.CloseElement();
            // Options are the sport's codes plus the row's current code when it is not one of
            // them, so an unknown stored position stays selected instead of silently changing.
            foreach (var kod in MevkiSecenekleri(form.Sport, r.Mevki))
            {
                b.OpenElement(742, "option");
                b.AddAttribute(743, "value", kod);
                b.AddContent(744, MevkiAd(kod));
                b.CloseElement();
            }
            b.CloseElement();
            b.OpenElement(745, "div");
            b.AddAttribute(746, "class", "c");
            b.OpenElement(747, "button");
            b.AddAttribute(748, "class", "lt-chk " + (r.Ilk ? "on" : ""));
            // Flips the starter mark on the draft row only; the player is updated on save.
            b.AddAttribute(749, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => r.Ilk = !r.Ilk));
            b.AddAttribute(750, "aria-pressed", r.Ilk ? "true" : "false");
            b.AddContent(751, r.Ilk ? "✓" : "");
            b.CloseElement();
            b.CloseElement();
            b.OpenElement(752, "button");
            b.AddAttribute(753, "class", "lt-x");
            // Removing a row with a non-zero Id makes ModalKaydet delete that player, because its
            // id is then missing from the kept ids.
            b.AddAttribute(754, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => taslakOyuncular.Remove(r)));
            b.AddAttribute(755, "aria-label", L.T("ortak.sil"));
            b.AddMarkupContent(756, "×");
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();
        b.OpenElement(757, "button");
        b.AddAttribute(758, "class", "lt-btn");
        b.AddAttribute(759, "style", "align-self:flex-start");
        b.AddAttribute(760, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TaslakOyuncuEkle));
        b.AddContent(761, L.T("kadro.oyuncu_ekle2"));
        b.CloseElement();
        b.CloseElement();

        if (modalHata != null)
        {
            b.OpenElement(762, "div");
            b.AddAttribute(763, "class", "lt-err");
            b.AddContent(764, modalHata);
            b.CloseElement();
        }
        b.CloseElement();

        b.OpenElement(765, "div");
        b.AddAttribute(766, "class", "lt-modal-foot");
        // The delete button appears only for saved teams, since a new draft has nothing to delete.
        if (form.Id != 0)
        {
            b.OpenElement(767, "button");
            b.AddAttribute(768, "class", "lt-btn-danger " + (silOnay ? "armed" : ""));
            b.AddAttribute(769, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SilTikla));
            b.AddAttribute(770, "title", L.T("takim.sil_ipucu"));
            b.AddContent(771, silOnay ? L.T("takim.evet_sil") : L.T("takim.takimi_sil"));
            b.CloseElement();
        }
        b.AddMarkupContent(772, "<span class=\"sp\"></span>");
        b.OpenElement(773, "button");
        b.AddAttribute(774, "class", "lt-btn-ghost");
        b.AddAttribute(775, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ModalKapat));
        b.AddContent(776, L.T("ortak.vazgec"));
        b.CloseElement();
        b.OpenElement(777, "button");
        b.AddAttribute(778, "class", "lt-btn-primary");
        b.AddAttribute(779, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ModalKaydet));
        // Save is disabled while a save runs or while the name is blank. ModalKaydet repeats both
        // checks.
        b.AddAttribute(780, "disabled", kaydediliyor || string.IsNullOrWhiteSpace(form.Name));
        b.AddContent(781, L.T("ortak.kaydet"));
        b.CloseElement();
        b.CloseElement();

        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>
    /// Subscribes to culture changes, loads the data, then applies an optional deep link from the
    /// query string.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Dispose removes the same handler, so the subscription lasts exactly as long as the page.
        L.CultureChanged += DilDegisti;
        await Load();

        // /takimlar?sekme=kadro&takim=5 — başka sayfadan bir takımın kadrosuna
        // direkt geliniyor; takım verilmezse kadro sekmesi ilk takımla açılır.
        var q = System.Web.HttpUtility.ParseQueryString(new Uri(Nav.Uri).Query);
        var sekme = q.Get("sekme")?.ToLowerInvariant();
        // A missing or non-numeric takim value leaves tid at 0, so the id lookup falls through to
        // the sekme rule.
        int.TryParse(q.Get("takim"), out var tid);

        // With sekme=kadro and no matching id, the first team of the name-ordered list is used.
        // With any other sekme and no match, nothing is selected. For example, ?takim=5 alone
        // selects team 5 and keeps the default tab.
        var hedef = teams.FirstOrDefault(x => x.Id == tid)
            ?? (sekme == "kadro" ? teams.FirstOrDefault() : null);

        if (hedef is not null)
        {
            await Select(hedef);
            // Set after Select, because Select leaves the tab unchanged; this opens the squad tab.
            if (sekme == "kadro") tab = "kadro";
        }
    }

    /// <summary>
    /// InvokeAsync runs the re-render on the component's dispatcher, whichever thread raises
    /// CultureChanged.
    /// </summary>
    private void DilDegisti() => InvokeAsync(StateHasChanged);

    /// <summary>
    /// Runs when the page goes away. Besides unhooking the event, it deletes every uploaded logo
    /// still tracked, since none of them reached the database.
    /// </summary>
    public void Dispose()
    {
        L.CultureChanged -= DilDegisti;
        foreach (var eski in yeniLogolar) Media.Delete(eski);
        yeniLogolar.Clear();
    }

    /// <summary>
    /// Reloads all teams ordered by name and the per-team player counts. Both queries share one
    /// context, which is disposed on return.
    /// </summary>
    private async Task Load()
    {
        await using var db = await DbFactory.CreateDbContextAsync();
        teams = await db.Teams.OrderBy(t => t.Name).ToListAsync();
        // The grouping runs in the database and returns one entry per team that has players; teams
        // without players get no key.
        playerCounts = await db.Players.GroupBy(p => p.TeamId)
            .Select(g => new { g.Key, C = g.Count() })
            .ToDictionaryAsync(x => x.Key, x => x.C);
    }

    /// <summary>
    /// Switches back to view mode, clears the squad message, records the selection and loads its
    /// players. The tab is left as it was.
    /// </summary>
    private async Task Select(Team t)
    {
        mode = "view";
        msg = null;
        selectedId = t.Id;
        secili = t;
        await LoadPlayers();
    }

    // -- takım ekleme modalı ---------------------------------------------------
    private int PlayerCount(int teamId) => playerCounts.TryGetValue(teamId, out var c) ? c : 0;

    /// <summary>
    /// Builds the key "spor." plus the enum name, for example "spor.Voleybol", and passes the bare
    /// name as the second argument to L.TOr.
    /// </summary>
    private string SporAd(Sport s) => L.TOr("spor." + s, s.ToString());

    /// <summary>
    /// Without a logo, the avatar uses the first team colour as background and the second as text
    /// colour. With a logo, it uses a fixed dark background behind the image.
    /// </summary>
    private static string AvatarStil(Team t) => string.IsNullOrEmpty(t.LogoPath)
        ? $"background:{t.Color1};color:{t.Color2}" : "background:#1b2130";

    /// <summary>
    /// Uses the first character of the name when the short name is blank, and "?" when the name is
    /// empty too. For example, name "Atlas" with no short name shows "A".
    /// </summary>
    private static string ShortOrDash(Team t) =>
        string.IsNullOrWhiteSpace(t.ShortName) ? (t.Name.Length > 0 ? t.Name[..1] : "?") : t.ShortName;

    /// <summary>Branşa göre ilk kadrodaki oyuncu sayısı.</summary>
    private static int IlkKadroSiniri(Sport s) => s switch
    {
        Sport.Basketbol => 5,
        Sport.Voleybol => 6,
        _ => 11,
    };

    /// <summary>
    /// A blank code shows a dash. Otherwise the key "poz." plus the code, for example "poz.PG",
    /// goes to L.TOr together with the raw code.
    /// </summary>
    private string MevkiAd(string? kod) => string.IsNullOrWhiteSpace(kod) ? "—" : L.TOr("poz." + kod, kod);

    /// <summary>
    /// Futbol with current value "PG" yields K, D, O, F, PG, while Futbol with "D" yields just the
    /// four football codes.
    /// </summary>
    private static IEnumerable<string> MevkiSecenekleri(Sport s, string mevcut)
    {
        // A sport without an entry gets an empty list, which leaves only the current value, if
        // there is one.
        var liste = Mevkiler.TryGetValue(s, out var m) ? m : [];
        // Listede olmayan mevcut mevki de seçenek olarak korunur (veri kaybolmasın).
        return string.IsNullOrWhiteSpace(mevcut) || liste.Contains(mevcut) ? liste : liste.Append(mevcut);
    }

    /// <summary>
    /// State of the TheSportsDB import flow: the country and sport used to search leagues, the
    /// league name to fetch teams for, the fetched rows, and the busy flag plus the info and error
    /// texts shown in the pane.
    /// </summary>
    private string? importInfo;
    private string importCountry = "Turkey";
    private Sport importSport = Sport.Futbol;
    /// <summary>
    /// Leagues found by LoadLeagues. Only their names are used, as extra datalist suggestions.
    /// </summary>
    private List<SportsDbLeague> leagues = [];
    private string selectedLeague = "";
    /// <summary>
    /// Candidate teams from the last LoadTeams call, each with its selection and duplicate flag.
    /// </summary>
    private List<ImportRow> foundTeams = [];
    private bool importBusy;
    private string? importError;

    /// <summary>
    /// Built-in league name suggestions per sport, available before any country search.
    /// </summary>
    private static readonly Dictionary<Sport, string[]> CuratedLeagues = new()
    {
        [Sport.Futbol] = [
            "Turkish Super Lig", "English Premier League", "Spanish La Liga",
            "Italian Serie A", "German Bundesliga", "French Ligue 1"],
        [Sport.Basketbol] = ["NBA", "Turkish Basketbol Super Ligi", "Spanish Liga ACB"],
        [Sport.Voleybol] = ["Turkish Volleyball League"],
    };

    /// <summary>
    /// Curated names come first, then found leagues, with duplicates removed ignoring case.
    /// Distinct keeps the first occurrence, so a found league that differs from a curated name only
    /// in case is listed once, in the curated spelling.
    /// </summary>
    private IEnumerable<string> LeagueSuggestions()
    {
        var onerilen = CuratedLeagues.TryGetValue(importSport, out var o) ? o : [];
        return onerilen.Concat(leagues.Select(l => l.Name)).Distinct(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A fetched team with its check state. AlreadyExists is fixed when LoadTeams builds the list
    /// and is not recomputed if the local teams change later.
    /// </summary>
    private sealed class ImportRow
    {
        public SportsDbTeam Team { get; init; } = null!;
        public bool Selected { get; set; }
        public bool AlreadyExists { get; set; }
    }

    /// <summary>
    /// Enters import mode and clears messages from earlier runs. Found teams and leagues from a
    /// previous visit are kept.
    /// </summary>
    private void OpenImport()
    {
        mode = "import";
        importError = null;
        importInfo = null;
        csvMsg = null;
    }

    /// <summary>
    /// Only leaves import mode; fetched rows remain for the next OpenImport.
    /// </summary>
    private void CloseImport()
    {
        mode = "view";
    }

    /// <summary>
    /// Starts a blank draft whose sport follows the active pill. For example, with the Voleybol
    /// pill on, the draft is a volleyball team with one empty row at position "P".
    /// </summary>
    private void OpenNew()
    {
        // An empty filter does not parse, so the draft falls back to Futbol.
        var branşKod = Enum.TryParse<Sport>(sportFilter, out var fs) ? fs : Sport.Futbol;
        taslak = new Team { Sport = branşKod };
        taslakOyuncular =
        [
            new OyuncuSatiri { Mevki = Mevkiler[branşKod][0] },
        ];
        // A new draft starts with automatic short names, derived from the name as it is typed.
        kodElle = false;
        silOnay = false;
        modalHata = null;
        kaydediliyor = false;
        modalAcik = true;
    }

    /// <summary>
    /// Reloads the squad, then builds a detached copy of the selected team and one draft row per
    /// player. Cancelling therefore leaves the stored data and the cached list untouched.
    /// </summary>
    private async Task OpenEdit()
    {
        if (secili is null) return;
        // Makes the rows reflect the database now, not a list loaded earlier.
        await LoadPlayers();
        taslak = new Team
        {
            Id = secili.Id,
            Name = secili.Name,
            ShortName = secili.ShortName,
            Color1 = secili.Color1,
            Color2 = secili.Color2,
            LogoPath = secili.LogoPath,
            Sport = secili.Sport,
            CreatedAt = secili.CreatedAt,
        };
        // Rows keep each player's Id so that ModalKaydet can match them back; a number of 0
        // becomes an empty field.
        taslakOyuncular = players
            .OrderBy(p => p.Order).ThenBy(p => p.Id)
            .Select(p => new OyuncuSatiri
            {
                Id = p.Id,
                No = p.Number > 0 ? p.Number.ToString() : "",
                Ad = p.Name,
                Mevki = p.Position,
                Ilk = p.IsStarter,
            })
            .ToList();
        kodElle = true;            // düzenlemede elle yazılmış kısa ad korunsun
        silOnay = false;
        modalHata = null;
        kaydediliyor = false;
        modalAcik = true;
    }

    /// <summary>
    /// Runs on every keystroke in the name field.
    /// </summary>
    private void AdDegisti(ChangeEventArgs e)
    {
        if (taslak is null) return;
        taslak.Name = e.Value?.ToString() ?? "";
        if (!kodElle) taslak.ShortName = KodTuret(taslak.Name);
    }

    /// <summary>
    /// Upper-cases the typed code with Turkish rules. Typing "bjk" stores "BJK" and marks the code
    /// as manual, while clearing the field switches back to automatic.
    /// </summary>
    private void KodDegisti(ChangeEventArgs e)
    {
        if (taslak is null) return;
        taslak.ShortName = (e.Value?.ToString() ?? "").ToUpper(TrKultur);
        kodElle = taslak.ShortName.Length > 0;
        if (!kodElle) taslak.ShortName = KodTuret(taslak.Name);  // silinince tekrar otomatiğe dön
    }

    /// <summary>
    /// Takes the first three letters or digits of the name and upper-cases them with Turkish rules.
    /// For example, "Atlas Spor" gives "ATL", and a name without letters or digits gives an empty
    /// string.
    /// </summary>
    private static string KodTuret(string ad)
    {
        var temiz = new string(ad.Where(char.IsLetterOrDigit).Take(3).ToArray());
        return temiz.ToUpper(TrKultur);
    }

    /// <summary>
    /// Changes the draft's sport and moves rows whose position belongs to some sport, but not to
    /// the new one, to the new sport's first code.
    /// </summary>
    private void BransSec(Sport s)
    {
        if (taslak is null) return;
        taslak.Sport = s;
        // Önceki branşa özgü mevki, geçerli olmadığı yeni branşta varsayılana döner;
        // genel mevkiler (—/boş) olduğu gibi kalır.
        var önceki = Mevkiler.Values.SelectMany(x => x).ToHashSet();
        // For example, switching from football to volleyball turns "D" into "P". An empty
        // position, or a custom one found in no list, stays as it is.
        foreach (var r in taslakOyuncular)
            if (önceki.Contains(r.Mevki) && !Mevkiler[s].Contains(r.Mevki))
                r.Mevki = Mevkiler[s][0];
    }

    /// <summary>
    /// hangi 1 sets the first colour and any other value sets the second. A value that is not
    /// exactly '#' followed by six hex digits is ignored, and the previous colour stays.
    /// </summary>
    private void RenkSec(int hangi, ChangeEventArgs e)
    {
        if (taslak is null) return;
        var v = e.Value?.ToString();          // <input type=color> her zaman #rrggbb verir
        if (string.IsNullOrWhiteSpace(v) || !Regex.IsMatch(v, "^#[0-9a-fA-F]{6}$")) return;
        if (hangi == 1) taslak.Color1 = v; else taslak.Color2 = v;
    }

    /// <summary>
    /// Keeps only digits, and at most two of them; "123" becomes "12".
    /// </summary>
    private static string SadeceRakam(ChangeEventArgs e) =>
        new((e.Value?.ToString() ?? "").Where(char.IsDigit).Take(2).ToArray());

    /// <summary>
    /// A new row takes the first position code of the draft's current sport.
    /// </summary>
    private void TaslakOyuncuEkle()
    {
        if (taslak is null) return;
        taslakOyuncular.Add(new OyuncuSatiri { Mevki = Mevkiler[taslak.Sport][0] });
    }

    /// <summary>
    /// Checks size and content type, stores the file through Media and makes it the draft logo. On
    /// failure the message appears in the modal and the draft keeps its previous logo.
    /// </summary>
    private async Task ModalLogoSecildi(InputFileChangeEventArgs e)
    {
        if (taslak is null) return;
        modalHata = null;
        try
        {
            var dosya = e.File;
            // Files above 5 MiB are rejected before any reading. The same limit is passed to
            // OpenReadStream, whose default maximum is smaller.
            if (dosya.Size > 5 * 1024 * 1024) { modalHata = L.T("ortak.dosya_buyuk_5"); return; }
            if (!dosya.ContentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase))
            { modalHata = L.T("takim.logo_gorsel_degil"); return; }
            await using var akis = dosya.OpenReadStream(5 * 1024 * 1024);
            var yol = await Media.SaveAsync(akis, dosya.Name);
            // Bu oturumda denenip sonradan yerine geçen logo, eserde kalmasın diye
            // şimdi silinebilir — biriktirme, diskin boşa şişmesini önler.
            if (taslak.LogoPath is not null && yeniLogolar.Remove(taslak.LogoPath))
                Media.Delete(taslak.LogoPath);
            // Tracked so that a cancel, disposal or later save removes the file if it does not end
            // up as the team's logo.
            yeniLogolar.Add(yol);
            taslak.LogoPath = yol;
        }
        catch (Exception ex) { modalHata = L.T("takim.yukleme_hata", ex.Message); }
    }

    /// <summary>
    /// Returns early when there is no draft or the draft has no logo.
    /// </summary>
    private void ModalLogoKaldir()
    {
        if (taslak?.LogoPath is null) return;
        // Bu oturumda az önce yüklenmiş bir logoydu → silmek için şu an tam sıra.
        // Daha önce kaydedilmiş (düzenlenen) takımın logosuysa dosyaya dokunma;
        // sadece form alanı temizlenir, asıl silme kaydetme anında yapılır.
        if (yeniLogolar.Remove(taslak.LogoPath)) Media.Delete(taslak.LogoPath);
        taslak.LogoPath = null;
    }

    /// <summary>
    /// Closes the modal and drops the draft. The draft rows stay in memory until the next Open call
    /// rebuilds them.
    /// </summary>
    private void ModalKapat()
    {
        // Vazgeçildi → modalda yüklenip hiç kaydedilmemiş logolar silinir.
        foreach (var yol in yeniLogolar) Media.Delete(yol);
        yeniLogolar.Clear();
        modalAcik = false;
        taslak = null;
        silOnay = false;
        modalHata = null;
    }

    /// <summary>
    /// Saves the draft in two steps on one context: first the team row, so a new team gets its id,
    /// then the squad changes. Afterwards it cleans up logo files, reloads and reselects the saved
    /// team. Failures are reported in the modal's error line.
    /// </summary>
    private async Task ModalKaydet()
    {
        // Same guards as the disabled save button, checked again here because the handler can be
        // reached while a previous save is still running.
        if (taslak is null || string.IsNullOrWhiteSpace(taslak.Name) || kaydediliyor) return;
        kaydediliyor = true;
        modalHata = null;
        try
        {
            taslak.Name = taslak.Name.Trim();
            // A blank short name is derived from the trimmed name; a typed one is trimmed and
            // upper-cased with Turkish rules.
            taslak.ShortName = string.IsNullOrWhiteSpace(taslak.ShortName) ? KodTuret(taslak.Name) : taslak.ShortName.Trim().ToUpper(TrKultur);

            await using var db = await DbFactory.CreateDbContextAsync();
            string? eskiLogo = null;
            Team hedef;
            // Id 0 inserts a new team stamped with the current UTC time. Any other id loads the
            // stored row, so only the copied fields change.
            if (taslak.Id == 0)
            {
                hedef = new Team { CreatedAt = DateTimeOffset.UtcNow };
                db.Teams.Add(hedef);
            }
            else
            {
                // If the row no longer exists, FindAsync yields null, and the placeholder team
                // with Id 0 makes the branch below stop the save.
                hedef = await db.Teams.FindAsync(taslak.Id) ?? new Team { CreatedAt = DateTimeOffset.UtcNow };
                if (hedef.Id == 0)
                {
                    modalHata = L.T("takim.bulunamadi"); return;   // silinmiş tabdan kaydetme denenmiş olabilir
                }
                // Remembered so that, after a successful save, the previous logo file can be
                // deleted if the draft now points to another file or to none.
                eskiLogo = hedef.LogoPath;
            }

            hedef.Name = taslak.Name;
            hedef.ShortName = taslak.ShortName;
            hedef.Sport = taslak.Sport;
            hedef.Color1 = taslak.Color1;
            hedef.Color2 = taslak.Color2;
            hedef.LogoPath = taslak.LogoPath;
            await db.SaveChangesAsync();   // yeni takıma Id üretilsin (oyuncular ona bağlanacak)
            taslak.Id = hedef.Id;   // kadro kaydı düşerse yeniden kaydetme aynı takımı günceller

            // Kadro: adı boş satırlar atlanır, listeden çıkarılan oyuncular silinir,
            // kalanlar sırayla güncellenir ya da eklenir.
            var mevcut = await db.Players.Where(p => p.TeamId == hedef.Id).ToListAsync();
            // Rows with a blank name are dropped entirely, so an existing player whose name was
            // blanked out is deleted instead of saved empty.
            var satirlar = taslakOyuncular.Where(r => !string.IsNullOrWhiteSpace(r.Ad)).ToList();
            // Ids the draft still holds. Every stored player of the team missing from this set is
            // removed; for example, stored ids 3, 4 and 7 with rows for 3 and 7 remove player 4.
            var kalanIdler = satirlar.Where(r => r.Id != 0).Select(r => r.Id).ToHashSet();
            db.Players.RemoveRange(mevcut.Where(p => !kalanIdler.Contains(p.Id)));

            // The loop index becomes Order, so the saved order follows the named rows in the
            // modal. With rows A, blank, B, player B gets Order 1.
            for (var idx = 0; idx < satirlar.Count; idx++)
            {
                var r = satirlar[idx];
                // The lookup searches only this team's stored players, so a row id that does not
                // belong to the team produces an insert instead.
                var oyuncu = r.Id != 0 ? mevcut.FirstOrDefault(x => x.Id == r.Id) : null;
                if (oyuncu is null)
                {
                    oyuncu = new Player { TeamId = hedef.Id };
                    db.Players.Add(oyuncu);
                }
                oyuncu.Name = r.Ad.Trim();
                // An empty or non-numeric number is saved as 0, which the table shows as a dash.
                oyuncu.Number = int.TryParse(r.No, out var n) ? n : 0;
                oyuncu.Position = r.Mevki;
                oyuncu.IsStarter = r.Ilk;
                oyuncu.Order = idx;
            }

            // The team row was already committed by the first SaveChangesAsync. If this second
            // save throws, the team's name, colours and logo stay saved, and the error is shown in
            // the modal while it stays open; the draft holds the team's id, so saving again updates it.
            await db.SaveChangesAsync();

            // Eski logo artık yoksa (kaldırıldı / değiştirildi) sil; yüklenen ama vazgeçilen yeni dosyaları sil.
            if (!string.IsNullOrEmpty(eskiLogo) && eskiLogo != hedef.LogoPath) Media.Delete(eskiLogo);
            // All other files uploaded during this modal session are deleted. The list is then
            // cleared, so ModalKapat or Dispose will not later delete the logo the team now owns.
            foreach (var y in yeniLogolar.Where(y => y != hedef.LogoPath)) Media.Delete(y);
            yeniLogolar.Clear();

            // The id is taken before the draft is cleared, because the reload below replaces the
            // team objects and the saved team must be found again by id.
            var id = hedef.Id;
            modalAcik = false;
            taslak = null;

            // Reloading refreshes the list and counts. Select then reloads the squad and returns
            // the page to view mode on the saved team.
            await Load();
            var kayıtlı = teams.FirstOrDefault(t => t.Id == id);
            if (kayıtlı is not null) await Select(kayıtlı);
        }
        catch (Exception ex)
        {
            // When the failure happens before the modal closes, the draft stays in place so the
            // user can try again.
            modalHata = L.T("takim.kaydetme_hata", ex.Message);
        }
        finally
        {
            // Reset on every exit path, including the early return for a missing team.
            kaydediliyor = false;
        }
    }

    /// <summary>
    /// Parses the chosen sport and discards everything found for the previous one. An unparsable
    /// value keeps the old sport but still clears the results.
    /// </summary>
    private void OnImportSportPicked(ChangeEventArgs e)
    {
        if (Enum.TryParse<Sport>(e.Value?.ToString(), out var s)) importSport = s;
        leagues.Clear();
        selectedLeague = "";
        foundTeams.Clear();
        importInfo = null;
        importError = null;
    }

    /// <summary>
    /// Searches leagues for the typed country and the chosen sport. On success the names feed the
    /// league datalist and a count or not-found message is shown; on failure the client's error
    /// text is shown.
    /// </summary>
    private async Task LoadLeagues()
    {
        importBusy = true;
        importError = null;
        importInfo = null;
        leagues.Clear();
        try
        {
            // sonuc carries Ok, Error and Data. The early return on failure still runs the finally
            // block.
            var sonuc = await SportsDb.SearchLeaguesAsync(importCountry, importSport);
            if (!sonuc.Ok) { importError = sonuc.Error; return; }
            leagues = sonuc.Data;
            importInfo = leagues.Count == 0
                ? L.T("takim.lig_bulunamadi", importCountry, SporAd(importSport))
                : L.T("takim.lig_eklendi", leagues.Count);
        }
        finally { importBusy = false; }
    }

    /// <summary>
    /// Fetches the teams of the typed league, sorts them by name and flags those whose trimmed,
    /// lower-cased name matches a local team.
    /// </summary>
    private async Task LoadTeams()
    {
        if (string.IsNullOrWhiteSpace(selectedLeague)) return;
        importBusy = true;
        importError = null;
        importInfo = null;
        foundTeams.Clear();
        try
        {
            var sonuc = await SportsDb.GetTeamsByLeagueAsync(selectedLeague);
            if (!sonuc.Ok) { importError = sonuc.Error; return; }
            var ligdeki = sonuc.Data.Count;

            // Comparison set built from the cached teams; a local " Atlas " and a fetched "atlas"
            // count as the same team.
            var existingSet = teams.Select(t => Norm(t.Name)).ToHashSet();

            foundTeams = sonuc.Data
                .OrderBy(t => t.Name)
                .Select(t => new ImportRow
                {
                    Team = t,
                    AlreadyExists = existingSet.Contains(Norm(t.Name)),
                    Selected = !existingSet.Contains(Norm(t.Name)),
                })
                .ToList();

            // An empty result shows the not-found text, and ten or more teams show a separate
            // note. One to nine teams show no message.
            if (foundTeams.Count == 0)
                importInfo = L.T("takim.takim_bulunamadi", selectedLeague);
            else if (ligdeki >= 10)
                importInfo = L.T("takim.ucretsiz_sinir");
        }
        finally { importBusy = false; }
    }

    /// <summary>
    /// Checks every row that can be added; rows for existing teams stay unchecked.
    /// </summary>
    private void SelectAllImport() { foreach (var r in foundTeams) if (!r.AlreadyExists) r.Selected = true; }
    /// <summary>
    /// Unchecks every row, existing or not.
    /// </summary>
    private void SelectNoneImport() { foreach (var r in foundTeams) r.Selected = false; }

    /// <summary>
    /// Seçili takımları ekler. Her takımın SportsDb'deki logosu da sunucuda indirilip
    /// medya deposuna kaydedilir ve takımın LogoPath'ine yazılır — ekranda yerel dosya
    /// olarak görünür (harici URL'ye bağlı hotlink değil). Logosu bulunamayan takım
    /// yine de eklenir.
    /// </summary>
    private async Task ImportSelected()
    {
        // Only checked rows for teams that do not already exist are added.
        var toAdd = foundTeams.Where(r => r.Selected && !r.AlreadyExists).ToList();
        if (toAdd.Count == 0) return;
        importBusy = true;
        importError = null;
        importInfo = null;
        // Paths of badge files written during this run, so they can be deleted if the save fails.
        var yazilanArmalar = new List<string>();
        try
        {
            await using var db = await DbFactory.CreateDbContextAsync();
            var added = 0;
            var logos = 0;
            foreach (var r in toAdd)
            {
                // SportsDB rengi yoksa ya da geçersizse nötr dolguya düş.
                var color1 = NormalizeHex(r.Team.Color1);

                // The first colour is a valid SportsDB colour or a dark fallback, and the second
                // is always white. The short name comes from SportsDB or is derived from the name,
                // and the sport is the one picked in the import pane.
                var team = new Team
                {
                    Name = r.Team.Name,
                    ShortName = !string.IsNullOrWhiteSpace(r.Team.ShortName) ? r.Team.ShortName : DeriveShort(r.Team.Name),
                    Sport = importSport,
                    Color1 = color1 ?? "#1f2937",
                    Color2 = "#ffffff",
                };

                if (!string.IsNullOrEmpty(r.Team.BadgeUrl))
                {
                    // A null or empty download leaves the team without a logo instead of failing
                    // the import.
                    var bytes = await SportsDb.DownloadImageAsync(r.Team.BadgeUrl);
                    if (bytes is { Length: > 0 })
                    {
                        using var ms = new MemoryStream(bytes);
                        var ext = Path.GetExtension(new Uri(r.Team.BadgeUrl).AbsolutePath);   // .png/.jpg — orijinalinden
                        // The file is stored under the name "badge" plus the URL path's extension,
                        // or ".png" when the path has none; for example, a URL ending in /abc.jpg
                        // is saved as badge.jpg.
                        team.LogoPath = await Media.SaveAsync(ms, "badge" + (string.IsNullOrEmpty(ext) ? ".png" : ext));
                        yazilanArmalar.Add(team.LogoPath);
                        logos++;
                    }
                }
                db.Teams.Add(team);
                added++;
            }
            // All teams are inserted together by this single SaveChangesAsync, after every badge
            // has been written.
            await db.SaveChangesAsync();
            importInfo = L.T("takim.eklendi_arma", added, logos);
            // After success, clears the results and the league choice, then reloads so the new
            // teams appear in the list.
            foundTeams.Clear();
            leagues.Clear();
            selectedLeague = "";
            await Load();
        }
        catch (Exception ex)
        {
            // Nothing was saved, so the badge files written for this batch go too.
            foreach (var y in yazilanArmalar) Media.Delete(y);
            importError = L.T("takim.ekleme_hata", ex.Message);
        }
        finally { importBusy = false; }
    }

    /// <summary>
    /// Trims and lower-cases with invariant rules for duplicate checks; " Atlas " becomes "atlas".
    /// </summary>
    private static string Norm(string s) => s.Trim().ToLowerInvariant();

    /// <summary>
    /// Takes the first three letters or digits and upper-cases them with invariant rules. Shorter
    /// names keep what they have, and names with none give "?". For example, "FC" gives "FC" and
    /// "izmir" gives "IZM".
    /// </summary>
    private static string DeriveShort(string name)
    {
        var letters = new string(name.Where(char.IsLetterOrDigit).ToArray());
        var s = letters.Length >= 3 ? letters[..3] : letters;
        return (string.IsNullOrEmpty(s) ? "?" : s).ToUpperInvariant();
    }

    /// <summary>
    /// Used for the avatar text of found teams that have no badge.
    /// </summary>
    private static string ShortFromName(SportsDbTeam t) =>
        string.IsNullOrWhiteSpace(t.ShortName) ? DeriveShort(t.Name) : t.ShortName;

    /// <summary>
    /// Two-click delete: the first click arms silOnay. The second click closes the modal, which
    /// also deletes unsaved uploaded logos, and then removes the team by id.
    /// </summary>
    private async Task SilTikla()
    {
        if (!silOnay) { silOnay = true; return; }   // ilk tık: onay iste
        if (taslak is null || taslak.Id == 0) return;
        var id = taslak.Id;
        // The id is copied first because ModalKapat sets the draft to null.
        ModalKapat();
        await DeleteTeam(id);
    }

    /// <summary>
    /// Detaches the team from matches, removes its players, the team row and its logo file, saves
    /// once, then clears the selection and reloads.
    /// </summary>
    private async Task DeleteTeam(int id)
    {
        await using var db = await DbFactory.CreateDbContextAsync();

        // Maç kayıtlarındaki bu takım da temizlenir, aksi halde havada kalan referans olur.
        var mclar = await db.Matches.Where(m => m.HomeTeamId == id || m.AwayTeamId == id).ToListAsync();
        // Match references to the team are set to null instead of deleting the matches, so the
        // matches remain with one side empty.
        foreach (var m in mclar)
        {
            if (m.HomeTeamId == id) m.HomeTeamId = null;
            if (m.AwayTeamId == id) m.AwayTeamId = null;
        }
        // The team's players are removed explicitly, as part of the same save.
        db.Players.RemoveRange(await db.Players.Where(p => p.TeamId == id).ToListAsync());
        var takim = await db.Teams.FindAsync(id);
        if (takim is not null)
        {
            // The team's stored logo file is deleted from media storage along with the row.
            if (!string.IsNullOrEmpty(takim.LogoPath)) Media.Delete(takim.LogoPath);
            db.Teams.Remove(takim);
        }
        await db.SaveChangesAsync();

        // Clears the selection so the detail pane shows its empty state.
        secili = null;
        selectedId = 0;
        players = [];
        await Load();
    }

    /// <summary>
    /// With no selection it just empties the list. Otherwise it loads the team's players in display
    /// order and writes their count into playerCounts, so the list badge matches the detail pane.
    /// </summary>
    private async Task LoadPlayers()
    {
        if (selectedId == 0) { players = []; return; }
        await using var db = await DbFactory.CreateDbContextAsync();
        players = await db.Players.Where(p => p.TeamId == selectedId).OrderBy(p => p.Order).ThenBy(p => p.Id).ToListAsync();
        playerCounts[selectedId] = players.Count;
    }

    /// <summary>
    /// Fetches players for the selected team's name from TheSportsDB and adds those whose trimmed,
    /// lower-cased name is not already stored, appending them after the current squad.
    /// </summary>
    private async Task ImportPlayersFromSportsDb()
    {
        var t = teams.FirstOrDefault(x => x.Id == selectedId);
        if (t is null) return;

        importing = true;
        msg = null;
        var res = await SportsDb.GetPlayersByTeamNameAsync(t.Name);
        importing = false;
        if (!res.Ok) { msgOk = false; msg = res.Error ?? L.T("kadro.aktarma_basarisiz"); return; }

        await using var db = await DbFactory.CreateDbContextAsync();
        // Names are read from the database rather than from players, and only names stored before
        // this import are compared.
        var existingNames = (await db.Players.Where(p => p.TeamId == selectedId).Select(p => p.Name).ToListAsync())
            .Select(n => n.Trim().ToLowerInvariant()).ToHashSet();
        var added = 0;
        // New players continue the order after the loaded squad; with 14 players, the first added
        // player gets Order 14.
        var order = players.Count;
        foreach (var sp in res.Data)
        {
            if (existingNames.Contains(sp.Name.Trim().ToLowerInvariant())) continue;
            db.Players.Add(new Player { TeamId = selectedId, Name = sp.Name, Number = sp.Number, Position = sp.Position, Order = order++ });
            added++;
        }
        await db.SaveChangesAsync();
        await LoadPlayers();
        // msgOk is true only when at least one player was added, so a run with nothing new shows
        // its own text in the error style.
        msgOk = added > 0; msg = added > 0 ? L.T("kadro.oyuncu_eklendi", added) : L.T("kadro.yeni_yok");
    }

    // -- içeri aktarma: CSV --------------------------------------------------
    private async Task OnPlayerCsvSelected(InputFileChangeEventArgs e)
    {
        // Does nothing when no team is selected.
        if (selectedId == 0) return;
        msg = null;
        try
        {
            var dosya = e.File;
            // Files over 2 MiB are refused, and the same cap is given to OpenReadStream.
            if (dosya.Size > 2 * 1024 * 1024) { msgOk = false; msg = L.T("ortak.dosya_buyuk_2"); return; }
            await using var akis = dosya.OpenReadStream(2 * 1024 * 1024);
            // Reads the whole file as UTF-8, unless a byte order mark selects another encoding.
            using var okuyucu = new StreamReader(akis, Encoding.UTF8, detectEncodingFromByteOrderMarks: true);
            var icerik = await okuyucu.ReadToEndAsync();

            // Parsing is done by TabularImportService; the result's Rows, Skipped and Note values
            // drive the message.
            var sonuc = TabularImportService.ParsePlayers(icerik);
            if (sonuc.Rows.Count == 0) { msgOk = false; msg = L.T("kadro.satir_yok", sonuc.Note); return; }

            await using var db = await DbFactory.CreateDbContextAsync();
            // In replace mode, all stored players are removed first.
            if (csvReplace)
            {
                var eski = await db.Players.Where(p => p.TeamId == selectedId).ToListAsync();
                db.Players.RemoveRange(eski);
            }
            // Committing here, even when nothing was removed, means the name query and count below
            // read the table after the replacement.
            await db.SaveChangesAsync();

            var mevcut = (await db.Players.Where(p => p.TeamId == selectedId).Select(p => p.Name).ToListAsync())
                .Select(n => n.Trim().ToLowerInvariant()).ToHashSet();
            var eklenen = 0;
            var atlanan = 0;
            // Order continues from the team's stored player count. After a replace that count is
            // 0, so the file's rows start at Order 0.
            var sira = await db.Players.CountAsync(p => p.TeamId == selectedId);
            foreach (var sp in sonuc.Rows)
            {
                if (mevcut.Contains(sp.Name.Trim().ToLowerInvariant())) { atlanan++; continue; }
                db.Players.Add(new Player
                {
                    TeamId = selectedId,
                    Name = sp.Name,
                    Number = sp.Number,
                    Position = sp.Position,
                    IsStarter = sp.IsStarter,
                    Order = sira++,
                });
                // Adding each new name to the set also skips repeats within the same file; a file
                // listing one name twice adds it once and counts one skip.
                mevcut.Add(sp.Name.Trim().ToLowerInvariant());
                eklenen++;
            }
            await db.SaveChangesAsync();
            await LoadPlayers();
            msgOk = eklenen > 0;
            // The message combines the added count, the skips for existing names, the rows the
            // parser skipped and the parser's note.
            msg = L.T("kadro.oyuncu_eklendi", eklenen)
                + (atlanan > 0 ? L.T("takim.zaten_vardi", atlanan) : "")
                + (sonuc.Skipped > 0 ? L.T("takim.satir_atlandi", sonuc.Skipped) : "") + " · " + sonuc.Note;
        }
        catch (Exception ex) { msgOk = false; msg = "Dosya okunamadı: " + ex.Message; }
    }

    /// <summary>
    /// Team file import with the same size cap and decoding as the squad import. It skips names
    /// already stored or repeated in the file, then reloads the list.
    /// </summary>
    private async Task OnTeamCsvSelected(InputFileChangeEventArgs e)
    {
        csvMsg = null;
        try
        {
            var dosya = e.File;
            if (dosya.Size > 2 * 1024 * 1024) { csvOk = false; csvMsg = L.T("ortak.dosya_buyuk_2"); return; }
            await using var akis = dosya.OpenReadStream(2 * 1024 * 1024);
            using var okuyucu = new StreamReader(akis, Encoding.UTF8, detectEncodingFromByteOrderMarks: true);
            var icerik = await okuyucu.ReadToEndAsync();

            var sonuc = TabularImportService.ParseTeams(icerik);
            if (sonuc.Rows.Count == 0) { csvOk = false; csvMsg = L.T("takim.satir_yok", sonuc.Note); return; }

            await using var db = await DbFactory.CreateDbContextAsync();
            var mevcut = (await db.Teams.Select(t => t.Name).ToListAsync())
                .Select(n => n.Trim().ToLowerInvariant()).ToHashSet();
            var eklenen = 0;
            var atlanan = 0;
            foreach (var st in sonuc.Rows)
            {
                if (mevcut.Contains(st.Name.Trim().ToLowerInvariant())) { atlanan++; continue; }
                // The default short name is the first three letters only, with digits excluded,
                // upper-cased with invariant rules. The sport is importSport, the value picked in
                // the TheSportsDB section above.
                db.Teams.Add(new Team
                {
                    Name = st.Name,
                    ShortName = string.IsNullOrWhiteSpace(st.ShortName)
                        ? new string(st.Name.Where(char.IsLetter).Take(3).ToArray()).ToUpperInvariant()
                        : st.ShortName.ToUpperInvariant(),
                    Color1 = st.Color1,
                    Color2 = st.Color2,
                    Sport = importSport,
                });
                mevcut.Add(st.Name.Trim().ToLowerInvariant());
                eklenen++;
            }
            await db.SaveChangesAsync();
            // The reload brings the new teams into the cached list and counts.
            await Load();
            csvOk = eklenen > 0;
            csvMsg = L.T("takim.takim_eklendi", eklenen)
                + (atlanan > 0 ? L.T("takim.zaten_vardi", atlanan) : "")
                + (sonuc.Skipped > 0 ? L.T("takim.satir_atlandi", sonuc.Skipped) : "") + " · " + sonuc.Note;
        }
        catch (Exception ex) { csvOk = false; csvMsg = L.T("takim.dosya_okunamadi", ex.Message); }
    }

    /// <summary>SportsDB renk değerini #RRGGBB biçimine getirir; geçersizse null döner.</summary>
    private static string? NormalizeHex(string? c)
    {
        // Blank input gives null. Otherwise a missing '#' is added, so "C8102E" becomes "#C8102E",
        // while "#FFF" and "12345" both return null.
        if (string.IsNullOrWhiteSpace(c)) return null;
        c = c.Trim();
        if (!c.StartsWith('#')) c = "#" + c;
        return Regex.IsMatch(c, "^#[0-9a-fA-F]{6}$") ? c : null;
    }
}

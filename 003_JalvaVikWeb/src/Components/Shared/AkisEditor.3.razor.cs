using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using JalvaVik.Domain;
using JalvaVik.Infrastructure.Data;
using JalvaVik.Web.Services;
using System.Globalization;

namespace JalvaVik.Web.Components.Shared;

/// <summary>
/// Playout (oynatma) satır editörü.
/// </summary>
public partial class AkisEditor : ComponentBase
{
    private string NesneAdi(string kind)
    {
        // An unknown kind is shown as its raw kind string.
        var o = SceneObjectCatalog.Find(kind);
        return o == null ? kind : L.TOr(o.AdKey, o.Ad);
    }

    /// <summary>
    /// Multiplying by 100d forces double division, so 480 of 1920 gives "25%" and 100 of 1080 gives
    /// "9.259%" (at most three decimals). The invariant culture keeps '.' as the decimal separator,
    /// because a comma would make invalid CSS.
    /// </summary>
    private static string Pct(int value, int total) => ((value * 100d) / total).ToString("0.###", CultureInfo.InvariantCulture) + "%";

    /// <summary>
    /// Coordinates are on the 1920×1080 frame, so the box is given as percentages and scales with
    /// the preview. Windows without a frame get a dashed placeholder border in a fixed color.
    /// </summary>
    private static string WinBox(LayoutWindow w) => $"left:{Pct(w.X, 1920)};top:{Pct(w.Y, 1080)};width:{Pct(w.Width, 1920)};" +
        $"height:{Pct(w.Height, 1080)};border:0.22cqw {(w.ShowFrame ? "solid " + w.FrameColor : "dashed #3a4256")}";

    [Inject] private ILocalization L { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IDbContextFactory<JalvaVikDbContext> DbFactory { get; set; } = default!;

    private List<Rundown> akislar = new();
    private List<RundownItem> satirlar = new();
    private Dictionary<int, List<RundownElement>> elemanlar = new();
    private string yeniAkisAd = "";

    private List<Scene> scenes = new();
    private Dictionary<int, List<LayoutWindow>> sahnePencereleri = new();
    private List<Team> takimlar = new();

    private SceneConfig cfg = new();
    private string formKind = "";
    private ElemanForm form = new();

    /// <summary>Önizleme kutusu.</summary>
    public sealed record OnizKutu(string Konum, string Renk, string Fg, string Tag, string Satir1, string Satir2, bool Taslak);

    /// <summary>Eleman alanlarının JSON şekilleriyle birebir üst kümesi (kind'e göre kullanılanlar okunur/yazılır).</summary>
    public class ElemanForm
    {
        public string Title = "", Subtitle = "", Style = "breaking", Layout = "left";
        public string Name = "", Unvan = "", Variant = "blok";
        public string Text = "", Author = "", Question = "", Corner = "tr", Status = "";
        /// <summary>
        /// There are always four slots. Oku fills at most four, and Yaz drops the blank ones.
        /// </summary>
        public string[] Options = { "", "", "", "" };
        public int Minutes = 5, DurationSec = 6;
        public string DoneText = "BAŞLIYOR!";
        public string Type = "info", Player = "", Number = "", PlayerIn = "", NumberIn = "", PlayerOut = "", NumberOut = "", Minute = "";
        public int Side;
        public int TeamId;
        public bool ShowSeconds, ShowDate;

        public string Icon = "🔔", Label = "MOLA";
        public string SponsorIds = "";
        public int RotateSec = 8;

        /// <summary>
        /// If the kind is unknown or the JSON reads as null, the form keeps all its field defaults.
        /// </summary>
        public static ElemanForm Oku(string kind, string json)
        {
            var f = new ElemanForm();
            switch (kind)
            {
                case "Kusak": { var v = RundownData.Read<RundownData.Kusak>(json); if (v == null) break;
                        f.Title = v.Title; f.Subtitle = v.Subtitle; f.Style = v.Style; f.Layout = v.Layout; break; }
                case "Isimlik": { var v = RundownData.Read<RundownData.Isimlik>(json); if (v == null) break;
                        f.Name = v.Name; f.Unvan = v.Title; f.Variant = v.Variant; break; }
                case "Ticker": { var v = RundownData.Read<RundownData.Ticker>(json); if (v == null) break;
                        f.Text = v.Text; break; }
                case "Kulak": { var v = RundownData.Read<RundownData.Kulak>(json); if (v == null) break;
                        f.Text = v.Text; f.Style = v.Style; f.Corner = v.Corner; break; }
                case "Saat": { var v = RundownData.Read<RundownData.Saat>(json); if (v == null) break;
                        f.Corner = v.Corner; f.ShowSeconds = v.ShowSeconds; f.ShowDate = v.ShowDate; break; }
                case "Anket": { var v = RundownData.Read<RundownData.Anket>(json); if (v == null) break;
                        // A null Options array is treated as empty. Options past the fourth are
                        // dropped.
                        f.Question = v.Question; for (var i = 0; i < (v.Options?.Length ?? 0) && i < 4; i++) f.Options[i] = v.Options[i]; break; }
                case "Alinti": { var v = RundownData.Read<RundownData.Alinti>(json); if (v == null) break;
                        f.Author = v.Author; f.Text = v.Text; break; }
                case "Siradaki": { var v = RundownData.Read<RundownData.Siradaki>(json); if (v == null) break;
                        f.Text = v.Text; break; }
                case "Cagri": { var v = RundownData.Read<RundownData.Cagri>(json); if (v == null) break;
                        // A stored 0 reads as 8 seconds here, while a fresh form starts at 6.
                        f.Icon = v.Icon; f.Title = v.Title; f.Subtitle = v.Subtitle; f.Style = v.Style; f.DurationSec = v.DurationSec == 0 ? 8 : v.DurationSec; break; }
                case "Reklam": { var v = RundownData.Read<RundownData.Reklam>(json); if (v == null) break;
                        f.Layout = v.Layout; f.Label = v.Label; f.Title = v.Title; f.Subtitle = v.Subtitle; f.Minutes = v.Minutes; f.SponsorIds = v.SponsorIds; f.RotateSec = v.RotateSec; break; }
                case "GeriSayim": { var v = RundownData.Read<RundownData.GeriSayim>(json); if (v == null) break;
                        f.Minutes = v.Minutes; f.Title = v.Title; f.DoneText = v.DoneText; break; }
                case "Skor": { var v = RundownData.Read<RundownData.Skor>(json); if (v == null) break;
                        f.Status = v.Status; break; }
                case "Kadro": { var v = RundownData.Read<RundownData.Kadro>(json); if (v == null) break;
                        f.TeamId = v.TeamId; break; }
                case "Olay": { var v = RundownData.Read<RundownData.Olay>(json); if (v == null) break;
                        f.Type = v.Type; f.Side = v.Side; f.Player = v.Player; f.Number = v.Number; f.PlayerIn = v.PlayerIn; f.NumberIn = v.NumberIn;
                        // A stored 0 reads as 6 seconds.
                        f.PlayerOut = v.PlayerOut; f.NumberOut = v.NumberOut; f.Minute = v.Minute; f.Text = v.Text; f.Subtitle = v.Subtitle; f.DurationSec = v.DurationSec == 0 ? 6 : v.DurationSec; break; }
            }
            return f;
        }

        /// <summary>
        /// Each kind writes only its own fields. Shared fields such as Title, Style and Text are
        /// reused across kinds, so values left over from another kind are not written. Unknown
        /// kinds write "{}".
        /// </summary>
        public string Yaz(string kind) => kind switch
        {
            "Kusak" => RundownData.Write(new RundownData.Kusak(Title, Subtitle, Style, Layout)),
            "Isimlik" => RundownData.Write(new RundownData.Isimlik(Name, Unvan, Variant)),
            "Ticker" => RundownData.Write(new RundownData.Ticker(Text)),
            "Kulak" => RundownData.Write(new RundownData.Kulak(Text, Style, Corner)),
            "Saat" => RundownData.Write(new RundownData.Saat(Corner, ShowSeconds, ShowDate)),
            "Anket" => RundownData.Write(new RundownData.Anket(Question, Options.Where(o => !string.IsNullOrWhiteSpace(o)).ToArray())),
            "Alinti" => RundownData.Write(new RundownData.Alinti(Author, Text)),
            "Siradaki" => RundownData.Write(new RundownData.Siradaki(Text)),
            "Cagri" => RundownData.Write(new RundownData.Cagri(Icon, Title, Subtitle, Style, DurationSec)),
            "Reklam" => RundownData.Write(new RundownData.Reklam(Layout, Label, Title, Subtitle, Minutes, SponsorIds, RotateSec)),
            "GeriSayim" => RundownData.Write(new RundownData.GeriSayim(Minutes, Title, DoneText)),
            "Skor" => RundownData.Write(new RundownData.Skor(Status)),
            "Kadro" => RundownData.Write(new RundownData.Kadro(TeamId)),
            "Olay" => RundownData.Write(new RundownData.Olay(Type, Side, Player, Number, PlayerIn, NumberIn, PlayerOut, NumberOut, Minute, Text, Subtitle, DurationSec)),
            _ => "{}"
        };
    }
}

/*
 * Holds scene-wide display settings in one object whose Id defaults to 1. It covers the active
 * scene and rundown, the logo, ticker, corner label, banner and clock, the content area, variants
 * and theme colors, animation and layer settings, and connection settings for an OBS or vMix
 * mixer. Many settings are plain strings whose allowed values are not checked here.
 */
namespace JalvaVik.Domain;

public class SceneConfig
{
    public int Id { get; set; } = 1;

    public int? ActiveSceneId { get; set; }

    public bool LogoActive { get; set; } = true;

    public string? LogoPath { get; set; }

    public string TickerText { get; set; } =
        "KANALIMIZA ABONE OLARAK BİZE DESTEK OLABİLİRSİNİZ";

    /// <summary>
    /// TickerSpeed defaults to 90, and no unit is defined here.
    /// </summary>
    public int TickerSpeed { get; set; } = 90;

    public bool TickerActive { get; set; }

    public bool TickerUpper { get; set; }

    public string TickerLabel { get; set; } = "";

    public string KulakText { get; set; } = "CANLI";

    /// <summary>
    /// Corner codes such as "tr" here and "br" for the clock are short strings that nothing here
    /// restricts.
    /// </summary>
    public string KulakCorner { get; set; } = "tr";

    public string KulakStyle { get; set; } = "live";

    public bool KulakActive { get; set; }

    public string BantTitle { get; set; } = "";

    public string BantSubtitle { get; set; } = "";

    public string BantStyle { get; set; } = "breaking";

    public string BantLayout { get; set; } = "left";

    public string? BantImagePath { get; set; }

    public bool ClockActive { get; set; }

    public bool ClockShowDate { get; set; }

    public bool ClockShowSeconds { get; set; }

    /// <summary>
    /// The content area defaults to a 1180 by 740 box at (540, 180), so its right edge falls at
    /// 1720 and its bottom edge at 920.
    /// </summary>
    public int ContentX { get; set; } = 540;

    public int ContentY { get; set; } = 180;

    public int ContentW { get; set; } = 1180;

    public int ContentH { get; set; } = 740;

    public string ScoreboardVariant { get; set; } = "genis";

    public string IsimlikVariant { get; set; } = "blok";

    public string ClockCorner { get; set; } = "br";

    /// <summary>
    /// HiddenObjects, QuickItems, LayerOrder and ObjectAnims are plain strings that default to
    /// empty, and their inner format is not defined here.
    /// </summary>
    public string HiddenObjects { get; set; } = "";

    public string QuickItems { get; set; } = "";

    public string BroadcastProfile { get; set; } = "";

    public string ThemeAccent { get; set; } = "#e11d1d";

    public string ThemePanel { get; set; } = "#0e1726";

    public string ThemeText { get; set; } = "#ffffff";

    public string ThemeMuted { get; set; } = "#9fb3cc";

    public string ThemeFont { get; set; } = "";

    public string AnimStyle { get; set; } = "kayarak";

    public string LayerOrder { get; set; } = "";

    public string ObjectAnims { get; set; } = "";

    public int? ActiveRundownId { get; set; }

    // Mixer baglantisi - "obs" | "vmix"
    public string MixerKind { get; set; } = "obs";

    // OBS baglanti ayarlari
    public string ObsHost { get; set; } = "127.0.0.1";

    /// <summary>
    /// 4455 and 8088 are the usual default ports for the OBS WebSocket server and the vMix web API.
    /// </summary>
    public int ObsPort { get; set; } = 4455;

    public string ObsSceneName { get; set; } = "";

    public bool ObsHideUnassigned { get; set; } = true;

    public bool ObsAutoConnect { get; set; }

    /// <summary>
    /// The passwords and the vMix user are nullable, so an unset credential can be told apart from
    /// an empty one.
    /// </summary>
    public string? ObsPassword { get; set; }

    public string ObsKnownKey { get; set; } = "";

    // vMix baglanti ayarlari
    public string VmixHost { get; set; } = "127.0.0.1";

    public int VmixPort { get; set; } = 8088;

    public string VmixInputName { get; set; } = "";

    public bool VmixAutoConnect { get; set; }

    public string? VmixUser { get; set; }

    public string? VmixPassword { get; set; }
}

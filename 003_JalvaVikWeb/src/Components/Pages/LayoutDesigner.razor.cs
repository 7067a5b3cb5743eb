using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using JalvaVik.Domain;
using JalvaVik.Web.Components.Layout;
using JalvaVik.Web.Components.Shared;

namespace JalvaVik.Web.Components.Pages;

[Layout(typeof(ConsoleLayout))]
[Route("/sahne")]
[Route("/hazirlik")]
public partial class LayoutDesigner : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Inline CSS values for the page's buttons and highlights; changing them alters every element
    /// that interpolates these strings, since no stylesheet class backs them.
    /// </summary>
    private const string Accent = "#2f6df6";
    private const string BtnGhost = "padding:7px 12px;background:#151b29;border:1px solid #262e42;color:#c6cede;border-radius:7px;font-weight:600;font-size:12px;cursor:pointer;white-space:nowrap";
    private const string BtnDanger = "padding:6px 11px;background:#1d1016;border:1px solid #6e1f2e;color:#ff7585;border-radius:6px;font-weight:600;font-size:12px;cursor:pointer";

    /// <summary>
    /// Null until the first mixer status arrives, so markup reading it must handle the
    /// not-yet-known state.
    /// </summary>
    private MixerStatus? mixerStatus;
    private int? selWinId;
    private bool regionVisiblePreview;
    private Scene? currentScene;
    private string? logoError;
    private ElementReference previewEl;
    private IJSObjectReference? dragModule;
    private DotNetObjectReference<LayoutDesigner>? selfRef;
    private bool subscribed;
    /// <summary>
    /// Tri-state: null means no template check has run yet, distinct from a failed check.
    /// </summary>
    private bool? tplOk;
    private string? tplMsg;
    private string? tplMsgKind;
    private string? icerikError;
    private string? bgError;
    /// <summary>
    /// Null means no mixer action attempted yet; true or false is the last outcome shown with
    /// mixerMsg.
    /// </summary>
    private bool? mixerOk;
    private string? mixerMsg;
    private bool mixerConnected;
    private ObsBindPrompt? obsBind;
    private bool obsSceneBusy;
    private bool obsSceneOk;
    private string? obsSceneMsg;
}

/*
 * Sends any visit to /akis on to /hazirlik with the akis tab, replacing the history entry.
 */
using Microsoft.AspNetCore.Components;

namespace JalvaVik.Web.Components.Pages;

[Route("/akis")]
public class AkisYonlendir : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = default!;
    protected override void OnInitialized() => Nav.NavigateTo("/hazirlik?tab=akis", forceLoad: false, replace: true);
}

using Microsoft.AspNetCore.Components;

namespace JalvaVik.Web.Components.Pages;

[Route("/kadro")]
public class Squad : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = default!;

    /// <summary>
    /// replace: true keeps /kadro out of history, so Back doesn't hit this redirect again.
    /// </summary>
    protected override void OnInitialized()
    {
        // Eski /kadro adresi artık Takımlar sayfasının
        // Kadro sekmesine taşındı; geriye dönük bağlantılar bozulmasın.
        Nav.NavigateTo("/takimlar?sekme=kadro", replace: true);
    }
}

using Microsoft.AspNetCore.Components;

namespace JalvaVik.Web.Components.Pages;

/// <summary>
/// Eski <c>/kilavuz</c> rotası: doğrudan yüklendiğinde (ör. kaydedilmiş bir
/// bağlantı) kullanıcıyı <c>/yardim/hizli</c> İpucu Merkezi'ne gönderir.
/// </summary>
[Route("/kilavuz")]
public class Guide : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = default!;
    /// <summary>
    /// replace: true keeps the old address out of history, so Back does not redirect again.
    /// </summary>
    protected override void OnInitialized() => Nav.NavigateTo("/yardim/hizli", replace: true);
}

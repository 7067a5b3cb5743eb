/*
 * Loads setup state for the welcome page: the broadcast profile stored on scene config row 1,
 * team, player and scene counts, and whether setup is complete. Choosing a profile and marking the
 * URL copied advance the shown step. Finishing saves SetupCompleted on AppConfig row 1 and
 * navigates to "/yayin". Culture changes re-render the page until Dispose unsubscribes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using JalvaVik.Domain;
using JalvaVik.Infrastructure.Data;
using JalvaVik.Web.Services;

namespace JalvaVik.Web.Components.Pages;

// Baslangic karsilama sayfasi: (0) dil, (1) broadcast profili, (2) output URL'si + bagli
// cikislar, (3) takim/kadro/sahne/tasarim verisi; bitince kurulum tamam isaretlenip Masa'ya gidilir.
public partial class Welcome : ComponentBase, IDisposable
{
    [Inject] private ILocalization L { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private BroadcastProfileService Profiles { get; set; } = null!;
    [Inject] private IDbContextFactory<JalvaVikDbContext> DbFactory { get; set; } = null!;

    private string profil = "";                 // aktif profil id'si: "" = henuz secilmedi
    private string outputUrl = "http://localhost:5275/output";
    private bool urlKopyalandi;

    private bool tamamlandi;
    private int takimSayisi;
    private int oyuncuSayisi;
    private int sahneSayisi;

    /// <summary>
    /// No profile gives 1 and a chosen profile gives 2, plus one after copying: no profile but
    /// copied gives 2, profile and copied gives 3.
    /// </summary>
    private int adim => (profil != "" ? 2 : 1) + (urlKopyalandi ? 1 : 0);

    private string OutputDurum => sahneSayisi <= 0 ? L.T("baslangic.sahne_yok") : L.T("baslangic.hazir");

    protected override async Task OnInitializedAsync()
    {
        L.CultureChanged += DilDegisti;
        outputUrl = new Uri(new Uri(Nav.BaseUri), "output").ToString();

        await using var db = await DbFactory.CreateDbContextAsync();
        // A missing row or null profile both leave "", keeping the page on step 1.
        profil = (await db.SceneConfigs.FindAsync(1))?.BroadcastProfile ?? "";
        takimSayisi = await db.Teams.CountAsync();
        oyuncuSayisi = await db.Players.CountAsync();
        sahneSayisi = await db.Scenes.CountAsync();
        tamamlandi = (await db.AppConfigs.FindAsync(1))?.SetupCompleted ?? false;
    }

    private void DilDegisti() => _ = InvokeAsync(StateHasChanged);

    public void Dispose() => L.CultureChanged -= DilDegisti;

    private async Task ProfilSec(string id)
    {
        var p = await Profiles.ApplyAsync(id);
        // Stores the id returned by ApplyAsync, not the requested one.
        profil = p.Id;
    }

    private void KopyalaIsaretle() => urlKopyalandi = true;

    private async Task Bitir()
    {
        await using var db = await DbFactory.CreateDbContextAsync();
        var cfg = await db.AppConfigs.FindAsync(1);
        // Creates row 1 when absent, so completion is still saved on an empty database.
        if (cfg is null)
        {
            cfg = new AppConfig { Id = 1 };
            db.AppConfigs.Add(cfg);
        }
        cfg.SetupCompleted = true;
        await db.SaveChangesAsync();
        tamamlandi = true;
        Nav.NavigateTo("/yayin");
    }
}

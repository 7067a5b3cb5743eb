using Microsoft.AspNetCore.Components;
using JalvaVik.Domain;
using JalvaVik.Infrastructure.Data;
using Microsoft.EntityFrameworkCore;

namespace JalvaVik.Web.Components.Shared;

// Akış (RUNDOWN) editörü.
public partial class AkisEditor : ComponentBase
{
    /// <summary>
    /// With no context passed, this method creates and disposes its own; a context passed in stays
    /// owned by the caller.
    /// </summary>
    private async Task YukleAsync(JalvaVikDbContext? db = null)
    {
        bool tekil = db is null;
        db ??= await DbFactory.CreateDbContextAsync();
        try
        {
            // Re-finds the rundown by Id in the current list, so a removed rundown becomes null
            // and clears the rows.
            akis = akislar.FirstOrDefault(a => a.Id == akis?.Id);
            satirlar = akis is null ? new() : await db.RundownItems
                .Where(i => i.RundownId == akis.Id)
                .OrderBy(i => i.Order).ThenBy(i => i.Id).ToListAsync();
            List<int> ids = satirlar.Select(s => s.Id).ToList();
            // Skips the query when there are no rows.
            List<RundownElement> elemListesi = ids.Count == 0
                ? new()
                : await db.RundownElements.Where(e => ids.Contains(e.ItemId))
                    .OrderBy(e => e.Order).ThenBy(e => e.Id).ToListAsync();
            // Rows with no elements get no dictionary key.
            elemanlar = elemListesi.GroupBy(e => e.ItemId).ToDictionary(g => g.Key, g => g.ToList());
            // Seçili satır geçerli değilse ilk satıra düş.
            if (selSatirId is null || satirlar.All(s => s.Id != selSatirId))
                selSatirId = satirlar.FirstOrDefault()?.Id;
            FormuKapat();
        }
        finally { if (tekil) await db.DisposeAsync(); }
    }
}

using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;
using JalvaVik.Domain;
using JalvaVik.Infrastructure.Data;
using JalvaVik.Web.Services;

namespace JalvaVik.Web.Components.Shared;

public partial class AkisEditor : ComponentBase
{
    private async Task Yukle(bool akisDegisti = false)
    {
        using var db = await DbFactory.CreateDbContextAsync();
        // A missing row 1 yields an unsaved default config.
        cfg = await db.SceneConfigs.FindAsync(1) ?? new SceneConfig { Id = 1 };
        scenes = await db.Scenes.OrderBy(s => s.Order).ThenBy(s => s.Id).ToListAsync();
        var tum = await db.LayoutWindows.OrderBy(w => w.Order).ThenBy(w => w.Id).ToListAsync();
        sahnePencereleri = tum.GroupBy(w => w.SceneId).ToDictionary(g => g.Key, g => g.ToList());
        takimlar = await db.Teams.OrderBy(t => t.Name).ToListAsync();
        akislar = await db.Rundowns.OrderBy(r => r.Order).ThenBy(r => r.Id).ToListAsync();
        // Keeps the current rundown while it still exists; otherwise the active one if present,
        // else the first, else 0 when there are none.
        if (akisId == 0 || akislar.All(r => r.Id != akisId))
            akisId = cfg.ActiveRundownId is int a && akislar.Any(r => r.Id == a) ? a : (akislar.FirstOrDefault()?.Id ?? 0);
        await LoadIcerik(db);
    }
}

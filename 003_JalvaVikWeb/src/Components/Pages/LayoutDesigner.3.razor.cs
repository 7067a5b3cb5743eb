using JalvaVik.Domain;
using JalvaVik.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using JalvaVik.Web.Components.Layout;

namespace JalvaVik.Web.Components.Pages;

public partial class LayoutDesigner
{
    /// <summary>
    /// Only the preview flag changes here; nothing is saved.
    /// </summary>
    private void RegionVisibleChanged(bool __value) { regionVisiblePreview = __value; }

    // Her asama ayrı: sadece BU asamayi degisti, diger yuvalari DOKUNMA (onun durumu kendi sayfasinda).
    private Task ToggleLogo(bool __value) { cfg.LogoActive = __value; return OnLogoActiveChanged(); }
    /// <summary>
    /// The active flag, upper placement and speed all rerun ApplyTicker, so each change takes
    /// effect at once.
    /// </summary>
    private Task ToggleTicker(bool __value) { cfg.TickerActive = __value; return ApplyTicker(); }
    private Task ToggleTickerUpper(bool __value) { cfg.TickerUpper = __value; return ApplyTicker(); }
    private Task OnTickerSpeed(int __value) { cfg.TickerSpeed = __value; return ApplyTicker(); }
    private Task ToggleKulak(bool __value) { cfg.KulakActive = __value; return ApplyKulak(); }
    /// <summary>
    /// Corner codes passed on are "tr" for right and "tl" for left.
    /// </summary>
    private Task KulakSag() => SetKulakCornerH("tr");
    private Task KulakSol() => SetKulakCornerH("tl");
    /// <summary>
    /// Style keys passed on are "live" and "info".
    /// </summary>
    private Task KulakCan() => SetKulakStyleH("live");
    private Task KulakInfo() => SetKulakStyleH("info");
    /// <summary>
    /// Each coordinate edit saves the whole region. X, Y, W and H are not checked here.
    /// </summary>
    private Task OnContentX(int __value) { cfg.ContentX = __value; return SaveContentRegion(); }
    private Task OnContentY(int __value) { cfg.ContentY = __value; return SaveContentRegion(); }
    private Task OnContentW(int __value) { cfg.ContentW = __value; return SaveContentRegion(); }
    private Task OnContentH(int __value) { cfg.ContentH = __value; return SaveContentRegion(); }

    // ==================== ÇERÇEVE ÖNİZLEMESİ ====================
    private record TplKind(string Kind, string Ad);


    // ==================== ANİMATİONLI ARKA PLAN (AutoBG) ====================
    private record AnimBg(string Key, string Name);

    /// <summary>
    /// The mixer keys are "obs" and "vmix".
    /// </summary>
    private Task MixerObs() => SelectMixer("obs");
    private Task MixerVmix() => SelectMixer("vmix");

    // OBS bağlantısı
    private Task OnAutoObs(bool __value) { cfg.ObsAutoConnect = __value; return SaveConfig(); }
    /// <summary>
    /// Host, port and password only change cfg in memory. Unlike the auto-connect toggle, nothing
    /// is saved here.
    /// </summary>
    private void OnObsHost(string __value) { cfg.ObsHost = __value; }
    private void OnObsPort(int __value) { cfg.ObsPort = __value; }
    private void OnObsPass(string __value) { cfg.ObsPassword = __value; }

    // OBS: varsayılan ek sahne 

    private void OnObsSceneName(string __value) { cfg.ObsSceneName = __value; }
    /// <summary>
    /// Unlike the scene name, this flag is saved at once.
    /// </summary>
    private Task OnObsHideUnassigned(bool __value) { cfg.ObsHideUnassigned = __value; return SaveConfig(); }

    // vMix bağlantısı
    private Task OnAutoVmix(bool __value) { cfg.VmixAutoConnect = __value; return SaveConfig(); }
    /// <summary>
    /// Same for the vMix fields: they change in memory only and are not saved on each edit.
    /// </summary>
    private void OnVmixHost(string __value) { cfg.VmixHost = __value; }
    private void OnVmixPort(int __value) { cfg.VmixPort = __value; }
    private void OnVmixUser(string __value) { cfg.VmixUser = __value; }
    private void OnVmixPass(string __value) { cfg.VmixPassword = __value; }
    private void OnVmixInput(string __value) { cfg.VmixInputName = __value; }

    // Bu türe dosya yüklenmiş mi?
    private bool TplExists(string sk) => Tpl.Exists(sk);
    // Hazir tema secimi
    private Task OnProfile(string __value) { profileId = __value; return ApplyProfile(); }
}

using JalvaVik.Domain;

namespace JalvaVik.Infrastructure.Services;

public sealed partial class LicenseService
{
    /// <summary>
    /// Lisans durumunu her çağrıda yeniden hesaplar: saklı anahtar bu makinenin parmak izleri ve
    /// anahtar halkasıyla yeniden doğrulanır, yerel denemenin bitişi TrialStartedAt + DenemeGun'dan
    /// hesaplanır. Satır düz SQLite'tır (yedekten de gelebilir), bu yüzden saklı bayraklara tek
    /// başına güvenilmez.
    /// </summary>
    private LicenseStatus Evaluate(LicenseState st, string? mesaj)
    {
        var now = DateTimeOffset.UtcNow;
        var fps = _fp.GetAcceptableFingerprints();
        var denemeBitis = st.TrialStartedAt?.AddDays(DenemeGun);
        var denemeKullanildi = denemeBitis is { } db && db <= now;

        if (!string.IsNullOrEmpty(st.LicenseKey))
        {
            var v = LicenseToken.Verify(st.LicenseKey, fps, _keyRing.Keys, now);
            if (v.Ok && v.Payload is { } p)
            {
                var bitis = p.exp is { } e ? DateTimeOffset.FromUnixTimeSeconds(e) : (DateTimeOffset?)null;
                var verildi = DateTimeOffset.FromUnixTimeSeconds(p.iat);
                return p.trial
                    ? new(false, true, false, "TRIAL", mesaj ?? "Deneme lisansı etkin.", p.holder, p.tier, bitis, verildi, p.kid, denemeKullanildi)
                    : new(true, false, false, "LICENSED", mesaj ?? "Lisans geçerli.", p.holder, p.tier, bitis, verildi, p.kid, denemeKullanildi);
            }
            // An expired token keeps its past end date so the page shows it; any other failure
            // (another machine, unknown key, bad signature) shows nothing of the token.
            if (v.Status == TokenStatus.Expired)
                return new(false, false, true, "EXPIRED", mesaj ?? v.Aciklama, null, null,
                    v.Payload?.exp is { } x ? DateTimeOffset.FromUnixTimeSeconds(x) : null, null, null, denemeKullanildi);
            return new(false, false, true, "INVALID", mesaj ?? v.Aciklama, TrialUsed: denemeKullanildi);
        }

        if (denemeBitis is { } bit && denemeKullanildi)
            return new(false, false, true, "EXPIRED", mesaj ?? "Deneme süresi doldu.", ValidUntil: bit, TrialUsed: true);

        // A trial runs only from its start to its end: a start after now is no running trial.
        if (st.IsLicensed && st.Trial && denemeBitis is { } son && st.TrialStartedAt <= now &&
            fps.Contains(st.MachineFingerprint, StringComparer.OrdinalIgnoreCase))
        {
            var kalan = (int)Math.Ceiling((son - now).TotalDays);
            return new(false, true, false, "TRIAL", mesaj ?? $"Deneme sürümü — {kalan} gün kaldı.", "", "std", son, st.TrialStartedAt, "", false);
        }

        return new(false, false, true, "DEMO", mesaj ?? "Lisans yok — demo modu.");
    }
}

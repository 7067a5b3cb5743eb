/*
 * Tracks this machine's license or trial state in a single LicenseState database row, mirrors it
 * to a vault, and publishes a LicenseStatus to listeners. Each public operation loads or creates
 * the row, changes it, saves it, snapshots it to the vault, then passes it through Evaluate and
 * Publish, which replaces Current and may raise Changed. InitializeAsync restores from the vault
 * before refreshing. Trial start dates found in either store are merged, and the earlier one wins.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using JalvaVik.Domain;
using JalvaVik.Infrastructure.Data;

namespace JalvaVik.Infrastructure.Services;

public sealed partial class LicenseService
{
    private readonly IDbContextFactory<JalvaVikDbContext> _dbf;
    private readonly IMachineFingerprintService _fp;
    private readonly ILicenseVault _vault;
    private readonly LicenseKeyRing _keyRing;
    private readonly string _activationBase;
    /// <summary>
    /// Held in Publish so comparing against the previous status and replacing Current happen as one
    /// step.
    /// </summary>
    private readonly object _gate = new();

    public const int DenemeGun = 30;

    /// <summary>
    /// Placeholder status that stays in Current until InitializeAsync or RefreshAsync publishes a
    /// real one.
    /// </summary>
    public LicenseStatus Current { get; private set; } =
        new(false, false, true, "DEMO", "Lisans durumu henüz okunmadı.", null, null, null, null, null, false);

    public LicenseService(IDbContextFactory<JalvaVikDbContext> dbf, IMachineFingerprintService fp,
                          ILicenseVault vault, LicenseKeyRing keyRing, IConfiguration cfg)
    {
        _dbf = dbf;
        _fp = fp;
        _vault = vault;
        _keyRing = keyRing;
        // Trailing slashes are trimmed so the query string in ActivationUrl attaches directly to
        // the path. A missing setting falls back to the fixed URL.
        _activationBase = (cfg["License:ActivationUrl"] ?? "https://activation.example/activate").TrimEnd('/');
    }

    public event Action<LicenseStatus>? Changed;

    public string Fingerprint() => _fp.GetFingerprint();
    public string FingerprintDisplay() => _fp.FingerprintDisplay();
    public IReadOnlyList<MachineIdComponent> Components() => _fp.GetComponents();
    public bool HasHardwareIdentity => _fp.HasHardwareIdentity;
    public IReadOnlyList<string> ExtraKids => _keyRing.ExtraKids;
    public string ActivationUrl
    {
        get
        {
            // The ids parameter is added only for a non-empty bundle and is URL-escaped; a base of
            // ".../activate/" yields ".../activate?fp=...&app=pg&v=1".
            var ids = _fp.GetBundle();
            return $"{_activationBase}?fp={_fp.GetFingerprint()}&app=pg&v=1" +
                   (string.IsNullOrEmpty(ids) ? "" : "&ids=" + Uri.EscapeDataString(ids));
        }
    }

    public async Task InitializeAsync(CancellationToken ct = default)
    {
        // Any exception from the vault restore is swallowed, so the refresh below still runs.
        try { await RestoreFromVaultAsync(ct); } catch { }
        await RefreshAsync(ct);
    }

    public async Task<LicenseStatus> RefreshAsync(CancellationToken ct = default)
    {
        // With no stored row, a default LicenseState is evaluated instead.
        var st = await LoadStateAsync(ct);
        return Publish(Evaluate(st, null));
    }

    public async Task<LicenseStatus> ActivateAsync(string token, CancellationToken ct = default)
    {
        // Null counts as empty. Empty input publishes a status carrying the message rather than
        // throwing.
        token = (token ?? "").Trim();
        if (token.Length == 0)
        {
            var yok = await LoadStateAsync(ct);
            return Publish(Evaluate(yok, "Lisans dosyası/kodu boş."));
        }

        // Checked against every fingerprint this machine accepts and every ring key at the current
        // UTC time. On failure nothing is written, and the stored state is republished with the
        // reason.
        var sonuc = LicenseToken.Verify(token, _fp.GetAcceptableFingerprints(), _keyRing.Keys, DateTimeOffset.UtcNow);
        if (!sonuc.Ok || sonuc.Payload is null)
        {
            var mevcut = await LoadStateAsync(ct);
            return Publish(Evaluate(mevcut, "Aktivasyon başarısız — " + sonuc.Aciklama));
        }

        var p = sonuc.Payload;
        await using var db = await _dbf.CreateDbContextAsync(ct);
        var st = await GetOrCreateAsync(db, ct);
        st.IsLicensed = true;
        st.LicenseKey = token;
        st.Holder = p.holder ?? "";
        st.Tier = p.tier;
        st.Kid = p.kid;
        st.IssuedAt = DateTimeOffset.FromUnixTimeSeconds(p.iat);
        // A token without exp leaves ValidUntil null.
        st.ValidUntil = p.exp is { } e ? DateTimeOffset.FromUnixTimeSeconds(e) : (DateTimeOffset?)null;
        st.Trial = p.trial;
        st.MachineFingerprint = p.fp;
        st.CheckedAt = DateTimeOffset.UtcNow;
        // The trial start is set only once, so a later trial token keeps the first start date.
        if (p.trial && st.TrialStartedAt is null) st.TrialStartedAt = DateTimeOffset.UtcNow;
        await db.SaveChangesAsync(ct);
        SnapshotToVault(st);
        return Publish(Evaluate(st, "Lisans etkinleştirildi."));
    }

    public async Task<LicenseStatus> StartTrialAsync(CancellationToken ct = default)
    {
        await using var db = await _dbf.CreateDbContextAsync(ct);
        var st = await GetOrCreateAsync(db, ct);
        // Refused while the row already evaluates as licensed, including a running trial.
        if (Evaluate(st, null).Licensed)
            return Publish(Evaluate(st, "Zaten etkin bir lisansınız var."));

        // Zero means the vault holds no trial start.
        var fromVault = _vault.Load(_fp.GetAcceptableFingerprints())?.TrialStartedAt ?? 0;
        DateTimeOffset? basla = st.TrialStartedAt;
        if (fromVault > 0)
        {
            var kasa = DateTimeOffset.FromUnixTimeSeconds(fromVault);
            // Example: the database says 10 days ago and the vault says 20 days ago, so basla is
            // 20 days ago and 10 trial days remain.
            basla = basla is null || kasa < basla ? kasa : basla;
        }
        if (basla is null)
        {
            var da = DateTimeOffset.UtcNow;
            ApplyTrial(st, da, da.AddDays(DenemeGun));
            await db.SaveChangesAsync(ct);
            SnapshotToVault(st);
            return Publish(Evaluate(st, $"{DenemeGun} günlük deneme başladı."));
        }

        var d = basla.Value;
        var bitis = d.AddDays(DenemeGun);
        st.TrialStartedAt = d;
        // An expired trial is saved as unlicensed but keeps TrialStartedAt, so a later call lands
        // here again.
        if (bitis <= DateTimeOffset.UtcNow)
        {
            st.Trial = false;
            st.IsLicensed = false;
            await db.SaveChangesAsync(ct);
            SnapshotToVault(st);
            return Publish(Evaluate(st, "Deneme süresi bu bilgisayarda daha önce kullanılmış ve dolmuş."));
        }
        ApplyTrial(st, d, bitis);
        await db.SaveChangesAsync(ct);
        SnapshotToVault(st);
        return Publish(Evaluate(st, "Süren deneme geri yüklendi."));
    }

    /// <summary>
    /// Overwrites every license field with trial values and binds the trial to the current
    /// fingerprint.
    /// </summary>
    private void ApplyTrial(LicenseState st, DateTimeOffset basla, DateTimeOffset bitis)
    {
        st.IsLicensed = true;
        st.Trial = true;
        st.LicenseKey = "";
        st.Tier = "std";
        st.Kid = "";
        st.Holder = "";
        st.TrialStartedAt = basla;
        st.IssuedAt = basla;
        st.ValidUntil = bitis;
        st.MachineFingerprint = _fp.GetFingerprint();
        st.CheckedAt = DateTimeOffset.UtcNow;
    }

    /// <summary>
    /// TrialStartedAt and MachineFingerprint are kept, so removal does not reset trial history.
    /// </summary>
    public async Task<LicenseStatus> RemoveAsync(CancellationToken ct = default)
    {
        await using var db = await _dbf.CreateDbContextAsync(ct);
        var st = await GetOrCreateAsync(db, ct);
        st.IsLicensed = false;
        st.LicenseKey = "";
        st.Holder = "";
        st.Tier = "";
        st.Kid = "";
        st.Trial = false;
        st.IssuedAt = null;
        st.ValidUntil = null;
        st.CheckedAt = DateTimeOffset.UtcNow;
        await db.SaveChangesAsync(ct);
        SnapshotToVault(st);
        return Publish(Evaluate(st, "Lisans kaldırıldı."));
    }

    public async Task<bool> RestoreFromVaultAsync(CancellationToken ct = default)
    {
        var rec = _vault.Load(_fp.GetAcceptableFingerprints());
        if (rec is null) return false;

        await using var db = await _dbf.CreateDbContextAsync(ct);
        var st = await GetOrCreateAsync(db, ct);
        var degisti = false;

        // A vault token is applied only when it differs from the stored key and the row is not
        // already licensed. It is re-verified before use.
        if (!string.IsNullOrEmpty(rec.Token) && rec.Token != st.LicenseKey && !Evaluate(st, null).Licensed)
        {
            var v = LicenseToken.Verify(rec.Token, _fp.GetAcceptableFingerprints(), _keyRing.Keys,
                                        DateTimeOffset.UtcNow);
            if (v.Ok && v.Payload is { } p)
            {
                st.IsLicensed = true;
                st.LicenseKey = rec.Token;
                st.Holder = p.holder ?? "";
                st.Tier = p.tier;
                st.Kid = p.kid;
                st.IssuedAt = DateTimeOffset.FromUnixTimeSeconds(p.iat);
                st.ValidUntil = p.exp is { } e ? DateTimeOffset.FromUnixTimeSeconds(e) : (DateTimeOffset?)null;
                st.Trial = p.trial;
                st.MachineFingerprint = p.fp;
                degisti = true;
            }
        }

        if (rec.TrialStartedAt > 0)
        {
            var tr = DateTimeOffset.FromUnixTimeSeconds(rec.TrialStartedAt);
            if (st.TrialStartedAt is null || tr < st.TrialStartedAt)
            {
                st.TrialStartedAt = tr;
                degisti = true;
            }
        }

        // Resumes a trial only when no key is stored and the row is unlicensed. A start 25 days
        // ago gives an end 5 days ahead, so the trial is applied; a start 31 days ago leaves the
        // row unchanged.
        if (string.IsNullOrEmpty(st.LicenseKey) && !st.IsLicensed && st.TrialStartedAt is { } d)
        {
            var bitis = d.AddDays(DenemeGun);
            if (bitis > DateTimeOffset.UtcNow)
            {
                ApplyTrial(st, d, bitis);
                degisti = true;
            }
        }

        // Saves only when something changed, and the return value reports whether it did.
        if (degisti)
        {
            st.CheckedAt = DateTimeOffset.UtcNow;
            await db.SaveChangesAsync(ct);
        }
        return degisti;
    }

    private void SnapshotToVault(LicenseState st)
    {
        try
        {
            // Empty strings become null and a missing trial start becomes 0, matching the checks
            // in RestoreFromVaultAsync and StartTrialAsync.
            var rec = new LicenseVaultRecord(
                string.IsNullOrEmpty(st.LicenseKey) ? null : st.LicenseKey,
                st.TrialStartedAt?.ToUnixTimeSeconds() ?? 0,
                string.IsNullOrEmpty(st.Holder) ? null : st.Holder);
            _vault.Save(rec, _fp.GetAcceptableFingerprints());
        }
        catch { }
    }

    private async Task<LicenseState> LoadStateAsync(CancellationToken ct)
    {
        await using var db = await _dbf.CreateDbContextAsync(ct);
        // Only the first row is read. GetOrCreateAsync creates it with Id 1.
        var st = await db.LicenseStates.AsNoTracking().FirstOrDefaultAsync(ct);
        return st ?? new LicenseState();
    }

    private static async Task<LicenseState> GetOrCreateAsync(JalvaVikDbContext db, CancellationToken ct)
    {
        var st = await db.LicenseStates.FirstOrDefaultAsync(ct);
        if (st is null)
        {
            st = new LicenseState { Id = 1 };
            // Only tracked here. The row is written by the caller's SaveChangesAsync.
            db.LicenseStates.Add(st);
        }
        return st;
    }

    private LicenseStatus Publish(LicenseStatus s)
    {
        bool changed;
        lock (_gate)
        {
            // Changed fires only when Demo or Durum differs; other differences update Current
            // silently. The event is raised outside the lock.
            changed = Current.Demo != s.Demo || Current.Durum != s.Durum;
            Current = s;
        }
        if (changed) Changed?.Invoke(s);
        return s;
    }
}

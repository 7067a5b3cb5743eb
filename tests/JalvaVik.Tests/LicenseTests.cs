/*
 * Tests licence tokens and LicenseService against a TestDb, using keys made inside the test. A
 * token is base64url JSON plus an ECDSA P-256 signature over that text, checked against a
 * LicenseKeyRing by key id. Services built with the empty LicenseKeyRing() fall back to demo,
 * while TestRing trusts TestKey under "test". Trial tests go through StartTrialAsync, RemoveAsync
 * and RefreshAsync on stored LicenseState rows.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Bunit;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using JalvaVik.Domain;
using JalvaVik.Infrastructure.Services;
using JalvaVik.Web.Services;

namespace JalvaVik.Tests;

public class LicenseTests
{
    private static readonly IMachineFingerprintService Machine = new MachineFingerprintService();
    private static readonly ECDsa TestKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);

    /// <summary>
    /// Base64url without padding: '+' and '/' become '-' and '_', and trailing '=' characters are
    /// dropped.
    /// </summary>
    private static string B64(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    /// <summary>A token signed here with a key made for the test; no maker key exists.</summary>
    private static string Token(ECDsa key, string fp, string kid = "test", long? exp = null)
    {
        // Issued a day in the past, so the token is already in force. The valid case passes with
        // exp left null.
        var payload = new LicenseTokenPayload(1, fp, "pro", false, "Test Holder",
            DateTimeOffset.UtcNow.AddDays(-1).ToUnixTimeSeconds(), exp, kid, "pg");
        var body = B64(JsonSerializer.SerializeToUtf8Bytes(payload));
        // Signs the ASCII text of the encoded body, not the raw JSON, in the fixed 64-byte r‖s
        // form for P-256.
        var sig = key.SignData(Encoding.ASCII.GetBytes(body), HashAlgorithmName.SHA256, DSASignatureFormat.IeeeP1363FixedFieldConcatenation);
        return body + "." + B64(sig);
    }

    private static LicenseService Service(TestDb db, LicenseKeyRing ring, MemoryVault? vault = null) =>
        new(db.Factory, Machine, vault ?? new MemoryVault(), ring, new ConfigurationBuilder().Build());

    private static LicenseKeyRing TestRing() => new(new Dictionary<string, ECDsa> { ["test"] = TestKey }, ["test"]);

    [Theory]
    [InlineData("valid", TokenStatus.Valid)]
    [InlineData("wrong-machine", TokenStatus.WrongMachine)]
    [InlineData("expired", TokenStatus.Expired)]
    [InlineData("unknown-kid", TokenStatus.UnknownKey)]
    [InlineData("bad-signature", TokenStatus.BadSignature)]
    public void Verify_checks_key_signature_machine_and_expiry(string kind, TokenStatus expected)
    {
        var fp = Machine.GetFingerprint();
        // Each case changes one thing: the machine fingerprint, an expiry a day ago, a kid missing
        // from the ring, or a signature from a different fresh key.
        var token = kind switch
        {
            "wrong-machine" => Token(TestKey, "OTHERMACHINE"),
            "expired" => Token(TestKey, fp, exp: DateTimeOffset.UtcNow.AddDays(-1).ToUnixTimeSeconds()),
            "unknown-kid" => Token(TestKey, fp, kid: "nobody"),
            "bad-signature" => Token(ECDsa.Create(ECCurve.NamedCurves.nistP256), fp),
            _ => Token(TestKey, fp),
        };
        var r = LicenseToken.Verify(token, Machine.GetAcceptableFingerprints(), TestRing().Keys, DateTimeOffset.UtcNow);
        Assert.Equal(expected, r.Status);
    }

    [Fact]
    public async Task A_verified_key_licenses_and_the_same_row_is_refused_by_the_shipped_ring()
    {
        using var db = new TestDb();
        var s = await Service(db, TestRing()).ActivateAsync(Token(TestKey, Machine.GetFingerprint()));
        Assert.True(s.Licensed);
        Assert.False(s.Trial || s.Demo);
        Assert.Equal("LICENSED", s.Durum);

        // The stored flags alone grant nothing: the program's own ring trusts no key.
        var shipped = await Service(db, new LicenseKeyRing()).RefreshAsync();
        Assert.True(shipped.Demo);
        Assert.False(shipped.Licensed);
        Assert.Equal("INVALID", shipped.Durum);
    }

    [Fact]
    public async Task The_shipped_ring_refuses_every_token_and_an_empty_one_with_its_message()
    {
        using var db = new TestDb();
        var svc = Service(db, new LicenseKeyRing());
        var empty = await svc.ActivateAsync("  ");
        Assert.Equal("Lisans dosyası/kodu boş.", empty.Mesaj);
        var signed = await svc.ActivateAsync(Token(TestKey, Machine.GetFingerprint()));
        Assert.True(signed.Demo);
        Assert.Equal("DEMO", signed.Durum);
        Assert.Contains("anahtar tanınmıyor", signed.Mesaj);
    }

    [Fact]
    public async Task Trial_runs_thirty_days_and_removing_it_lets_the_same_window_resume()
    {
        using var db = new TestDb();
        var vault = new MemoryVault();
        var svc = Service(db, new LicenseKeyRing(), vault);
        var t = await svc.StartTrialAsync();
        Assert.True(t.Trial);
        Assert.False(t.Licensed || t.Demo);
        Assert.Equal(("TRIAL", 30), (t.Durum, t.KalanGun));

        // Removing the trial drops to demo without marking the trial used. Starting again restores
        // the same window, whose end differs from the first by at most one second.
        var removed = await svc.RemoveAsync();
        Assert.True(removed.Demo);
        Assert.False(removed.TrialUsed);

        var again = await svc.StartTrialAsync();
        Assert.Equal("Süren deneme geri yüklendi.", again.Mesaj);
        Assert.InRange((t.ValidUntil - again.ValidUntil)!.Value.TotalSeconds, 0, 1);
    }

    [Theory]
    [InlineData(-40, "EXPIRED", true, "dolmuş")]
    [InlineData(3650, "DEMO", false, "geri yüklendi")]
    public async Task A_trial_outside_its_window_does_not_run(int startDays, string durum, bool used, string message)
    {
        // The cases differ only in TrialStartedAt. Forty days back is outside the thirty-day
        // window and gives EXPIRED with the trial used. 3650 days ahead gives DEMO without marking
        // it used, and a new trial is refused in both cases.
        using var db = new TestDb();
        await using (var ctx = db.Factory.CreateDbContext())
        {
            var start = DateTimeOffset.UtcNow.AddDays(startDays);
            ctx.LicenseStates.Add(new LicenseState
            {
                IsLicensed = true, Trial = true, TrialStartedAt = start, ValidUntil = DateTimeOffset.UtcNow.AddDays(5),
                MachineFingerprint = Machine.GetFingerprint(),
            });
            await ctx.SaveChangesAsync();
        }
        var svc = Service(db, new LicenseKeyRing());
        var s = await svc.RefreshAsync();
        Assert.True(s.Demo);
        Assert.Equal((durum, used), (s.Durum, s.TrialUsed));

        var refused = await svc.StartTrialAsync();
        Assert.False(refused.Trial);
        Assert.Contains(message, refused.Mesaj);
    }

    [Fact]
    public async Task An_output_is_told_demo_then_no_demo_once_a_trial_starts()
    {
        await using var app = new AppFactory();
        var demo = new List<bool>();
        // The SignalR client connects through the test server's in-memory handler, since the host
        // opens no network port.
        var hub = new HubConnectionBuilder()
            .WithUrl(new Uri(app.Server.BaseAddress, "hubs/graphics"), o => o.HttpMessageHandlerFactory = _ => app.Server.CreateHandler())
            .Build();
        hub.On<bool>("SetDemo", d => { lock (demo) demo.Add(d); });
        await hub.StartAsync();
        await hub.InvokeAsync("RegisterAsOutput");

        await app.Services.GetRequiredService<LicenseService>().StartTrialAsync();
        // Polls up to 50 times at 100 ms, about five seconds, for two messages: true on
        // registering as an output, then false once the trial starts.
        for (int i = 0; i < 50 && demo.Count < 2; i++) await Task.Delay(100);
        Assert.Equal([true, false], demo);
        await hub.DisposeAsync();
    }

    [Fact]
    public async Task Licence_page_shows_demo_machine_id_and_weak_components()
    {
        await using var app = new AppFactory();
        await using var ctx = app.Components(typeof(LicenseService));
        var page = ctx.Render<JalvaVik.Web.Components.Pages.License>();
        // With no licence, the page shows DEMO, the fingerprint display with its named components,
        // and an fp= value carrying the raw fingerprint.
        Assert.Contains(">DEMO<", page.Markup);
        Assert.Contains(Machine.FingerprintDisplay(), page.Markup);
        Assert.Contains("Computer name", page.Markup);
        Assert.Contains(">weak<", page.Markup);
        Assert.Contains("fp=" + Machine.GetFingerprint(), page.Markup);
    }
}

/*
 * Checks how the app's root route decides where to send the browser, using AppFactory's HTTP
 * client with auto-redirect off so the Location header can be read. Before an AppConfig with
 * SetupCompleted exists, "/" points at /baslangic, and after one is stored it points at /yayin.
 * The landing page at /anasayfa must render its English texts with no raw "anasayfa." keys left
 * over.
 */
using System.Net;
using Microsoft.AspNetCore.Mvc.Testing;
using JalvaVik.Domain;

namespace JalvaVik.Tests;

public class StartTests
{
    [Fact]
    public async Task Root_redirects_to_setup_until_it_is_completed_then_to_the_desk()
    {
        await using var app = new AppFactory();
        var http = app.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

        var first = await http.GetAsync("/");
        Assert.Equal(HttpStatusCode.Redirect, first.StatusCode);
        Assert.Equal("/baslangic", first.Headers.Location?.OriginalString);

        await using (var db = app.Db())
        {
            // The first request has already left a scene config with id 1, though this test never
            // added one.
            Assert.NotNull(await db.SceneConfigs.FindAsync(1));
            db.AppConfigs.Add(new AppConfig { Id = 1, SetupCompleted = true });
            await db.SaveChangesAsync();
        }
        var after = await http.GetAsync("/");
        Assert.Equal("/yayin", after.Headers.Location?.OriginalString);
    }

    [Fact]
    public async Task Landing_page_shows_its_texts_not_keys()
    {
        await using var app = new AppFactory();
        var html = await app.CreateClient().GetStringAsync("/anasayfa");
        Assert.Contains("Scoreboards, straps and tickers", html);
        Assert.DoesNotContain("anasayfa.", html);
    }
}

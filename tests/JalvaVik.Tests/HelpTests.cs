/*
 * Renders the Help page for given Konu values using the host's IWebHostEnvironment, so screenshots
 * resolve against the real web root. The tests check topic text, previous/next links and numbered
 * markers, and check the /kilavuz redirect over HTTP.
 */
using System.Net;
using Bunit;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using JalvaVik.Web.Components.Pages;

namespace JalvaVik.Tests;

/// <summary>The manual (/yardim) rendered with the program's web root and texts.</summary>
public class HelpTests
{
    [Fact]
    public async Task Topics_open_with_text_screenshot_markers_and_move_by_previous_next_and_fall_back_when_unknown()
    {
        await using var app = new AppFactory();
        await using var ctx = app.Components(typeof(IWebHostEnvironment));

        // For "masa", the links lead to icerik and mac, the screenshot carries ?v=3, six markers
        // sit over it, and legend entry 4 reads "Program monitor".
        var masa = ctx.Render<Help>(p => p.Add(x => x.Konu, "masa"));
        Assert.Equal("The broadcast desk", masa.Find("h1").TextContent);
        Assert.Contains("On air", masa.Find(".yd-crumb").TextContent);
        Assert.Equal(["/yardim/icerik", "/yardim/mac"], masa.FindAll("a.yd-nav").Select(a => a.GetAttribute("href")!).ToArray());
        Assert.Equal("/docs/masa.png?v=3", masa.Find(".yd-shot img").GetAttribute("src"));
        Assert.Equal(6, masa.FindAll(".yd-mark").Count);
        Assert.Equal("Program monitor", masa.Find(".yd-legend li[data-n='4']").TextContent);
        // The linked screenshot must also exist as a file under the host's web root.
        Assert.True(File.Exists(Path.Combine(app.Services.GetRequiredService<IWebHostEnvironment>().WebRootPath, "docs", "masa.png")));

        // tema and dil have bodies of their own.
        var tema = ctx.Render<Help>(p => p.Add(x => x.Konu, "tema"));
        // Every numbered list item or hint on tema has text, and there are four of them.
        Assert.All(tema.FindAll(".yd-list li[data-n], p.hint[data-n]"), e => Assert.NotEmpty(e.TextContent));
        Assert.Equal(4, tema.FindAll(".yd-list li[data-n], p.hint[data-n]").Count);

        // An unknown topic falls back to the quick start, which has only a next link, to nasil.
        var bilinmez = ctx.Render<Help>(p => p.Add(x => x.Konu, "yok-boyle"));
        Assert.Equal("Quick start", bilinmez.Find("h1").TextContent);
        Assert.Equal(["/yardim/nasil"], bilinmez.FindAll("a.yd-nav").Select(a => a.GetAttribute("href")!).ToArray());
    }

    [Fact]
    public async Task Old_anchor_links_lead_to_their_topics_and_kilavuz_opens_the_quick_start()
    {
        await using var app = new AppFactory();
        await using var ctx = app.Components(typeof(IWebHostEnvironment));

        var sorun = ctx.Render<Help>(p => p.Add(x => x.Konu, "sorun"));
        var links = sorun.FindAll(".yd-list a").ToDictionary(a => a.GetAttribute("href")!, a => a.TextContent);
        Assert.Equal("Scenes and windows", links["/yardim/sahneler"]);
        Assert.Equal("Teams", links["/yardim/takimlar"]);
        // Links on sorun lead to /yardim topic pages, and none is left as an in-page # anchor.
        Assert.DoesNotContain(links.Keys, h => h.StartsWith('#'));

        // Redirects are not followed, so the 302 and its Location can be read. The test host's
        // base address is stripped before comparing.
        var client = app.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        var r = await client.GetAsync("/kilavuz");
        Assert.Equal(HttpStatusCode.Redirect, r.StatusCode);
        Assert.Equal("/yardim/hizli", r.Headers.Location!.OriginalString.Replace("http://localhost", ""));
    }
}

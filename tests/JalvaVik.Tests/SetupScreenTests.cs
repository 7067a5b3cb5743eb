/*
 * Exercises the first-run Welcome screen, the language picker and the localization catalogs. The
 * Welcome test seeds one team and renders the page on the app's own database. It picks the
 * football profile and checks what the page wrote to the scene config and the match, then finishes
 * setup and checks both the stored flag and the navigation. The picker test runs on a bare bUnit
 * context with stubbed browser storage and document calls. The catalog tests compare each filled
 * culture with English and check how unknown cultures and keys fall back.
 */
using System.Text.RegularExpressions;
using Bunit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using JalvaVik.Domain;
using JalvaVik.Infrastructure.Data;
using JalvaVik.Web.Components.Pages;
using JalvaVik.Web.Components.Shared;
using JalvaVik.Web.Services;

namespace JalvaVik.Tests;

public class SetupScreenTests
{
    [Fact]
    public async Task Choosing_a_profile_saves_it_and_finishing_marks_setup_done()
    {
        await using var app = new AppFactory();
        await using (var db = app.Db())
        {
            db.Teams.Add(new Team { Name = "Ev", ShortName = "EV" });
            await db.SaveChangesAsync();
        }
        // The component context is built on the same app, so writes made by the rendered page land
        // in the database that the later app.Db() blocks read.
        await using var ctx = app.Components(typeof(BroadcastProfileService));
        var page = ctx.Render<Welcome>();
        // The seeded team count shows up in the page text; the check depends on this exact English
        // wording.
        Assert.Contains("1 teams", page.Markup);

        // Choosing the chip saves at once: the block below reads the config without any save
        // click.
        page.FindAll("button.chip").Single(b => b.TextContent.Contains("Football")).Click();
        await using (var db = app.Db())
        {
            var cfg = await db.SceneConfigs.SingleAsync();
            Assert.Equal("futbol", cfg.BroadcastProfile);
            Assert.Contains("Isimlik", cfg.HiddenObjects.Split(','));
            Assert.DoesNotContain("Skor", cfg.HiddenObjects.Split(','));
            // Exactly one match must exist here even though the test added none, and its sport
            // follows the chosen profile.
            Assert.Equal(Sport.Futbol, (await db.Matches.SingleAsync()).Sport);
        }

        // An exact text match, so any extra whitespace around the label would make Single find
        // nothing.
        page.FindAll("button").Single(b => b.TextContent == "Don't show again").Click();
        await using (var db = app.Db())
            Assert.True((await db.AppConfigs.SingleAsync()).SetupCompleted);
        // Finishing navigates to /yayin, which is read from the bUnit navigation manager's Uri.
        Assert.EndsWith("/yayin", ctx.Services.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>().Uri);
    }

    [Fact]
    public void Language_picker_restores_the_stored_choice_and_switches_direction()
    {
        using var ctx = new BunitContext();
        ctx.Services.AddScoped<ILocalization, Localization>();
        // Stored key "pg-lang" returns "tr", so the picker restores Turkish when it first renders.
        ctx.JSInterop.Setup<string?>("localStorage.getItem", "pg-lang").SetResult("tr");
        // Both setters accept any arguments, so later calls are recorded in Invocations for the
        // asserts at the end.
        ctx.JSInterop.SetupVoid("localStorage.setItem", _ => true).SetVoidResult();
        ctx.JSInterop.SetupVoid("document.documentElement.setAttribute", _ => true).SetVoidResult();
        var picker = ctx.Render<DilSecici>();
        var L = ctx.Services.GetRequiredService<ILocalization>();
        Assert.Equal("tr", L.CurrentCulture);
        Assert.Equal("Yayın", L.T("nav.yayin"));

        // The list starts closed, and one click on the trigger button opens it.
        Assert.Equal("false", picker.Find("button").GetAttribute("aria-expanded"));
        picker.Find("button").Click();
        Assert.Equal("true", picker.Find("button").GetAttribute("aria-expanded"));
        // Only the Türkçe option may carry aria-selected="true"; every other option must say
        // "false".
        Assert.All(picker.FindAll("button[role=option]"), b => Assert.Equal(b.TextContent.Contains("Türkçe") ? "true" : "false", b.GetAttribute("aria-selected")));
        picker.FindAll("button[role=option]").Single(b => b.TextContent.Contains("العربية")).Click();
        Assert.Equal("rtl", L.Dir);
        // Argument index 1 is the value: "ar" is written to storage and "rtl" is set on the
        // document element.
        Assert.Contains(ctx.JSInterop.Invocations, i => i.Identifier == "localStorage.setItem" && (string?)i.Arguments[1] == "ar");
        Assert.Contains(ctx.JSInterop.Invocations, i => i.Identifier == "document.documentElement.setAttribute" && (string?)i.Arguments[1] == "rtl");
    }

    [Theory]
    [InlineData("fr")]
    [InlineData("de")]
    [InlineData("es")]
    [InlineData("it")]
    [InlineData("ru")]
    [InlineData("ja")]
    [InlineData("ar")]
    public void A_filled_catalog_holds_every_English_key_with_the_same_placeholders(string culture)
    {
        // Collects positional placeholders sorted, so order in a translation may differ: "{1} of
        // {0}" and "{0} of {1}" both give ["{0}","{1}"].
        static string[] Holes(string s) => Regex.Matches(s, @"\{\d+\}").Select(m => m.Value).Order().ToArray();
        Assert.Empty(Localization.MissingKeys(culture));
        var L = new Localization();
        L.SetCulture(culture);
        // Every English key must resolve to a text with the same multiset of placeholders as the
        // English value.
        Assert.All(LocalizationEn.Strings, e => Assert.Equal(Holes(e.Value), Holes(L.T(e.Key))));
    }

    [Fact]
    public void Texts_come_from_the_chosen_catalog_and_unknown_cultures_and_keys_are_ignored()
    {
        var L = new Localization();
        L.SetCulture("ar");
        Assert.Equal("على الهواء", L.T("nav.yayin"));
        // An unknown culture is ignored and the previous culture "ar" stays current.
        L.SetCulture("xx");
        Assert.Equal("ar", L.CurrentCulture);
        // A key missing from the catalog comes back unchanged.
        Assert.Equal("nope.key", L.T("nope.key"));
        // The argument 3 fills the catalog's placeholder in the Arabic text.
        Assert.Equal("3 لاعبين", L.T("baslangic.oyuncu_sayisi", 3));
    }
}

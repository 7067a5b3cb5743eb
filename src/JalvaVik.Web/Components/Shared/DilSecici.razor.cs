/*
 * Renders a language picker: a button showing the current culture's flag and upper-cased code,
 * which toggles a listbox of the available cultures. Picking one sets the culture in the
 * localization service, saves it to browser localStorage and writes lang and dir onto the html
 * element through JS interop. After the first render, the saved choice is read back and applied
 * once. The component follows the service's CultureChanged event from init until dispose,
 * re-rendering whenever the culture changes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using JalvaVik.Web.Services;

namespace JalvaVik.Web.Components.Shared;

// WCAG 3.1.1: iki dilli arayüzde sayfa dilini (html lang/dir) dinamik uygular + dil seçici.
public class DilSecici : ComponentBase, IDisposable
{
    private const string Anahtar = "pg-lang";
    /// <summary>
    /// acik tracks whether the listbox is open; geriYuklendi makes the localStorage restore run at
    /// most once per instance.
    /// </summary>
    private bool acik, geriYuklendi;

    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private ILocalization L { get; set; } = default!;

    /// <summary>
    /// For example, a current culture of "tr" shows as "TR".
    /// </summary>
    private string Kod => L.CurrentCulture.ToUpperInvariant();
    /// <summary>
    /// When the current culture is not listed, FirstOrDefault gives a default tuple with a null
    /// Bayrak, so the globe shows.
    /// </summary>
    private string Bayrak =>
        L.AvailableCultures.FirstOrDefault(c => c.Code == L.CurrentCulture).Bayrak ?? "🌐";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dil-sec");
        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "type", "button");
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => acik = !acik));
        builder.AddAttribute(5, "title", L.T("dil.sec"));
        builder.AddAttribute(6, "aria-haspopup", "listbox");
        builder.AddAttribute(7, "aria-expanded", acik ? "true" : "false");
        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "dil-sec-bayrak");
        builder.AddContent(10, Bayrak);
        builder.CloseElement();
        builder.AddMarkupContent(11, "\n        ");
        builder.OpenElement(12, "span");
        builder.AddContent(13, Kod);
        builder.CloseElement();
        builder.CloseElement();
        if (acik)
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "dil-sec-liste");
            builder.AddAttribute(16, "role", "listbox");
            foreach (var (code, ad, bayrak) in L.AvailableCultures)
            {
                bool secili = code == L.CurrentCulture;
                builder.OpenElement(17, "button");
                builder.AddAttribute(18, "type", "button");
                builder.AddAttribute(19, "role", "option");
                builder.AddAttribute(20, "aria-selected", secili ? "true" : "false");
                // A null value makes Blazor omit the class attribute, so only the selected option
                // gets "on".
                builder.AddAttribute(21, "class", secili ? "on" : null);
                // Each iteration's code is captured by its own lambda, so every option selects its
                // own culture.
                builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Sec(code)));
                builder.OpenElement(23, "span");
                builder.AddAttribute(24, "class", "dil-sec-bayrak");
                builder.AddContent(25, bayrak);
                builder.CloseElement();
                builder.AddMarkupContent(26, "\n                    ");
                builder.OpenElement(27, "span");
                builder.AddContent(28, ad);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    protected override void OnInitialized() => L.CultureChanged += DilDegisti;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Interop only runs after the first render; later renders skip the restore.
        if (!firstRender || geriYuklendi) return;
        geriYuklendi = true;
        try
        {
            string? kayitli = await JS.InvokeAsync<string?>("localStorage.getItem", Anahtar);
            // A blank or missing stored value keeps the service's current culture.
            if (!string.IsNullOrWhiteSpace(kayitli)) L.SetCulture(kayitli);
            await HtmlOznitelikleri();
            // A re-render is requested so the button shows the restored culture.
            StateHasChanged();
        }
        catch (JSDisconnectedException) { } catch (InvalidOperationException) { }
    }

    private async Task Sec(string code)
    {
        // The list closes even when the chosen culture is already current.
        acik = false;
        if (code == L.CurrentCulture) return;
        L.SetCulture(code);
        try
        {
            // Storing the culture under the same key lets the next visit restore it.
            await JS.InvokeVoidAsync("localStorage.setItem", Anahtar, code);
            await HtmlOznitelikleri();
        }
        catch (JSDisconnectedException) { }
    }

    private async Task HtmlOznitelikleri()
    {
        await JS.InvokeVoidAsync("document.documentElement.setAttribute", "lang", L.CurrentCulture);
        await JS.InvokeVoidAsync("document.documentElement.setAttribute", "dir", L.Dir);
    }

    /// <summary>
    /// InvokeAsync moves the re-render onto the component's dispatcher, since the event may be
    /// raised from elsewhere.
    /// </summary>
    private void DilDegisti() => InvokeAsync(StateHasChanged);
    public void Dispose() => L.CultureChanged -= DilDegisti;
}

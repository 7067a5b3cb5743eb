/*
 * Renders a titled wrapper around an iframe that loads /output.html?monitor=1, and after the first
 * render imports /monitor.js and passes it the wrapper element to observe. A culture change
 * re-renders the component so the localized texts update. Disposal unsubscribes from the culture
 * event, sets a flag, then unobserves and releases the JS module; the flag covers disposal that
 * arrives while the import is still pending.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using JalvaVik.Web.Services;

namespace JalvaVik.Web.Components.Shared;

/// <summary>
/// Önizleme + Sonuç ekranındaki CANLI MONİTÖR.
/// <para>
/// Monitor iframe'i src=/output.html?monitor=1 ile yükler ve monitor.js ile gözlemler.
/// </para>
/// </summary>
public class ProgramMonitor : ComponentBase, IAsyncDisposable
{
    [Inject] private ILocalization L { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;

    private ElementReference monEl;
    private IJSObjectReference? mod;
    private bool kapandi;

    [Parameter]
    public string? Title { get; set; }

    /// <summary>
    /// A null Title falls back to the localized default, an empty Title yields null so the title
    /// block is not rendered, and any other value is shown as given.
    /// </summary>
    private string? Baslik => Title is null ? L.T("monitor.baslik") : (Title.Length > 0 ? Title : null);

    protected override void OnInitialized() => L.CultureChanged += DilDegisti;
    /// <summary>
    /// InvokeAsync dispatches the re-render onto the renderer's synchronization context, since the
    /// event may be raised from elsewhere.
    /// </summary>
    private void DilDegisti() => InvokeAsync(StateHasChanged);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "monitor-wrap");
        if (Baslik is not null)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "monitor-title");
            builder.AddMarkupContent(4, "<span class=\"mon-dot\"></span> ");
            builder.AddContent(5, Baslik);
            builder.CloseElement();
        }
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "monitor");
        // The reference is to the outer monitor div, not the iframe, and it is filled in before
        // OnAfterRenderAsync runs.
        builder.AddElementReferenceCapture(8, el => monEl = el);
        builder.OpenElement(9, "iframe");
        builder.AddAttribute(10, "class", "monitor-frame");
        builder.AddAttribute(11, "src", "/output.html?monitor=1");
        builder.AddAttribute(12, "tabindex", "-1");
        builder.AddAttribute(13, "scrolling", "no");
        builder.AddAttribute(14, "title", L.T("monitor.iframe"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The module is imported and observing starts only once; later renders change nothing
        // here.
        if (!firstRender) return;
        // A JSDisconnectedException means the circuit is already gone, so there is nothing left to
        // observe and the exception is ignored.
        try
        {
            mod = await JS.InvokeAsync<IJSObjectReference>("import", "/monitor.js");
            // Disposed while the import was pending: DisposeAsync found no module, so release it here.
            if (kapandi) { await mod.DisposeAsync(); return; }
            await mod.InvokeVoidAsync("observe", monEl);
        }
        catch (JSDisconnectedException)
        {
        }
    }

    public async ValueTask DisposeAsync()
    {
        L.CultureChanged -= DilDegisti;
        // This is set before any await so that an import still in flight sees it when it resumes.
        kapandi = true;
        // mod is null when disposal comes before the import finished; OnAfterRenderAsync then
        // disposes it.
        if (mod is not null)
        {
            try
            {
                // Unobserve goes first because the module reference can no longer be called once
                // it has been disposed.
                await mod.InvokeVoidAsync("unobserve", monEl);

                await mod.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
            }
        }
    }
}

/*
 * Re-renders the home page whenever CultureChanged fires, subscribing at initialization and
 * unsubscribing at disposal.
 */
using Microsoft.AspNetCore.Components;
using JalvaVik.Web.Services;

namespace JalvaVik.Web.Components.Pages;

public partial class Home : IDisposable
{
    [Inject] private ILocalization L { get; set; } = default!;

    protected override void OnInitialized() => L.CultureChanged += DilDegisti;
    /// <summary>
    /// InvokeAsync puts StateHasChanged on the renderer's dispatcher, because the event may be
    /// raised from another thread.
    /// </summary>
    private void DilDegisti() => InvokeAsync(StateHasChanged);
    public void Dispose() => L.CultureChanged -= DilDegisti;
}

/*
 * Gives the admin frame its route state: the current URI is reduced to a lowercase relative path
 * so navigation can mark the active section. The layout re-renders on navigation or culture
 * change, and Dispose removes both subscriptions.
 */
using Microsoft.AspNetCore.Components;
using JalvaVik.Web.Services;

namespace JalvaVik.Web.Components.Layout;

// Yonetici ekranlari ortak cercevesi: ust bar (marka + navigasyon + dil secici) ve sayfa govdesi.
public partial class MainLayout : LayoutComponentBase, IDisposable
{
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private ILocalization L { get; set; } = null!;

    private string Rel
    {
        get
        {
            // Query and fragment are cut, then trailing slashes trimmed, so "Yayin/Ayar/?x=1"
            // becomes "yayin/ayar".
            var u = Nav.ToBaseRelativePath(Nav.Uri);
            var q = u.IndexOfAny(['?', '#']);
            if (q >= 0) u = u[..q];
            return u.TrimEnd('/').ToLowerInvariant();
        }
    }

    /// <summary>
    /// An empty path matches only the root; otherwise a slash boundary is required, so "yayin"
    /// matches "yayin/ayar" but not "yayinlar".
    /// </summary>
    private bool At(string path) => path.Length == 0 ? Rel.Length == 0 : Rel == path || Rel.StartsWith(path + "/");

    protected override void OnInitialized()
    {
        Nav.LocationChanged += OnLocationChanged;
        L.CultureChanged += OnCultureChanged;
    }

    private void OnCultureChanged() => InvokeAsync(StateHasChanged);

    private void OnLocationChanged(object? sender, Microsoft.AspNetCore.Components.Routing.LocationChangedEventArgs e) =>
        InvokeAsync(StateHasChanged);

    public void Dispose()
    {
        Nav.LocationChanged -= OnLocationChanged;
        L.CultureChanged -= OnCultureChanged;
    }
}

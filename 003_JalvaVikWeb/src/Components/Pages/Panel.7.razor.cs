using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace JalvaVik.Web.Components.Pages;

public partial class Panel : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Values are implicit from zero, so inserting or reordering members renumbers the later ones.
    /// </summary>
    private enum YObj { Skor, Olay, Kusak, Kadro, KadroCift, Gorsel, Pencere, Gecis, Ticker, Kulak, Isimlik, Saat, GeriSayim, Anket, Alinti, Siradaki, Cagri, Reklam }
}

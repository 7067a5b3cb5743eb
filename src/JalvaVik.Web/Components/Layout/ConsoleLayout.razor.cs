using Microsoft.AspNetCore.Components;

namespace JalvaVik.Web.Components.Layout;

// Konsol kabugu: sayfa govdesini koyu "console-shell" cercevesine yerlestirir.
public partial class ConsoleLayout : LayoutComponentBase
{
}

using Microsoft.AspNetCore.Components;

namespace JalvaVik.Web.Components;

public class Routes : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Only routes declared in the assembly containing Program are found.
        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Routing.Router>(0);
        __builder.AddComponentParameter(1, "AppAssembly", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Reflection.Assembly>(typeof(Program).Assembly));
        __builder.AddAttribute(2, "Found", (global::Microsoft.AspNetCore.Components.RenderFragment<global::Microsoft.AspNetCore.Components.RouteData>)((routeData) => (__builder2) => {
            __builder2.OpenComponent<global::Microsoft.AspNetCore.Components.RouteView>(3);
            __builder2.AddComponentParameter(4, "RouteData", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.RouteData>(routeData));
            // Pages that declare no layout of their own are wrapped in MainLayout.
            __builder2.AddComponentParameter(5, "DefaultLayout", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Type>(typeof(global::JalvaVik.Web.Components.Layout.MainLayout)));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(6, "\n        ");
            __builder2.OpenComponent<global::Microsoft.AspNetCore.Components.Routing.FocusOnNavigate>(7);
            __builder2.AddComponentParameter(8, "RouteData", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.RouteData>(routeData));
            // After each navigation, focus moves to the first h1 so screen readers announce the
            // new page.
            __builder2.AddComponentParameter(9, "Selector", (object)"h1");
            __builder2.CloseComponent();
        }
        ));
        __builder.CloseComponent();
    }
}

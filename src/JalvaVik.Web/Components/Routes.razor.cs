/*
 * Sets up page routing: the router scans the program's assembly for routable components and
 * renders the matched one.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using JalvaVik.Web.Components.Layout;

namespace JalvaVik.Web.Components;

public class Routes : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Router>(0);
        builder.AddComponentParameter(1, "AppAssembly", typeof(Program).Assembly);
        // On a match, RouteView renders the page inside MainLayout unless the page sets its own
        // layout, and FocusOnNavigate receives the same route data.
        builder.AddAttribute(2, "Found", (RenderFragment<Microsoft.AspNetCore.Components.RouteData>)(routeData => routeBuilder => {
            routeBuilder.OpenComponent<RouteView>(3);
            routeBuilder.AddComponentParameter(4, "RouteData", routeData);
            routeBuilder.AddComponentParameter(5, "DefaultLayout", typeof(MainLayout));
            routeBuilder.CloseComponent();
            routeBuilder.AddMarkupContent(6, "\n        ");
            routeBuilder.OpenComponent<FocusOnNavigate>(7);
            routeBuilder.AddComponentParameter(8, "RouteData", routeData);
            // After each navigation, focus moves to the page's first h1.
            routeBuilder.AddComponentParameter(9, "Selector", "h1");
            routeBuilder.CloseComponent();
        }
        ));
        builder.CloseComponent();
    }
}

/*
 * Renders the whole HTML document: a head that loads the icon, fonts and stylesheets, then a body
 * holding the routed pages, the framework script and a small clock script. HeadOutlet and Routes
 * both use the interactive server render mode, so page content and head changes are driven over a
 * live server connection.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace JalvaVik.Web.Components;

public class App : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers identify each position in the tree, and the renderer compares them
        // between renders, so they stay fixed literals and are never computed.
        builder.AddMarkupContent(0, "<!DOCTYPE html>\n");
        builder.OpenElement(1, "html");
        builder.AddAttribute(2, "lang", "en");
        builder.AddAttribute(3, "dir", "ltr");
        builder.OpenElement(4, "head");
        builder.AddMarkupContent(5, "<meta charset=\"utf-8\">\n    <meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\">\n    <base href=\"/\">\n    <link rel=\"icon\" type=\"image/svg+xml\" href=\"logo.svg\">\n    <link rel=\"preconnect\" href=\"https://fonts.googleapis.com\">\n    <link rel=\"preconnect\" href=\"https://fonts.gstatic.com\" crossorigin>\n    <link href=\"https://fonts.googleapis.com/css2?family=Saira:wght@400;500;600;700;800;900&family=JetBrains+Mono:wght@500;700;800&family=Barlow+Condensed:wght@600;700;800&family=IBM+Plex+Sans:wght@400;500;600;700&family=Inter:wght@500;700;800&family=Albert+Sans:wght@700&display=swap\" rel=\"stylesheet\">\n    <link rel=\"stylesheet\" href=\"app.css\">\n    <link rel=\"stylesheet\" href=\"lt-screens.css\">\n    <link rel=\"stylesheet\" href=\"fonts/fonts.css\">\n    ");
        builder.OpenComponent<HeadOutlet>(6);
        builder.AddComponentRenderMode(RenderMode.InteractiveServer);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(7, "\n\n");
        builder.OpenElement(8, "body");
        builder.OpenComponent<Routes>(9);
        builder.AddComponentRenderMode(RenderMode.InteractiveServer);
        builder.CloseComponent();
        builder.AddMarkupContent(10, "\n    <script src=\"_framework/blazor.web.js\"></script>\n    ");
        // Writes the browser's local time as zero-padded HH:MM:SS into every element marked
        // data-pg-clock, so 9:5:3 becomes 09:05:03. It runs once straight away, then every second,
        // and leaves alone any element whose text already matches.
        builder.AddMarkupContent(11, "<script>\n        (function () {\n            const iki = n => (n < 10 ? '0' : '') + n;\n            function tik() {\n                const d = new Date();\n                const s = iki(d.getHours()) + ':' + iki(d.getMinutes()) + ':' + iki(d.getSeconds());\n                for (const el of document.querySelectorAll('[data-pg-clock]'))\n                    if (el.textContent !== s) el.textContent = s;\n            }\n            tik();\n            setInterval(tik, 1000);\n        })();\n    </script>");
        builder.CloseElement();
        builder.CloseElement();
    }
}

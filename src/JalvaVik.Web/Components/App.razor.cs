namespace JalvaVik.Web.Components;

public class App : Microsoft.AspNetCore.Components.ComponentBase
{
    /// <summary>
    /// Sequence numbers are the diff keys. Each call site must keep its own fixed number across
    /// renders.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.AddMarkupContent(0, "<!DOCTYPE html>\n");
        __builder.OpenElement(1, "html");
        __builder.AddAttribute(2, "lang", "en");
        __builder.AddAttribute(3, "dir", "ltr");
        __builder.OpenElement(4, "head");
        __builder.AddMarkupContent(5, "<meta charset=\"utf-8\">\n    <meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\">\n    <base href=\"/\">\n    <link rel=\"icon\" type=\"image/svg+xml\" href=\"logo.svg\">\n    <link rel=\"preconnect\" href=\"https://fonts.googleapis.com\">\n    <link rel=\"preconnect\" href=\"https://fonts.gstatic.com\" crossorigin>\n    <link href=\"https://fonts.googleapis.com/css2?family=Saira:wght@400;500;600;700;800;900&family=JetBrains+Mono:wght@500;700;800&family=Barlow+Condensed:wght@600;700;800&family=IBM+Plex+Sans:wght@400;500;600;700&family=Inter:wght@500;700;800&family=Albert+Sans:wght@700&display=swap\" rel=\"stylesheet\">\n    <link rel=\"stylesheet\" href=\"app.css\">\n    <link rel=\"stylesheet\" href=\"lt-screens.css\">\n    <link rel=\"stylesheet\" href=\"fonts/fonts.css\">\n    ");
        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Web.HeadOutlet>(6);
        // Both HeadOutlet and Routes run interactive on the server, so head content and pages
        // update over the same live connection.
        global::Microsoft.AspNetCore.Components.IComponentRenderMode __renderMode_0 = global::Microsoft.AspNetCore.Components.Web.RenderMode.InteractiveServer;
        __builder.AddComponentRenderMode(__renderMode_0);
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(7, "\n\n");
        __builder.OpenElement(8, "body");
        __builder.OpenComponent<global::JalvaVik.Web.Components.Routes>(9);
        global::Microsoft.AspNetCore.Components.IComponentRenderMode __renderMode_1 = global::Microsoft.AspNetCore.Components.Web.RenderMode.InteractiveServer;
        __builder.AddComponentRenderMode(__renderMode_1);
        __builder.CloseComponent();
        __builder.AddMarkupContent(10, "\n    <script src=\"_framework/blazor.web.js\"></script>\n    ");
        // Writes local time as HH:MM:SS, zero-padded (9 becomes "09"), into every data-pg-clock
        // element. It runs once at once so clocks are not blank for the first second, then every
        // second. Text is only written when it differs, so unchanged clocks are not touched.
        __builder.AddMarkupContent(11, "<script>\n        (function () {\n            const iki = n => (n < 10 ? '0' : '') + n;\n            function tik() {\n                const d = new Date();\n                const s = iki(d.getHours()) + ':' + iki(d.getMinutes()) + ':' + iki(d.getSeconds());\n                for (const el of document.querySelectorAll('[data-pg-clock]'))\n                    if (el.textContent !== s) el.textContent = s;\n            }\n            tik();\n            setInterval(tik, 1000);\n        })();\n    </script>");
        __builder.CloseElement();
        __builder.CloseElement();
    }
}

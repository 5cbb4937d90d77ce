/*
 * Renders a Bootstrap danger alert with a fixed heading, the ErrorMessage text, and buttons that
 * go to the site root or reload the browser page.
 */
using QuasaRia.WebReader.Components.DependencyInjection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace QuasaRia.WebReader.Components.ErrorHandling;

public class ErrorAlert : QuasaRia.WebReader.Components.DependencyInjection.QuasaRiaServicesComponentBase
{
    [Parameter] [EditorRequired] public string ErrorMessage { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "alert alert-danger");
        builder.AddAttribute(2, "role", "alert");
        builder.AddMarkupContent(3, "<p class=\"fw-bold\"><i class=\"fa fa-exclamation-triangle\"></i> &nbsp; Error\n    </p>\n\n    ");

        builder.OpenElement(4, "p");
        // AddContent writes the message as encoded text, so any markup inside it is shown
        // literally.
        builder.AddContent(5, ErrorMessage);
        builder.CloseElement();

        builder.AddMarkupContent(6, "\n\n    ");
        // Both actions are plain HTML, a link and an inline onclick, so they work in the browser
        // without any .NET event handler.
        builder.AddMarkupContent(7, "<div><a href=\"/\" class=\"btn btn-dark\" title=\"Reload Page\">\n            Go Home&nbsp;\n            <i class=\"fa-solid fa-home\"></i></a>\n        <button class=\"btn btn-dark\" title=\"Reload Page\" onclick=\"window.location.reload()\">\n            Reload Page&nbsp;\n            <i class=\"fa-solid fa-rotate-right\"></i></button></div>");
        builder.CloseElement();
    }
}

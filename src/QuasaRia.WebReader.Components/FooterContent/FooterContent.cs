using QuasaRia.WebReader.Components.DependencyInjection;
using QuasaRia.Core.CommonInterfaces.Application;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace QuasaRia.WebReader.Components.FooterContent;

public class FooterContent : QuasaRia.WebReader.Components.DependencyInjection.QuasaRiaServicesComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The outer div pads the footer and centres it with auto margins, and the inner flex row
        // centres the span horizontally.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "footer-content p-2 mx-auto");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "d-flex justify-content-center");

        builder.OpenElement(4, "span");
        builder.OpenElement(5, "a");
        builder.AddAttribute(6, "href", "https://www.vendor.example/");
        builder.AddContent(7, ApplicationInfo.Instance.Copyright);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }
}

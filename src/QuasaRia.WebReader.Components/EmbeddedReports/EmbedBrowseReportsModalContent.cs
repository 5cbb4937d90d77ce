/*
 * Renders a modal body that shows the absolute URL of the embedded browse-reports page in a
 * read-only-looking text box and hands the same URL to a CopyToClipboard component. The URL comes
 * from RelativeEmbeddedLink: the UrlGenerator supplies a relative link, and the NavigationManager
 * resolves it against the app's base URI.
 */
using QuasaRia.WebReader.Components.DependencyInjection;
using QuasaRia.WebReader.Components.Helpers;
using QuasaRia.WebReader.Components.Url;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace QuasaRia.WebReader.Components.EmbeddedReports;

public class EmbedBrowseReportsModalContent : QuasaRia.WebReader.Components.DependencyInjection.QuasaRiaServicesComponentBase
{
    /// <summary>
    /// Despite its name, this returns an absolute URI string. It is recomputed on every access, so
    /// one render calls the generator twice.
    /// </summary>
    private string RelativeEmbeddedLink
    {
        get
        {
            var relativeLink = urlGenerator.BuildEmbeddedBrowseReportsUrl();
            var absoluteLink = navigationManager.ToAbsoluteUri(relativeLink);
            return absoluteLink.ToString();
        }
    }

    [Inject] private UrlGenerator urlGenerator { get; set; }
    [Inject] private NavigationManager navigationManager { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "form-group mb-3");
        builder.AddMarkupContent(2, "<label for=\"reportLink\">Copy this link to embed this browse reports page into a Pritenex Dashboard</label>\n    ");

        builder.OpenElement(3, "input");
        builder.AddAttribute(4, "type", "text");
        builder.AddAttribute(5, "class", "form-control");
        builder.AddAttribute(6, "id", "reportLink");
        builder.AddAttribute(7, "value", RelativeEmbeddedLink);
        builder.CloseElement();

        builder.AddMarkupContent(8, "\n    <div class=\"mt-1\"></div>\n    ");

        // Passes the identical link to the copy button, so what gets copied matches the text box.
        builder.OpenComponent<CopyToClipboard>(9);
        builder.AddAttribute(10, "Text", RelativeEmbeddedLink);
        builder.AddAttribute(11, "ButtonText", "Copy URL to Clipboard");
        builder.CloseComponent();

        builder.CloseElement();
    }
}

/*
 * Builds the top navigation bar by hand: the site logo, then an AuthorizeView that chooses between
 * the signed-in and signed-out header content, then an inline style block. Signed-in users share
 * the signed-out header until the cascaded initialization state reports initialized.
 */
using QuasaRia.WebReader.Components.DependencyInjection;
using QuasaRia.WebReader.Components.Initialization;
using QuasaRia.WebReader.Components.Logo;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;

namespace QuasaRia.WebReader.WebApp.Header;

[Authorize]
public class Header : QuasaRiaServicesComponentBase
{
    /// <summary>
    /// Cascaded from an ancestor; the authorized branch dereferences it without a null check, so
    /// signed-in pages need an ancestor supplying it.
    /// </summary>
    [CascadingParameter] public InitializationState? InitializationState { get; set; }

    /// <summary>
    /// Sequence numbers are fixed per call site so Blazor's diff can match frames between renders,
    /// and they must not be computed at run time or reused for another item.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "nav");
        builder.AddAttribute(1, "class", "fc-menu shadow-sm");
        builder.OpenComponent<SiteLogo>(2);
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n    ");

        builder.OpenComponent<AuthorizeView>(4);
        // The lambda reads InitializationState each time it renders, so the header switches once
        // the ancestor re-renders with Initialized set.
        builder.AddAttribute(5, "Authorized", (RenderFragment<AuthenticationState>)(context => contentBuilder =>
        {
            // Signed-in users get the authorized header only after initialization; until then the
            // signed-out header is shown.
            if (InitializationState!.Initialized)
            {
                contentBuilder.OpenComponent<HeaderContentAuthorized>(6);
                contentBuilder.CloseComponent();
            }
            else
            {
                contentBuilder.OpenComponent<HeaderContentNotAuthorized>(7);
                contentBuilder.CloseComponent();
            }
        }));
        // Anonymous users get the same signed-out header as uninitialized signed-in users.
        builder.AddAttribute(8, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => contentBuilder =>
        {
            contentBuilder.OpenComponent<HeaderContentNotAuthorized>(9);
            contentBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.CloseElement();
        builder.AddMarkupContent(10, "\n\n\n");
        // This style block sits outside the nav and is not scoped, so its rules reach every nav
        // and .nav-button element on the page.
        builder.AddMarkupContent(11,
            "<style>\n" +
            "    nav {\n" +
            "        min-height: 48px;\n" +
            "        display: flex;\n" +
            "        flex-wrap: wrap;\n" +
            "        align-items: center;\n" +
            "    }\n" +
            "\n" +
            "    .nav-button {\n" +
            "        margin: 5px;\n" +
            "    }\n" +
            "</style>");
    }
}

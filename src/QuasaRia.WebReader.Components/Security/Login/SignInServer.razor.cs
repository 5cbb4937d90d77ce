/*
 * Renders the sign-in panel. When the repository server provider reports a server, it shows a Sign
 * In link whose href comes from the single-sign-on service, and a Change Server link to the
 * repository selector with the current server URL in its tooltip. Otherwise it shows an error line
 * and the same selector link. Each call site keeps its own fixed sequence number, which the render
 * tree diffing relies on.
 */
using QuasaRia.SharedClientServices.RepositoryServerProvider;
using QuasaRia.WebReader.Components.DependencyInjection;
using QuasaRia.WebReader.Components.Security.SSO;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace QuasaRia.WebReader.Components.Security.Login;

public class SignInServer : QuasaRiaServicesComponentBase
{
    [Inject]
    private SingleSignOnClientService singleSignOnClientService { get; set; }

    [Inject]
    private IRepositoryServerProvider repositoryServerProvider { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // HasServerInfo guards the later reads of ServerUrl and of the SSO URL, because both need
        // a chosen server.
        if (repositoryServerProvider.HasServerInfo)
        {
            builder.AddMarkupContent(0, "<h5 class=\"mb-3\">Sign In using QuasaRia Server</h5>\n    ");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "d-inline-flex justify-content-center align-items-baseline");

            builder.OpenElement(3, "a");
            builder.AddAttribute(4, "class", "btn btn-fc-primary me-4");
            builder.AddAttribute(5, "href", singleSignOnClientService.CreateSsoNavigationUrl());
            builder.AddMarkupContent(6, "<i class=\"fa-solid fa-key\"></i>&nbsp; Sign In &nbsp;\n        ");
            builder.CloseElement();

            builder.AddMarkupContent(7, "\n        ");

            builder.OpenElement(8, "a");
            builder.AddAttribute(9, "class", "btn btn-fc-secondary");
            builder.AddAttribute(10, "href", "repository-selector");
            builder.AddAttribute(11, "title", $"Click to change current server ({repositoryServerProvider.ServerUrl})");
            builder.AddMarkupContent(12, "<i class=\"fa-regular fa-pen-to-square\"></i>&nbsp; Change Server\n        ");
            builder.CloseElement();

            // Closes the outer div opened at sequence 1; the early return keeps the no-server
            // markup out of the output.
            builder.CloseElement();
            return;
        }

        builder.AddMarkupContent(13, "<p>Error: There is no server set.</p>\n    ");
        builder.OpenElement(14, "a");
        builder.AddAttribute(15, "href", "repository-selector");
        builder.AddMarkupContent(16, "<i class=\"fa-regular fa-pen-to-square\"></i>&nbsp; Change Server\n    ");
        builder.CloseElement();
    }
}

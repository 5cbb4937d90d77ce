using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;

namespace QuasaRia.WebReader.Components.About;

public class AboutContent : QuasaRia.WebReader.Components.DependencyInjection.QuasaRiaServicesComponentBase
{
    /// <summary>
    /// Provided by a cascading authentication state higher in the tree and awaited in
    /// OnInitializedAsync; if no value cascades here, that await fails on a null task.
    /// </summary>
    [CascadingParameter]
    Task<AuthenticationState> authenticationStateTask { get; set; }

    [Inject]
    private QuasaRia.SharedClientServices.RepositoryServerProvider.IRepositoryServerProvider repositoryServerProvider { get; set; }

    /// <summary>
    /// Stays false for anonymous users, so username and repositoryUrl are never read while still
    /// null.
    /// </summary>
    private bool authenticated = false;
    private string username;
    private string repositoryUrl;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<h5 class=\"mt-1\">About</h5>\n");

        // Blazor diffs by these sequence numbers, so the items after the conditional block keep
        // numbers 25 to 29 whether or not the block renders.
        builder.OpenElement(1, "ul");

        builder.OpenElement(2, "li");
        builder.AddMarkupContent(3, "<b>Application&nbsp;</b> ");
        builder.AddContent(4, QuasaRia.Core.CommonInterfaces.Application.ApplicationInfo.Instance.ApplicationTitle);
        builder.CloseElement();

        builder.OpenElement(5, "li");
        builder.AddMarkupContent(6, "<b>Version&nbsp;</b> ");
        builder.AddContent(7, QuasaRia.Core.CommonInterfaces.Application.ApplicationInfo.Instance.BuildNumber);
        builder.CloseElement();

        if (authenticated)
        {
            builder.OpenElement(8, "li");
            builder.AddMarkupContent(9, "<b>Logged in as&nbsp;</b> ");
            builder.AddContent(10, username);
            builder.CloseElement();

            builder.OpenElement(11, "li");
            builder.AddMarkupContent(12, "<b>Repository Server&nbsp;</b> ");
            builder.OpenElement(13, "a");
            builder.AddAttribute(14, "class", "text-decoration-underline");
            builder.AddAttribute(15, "target", "_blank");
            builder.AddAttribute(16, "href", repositoryUrl);
            builder.AddContent(17, repositoryUrl);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(18, "li");
            builder.AddMarkupContent(19, "<b>Acknowledgements&nbsp;</b>");
            builder.OpenElement(20, "a");
            builder.AddAttribute(21, "class", "text-decoration-underline");
            builder.AddAttribute(22, "target", "_blank");
            // The notices URL is worked out from the provider on every render instead of being
            // stored with the other fields.
            builder.AddAttribute(23, "href", QuasaRia.SharedClientServices.Helpers.ThirdPartyNoticesHelper.GetServerUrl(repositoryServerProvider));
            builder.AddContent(24, "Third Party Notices");
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.AddMarkupContent(25, "<li><b>Contact&nbsp;</b> <a class=\"text-decoration-underline\" target=\"_blank\" href=\"https://vendor.example/\">https://vendor.example/</a></li>\n");

        builder.OpenElement(26, "li");
        builder.AddMarkupContent(27, "<b>Copyright notice&nbsp;</b> ");
        builder.AddContent(28, QuasaRia.Core.CommonInterfaces.Application.ApplicationInfo.Instance.Copyright);
        builder.CloseElement();

        // Closes the ul opened with sequence 1.
        builder.CloseElement();

        // A style element is not scoped, so these rules apply to every ul and li on the page while
        // this panel is shown.
        builder.AddMarkupContent(29, "<style>\n    ul {\n        list-style-type: circle;\n    }\n\n    li {\n        padding-bottom: 5px;\n    }\n</style>");
    }

    protected override async Task OnInitializedAsync()
    {
        AuthenticationState authenticationState = await authenticationStateTask;

        if (QuasaRia.Core.Security.AuthenticationHelper.IsAuthenticated(authenticationState.User))
        {
            authenticated = true;
            username = QuasaRia.Core.Security.AuthenticationHelper.GetUsername(authenticationState.User);
            // The URL is copied once here, so the link shows the provider's value at the time of
            // initialisation.
            repositoryUrl = repositoryServerProvider.ServerUrl;
        }
    }
}

/*
 * Completes a challenge-response single sign-on at /callback. The page first renders a full-screen
 * "Signing In" loader, then, after that first render, asks the login service to process the
 * response. On success it navigates to the stored return URL or home. On failure it keeps the
 * error message and re-renders to show it, with a hint to contact the administrator.
 */
using QuasaRia.WebReader.Components.DependencyInjection;
using QuasaRia.WebReader.Components.ErrorHandling;
using QuasaRia.WebReader.Components.Loading;
using QuasaRia.WebReader.Components.Security.SSO;
using QuasaRia.WebReader.WebApp.ErrorHandling;
using QuasaRia.Web.Core.Navigation;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace QuasaRia.WebReader.WebApp.Security;

/// <summary>
/// AllowAnonymous overrides Authorize here, so the page can be reached before the user is signed
/// in, which it must be since this page performs the sign-in.
/// </summary>
[Authorize]
[AllowAnonymous]
[Route("/callback")]
public class CallbackPage : QuasaRiaServicesComponentBase
{
    [Inject] private LoginFromChallengeResponseService loginFromChallenseResponseService { get; set; } = null!;
    [Inject] private ReturnUrlNavigator returnUrlNavigator { get; set; } = null!;
    [Inject] private ExecuteSafelyService executeSafely { get; set; } = null!;

    /// <summary>
    /// Null means sign-in is still in progress, so the loader is shown; any non-null value switches
    /// the view to the error panel. A failed result whose ErrorMessage is null therefore leaves the
    /// loader on screen.
    /// </summary>
    private string? errorMessage;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", new RenderFragment(titleBuilder =>
        {
            titleBuilder.AddContent(2, "QuasaRia Reader | Single Sign On");
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");
        builder.OpenComponent<CustomErrorBoundary>(4);
        builder.AddAttribute(5, "ChildContent", new RenderFragment(contentBuilder =>
        {
            if (errorMessage != null)
            {
                contentBuilder.OpenElement(6, "div");
                contentBuilder.AddAttribute(7, "class", "p-5");
                contentBuilder.AddMarkupContent(8, "<h2 class=\"border-bottom\">Could not sign in from Challenge-Response</h2>\n            ");
                contentBuilder.OpenElement(9, "p");
                contentBuilder.AddAttribute(10, "class", "my-3");
                contentBuilder.AddContent(11, errorMessage);
                contentBuilder.CloseElement();
                contentBuilder.AddMarkupContent(12, "\n            ");
                contentBuilder.AddMarkupContent(13, "<p class>Please contact your QuasaRia administrator. There may also be more information in the QuasaRia Server log.</p>");
                contentBuilder.CloseElement();
            }
            else
            {
                contentBuilder.OpenComponent<LoadingComponent>(14);
                contentBuilder.AddComponentParameter(15, "FullScreen", true);
                contentBuilder.AddComponentParameter(16, "Text", "Signing In");
                contentBuilder.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Processing waits for the first render so the loader is already visible. The firstRender
    /// check keeps later re-renders, including the one requested below, from running the login
    /// again.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await executeSafely.InvokeAsync(
                async () =>
                {
                    var result = await loginFromChallenseResponseService.Process();

                    if (result.IsSuccess)
                    {
                        returnUrlNavigator.NavigateToReturnUrlOrHome();
                    }
                    else
                    {
                        errorMessage = result.ErrorMessage;
                    }
                });

            StateHasChanged();
        }
    }
}

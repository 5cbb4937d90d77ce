/*
 * Signs a user in from a Pritenex token at /login-pritenex-token, following the same steps as the
 * challenge-response callback page. It shows a full-screen "Signing In" loader and runs the token
 * login service once after the first render. It then either navigates to the return URL or home,
 * or stores the failure message and re-renders into an error panel.
 */
using QuasaRia.WebReader.Components.DependencyInjection;
using QuasaRia.WebReader.Components.ErrorHandling;
using QuasaRia.WebReader.Components.Loading;
using QuasaRia.WebReader.Components.Security.PritenexTokenLogin;
using QuasaRia.WebReader.WebApp.ErrorHandling;
using QuasaRia.Web.Core.Navigation;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;

namespace QuasaRia.WebReader.WebApp.Security;

/// <summary>
/// Anonymous access is allowed despite Authorize, since the user is not yet signed in when arriving
/// with a token.
/// </summary>
[Authorize]
[AllowAnonymous]
[Route("/login-pritenex-token")]
public class LoginFromPritenexTokenPage : QuasaRiaServicesComponentBase
{
    [Inject] private ILogger<LoginFromPritenexTokenPage> logger { get; set; } = null!;
    [Inject] private LoginFromTokenService loginFromTokenService { get; set; } = null!;
    [Inject] private ReturnUrlNavigator returnUrlNavigator { get; set; } = null!;
    [Inject] private ExecuteSafelyService executeSafely { get; set; } = null!;
    
    /// <summary>
    /// Stays null while the login is pending or after success. BuildRenderTree branches on it,
    /// choosing the error panel when it is set and the loader otherwise.
    /// </summary>
    private string? errorMessage;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", new RenderFragment(titleBuilder =>
        {
            titleBuilder.AddContent(2, "QuasaRia Reader | Pritenex Sign In");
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
                contentBuilder.AddMarkupContent(8, "<h2 class=\"border-bottom\">Could not sign in from Pritenex</h2>\n            ");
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
                contentBuilder.AddComponentParameter(17, "ImgSrc", "");
                contentBuilder.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Runs only on the first render, so the StateHasChanged call at its end does not start a
    /// second login. The login work is passed as a lambda to executeSafely, and that lambda writes
    /// errorMessage on failure.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await executeSafely.InvokeAsync(
                async () =>
                {
                    var result = await loginFromTokenService.Process();
                    
                    if (result.IsSuccess)
                    {
                        returnUrlNavigator.NavigateToReturnUrlOrHome();
                    }
                    else
                    {
                        errorMessage = result.ErrorMessage;
                    }
                });
            
            // Needed because errorMessage is written after the first render, and changing a field
            // alone does not re-render a component; without this call the loader would stay up
            // after a failure.
            StateHasChanged();
        }
    }
}

/*
 * Drives the /login page. It shows a full-screen loader, then after the first render stores any
 * serverUrl query value as the repository server, runs new-user initialization and decides where
 * to go. Without server info it sends the user to the repository selector. With a valid existing
 * session it signs the user in from that session under a wait cursor and navigates to the return
 * URL or home. Only when neither navigation happens does it drop the loader and show the
 * SignInServer form.
 */
using QuasaRia.SharedClientServices.RepositoryServerProvider;
using QuasaRia.WebReader.Components.DependencyInjection;
using QuasaRia.WebReader.Components.Initialization;
using QuasaRia.WebReader.Components.Loading;
using QuasaRia.WebReader.Components.Security.Authentication;
using QuasaRia.WebReader.Components.Security.Login;
using QuasaRia.WebReader.Components.WaitCursor;
using QuasaRia.WebReader.WebApp.ErrorHandling;
using QuasaRia.Web.Core.Navigation;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;

namespace QuasaRia.WebReader.WebApp.Security;

[Authorize]
[AllowAnonymous]
[Route("/login")]
public class LoginPage : QuasaRiaServicesComponentBase
{
    [Inject] private ILogger<LoginPage> logger { get; set; } = null!;
    [Inject] private IRepositoryServerProvider repositoryServerProvider { get; set; } = null!;
    [Inject] private ExecuteSafelyService executeSafely { get; set; } = null!;
    [Inject] private WaitCursorService waitCursorService { get; set; } = null!;
    [Inject] private NewAuthenticatedUserInitialization newAuthenticatedUserInitialization { get; set; } = null!;
    [Inject] private NewUserInitialization newUserInitialization { get; set; } = null!;
    [Inject] private AuthenticatedSessionDataValidator sessionValidator { get; set; } = null!;
    [Inject] private ReturnUrlNavigator returnUrlNavigator { get; set; } = null!;
    [Inject] private NavigationManager navigationManager { get; set; } = null!;

    
    /// <summary>
    /// Starts true, so the first render, and any render while a redirect is under way, shows just
    /// the loader; BuildRenderTree returns early before building the sign-in form.
    /// </summary>
    private bool loading = true;

    /// <summary>
    /// Filled from the query string: for example, /login?serverUrl=X sets this to X. It stays null
    /// when the parameter is absent, and an empty value is skipped below.
    /// </summary>
    [Parameter] [SupplyParameterFromQuery(Name = "serverUrl")] public string? serverUrlParam { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", new RenderFragment(titleBuilder =>
        {
            titleBuilder.AddContent(2, "QuasaRia Reader | Sign in");
        }));
        builder.CloseComponent();

        if (loading)
        {
            builder.OpenComponent<LoadingComponent>(3);
            builder.AddComponentParameter(4, "FullScreen", true);
            builder.CloseComponent();
            return;
        }

        builder.AddMarkupContent(5, "<div class=\"row my-3 border-bottom\"><h2>QuasaRia Report Reader</h2></div>");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "row mt-5");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "col-lg-4 mx-auto");
        builder.OpenComponent<SignInServer>(10);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }
    
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        logger.LogDebug("LoginPage - OnAfterRenderAsync. First Render: {FirstRender}", firstRender);

        if (firstRender)
        {
            var serverInfoNavigation = false;

            // The URL is stored before initialization and before the HasServerInfo check, so it is
            // already set when initialization runs and when HasServerInfo is read.
            if (!String.IsNullOrEmpty(serverUrlParam))
            {
                await repositoryServerProvider.SetRepositoryServerUrl(serverUrlParam);
            }
            
            await newUserInitialization.Initialize();

            // Check if we have a repository server
            if (repositoryServerProvider.HasServerInfo == false)
            {
                serverInfoNavigation = true;
                // No return follows, so the session check below still runs. The flag only keeps
                // the sign-in form hidden while the navigation happens.
                navigationManager.NavigateTo("repository-selector", false, false);
            }

            // Check if the user already has a session. If so load the user (most likely from an F5 user refresh).
            if (sessionValidator.IsValidSession())
            {
                serverInfoNavigation = true;
                await OnUserAuthenticatingFromExistingSessionData();
                return;
            }

            if (!serverInfoNavigation)
            {
                loading = false;
                StateHasChanged();
            }
        }
    }

    /// <summary>
    /// The await using disposes the wait cursor once sign-in finishes, even if it throws, and
    /// before navigation begins.
    /// </summary>
    private async Task OnUserAuthenticatingFromExistingSessionData()
    {
        await using ( await waitCursorService.CreateWebWaitCursor() )
        {
            await newAuthenticatedUserInitialization.SignInFromExistingSessionDataAndInitializeNewUser();
        }
        
        returnUrlNavigator.NavigateToReturnUrlOrHome();
    }
}

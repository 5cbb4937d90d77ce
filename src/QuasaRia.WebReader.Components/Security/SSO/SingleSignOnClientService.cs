/*
 * Builds the link that starts single sign-on on the chosen repository server. The callback address
 * is this app's callback page with the return URL in its query, made absolute against the app's
 * base. It is passed, together with the server URL and the browser identifier, to the navigation
 * helper.
 */
using QuasaRia.SharedClientServices.RepositoryServerProvider;
using QuasaRia.SharedClientServices.SSO;
using QuasaRia.WebReader.Components.Security.Licencing;
using Microsoft.AspNetCore.Components;
using QuasaRia.Web.Core.Navigation;
using Microsoft.AspNetCore.WebUtilities;

namespace QuasaRia.WebReader.Components.Security.SSO;

public class SingleSignOnClientService
{
    private readonly NavigationManager navigationManager;
    private readonly ReturnUrlNavigator returnUrlNavigator;
    private readonly IRepositoryServerProvider repositoryServerProvider;
    private readonly BrowserIdentifierProvider browserIdentifierProvider;

    public SingleSignOnClientService(NavigationManager navigationManager, ReturnUrlNavigator returnUrlNavigator, IRepositoryServerProvider repositoryServerProvider, BrowserIdentifierProvider browserIdentifierProvider)
    {
        this.navigationManager = navigationManager;
        this.returnUrlNavigator = returnUrlNavigator;
        this.repositoryServerProvider = repositoryServerProvider;
        this.browserIdentifierProvider = browserIdentifierProvider;
    }

    public string CreateSsoNavigationUrl()
    {
        string url = "callback";
        url = QueryHelpers.AddQueryString(url, "returnUrl", returnUrlNavigator.GetReturnUrlOrHome());
        url = navigationManager.ToAbsoluteUri(url).ToString();

        return ClientNavigationHelper.CreateStartSsoUrl(repositoryServerProvider.ServerUrl, url, browserIdentifierProvider.BrowserIdentifier.ToString());
    }
}

using QuasaRia.Web.Core.Urls;
using Microsoft.AspNetCore.Components;

namespace QuasaRia.Web.Core.Navigation;

/// <summary>
/// Reads the "returnUrl" query value of the current page; only addresses within this site are
/// followed, anything else goes to the home page.
/// </summary>
public class ReturnUrlNavigator
{
    private const string Home = "/";
    private readonly NavigationManager navigationManager;

    public ReturnUrlNavigator(NavigationManager navigationManager)
    {
        this.navigationManager = navigationManager;
    }

    public string GetReturnUrlOrHome()
    {
        if (navigationManager.TryGetQueryString<string>("returnUrl", out var returnUrl)
            && !string.IsNullOrEmpty(returnUrl)
            && navigationManager.ToAbsoluteUri(returnUrl).AbsoluteUri.StartsWith(navigationManager.BaseUri, StringComparison.OrdinalIgnoreCase))
        {
            return returnUrl;
        }

        return Home;
    }

    public void NavigateToReturnUrlOrHome()
    {
        navigationManager.NavigateTo(GetReturnUrlOrHome());
    }
}

/*
 * Reads the refresh token and repository URL from the current page's query string into a result
 * object. The first missing key stops parsing and sets ErrorMessage, which makes Success false.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.WebUtilities;

namespace QuasaRia.WebReader.Components.Security.PritenexTokenLogin;

public static class LoginFromTokenQueryParser
{
    // Query Names
    private const string refreshTokenQueryName = "nwrefreshtoken";
    private const string repositoryUrlQueryName = "repositoryUrl";
    
    // Example: /example?nwrefreshtoken=123&repositoryUrl=test
    public static LoginFromTokenQueryResult ParseFromCurrentUrl(NavigationManager navigationManager)
    {
        // Step 1 String parse for query keys
        var uri = navigationManager.ToAbsoluteUri(navigationManager.Uri);
        var queryParameters = QueryHelpers.ParseQuery(uri.Query);

        var queryResult = new LoginFromTokenQueryResult();

        // Get Refresh Token Query
        if (queryParameters.TryGetValue(refreshTokenQueryName, out var refreshTokenQuery))
        {
            // StringValues converts to a string by joining repeated values with commas. For
            // example, nwrefreshtoken=a&nwrefreshtoken=b gives "a,b".
            queryResult.RefreshToken = refreshTokenQuery;
        }
        else
        {
            queryResult.ErrorMessage = $"The Refresh Token (Query Param: {refreshTokenQueryName}) was not found in the URL.";
            return queryResult;
        }
        
        // Get RepositoryUrl Query
        if (queryParameters.TryGetValue(repositoryUrlQueryName, out var repositoryQuery))
        {
            queryResult.RepositoryUrl = repositoryQuery;
        }
        else
        {
            queryResult.ErrorMessage = $"The RepositoryUrl (Query Param: {repositoryUrlQueryName}) was not found in the URL.";
            // The repository URL is only checked once a token was found, so a URL lacking both
            // keys reports only the token error.
            return queryResult;
        }
        
        return queryResult;
    }
}

public class LoginFromTokenQueryResult
{
    public string RefreshToken { get; set; }
    public string RepositoryUrl { get; set; }
    public string ErrorMessage { get; set; }
    /// <summary>
    /// Success depends only on ErrorMessage, so a key that is present but empty still counts as
    /// success.
    /// </summary>
    public bool Success => ErrorMessage == null;
}

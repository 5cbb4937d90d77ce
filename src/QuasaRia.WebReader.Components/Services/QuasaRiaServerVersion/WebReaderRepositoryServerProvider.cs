/*
 * Holds the repository server the app talks to. Setting a server points the API connection at it
 * and asks the server for its info. Only on success does it keep the URL and info and save the URL
 * to browser storage; on failure the connection returns to the previous server and an error result
 * comes back. Clearing drops both values and the saved auth record. The populate helper picks a
 * URL from the current server, the saved one, or a lone suggestion.
 */
using QuasaRia.Core.ApiClient.Commands;
using QuasaRia.Core.ApiClient.Models.ServerVersion;
using QuasaRia.Core.QuasaRiaServerApi;
using QuasaRia.Core.GenericClasses;
using QuasaRia.Core.Web;
using QuasaRia.SharedClientServices.RepositoryServerProvider;
using QuasaRia.WebReader.Components.Security.RepositorySelector;
using QuasaRia.WebReader.Components.Security.SavedAuthInfo;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace QuasaRia.WebReader.Components.Services.QuasaRiaServerVersion;

public class WebReaderRepositoryServerProvider : IRepositoryServerProvider
{
    private const string GenericErrorMessage = "Could not communicate to QuasaRia Server when trying to get Server Info.";

    private readonly QuasaRiaServerApiConnection apiConnection;
    private readonly QuasaRiaServerCommandApi commandApi;
    private readonly SavedAuthInfoService savedAuthInfoService;
    private readonly RepositorySelectorService repositorySelectorService;
    private readonly ILogger<WebReaderRepositoryServerProvider> logger;
    /// <summary>
    /// Null until a server has been set successfully, and again after clearing; HasServerInfo tests
    /// it.
    /// </summary>
    private ServerUrl serverUrl;

    public WebReaderRepositoryServerProvider(
        QuasaRiaServerApiConnection apiConnection,
        QuasaRiaServerCommandApi commandApi,
        SavedAuthInfoService savedAuthInfoService,
        RepositorySelectorService repositorySelectorService,
        ILogger<WebReaderRepositoryServerProvider> logger)
    {
        this.apiConnection = apiConnection;
        this.commandApi = commandApi;
        this.savedAuthInfoService = savedAuthInfoService;
        this.repositorySelectorService = repositorySelectorService;
        this.logger = logger;
    }

    public QuasaRiaServerInfo ServerInfo { get; private set; }
    /// <summary>
    /// Reads serverUrl directly, so callers check HasServerInfo first while no server is set.
    /// </summary>
    public string ServerUrl => serverUrl.Url;

    public bool HasServerInfo => serverUrl is not null;

    public async Task<EmptyResult> SetRepositoryServerUrl(string repositoryUrl)
    {
        var serverUrl = new ServerUrl { Url = repositoryUrl };

        // Invalid input never reaches the connection; its validation messages are joined with ". "
        // into the error text.
        if (serverUrl.IsValid) return await SetRepositoryServerUrl(serverUrl);

        var validationMessages = serverUrl.Validate();
        return EmptyResult.Error("The provided Server URL is not valid: " +
                                 string.Join(". ", validationMessages.Select(x => x.Message)));
    }

    public async Task<EmptyResult> SetRepositoryServerUrl(ServerUrl serverUrl)
    {
        // The base URI changes before the info request, and it is set back to the previous server
        // when that request fails, while serverUrl keeps its old value.
        var switched = false;
        apiConnection.ChangeBaseUri(serverUrl);
        try
        {
            var serverInfoResult = await commandApi.ServerInfoAsync();

            if (serverInfoResult.ResultOrError.IsError)
            {
                var exception = serverInfoResult.GetCommunicationException(GenericErrorMessage);
                logger.LogWarning(exception, exception.Message);
                return EmptyResult.Error(serverInfoResult.ResultOrError.ErrorMessage);
            }

            if (serverInfoResult.Result is null)
                return EmptyResult.Error(GenericErrorMessage);

            ServerInfo = serverInfoResult.Result;
            this.serverUrl = serverUrl;
            switched = true;
        }
        catch (Exception e)
        {
            logger.LogWarning(e, GenericErrorMessage);
            return EmptyResult.Error(GenericErrorMessage);
        }
        finally
        {
            // On every failure path, including an error result, a null result or an exception,
            // switched stays false. With no earlier server, the base URI is left at the candidate.
            if (!switched && this.serverUrl is not null)
                apiConnection.ChangeBaseUri(this.serverUrl);
        }

        // Runs only after a successful switch and outside the try, so a storage failure here
        // propagates to the caller instead of becoming an error result.
        await savedAuthInfoService.SaveRepositoryUrl(serverUrl.Url);
        return EmptyResult.Success();
    }

    public async Task ClearRepositoryServer()
    {
        serverUrl = null;
        ServerInfo = null;
        await savedAuthInfoService.TryClearAuthInfo();
    }

    /// <summary>
    /// Trys to suggest a repository url to pre-populate the input field with
    /// </summary>
    public async Task<string> TryGetRepositoryServerUrlToPopulate()
    {
        if (serverUrl is not null) return ServerUrl;

        var url = await savedAuthInfoService.GetSavedRepositoryUrl();
        if (!string.IsNullOrEmpty(url)) return url;

        var suggested = repositorySelectorService.GetSuggestedRepositories();
        // Only a single suggestion is used; none or several give null, so two configured URLs
        // leave the field empty.
        return suggested.Count == 1 ? suggested.Single() : null;
    }
}

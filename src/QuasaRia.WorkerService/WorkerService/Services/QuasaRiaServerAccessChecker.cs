/*
 * Checks that the worker service can use a given server with the given credentials, returning an
 * error result at the first failed step. It validates the URL and points the passed connection at
 * it, then fetches server version info. It rejects a repository that needs upgrading, or an
 * incompatible server unless in debug mode. Finally it stores the access token and returns the
 * result of pinging the worker service API.
 */
using QuasaRia.Core;
using QuasaRia.Core.ApiClient;
using QuasaRia.Core.ApiClient.Commands;
using QuasaRia.Core.ApiClient.Models.ServerVersion;
using QuasaRia.Core.ApiClient.WorkerServices;
using QuasaRia.Core.QuasaRiaServerApi;
using QuasaRia.Core.GenericClasses;
using QuasaRia.Core.Scheduler.Models;
using QuasaRia.Core.Web;
using IResult = QuasaRia.Core.GenericClasses.IResult;

namespace QuasaRia.WorkerService.Services;

public static class QuasaRiaServerAccessChecker
{
    public static async Task<IResult> Validate(CredentialsModel model, QuasaRiaServerApiConnection apiConnection)
    {
        // Webserver address is accessible, check QuasaRia Webserver credentials & Api compatibility/access

        var serverUrl = new ServerUrl
        {
            Url = model.QuasaRiaServerBaseUrl
        };

        if (!serverUrl.IsValid)
        {
            var validationMessages = serverUrl.Validate();
            // Joins the messages with ". ", so messages A and B give "...not valid: A. B".
            return EmptyResult.Error("The provided Server URL is not valid: " + string.Join(". ", validationMessages.Select(x => x.Message)));
        }

        // Changes the caller's connection before any server call, so the connection keeps the new
        // base URI even when a later check fails.
        apiConnection.ChangeBaseUri(serverUrl);

        var serverCommandApi = new QuasaRiaServerCommandApi(apiConnection);

        var serverVersionInfo = serverCommandApi.ServerInfo();

        if (!serverVersionInfo.ResultOk) return EmptyResult.Error("Could not retrieve the version information from QuasaRia Server.");

        if (serverVersionInfo.Result.RepositoryRequiresUpgrade)
            return EmptyResult.Error("The repository requires upgrading, please visit QuasaRia Server to do so.");

        var compatible = serverVersionInfo.Result.IsClientCompatible() || Core.RuntimeInfo.ConfigurationMode.IsDebug;

        if (!compatible) return EmptyResult.Error(serverVersionInfo.Result.GetWarningMessage());

        apiConnection.SaveTokens(new TokenSetModel
        {
            AccessToken = model.AccessToken
        });

        var workerServiceApi = new WorkerServiceApi(apiConnection);

        var pingResult = await workerServiceApi.PingAsync();

        return pingResult.ResultOrError;
    }
}

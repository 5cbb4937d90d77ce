/*
 * Base class for controller clients that talk JSON to the server over a shared connection's
 * HttpClient. Every sync and async verb helper funnels into ApiAction. ApiAction reauthenticates
 * if needed, builds a request with the model serialized by this instance's settings, and sends it.
 * If the result says a login is required, it reauthenticates once and resends a freshly built
 * request. The sync helpers block on that same async path, and response bodies are deserialized
 * only for successful JSON replies; otherwise the type's default value goes into the result.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

using QuasaRia.Core.Contracts;
using QuasaRia.Core.Exceptions;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.QuasaRiaServerApi;
using QuasaRia.Core.GenericClasses;
using QuasaRia.Core.Helpers;
using QuasaRia.Core.RuntimeInfo;
using QuasaRia.Core.Utilities;

using Newtonsoft.Json;

namespace QuasaRia.Core.ApiClient
{
    public abstract class QuasaRiaServerControllerApi
    {
        private const string ExpectedContentType = "application/json";

        protected readonly QuasaRiaServerApiConnection apiConnection;

        /// <summary>
        /// Chains to the connection-checking constructor first, then adopts the caller's settings
        /// object and overwrites its SerializationBinder, so the passed-in settings are changed
        /// too.
        /// </summary>
        public QuasaRiaServerControllerApi(QuasaRiaServerApiConnection apiConnection, JsonSerializerSettings jsonSerializerSettings) : this(apiConnection)
        {
            Contract.RequiresNotNull(jsonSerializerSettings, nameof(jsonSerializerSettings));

            serializerSettings = jsonSerializerSettings;
            serializerSettings.SerializationBinder = messageTypesBinder;
        }

        /// <summary>
        /// One binder instance shared by every controller and attached to whichever settings object
        /// an instance ends up using.
        /// </summary>
        private static readonly ServerMessageTypesBinder messageTypesBinder = new ServerMessageTypesBinder();

        /// <summary>
        /// With TypeNameHandling.Auto, Json.NET writes and reads $type names wherever the runtime
        /// type differs from the declared one, which is why the binder is set here.
        /// </summary>
        protected readonly JsonSerializerSettings serializerSettings = new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.Auto, SerializationBinder = messageTypesBinder };

        public QuasaRiaServerControllerApi(QuasaRiaServerApiConnection apiConnection)
        {
            // The null-conditional makes a null connection fail the same check as null
            // credentials.
            Contract.RequiresNotNull(apiConnection?.ApiCredentials, nameof(apiConnection.ApiCredentials));

            this.apiConnection = apiConnection;
        }

        protected async Task<QuasaRiaServerApiResult<T>> ApiGetAsync<T>(string relativeUri)
        {
            return await ApiAction<T>(relativeUri, null, HttpMethod.Get);
        }

        protected async Task<QuasaRiaServerApiResult<T>> ApiPostAsync<T>(string relativeUri, object model = null)
        {
            return await ApiAction<T>(relativeUri, model, HttpMethod.Post);
        }

        protected QuasaRiaServerApiResult<T> ApiGet<T>(string relativeUri)
        {
            return ApiActionSync<T>(relativeUri, null, HttpMethod.Get);
        }

        protected QuasaRiaServerApiResult<T> ApiPost<T>(string relativeUri, object model)
        {
            return ApiActionSync<T>(relativeUri, model, HttpMethod.Post);
        }

        protected QuasaRiaServerApiResult<T> ApiPut<T>(string relativeUri, object model)
        {
            return ApiActionSync<T>(relativeUri, model, HttpMethod.Put);
        }

        protected QuasaRiaServerApiResult<bool> ApiDelete(string relativeUri)
        {
            return ApiActionSync<bool>(relativeUri, null, HttpMethod.Delete);
        }

        /// <summary>
        /// RunSync wraps the async call so synchronous callers can block on it.
        /// </summary>
        private QuasaRiaServerApiResult<T> ApiActionSync<T>(string relativeUri, object model, HttpMethod httpMethod)
        {
            // We need to run this inside a task otherwise we'll cause a deadlock
            return AsyncHelper.RunSync(async () => await ApiAction<T>(relativeUri, model, httpMethod));
        }

        private async Task<QuasaRiaServerApiResult<T>> ApiAction<T>(string relativeUri, object model, HttpMethod httpMethod)
        {
            // Fails with QuasaRiaException before any network activity when the connection is not
            // configured.
            Contract.Requires<QuasaRiaException>(apiConnection.IsConfigured, "The QuasaRia Server API client has not been configured yet.");

            QuasaRiaServerApiResult<T> result = null;

            // These login endpoints skip the pre-check because reauthenticating would itself call
            // them.
            if (relativeUri != "Api/Authentication/Login"
                && relativeUri != "Api/Authentication/LoginWindowsAuthentication"
                && relativeUri != "Api/Authentication/LoginWithPritenexRefreshToken"
                && relativeUri != "Api/SingleSignOn/SignInChallengeResponse")
            {
                // Login API Call are a exception to the ApiAction concept (and need to be listed explicitly here)
                // Need to explicitly exclude these so we don't get stuck in an infinite loop
                await apiConnection.ReauthenticateIfNeeded();
            }

            var url = CreateUri(relativeUri);

            // A request message cannot be sent twice by HttpClient, so the retry below builds a
            // new one from the same method, URL and model.
            using (var request = CreateRequestMessage(httpMethod, url, model))
            {
                T defaultValue = default(T);
                result = await SendRequestToServer(defaultValue, request);

                // Only one retry happens; if the retried call also needs a login, that result is
                // returned as is.
                if (result.RequiresLogin)
                {
                    // Retry using currently configured logon credentials
                    await apiConnection.Reauthenticate();

                    using (var retryRequest = CreateRequestMessage(httpMethod, url, model))
                    {
                        result = await SendRequestToServer(defaultValue, retryRequest);
                        return result;
                    }
                }
            }

            return result;
        }

        private HttpRequestMessage CreateRequestMessage(HttpMethod httpMethod, Uri uri, object model)
        {
            var result = new HttpRequestMessage(httpMethod, uri);
            // A null model sends no body, which is what the GET and DELETE helpers rely on.
            if (model != null)
            {
                result.Content = new StringContent(JsonConvert.SerializeObject(model, serializerSettings), Encoding.UTF8, ExpectedContentType);
            }
            return result;
        }

        private async Task<QuasaRiaServerApiResult<T>> SendRequestToServer<T>(T defaultValue, HttpRequestMessage request)
        {
            QuasaRiaServerApiResult<T> result = null;

            try
            {
                HttpResponseMessage apiResponse = await apiConnection.HttpClient.SendAsync(request);
                result = await QuasaRiaServerApiResult<T>.CreateFromApiResult(await DeserializeApiResult(apiResponse, defaultValue), apiResponse);
            }
            catch (AggregateException ex)
            {
                HandleHttpRequestException(ex);
                throw;
            }

            return result;
        }

        protected Uri CreateUri(string relativeUri)
        {
            return UriUtilities.CreateUri(apiConnection.BaseUri, relativeUri);
        }

        private async Task<T> DeserializeApiResult<T>(HttpResponseMessage apiResponse, T defaultValue)
        {
            var result = defaultValue;

            // For NullApiResult the body is never read, and the default value is returned even for
            // failed responses.
            if (typeof(NullApiResult) == typeof(T))
            {
                return result;
            }

            if (apiResponse.IsSuccessStatusCode)
            {
                // The media type must match exactly; a missing header or, for example, text/plain
                // yields the default value rather than an error.
                if (apiResponse.Content.Headers.ContentType?.MediaType == ExpectedContentType)
                {
                    var content = await apiResponse.Content.ReadAsStringAsync();
                    // On .NET Framework, every occurrence of System.Private.CoreLib in the raw
                    // text becomes mscorlib, so core type names embedded in $type values can
                    // resolve there.
                    if (RuntimeInfo.DotNetVersion.IsNetFramework)
                    {
                        content = content.Replace("System.Private.CoreLib", "mscorlib");
                    }

                    result = JsonConvert.DeserializeObject<T>(content, serializerSettings);
                }
            }

            return result;
        }

        private void HandleHttpRequestException(AggregateException ex)
        {
            // A blank message means nothing is thrown here, and the caller's throw rethrows the
            // original exception.
            string message = HttpRequestHelper.HttpRequestExceptionMessage(ex, apiConnection.BaseUri);
            if (!string.IsNullOrWhiteSpace(message))
            {
                throw new QuasaRiaServerCommunicationException(message);
            }
        }
    }
}

/*
 * Calls a gateway's HTTP API for status checks, authentication tests, table metadata and query
 * execution, keeping one HttpClient that is rebuilt only when the base address or the bearer token
 * changes. SetGatewayBaseUrl must be called first, because no client exists until a base address
 * is set. GetTableMetadataAsync and ExecuteQueryAsync first refresh the bearer token from the
 * server connection resolved through the service provider, then post the model as JSON. Ping,
 * HealthCheck and TestAuthentication reuse whatever header the client already carries. Non-success
 * responses throw, either through EnsureSuccessStatusCode or as a GatewayException from
 * HealthCheck.
 */
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway.Models;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.QuasaRiaServerApi;
using QuasaRia.Core.Gateway.Errors;
using QuasaRia.Core.Gateway.Models;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace QuasaRia.Core.Gateway
{
    public class GatewayServiceApiClient : IGatewayServiceApiClient
    {
        /// <summary>
        /// Applied to each client RegenerateHttpClient builds, so any request still running after
        /// two minutes is cancelled by HttpClient.
        /// </summary>
        private static readonly TimeSpan HttpClientTimeout = TimeSpan.FromMinutes(2);
        private const string HealthCheckUrl = "Status";
        // The gateway answers reachability on its anonymous Status route; it has no Ping route.
        private const string PingUrl = "Status";
        /// <summary>
        /// These are relative paths with no leading slash, resolved against the base address that
        /// SetGatewayBaseUrl forces to end in '/'.
        /// </summary>
        private const string TestAuthenticationUrl = "DataSource/TestAuthentication";
        private const string TableMetadataUrl = "DataSource/TableMetadata";
        private const string ExecuteQueryUrl = "DataSource/ExecuteQuery";

        protected readonly IServiceProvider serviceProvider;
        private Uri baseAddress;
        private AuthenticationHeaderValue authenticationHeader;
        /// <summary>
        /// Null until SetGatewayBaseUrl runs, then replaced with a new instance whenever the
        /// address or the token changes.
        /// </summary>
        private HttpClient httpClient;

        public GatewayServiceApiClient(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }

        public void SetGatewayBaseUrl(string baseUrl)
        {
            //Add trailing slash if not there
            if (!baseUrl.EndsWith("/"))
            {
                // Example: a base ending in '/gw' becomes '/gw/', so 'Status' resolves to
                // '/gw/Status'. Without the slash, relative resolution would drop the 'gw' segment
                // and hit '/Status'.
                baseUrl += "/";
            }

            this.baseAddress = new Uri(baseUrl);

            // Rebuilds the client for the new address while keeping any bearer header already
            // obtained.
            RegenerateHttpClient();
        }

        /// <summary>
        /// Needs SetGatewayBaseUrl first. Any success status on the Status route counts as
        /// reachable, and no token refresh happens.
        /// </summary>
        public async Task<bool> Ping()
        {
            var response = await httpClient.GetAsync(PingUrl);
            return response.IsSuccessStatusCode;
        }

        public async Task<IEnumerable<Table>> GetTableMetadataAsync(GatewayEntityInfoCommandModel gatewayEntityInfoCommandModel, CancellationToken cancellationToken)
        {
            // Refreshes the token before the call, so the request carries the current bearer
            // header, or none when the server connection is not authenticated.
            await AuthenticateApiClient();

            var content = new StringContent(JsonConvert.SerializeObject(gatewayEntityInfoCommandModel), Encoding.UTF8, "application/json");

            var response = await httpClient.PostAsync(TableMetadataUrl, content);
            response.EnsureSuccessStatusCode();

            var clientData = await response.Content.ReadAsStringAsync();

            // A JSON body of 'null' yields null here rather than an empty list.
            return JsonConvert.DeserializeObject<List<Table>>(clientData);
        }

        public async Task<string> ExecuteQueryAsync(GatewayCommandModel gatewayCommandModel, CancellationToken cancellationToken)
        {
            await AuthenticateApiClient();

            var content = new StringContent(JsonConvert.SerializeObject(gatewayCommandModel), Encoding.UTF8, "application/json");

            var response = await httpClient.PostAsync(ExecuteQueryUrl, content, cancellationToken);
            response.EnsureSuccessStatusCode();

            // Returns the raw response body unparsed, leaving its format to the caller.
            return await response.Content.ReadAsStringAsync();
        }

        public async Task<GatewayServiceHealthCheckModel> HealthCheck()
        {
            var apiResult = await httpClient.GetAsync(HealthCheckUrl);
            // The body is read before the status check but is only parsed on success; on failure
            // only the status code goes into the exception.
            var resultText = await apiResult.Content.ReadAsStringAsync();

            if (!apiResult.IsSuccessStatusCode)
            {
                throw new GatewayException($"Api responded with code: {apiResult.StatusCode}");
            }

            return JsonConvert.DeserializeObject<GatewayServiceHealthCheckModel>(resultText);
        }

        /// <summary>
        /// Posts with the header already on the client and does not refresh the token. An empty or
        /// missing body yields a default model (Success false, Message null), and a non-success
        /// status throws HttpRequestException from PostRequest.
        /// </summary>
        public async Task<DataSourceResultModel> TestAuthentication(GatewayCommandModel gatewayCommandModel)
        {
            var result = new DataSourceResultModel();

            var responseString = await PostRequest(TestAuthenticationUrl, gatewayCommandModel);

            if (!string.IsNullOrEmpty(responseString))
            {
                result = JsonConvert.DeserializeObject<DataSourceResultModel>(responseString);
            }

            return result;
        }

        /// <summary>
        /// Clearing the header when there is no token lets RegenerateHttpClient see the change and
        /// build a client without Authorization.
        /// </summary>
        protected async Task AuthenticateApiClient()
        {
            var accessToken = await GetValidQuasaRiaServerAccessToken();

            if (string.IsNullOrEmpty(accessToken))
            {
                authenticationHeader = null;
            }
            else
            {
                authenticationHeader = new AuthenticationHeaderValue("Bearer", accessToken);
            }

            RegenerateHttpClient();
        }

        /// <summary>
        /// Resolves the server connection on every call, and GetRequiredService throws if it is not
        /// registered. Returns null when the connection is not authenticated; otherwise awaits
        /// ReauthenticateIfNeeded before reading the access token. Virtual so subclasses can supply
        /// the token.
        /// </summary>
        protected virtual async Task<string> GetValidQuasaRiaServerAccessToken()
        {
            var quasariaServerApiCredentials = serviceProvider.GetRequiredService<QuasaRiaServerApiConnection>();

            if (!quasariaServerApiCredentials.IsAuthenticated)
            {
                return null;
            }

            await quasariaServerApiCredentials.ReauthenticateIfNeeded();

            return quasariaServerApiCredentials.ApiCredentials.AccessToken;
        }

        private void RegenerateHttpClient()
        {
            // Nothing is built before a base address is set, so a token refresh on its own leaves
            // httpClient null.
            if (this.baseAddress == null)
            {
                return;
            }

            // Check if HttpClient needs to be recreated (when uri and/or authentication header changes)
            if (httpClient != null &&
                httpClient.BaseAddress == this.baseAddress &&
                string.Equals(authenticationHeader?.Parameter, httpClient?.DefaultRequestHeaders?.Authorization?.Parameter))
            {
                // The client is reused when both the address and the token string match. Two null
                // tokens count as equal, so an unauthenticated client is kept.
                return;
            }

            httpClient = new HttpClient();
            httpClient.Timeout = HttpClientTimeout;
            httpClient.BaseAddress = this.baseAddress;

            if (authenticationHeader != null)
            {
                // As a default header it goes on every later request made with this client.
                httpClient.DefaultRequestHeaders.Authorization = authenticationHeader;
            }
        }

        /// <summary>
        /// Uses whatever Authorization header the client currently has, and a non-success status
        /// throws HttpRequestException.
        /// </summary>
        protected async Task<string> PostRequest(string relativePath, object model)
        {
            var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");

            var response = await httpClient.PostAsync(relativePath, content);
            response.EnsureSuccessStatusCode();

            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// GET counterpart of PostRequest, with the same throw on a non-success status.
        /// </summary>
        protected async Task<string> GetRequest(string relativePath)
        {
            var response = await httpClient.GetAsync(relativePath);
            response.EnsureSuccessStatusCode();

            return await response.Content.ReadAsStringAsync();
        }
    }
}

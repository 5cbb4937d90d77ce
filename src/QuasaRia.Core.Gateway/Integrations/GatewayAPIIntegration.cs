/*
 * Base class for gateway data source integrations. Each instance owns one HttpClient bound to the
 * configured endpoint, and subclasses implement authentication, schema reading, table download and
 * reporting on top of the protected GET and POST helpers. Both helpers log the endpoint, turn any
 * non-success response into a GatewayException carrying the status, reason and body, and otherwise
 * return the body as a string. The POST helper first adds a Basic header when the data source uses
 * basic authentication.
 */
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Entities;
using QuasaRia.Core.Data.Connections.DatabaseConnections.SqlServer;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway.Models;
using QuasaRia.Core.Gateway.Errors;
using QuasaRia.Core.Gateway.Models;
using QuasaRia.Core.IoC;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace QuasaRia.Core.Gateway.Integrations
{
    public abstract class GatewayAPIIntegration
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromMinutes(2);
        /// <summary>
        /// Resolved from the global container when the instance is created, so the container must
        /// be set up before any subclass is constructed.
        /// </summary>
        private readonly ILogger<GatewayAPIIntegration> logger = IocContainer.Instance.Get<ILogger<GatewayAPIIntegration>>();

        public const string TableKeyIdentifier = "FC_KEY";

        public GatewayDataSourceModel DatasourceConfig;
        protected readonly HttpClient httpClient;

        public GatewayAPIIntegration(GatewayCommandModel model)
        {
            //All Gateway DataSources are API Based, Initialise the HTTPClient
            DatasourceConfig = model;
            httpClient = new HttpClient();
            // EndpointUrl must be an absolute URI; new Uri throws on null or relative text, so
            // construction fails before any call is made.
            httpClient.BaseAddress = new Uri(DatasourceConfig.EndpointUrl);
            httpClient.Timeout = Timeout;
        }

        public abstract Task InitialiseHttpClient();
        public abstract Task InitializeAsync(GatewayInitialisationCommandModel model, string metadataLocation);
        public abstract Task<DataSourceResultModel> Authenticate();
        public abstract Task DoOAuth2(HttpClient client);
        public abstract Dictionary<string, string> ReadTableSchema(Table table);
        public abstract Task<DataTable> DownloadTableData(Table table, Dictionary<string, string> columnTypes);

        public abstract Task<Dictionary<string, DataTable>> RunReport(GatewayQueryCommandModel model, SqlServerDatabaseConnection sqlServerDatabaseConnection);

        /// <summary>
        /// Get relative path
        /// </summary>
        protected async Task<string> APIGetCall(string endpoint)
        {
            logger.LogDebug("{Service} doing a HTTP POST {Endpoint}", nameof(GatewayAPIIntegration), endpoint);

            var subResultSet = await httpClient.GetAsync(endpoint);

            if (!subResultSet.IsSuccessStatusCode)
            {
                // The response body is read into the message so the gateway's own error text
                // reaches both the log and the exception.
                var errorMsg = $"Error: {subResultSet.StatusCode} Endpoint: {endpoint} Reason: {subResultSet.ReasonPhrase} Message: {await subResultSet.Content.ReadAsStringAsync()}";

                logger.LogError(errorMsg);

                throw new GatewayException(errorMsg);
            }

            return await subResultSet.Content.ReadAsStringAsync();
        }

        protected virtual async Task<string> APIPostCall(string endpoint, string encodedBody)
        {
            // The header is set on the shared client's defaults, so it stays on for later GET
            // calls too. Example: user 'u' with password 'p' gives 'u:p', which is sent as 'Basic
            // dTpw'.
            if (DatasourceConfig.GatewayAuthenticationType == GatewayAuthenticationTypeEnum.BasicAuth)
            {
                var authString = DatasourceConfig.Username + ":" + DecryptPassword(DatasourceConfig.EncryptedPassword);
                authString = Convert.ToBase64String(Encoding.ASCII.GetBytes(authString));
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", authString);
            }

            logger.LogDebug("{Service} doing a HTTP POST {Endpoint}", nameof(GatewayAPIIntegration), endpoint);
            // The body is sent as ASCII bytes with no content type set, and any character outside
            // ASCII becomes '?'.
            var charByteArray = new ByteArrayContent(Encoding.ASCII.GetBytes(encodedBody));

            var subResultSet = await httpClient.PostAsync(endpoint, charByteArray);

            if (!subResultSet.IsSuccessStatusCode)
            {
                var errorMsg = $"Error: {subResultSet.StatusCode} Reason: {subResultSet.ReasonPhrase} Message: {await subResultSet.Content.ReadAsStringAsync()}";

                logger.LogError("Failed to initialise working db from ERP. " + errorMsg);

                throw new GatewayException(errorMsg);
            }

            return await subResultSet.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Builds a new GatewayDataSource on each call and delegates to its DecryptPassword.
        /// </summary>
        protected string DecryptPassword(string encryptedPassword)
        {
            var dataSource = new QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway.GatewayDataSource();
            return dataSource.DecryptPassword(encryptedPassword);
        }
    }
}

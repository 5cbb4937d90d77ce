using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Entities;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway.Models;
using QuasaRia.Core.Data;
using QuasaRia.Core.Gateway.Errors;
using QuasaRia.Core.Gateway.Models;
using Newtonsoft.Json.Linq;

namespace QuasaRia.Core.Gateway.Integrations.Acumatica
{
    /// <summary>
    /// Acumatica ERP through its OData v4 service (ODatav4/ below the endpoint URL).
    /// </summary>
    public class AcumaticaIntegration : ODataIntegrationV2
    {
        private const string ODataRoot = "ODatav4/";
        private const string TokenEndpoint = "identity/connect/token";

        public AcumaticaIntegration(GatewayCommandModel model) : base(model)
        {
        }

        /// <summary>
        /// Reads the OData service document; a refused sign-in throws a GatewayException holding
        /// the service's answer.
        /// </summary>
        public override async Task<DataSourceResultModel> Authenticate()
        {
            await APIGetCall(ODataRoot);
            return new DataSourceResultModel { Success = true, Message = "Authentication succeeded." };
        }

        /// <summary>
        /// Gets a bearer token for the user through the OAuth 2.0 password grant. The
        /// authentication data holds the client as "clientId:clientSecret".
        /// </summary>
        public override async Task DoOAuth2(HttpClient client)
        {
            var clientData = DecryptPassword(DatasourceConfig.EncryptedAuthenticationData).Split(new[] { ':' }, 2);
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "grant_type", "password" },
                { "client_id", clientData[0] },
                { "client_secret", clientData.Length > 1 ? clientData[1] : string.Empty },
                { "username", DatasourceConfig.Username },
                { "password", DecryptPassword(DatasourceConfig.EncryptedPassword) },
                { "scope", "api" }
            });

            var response = await client.PostAsync(TokenEndpoint, form);
            var body = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                throw new GatewayException($"Error: {response.StatusCode} Endpoint: {TokenEndpoint} Reason: {response.ReasonPhrase} Message: {body}");
            }

            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", JObject.Parse(body).Value<string>("access_token"));
        }
    }
}

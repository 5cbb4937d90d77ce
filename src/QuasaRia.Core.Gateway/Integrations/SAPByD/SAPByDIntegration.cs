using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Entities;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway.Models;
using QuasaRia.Core.Data;
using QuasaRia.Core.Gateway.Errors;
using QuasaRia.Core.Gateway.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace QuasaRia.Core.Gateway.Integrations.SAPByD
{
    /// <summary>
    /// SAP Business ByDesign through one of its OData v2 services; the endpoint URL is the
    /// service root.
    /// </summary>
    public class SAPByDIntegration : ODataIntegrationV2
    {
        public SAPByDIntegration(GatewayCommandModel model) : base(model)
        {
        }

        /// <summary>
        /// Reads the service document; a refused sign-in throws a GatewayException holding the
        /// service's answer.
        /// </summary>
        public override async Task<DataSourceResultModel> Authenticate()
        {
            await APIGetCall(string.Empty);
            return new DataSourceResultModel { Success = true, Message = "Authentication succeeded." };
        }

        /// <summary>
        /// The service signs in with OAuth 2.0 only through SAML bearer assertions, which the
        /// gateway does not hold.
        /// </summary>
        public override Task DoOAuth2(HttpClient client)
        {
            throw new GatewayException("SAP Business ByDesign data sources sign in with basic authentication.");
        }

        /// <summary>
        /// Metadata files (.xml) are read as the base reads them; otherwise the service's own
        /// metadata (beside its collections) is read.
        /// </summary>
        public override async Task InitializeAsync(GatewayInitialisationCommandModel model, string metadataEndpoint)
        {
            if (metadataEndpoint != null && metadataEndpoint.Contains(".xml"))
            {
                await base.InitializeAsync(model, metadataEndpoint);
                return;
            }

            metadata = XDocument.Parse(await APIGetCall(metadataEndpoint ?? "$metadata"));
        }

        /// <summary>
        /// OData v2 answers with the rows in "d.results".
        /// </summary>
        protected override void ExtractDataTablesfromJson(GatewayQueryCommandModel model, string json)
        {
            var rows = JsonConvert.DeserializeObject<JObject>(json).SelectToken("d.results") as JArray ?? new JArray();
            ExtractDataFromJsonArray(model, new DataTable(), model.ErpTables.First().ColumnTypes, rows);
        }
    }
}

/*
 * Epicor service layer connection: an endpoint URL, an API key and a default company, on top of
 * the shared API credentials.
 */
namespace QuasaRia.Core.ApiClient.Models.RepositoryObjects.Connections.DataSources.ApiDataSources.Epicor
{
    public class EpicorServiceLayerDataSourceModel : ApiDataSourceModel
    {
        public string EndpointUrl { get; set; }

        public string XApiKey { get; set; }

        public string DefaultCompany { get; set; }
    }
}

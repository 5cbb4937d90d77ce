/*
 * Describes a data source reached through a gateway. It records which provider sits behind the
 * gateway, the gateway's identifier and endpoint URL, and an authentication type with its
 * encrypted data. It also names a working database and inherits the base credentials and page
 * size.
 */
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway.Models;

namespace QuasaRia.Core.ApiClient.Models.RepositoryObjects.Connections.DataSources.ApiDataSources.Gateway
{
    public class GatewayDataSourceModel : ApiDataSourceModel
    {
        public GatewayDataSourceProviderEnum DataSourceProviderIdentifier { get; set; }
        public string GatewayIdentifier { get; set; }
        public string EndpointUrl { get; set; }
        public GatewayAuthenticationTypeEnum GatewayAuthenticationType { get; set; }
        public string EncryptedAuthenticationData { get; set; }
        public string WorkingDatabaseName { get; set; }
    }
}

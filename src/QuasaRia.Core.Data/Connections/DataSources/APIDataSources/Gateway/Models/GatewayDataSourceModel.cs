/*
 * Holds two JSON models: the stored record of a gateway (provider, endpoint, authentication,
 * encrypted credentials and working database) and a gateway's SQL Server connection settings.
 * GatewayCommandModel inherits the first and pairs its WorkingDatabaseName with the second to
 * build connection strings.
 */
using QuasaRia.Core.Data.Connections.DatabaseConnections.SqlServer;
using Newtonsoft.Json;
using System;

namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway.Models
{
    /// <summary>
    /// A database representation of the gateway for storage in our configuration DB
    /// </summary>
    [JsonObject]
    public class GatewayDataSourceModel
    {
        
        public GatewayDataSourceProviderEnum DataSourceProviderIdentifier { get; set; }

        public string GatewayIdentifier { get; set; } = string.Empty;

        public string EndpointUrl { get; set; } = string.Empty;

        /// <summary>
        /// A new record defaults to BasicAuth until it is set otherwise.
        /// </summary>
        public GatewayAuthenticationTypeEnum GatewayAuthenticationType { get; set; } = GatewayAuthenticationTypeEnum.BasicAuth;

        public string EncryptedAuthenticationData { get; set; } = string.Empty;

        public string Username { get; set; } = string.Empty;

        public string EncryptedPassword { get; set; } = string.Empty;

        /// <summary>
        /// Used as the Initial Catalog when GatewayCommandModel builds its connection string.
        /// </summary>
        public string WorkingDatabaseName { get; set; } = string.Empty;

        public string LookupRefreshTime { get; set; } = String.Empty;
    }

    [JsonObject]
    public class GatewayDataSourceSQLServerModel
    {

        private string _dataSource = string.Empty;

        public string DataSource { get => _dataSource; set => _dataSource = value; }

        /// <summary>
        /// Only SpecificUsernameAndPassword adds the username and password to the connection
        /// string; any other value yields Integrated Security=SSPI.
        /// </summary>
        public SecurityMode AuthenticationType { get; set; }

        public string Username { get; set; } = string.Empty;

        /// <summary>
        /// Passed to SqlServerDatabaseConnection.DecryptPassword before use.
        /// </summary>
        public string EncryptedPassword { get; set; } = string.Empty;

        public int ConnectTimeout { get; set; }

        /// <summary>
        /// When true, the connection string gets Encrypt=True.
        /// </summary>
        public bool SSLEncryptConnection { get; set; }

        /// <summary>
        /// When true, the connection string gets TrustServerCertificate=True.
        /// </summary>
        public bool TrustSSLServerCertificate { get; set; }
    }
}

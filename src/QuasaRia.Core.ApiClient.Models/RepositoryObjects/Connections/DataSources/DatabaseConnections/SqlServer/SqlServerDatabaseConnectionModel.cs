using QuasaRia.Core.Data.Connections.DatabaseConnections.SqlServer;

namespace QuasaRia.Core.ApiClient.Models.RepositoryObjects.Connections.DataSources.DatabaseConnections.SqlServer
{
    /// <summary>
    /// Model connection to SQL Server, using any Login authentication style (SQL server, Windows, AAD, etc.)
    /// </summary>
    public class SqlServerDatabaseConnectionModel : DatabaseConnectionModel
    {
        /// <summary>
        /// For SQL Server, username (i.e. any SQL account, Windows authentication, or AAD)
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// For SQL Server, password (note, this should be encrypted)
        /// </summary>
        public string EncryptedPassword { get; set; }

        /// <summary>
        /// Authentication type (i.e. SQL Server, Windows)
        /// </summary>
        public SecurityMode AuthenticationType { get; set; }

        /// <summary>
        /// If not empty, then the database to connect to.
        /// </summary>
        public string DatabaseName { get; set; }

        /// <summary>
        /// The server to connect to.
        /// </summary>
        public string DataSource { get; set; }

        /// <summary>
        /// Connection timeout in seconds
        /// </summary>
        public int ConnectTimeout { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to save credentials to the database for central use.
        /// </summary>
        public bool SaveCredentials { get; set; } = true;
        /// <summary>
        /// If supported, should the connection be encrypted (DEFAULT:false)
        /// </summary>
        public bool SSLEncryptConnection { get; set; }
        /// <summary>
        /// If supported, should the server cert be trusted (DEFAULT:false)
        /// </summary>
        public bool TrustSSLServerCertificate { get; set; }
    }
}

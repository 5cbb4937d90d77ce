namespace QuasaRia.Core.ApiClient.Models.RepositoryObjects.Connections.DataSources.DatabaseConnections
{
    /// <summary>
    /// Base database model for any class that uses a database as a source
    /// </summary>
    public class DatabaseConnectionModel : DataSourceModel
    {
        /// <summary>
        /// Indicates whether this connection is using a server database record allocation
        /// schema architecture (i.e. client portions of a record live on the client, all
        /// shared portions live in a central server database)
        /// </summary>
        public bool EnableThreeTierArchitecture { get; set; }
    }
}

/*
 * SAP HANA database connection: server, port, instance and database name, plus its own username
 * and encrypted password, since it extends DatabaseConnectionModel directly.
 */
namespace QuasaRia.Core.ApiClient.Models.RepositoryObjects.Connections.DataSources.DatabaseConnections.SapHana
{
    public class SapHanaDatabaseConnectionModel : DatabaseConnectionModel
    {
        public string Server { get; set; }
        public int Port { get; set; }
        public string Username { get; set; }
        public string EncryptedPassword { get; set; }
        public string DatabaseName { get; set; }
        public string Instance { get; set; }
    }
}

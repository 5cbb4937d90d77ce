/*
 * Builds a SQL Server connection string for a gateway command by combining the attached SQL Server
 * settings with the inherited WorkingDatabaseName. When specific credentials are configured, the
 * stored password is decrypted through SqlServerDatabaseConnection first.
 */
using QuasaRia.Core.Data.Connections.DatabaseConnections.SqlServer;
using Newtonsoft.Json;
using System.Text;

namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway.Models
{
    /// <summary>
    /// The base class for commands sent to the gateway - includes the properties required by all gateway commands
    /// </summary>
    [JsonObject]
    public class GatewayCommandModel : GatewayDataSourceModel
    {
        /// <summary>
        /// Has no initialiser, so it must be set before GetConnectionString is called, since that
        /// method dereferences it immediately.
        /// </summary>
        public GatewayDataSourceSQLServerModel GatewayDataSourceSQLServerModel { get; set; }

        public string GetConnectionString()
        {
            // Now build the connection string
            StringBuilder connectionString = new StringBuilder();

            // The catalog comes from the inherited WorkingDatabaseName rather than from the SQL
            // Server model.
            connectionString.Append("Data Source=" + GatewayDataSourceSQLServerModel.DataSource + ";Initial Catalog=" + WorkingDatabaseName + ";");

            // Any SecurityMode other than SpecificUsernameAndPassword falls through to integrated
            // security.
            if (GatewayDataSourceSQLServerModel.AuthenticationType == SecurityMode.SpecificUsernameAndPassword)
            {
                var connection = new SqlServerDatabaseConnection();
                // The decrypted value goes straight into the returned string.
                var pw = connection.DecryptPassword(GatewayDataSourceSQLServerModel.EncryptedPassword);

                connectionString.Append("User id=" + GatewayDataSourceSQLServerModel.Username + ";Password=" + pw + ";");
            }
            else
            {
                connectionString.Append("Integrated Security=SSPI;");
            }

            // For example, a DataSource of "srv", a WorkingDatabaseName of "Sales", integrated
            // security and encryption give "Data Source=srv;Initial Catalog=Sales;Integrated
            // Security=SSPI;Encrypt=True;".
            if (GatewayDataSourceSQLServerModel.SSLEncryptConnection)
            {
                connectionString.Append("Encrypt=True;");
                
            }

            if (GatewayDataSourceSQLServerModel.TrustSSLServerCertificate)
            {
                connectionString.Append("TrustServerCertificate=True;");
            }

            return connectionString.ToString();
        }
    }
}

/*
 * Converts between SAP HANA connection-string settings and the fields of a
 * SapHanaDatabaseConnection using HanaConnectionStringBuilder. Build writes server-and-port,
 * database, user and password into a named ConnectionStringSettings. Parse reads them back,
 * splitting the server at the colon and encrypting the password before storing it.
 */
using System.Configuration;
using QuasaRia.Core.Data.Connections.DatabaseConnections.SapHana;
using QuasaRia.Core.Extensions;
using Sap.Data.Hana;

namespace QuasaRia.Web.Core.Data.Hana
{    
    public class SapHanaConnectionStringBuilder : ISapHanaConnectionStringSettingsBuilder
    {
        public ConnectionStringSettings Build(string connectionName, string serverAndPort, string instance, string username, string password, string providerName)
        {
            var connectionStringBuilder = new HanaConnectionStringBuilder
            {
                Server = serverAndPort,
                Database = instance,
                UserName = username,
                Password = password
            };

            return new ConnectionStringSettings(connectionName, connectionStringBuilder.ConnectionString, providerName);
        }

        public void Parse(ConnectionStringSettings settings, SapHanaDatabaseConnection connection)
        {
            var connectionStringBuilder = new HanaConnectionStringBuilder(settings.ConnectionString);
            // For "hanahost:30015" the server becomes "hanahost" and the port 30015. Without a
            // colon, or with a non-numeric port, Port keeps whatever value it already had.
            connection.Server = connectionStringBuilder.Server.StringBefore(":");
            if (connectionStringBuilder.Server.Contains(":") &&
                int.TryParse(connectionStringBuilder.Server.StringAfter(":"), out var port))
            {
                connection.Port = port;
            }

            connection.Instance = connectionStringBuilder.Database;
            connection.Username = connectionStringBuilder.UserName;
            connection.EncryptedPassword = connection.EncryptPassword(connectionStringBuilder.Password);
        }
    }
}

/*
 * Converts between the fields of a SAP HANA connection and a ConnectionStringSettings entry, using
 * the HANA client's HanaConnectionStringBuilder in both directions. Build writes the
 * server-and-port text, database instance and credentials into a connection string and wraps it
 * with the given name and provider. Parse reads such a string back, splitting the server text into
 * host and port and storing the password on the connection only in encrypted form.
 */
using System.Configuration;
using QuasaRia.Core.Data.Connections.DatabaseConnections.SapHana;
using QuasaRia.Core.Extensions;
using Sap.Data.Hana;
using Path = System.IO.Path;

namespace QuasaRia.UI.WPF.Helpers
{
    public class SapHanaConnectionStringBuilder : ISapHanaConnectionStringSettingsBuilder
    {
        public ConnectionStringSettings Build(
            string connectionName, 
            string serverAndPort, 
            string instance, 
            string username, 
            string password, 
            string providerName)
        {
            var connectionString = new HanaConnectionStringBuilder
            {
                Server = serverAndPort,
                Database = instance,
                UserName = username,
                Password = password
            }.ConnectionString;

            return new ConnectionStringSettings(connectionName, connectionString, providerName);
        }

        public void Parse(ConnectionStringSettings settings, SapHanaDatabaseConnection connection)
        {
            var connectionStringBuilder = new HanaConnectionStringBuilder(settings.ConnectionString);
            
            // Host and port share one Server value separated by a colon.
            connection.Server = connectionStringBuilder.Server.StringBefore(":");


            // Port is assigned only when the server text contains a colon and the part taken after
            // it parses as an int; otherwise the connection keeps whatever Port it already had.
            if(connectionStringBuilder.Server.Contains(":") && 
               int.TryParse(connectionStringBuilder.Server.StringAfter(":"), out var port))
            {
                connection.Port = port;
            }

            connection.Instance = connectionStringBuilder.Database;
            connection.Username = connectionStringBuilder.UserName;
            // The password comes out of the connection string in plain text and passes through the
            // connection's EncryptPassword before it is stored.
            connection.EncryptedPassword = connection.EncryptPassword(connectionStringBuilder.Password);
        }
    }
}

using System.Configuration;

namespace QuasaRia.Core.Data.Connections.DatabaseConnections.SapHana
{
    /// <summary>
    /// Builds and parses SAP HANA connection strings; the host registers the implementation,
    /// which uses the HANA client.
    /// </summary>
    public interface ISapHanaConnectionStringSettingsBuilder
    {
        ConnectionStringSettings Build(string connectionName, string serverAndPort, string instance, string username, string password, string providerName);

        void Parse(ConnectionStringSettings settings, SapHanaDatabaseConnection connection);
    }
}

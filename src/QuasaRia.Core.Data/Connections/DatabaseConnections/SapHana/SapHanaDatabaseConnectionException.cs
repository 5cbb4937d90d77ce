/*
 * Extends DataSourceException for SAP HANA by storing the connection's server with its port and
 * its schema name in the Data dictionary, and adding both to ToString. Only the two constructors
 * that take a connection fill Data. The others, including the parameterless one, leave the entries
 * absent, and ToString then prints them as empty.
 */
using QuasaRia.Core.Contracts;
using System;
using System.Runtime.Serialization;

namespace QuasaRia.Core.Data.Connections.DatabaseConnections.SapHana
{
    [Serializable]
    public class SapHanaDatabaseConnectionException : DataSourceException
    {
        private const string ServerKey = "Server";
        private const string SchemaKey = "Schema";

        public SapHanaDatabaseConnectionException(string message, string dataSourceName, SapHanaDatabaseConnection connection) : 
            base(message, dataSourceName)
        {
            ExtractData(connection);
        }

        public SapHanaDatabaseConnectionException(string message, string dataSourceName, SapHanaDatabaseConnection connection, Exception innerException) : 
            base(message, dataSourceName, innerException)
        {
            ExtractData(connection);
        }

        public SapHanaDatabaseConnectionException()
        { }

        public SapHanaDatabaseConnectionException(string message, string dataSourceName) : 
            base(message, dataSourceName)
        { }

        public SapHanaDatabaseConnectionException(string message, string dataSourceName, Exception inner) : 
            base(message, dataSourceName, inner)
        { }

        protected SapHanaDatabaseConnectionException(SerializationInfo info, StreamingContext context) : 
            base(info, context)
        { }

        public override string ToString()
        {
            // Each entry gets its own line after a blank line. A missing key reads as null and
            // prints as nothing.
            return base.ToString() + Environment.NewLine + Environment.NewLine +
                   "Server: " + Data[ServerKey] + Environment.NewLine +
                   "Schema: " + Data[SchemaKey] + Environment.NewLine;
        }

        private void ExtractData(SapHanaDatabaseConnection connection)
        {
            // A null connection fails here before any Data entries are written.
            Contract.RequiresNotNull(connection, nameof(connection));

            // Stored as one string, for example "db01:30015". A null server still gives ":30015".
            this.Data[ServerKey] = $"{connection.Server}:{connection.Port}";
            // The connection's DatabaseName is recorded under the Schema key.
            this.Data[SchemaKey] = connection.DatabaseName;
        }
    }
}

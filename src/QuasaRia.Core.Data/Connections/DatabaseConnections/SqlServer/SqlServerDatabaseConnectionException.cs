/*
 * Extends DataSourceException for SQL Server by recording the connection's DataSource and
 * DatabaseName in the exception's Data dictionary, exposing them as read-only properties and
 * adding them to ToString. Both public constructors require a connection. The serialization
 * constructor leaves restoring Data to the base class.
 */
using QuasaRia.Core.Contracts;
using System;
using System.Runtime.Serialization;

namespace QuasaRia.Core.Data.Connections.DatabaseConnections.SqlServer
{
    [Serializable]
    public class SqlServerDatabaseConnectionException : DataSourceException
    {
        private const string DataSourceKey = "DataSource";
        private const string DatabaseNameKey = "DatabaseName";

        public string DataSource
        {
            // The cast yields null when the key is absent or the connection's value was null.
            get { return (string)Data[DataSourceKey]; }
        }
        public string DatabaseName
        {
            get { return (string)Data[DatabaseNameKey]; }
        }

        public SqlServerDatabaseConnectionException(string message, string dataSourceName, SqlServerDatabaseConnection connection)
            : base(message, dataSourceName)
        {
            ExtractData(connection);
        }

        public SqlServerDatabaseConnectionException(string message, string dataSourceName, SqlServerDatabaseConnection connection, Exception innerException)
            : base(message, dataSourceName, innerException)
        {
            ExtractData(connection);
        }

        protected SqlServerDatabaseConnectionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        public override string ToString()
        {
            // Two line breaks separate the base text, then one line each for the data source and
            // the database name.
            return base.ToString() + Environment.NewLine + Environment.NewLine +
                   "Data Source: " + Data[DataSourceKey] + Environment.NewLine +
                   "Database name: " + Data[DatabaseNameKey];
        }

        private void ExtractData(SqlServerDatabaseConnection connection)
        {
            // A null connection fails here before either Data entry is written.
            Contract.RequiresNotNull(connection, "connection");

            this.Data[DataSourceKey] = connection.DataSource;
            this.Data[DatabaseNameKey] = connection.DatabaseName;
        }
    }
}

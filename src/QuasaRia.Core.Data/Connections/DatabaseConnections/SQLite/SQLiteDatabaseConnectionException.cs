/*
 * Extends DataSourceException for SQLite by recording the failing connection's database file path
 * in the exception's Data dictionary, so the path travels with the exception and appears in
 * ToString. Both public constructors require a connection and copy its Filename. The serialization
 * constructor leaves restoring Data to the base class.
 */
using QuasaRia.Core.Contracts;
using System;
using System.Runtime.Serialization;

namespace QuasaRia.Core.Data.Connections.DatabaseConnections.SQLite
{
    [Serializable]
    public class SQLiteDatabaseConnectionException : DataSourceException
    {
        private const string FilenameKey = "Filename";

        public string Filename
        {
            // The cast yields null when the key was never set, for example on a connection that
            // had no filename yet.
            get { return (string)Data[FilenameKey]; }
        }

        public SQLiteDatabaseConnectionException(string message, string dataSourceName, SQLiteDatabaseConnection connection)
            : base(message, dataSourceName)
        {
            ExtractData(connection);
        }

        public SQLiteDatabaseConnectionException(string message, string dataSourceName, SQLiteDatabaseConnection connection, Exception innerException)
            : base(message, dataSourceName, innerException)
        {
            ExtractData(connection);
        }

        protected SQLiteDatabaseConnectionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        public override string ToString()
        {
            // Two line breaks separate the base text from the file name line.
            return base.ToString() + Environment.NewLine + Environment.NewLine +
                   "File name: " + Data[FilenameKey];
        }

        private void ExtractData(SQLiteDatabaseConnection connection)
        {
            // A null connection fails here, so the exception cannot be built without its file path
            // entry.
            Contract.RequiresNotNull(connection, "connection");

            this.Data[FilenameKey] = connection.Filename;
        }
    }
}

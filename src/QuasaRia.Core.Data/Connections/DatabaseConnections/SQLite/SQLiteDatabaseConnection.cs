/*
 * Describes an SQLite database by its file path, and turns that path into provider connection
 * settings and error objects for the rest of the data layer. A connection can start empty, from a
 * filename, or from an existing connection string, and every constructor runs the parameterless
 * one first so SQLiteDatabaseProperties is always installed. Filename is the only serialized
 * state, and both LicenceId and ConnectionStringSettings refuse to work without it. The static
 * Important string is built once per process from DatabaseService.Important(), and
 * SqlServerDatabaseConnection's static constructor reads it.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Connections.DataSources.DatabaseConnections;
using Newtonsoft.Json;
using System;
using System.Configuration;
using System.ComponentModel;
using System.IO;
using System.Data.SQLite;

namespace QuasaRia.Core.Data.Connections.DatabaseConnections.SQLite
{
    /// <summary>
    /// OptIn means only members marked JsonProperty are written or read, which here is Filename
    /// alone.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Description("SQLite")]
    public class SQLiteDatabaseConnection : DatabaseConnection
    {
        public const string ProviderName = "System.Data.SQLite";

        /// <summary>
        /// The initial value is replaced by the static constructor before any code can use the
        /// type.
        /// </summary>
        public static string Important = "important";

        public override string LicenceId
        {
            get
            {
                // A whitespace-only filename also counts as missing here, even though the Filename
                // setter accepts it.
                if (string.IsNullOrWhiteSpace(filename))
                    throw new InvalidOperationException("No filename yet so do not have a LicenceId");
                // Only the file name part is used, so "C:\data\sales.db" gives "sales.db", and the
                // same file name in two folders yields the same id.
                return Path.GetFileName(filename);
            }
        }

        private string filename;
        /// <summary>
        /// The filename of the SQLite database.
        /// </summary>
        [JsonProperty]
        public string Filename
        {
            get { return filename; }
            set 
            {
                // Null and empty are rejected, but whitespace passes.
                Contract.RequiresNotNullOrEmpty(value, "value");

                filename = value;
            }
        }



        public override SqlDialect SqlDialect
        {
            get
            {
                return SqlDialect.SqlLite;
            }
        }

        public override bool CanStripTimeValuesInQuery
        {
            get
            {
                return true;
            }
        }

        static SQLiteDatabaseConnection()
        {
            Important = "KEY_PLACEHOLDER_SQLITE" + DatabaseService.Important();
        }

        public SQLiteDatabaseConnection()
        {
            // The base class reads SQLite-specific SQL fragments from this object.
            DataSourceProperties = new SQLiteDatabaseProperties();
        }

        public SQLiteDatabaseConnection(string filename)
            : this()
        {
            Filename = filename;
        }

        /// <summary>
        /// Calls this(), so DataSourceProperties is set on this path as well.
        /// </summary>
        public SQLiteDatabaseConnection(System.Configuration.ConnectionStringSettings connectionStringSettings)
            : this()
        {
            // The DataSource key of an SQLite connection string holds the file path. Other keys
            // are not kept, and ConnectionStringSettings later rebuilds them with its own fixed
            // values.
            SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder(connectionStringSettings.ConnectionString);

            Filename = builder.DataSource;
        }

        public override ConnectionStringSettings ConnectionStringSettings()
        {
            Contract.RequiresNotNullOrEmpty<InvalidOperationException>(Filename, "Filename is required.");

            var builder = new SQLiteConnectionStringBuilder();
            builder.DataSource = Filename;
            // These settings are fixed on every call: version 3, an in-memory journal and a
            // 65536-byte page size, whatever the source connection string held.
            builder.Version = 3;
            builder.JournalMode = SQLiteJournalModeEnum.Memory;
            builder.PageSize = 65536;

            return new ConnectionStringSettings(Name, builder.ConnectionString, ProviderName);
        }
        
        /// <summary>
        /// The inner exception is passed on only when one is given, choosing the matching
        /// constructor.
        /// </summary>
        public override DataSourceException CreateDatabaseConnectionException(string message, System.Exception innerException = null)
        {
            if (innerException == null)
                return new SQLiteDatabaseConnectionException(message, Name, this);
            else
                return new SQLiteDatabaseConnectionException(message, Name, this, innerException);
        }
        
        public override void ThrowDatabaseExceptionIfPossible(Exception ex)
        {
            //do nothing
        }
    }
}

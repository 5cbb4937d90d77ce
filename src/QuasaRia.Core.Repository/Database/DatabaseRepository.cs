/*
 * Wraps a DatabaseConnection as a Repository. The constructor looks up the ADO.NET provider
 * factory by the connection string's provider name and builds the command-parameter helper. It
 * then hands itself to each database-backed provider (objects, folders, log, settings, permissions
 * and others), so they all share one connection and factory. Finally it reads the stored
 * repository version through the settings provider. Internal helpers map DbDataReader rows into
 * object descriptors and attributes.
 */
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Connections.DatabaseConnections;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Repository.Database.Maintenance;
using QuasaRia.Core.Repository.Database.Providers;
using QuasaRia.Core.Repository.Providers;
using QuasaRia.Core.Security.Permissions;
using System;
using System.Data;
using System.Data.Common;
using Microsoft.Extensions.Logging;

namespace QuasaRia.Core.Repository.Database
{
    public class DatabaseRepository : Repository
    {

        public string DatabaseProviderName { get; private set; }

        DatabaseConnection _connection;

        public DatabaseConnection DatabaseConnection
        {
            get { return _connection; }
            private set { _connection = value; }
        }

        /// <summary>
        /// Resolved once in the constructor by looking up the connection string's provider name in
        /// the container's DbProviderFactoryCollection.
        /// </summary>
        internal DbProviderFactory DbProviderFactory
        {
            get;
            private set;
        }

        internal DbCommandParameters CommandParameters
        {
            get;
            private set;
        }

        public override string LicenceId
        {
            get
            {
                return DatabaseConnection.LicenceId;
            }
        }

        public override IDataSource DataSource
        {
            get	{ return DatabaseConnection; }
        }

        public RepositoryDatabaseSchemaBehavior SchemaBehavior
        {
            get;
            private set;
        }

        /// <summary>
        /// The connection is required; the schema behaviour defaults to NotApplicable and is only
        /// stored here.
        /// </summary>
        public DatabaseRepository(DatabaseConnection connection, RepositoryDatabaseSchemaBehavior schemaBehavior = RepositoryDatabaseSchemaBehavior.NotApplicable)
        {

            Contract.RequiresNotNull(connection, "connection");
            this.DatabaseConnection = connection;
            this.SchemaBehavior = schemaBehavior;

            var connectionString = this.DatabaseConnection.ConnectionStringSettings();
            this.DatabaseProviderName = connectionString.ProviderName;
            var providers = IoC.IocContainer.Instance.Get<DbProviderFactoryCollection>();
            this.DbProviderFactory = providers.GetFactory(connectionString.ProviderName);

            CommandParameters = new DbCommandParameters(this.DatabaseConnection);

            // Every provider receives this instance, so the connection, factory and
            // CommandParameters above must be assigned before any provider is created.
            RepositoryObjects = new DatabaseRepositoryObjectProvider(this);
            Folders = new DatabaseRepositoryFolderProvider(this);
            Log = new Providers.DatabaseRepositoryLogProvider(this);
            SystemSettings = new Providers.DatabaseRepositorySystemSettingProvider(this);
            Relationships = new Providers.DatabaseRepositoryObjectRelationshipProvider(this);
            Permissions = new Providers.DatabaseRepositoryPermissionProvider(this);
            Scheduler = new Providers.DatabaseRepositorySchedulerProvider(this);
            UserTracking = new DatabaseRepositoryUserTrackingProvider(this);
			DimensionSecurity = new DatabaseRepositoryDimensionSecurityProvider(this);
			DataSourceSchemaCache = new DatabaseRepositoryDataSourceSchemaCacheProvider(this);

            // Must run last, because it reads through SystemSettings, which is only assigned a few
            // lines above.
            RefreshRepositoryVersion();
        }


        /// <summary>
        /// Runs the upgrader against this repository, then records the required version directly
        /// instead of re-reading it from the settings table.
        /// </summary>
        public void Upgrade()
        {
            var upgrader = new DatabaseRepositoryUpgrader(this);
            upgrader.Upgrade();
            this.RepositoryVersion = this.RequiredRepositoryVersion();
        }

        /// <summary>
        /// Reads the RepositoryVersion system setting; a missing setting yields version 0.
        /// </summary>
        public void RefreshRepositoryVersion()
        {
            try
            {
                var version = this.SystemSettings.GetSystemSetting<SystemSettings.RepositoryVersion>("RepositoryVersion");
                this.RepositoryVersion = version == null ? 0 : version.Version;
            }
            catch(Exception exception)
            {
                // Any exception is caught here. Only a SqlException whose message is exactly the
                // invalid 'CompressedSerializedObject' column error sets the version to 12. Every
                // other failure leaves RepositoryVersion unchanged.
                if(exception is System.Data.SqlClient.SqlException)
                {
                    if(exception.Message == "Invalid column name 'CompressedSerializedObject'.")
                    {
                        RepositoryVersion = 12;
                    }
                }
            }
        }



        #region Extensions
        /// <summary>
        /// Maps the reader's current row to a descriptor, so the reader must already be on a row
        /// that selects these named columns. Stored dates are only tagged as UTC, not converted.
        /// </summary>
        internal RepositoryObjectDescriptor ExtractRepositoryObjectDescriptor(DbDataReader reader, bool includeSerializedObject = true)
        {
            var descriptor = new RepositoryObjectDescriptor();

           
            
            descriptor.Name = reader.GetString("Name");
            descriptor.Id = reader.GetGuid("Id");
            descriptor.Type = reader.GetString("Type");
            descriptor.Version = reader.GetInt32("Version");
            descriptor.FolderId = reader.GetGuid("FolderId");
            descriptor.DateLastAccessed = DateTime.SpecifyKind(reader.GetDateTime("DateLastAccessed"), DateTimeKind.Utc);
            descriptor.Comments = reader.GetString("Comments");

            // When includeSerializedObject is false, neither serialized column is read, so queries
            // that leave them out can still use this method.
            if (includeSerializedObject)
            {
                descriptor.SerializedObject = reader.GetString("SerializedObject");
                // A null or empty text column falls back to the CompressedSerializedObject bytes,
                // which are decompressed with a version argument of 0.
                if (string.IsNullOrEmpty(descriptor.SerializedObject))
                {
                    var compressedSerializedObject = reader.GetFieldValue<System.Byte[]>(reader.GetOrdinal("CompressedSerializedObject"));
                    var uncompressedVersion = 0;
                    descriptor.SerializedObject = SerializedObject.Decompress(compressedSerializedObject, uncompressedVersion);
                }
            }

            ExtractRepositoryObjectAttributes(reader, descriptor);

            return descriptor;
        }

        /// <summary>
        /// Fills the shared deletion and modification fields; ExtractRepositoryObjectDescriptor
        /// also calls this for each descriptor it builds.
        /// </summary>
        internal void ExtractRepositoryObjectAttributes(DbDataReader reader, IRepositoryAttributes attributes)
        {
            attributes.DateDeleted = DateTime.SpecifyKind(reader.GetDateTime("DateDeleted"), DateTimeKind.Utc);
            attributes.DateModified = DateTime.SpecifyKind(reader.GetDateTime("DateModified"), DateTimeKind.Utc);
            attributes.Deleted = reader.GetBoolean("Deleted");
            attributes.DeletedBy = reader.GetString("DeletedBy");
            attributes.ModifiedBy = reader.GetString("ModifiedBy");
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Delegates to the DatabaseConnection, which supplies the ADO.NET connection.
        /// </summary>
        public DbConnection GetConnection()
        {
            return DatabaseConnection.GetConnection();
        }

        #endregion

    }
}

using QuasaRia.Core.Data;
using QuasaRia.Core.Repository.Providers;
using QuasaRia.Core.Repository.Providers.Security;

namespace QuasaRia.Core.Repository
{
    /// <summary>
    /// Base of the repositories that hold their providers themselves (database and file system).
    /// Each subclass assigns its providers in its constructor.
    /// </summary>
    public abstract class Repository : IQuasaRiaRepository
    {
        /// <summary>
        /// The stored schema version; -1 until read, which marks a new, empty store.
        /// </summary>
        public int RepositoryVersion { get; protected set; } = -1;

        /// <summary>
        /// True when the stored version is the one this build requires.
        /// </summary>
        public bool RepositoryVersionOk => this.RepositoryVersion == this.RequiredRepositoryVersion();

        public IRepositoryObjectProvider RepositoryObjects { get; protected set; }

        public IRepositoryFolderProvider Folders { get; protected set; }

        public virtual IRepositoryLogProvider Log { get; protected set; }

        public virtual IRepositorySystemSettingProvider SystemSettings { get; protected set; }

        public virtual IRepositoryObjectRelationshipProvider Relationships { get; protected set; }

        public virtual IRepositoryPermissionProvider Permissions { get; protected set; }

        public virtual IRepositorySchedulerProvider Scheduler { get; protected set; }

        public virtual IRepositoryUserTrackingProvider UserTracking { get; protected set; }

        public virtual IRepositoryDimensionSecurityProvider DimensionSecurity { get; protected set; }

        public IRepositoryDataSourceSchemaCacheProvider DataSourceSchemaCache { get; protected set; }

        /// <summary>
        /// The licence id of the store behind the repository; none for a store without one.
        /// </summary>
        public virtual string LicenceId => null;

        /// <summary>
        /// The data source the repository is stored in; none for a store that is not one.
        /// </summary>
        public virtual IDataSource DataSource => null;

        public int CacheExpirySeconds { get; set; }

        /// <summary>
        /// The security provider kept for this repository (see SecurityProviderExtensions).
        /// </summary>
        internal RepositorySecurityProvider SecurityProvider { get; set; }
    }
}

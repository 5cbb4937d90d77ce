using QuasaRia.Core.Repository.Providers;

namespace QuasaRia.Core.Repository
{
    /// <summary>
    /// A repository and its providers.
    /// </summary>
    public interface IQuasaRiaRepository
    {
        int RepositoryVersion { get; }

        bool RepositoryVersionOk { get; }

        IRepositoryObjectProvider RepositoryObjects { get; }

        IRepositoryFolderProvider Folders { get; }

        IRepositoryLogProvider Log { get; }

        IRepositorySystemSettingProvider SystemSettings { get; }

        IRepositoryObjectRelationshipProvider Relationships { get; }

        IRepositoryPermissionProvider Permissions { get; }

        IRepositorySchedulerProvider Scheduler { get; }

        IRepositoryUserTrackingProvider UserTracking { get; }

        IRepositoryDimensionSecurityProvider DimensionSecurity { get; }

        IRepositoryDataSourceSchemaCacheProvider DataSourceSchemaCache { get; }

        string LicenceId { get; }

        int CacheExpirySeconds { get; set; }
    }
}

/*
 * Implements the repository interface over the HTTP API clients, so code written against
 * IQuasaRiaRepository reads objects, folders, relationships, dimension security and schema caches
 * from the server. The constructor receives five API clients and wraps each one in its matching
 * Api*Provider. The providers are exposed through read-only properties that stay fixed for the
 * object's lifetime.
 */
using QuasaRia.Core.ApiClient.DimensionSecurity;
using QuasaRia.Core.ApiClient.Folders;
using QuasaRia.Core.ApiClient.RepositoryObjects;
using QuasaRia.Core.ApiClient.Repository.Providers;
using QuasaRia.Core.Data;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Repository.Providers;

using QuasaRia.Core.ApiClient.SchemaCache;
using QuasaRia.Core.ApiClient.Relationships;

namespace QuasaRia.Core.ApiClient.Repository
{
    public class ApiRepository : IQuasaRiaRepository
    {
        public int RepositoryVersion { get; set; }
        public int RequiredRepositoryVersion { get; set; }
        /// <summary>
        /// Reports true regardless of RepositoryVersion and RequiredRepositoryVersion, so no
        /// version comparison is made here.
        /// </summary>
        public bool RepositoryVersionOk
        {
            get
            {
                return true;
            }
        }

        public IRepositoryObjectProvider RepositoryObjects { get; }
        public IRepositoryFolderProvider Folders { get; }
        public IRepositoryLogProvider Log { get { throw new System.NotImplementedException(); } }

        public IRepositorySystemSettingProvider SystemSettings { get { throw new System.NotImplementedException(); } }
        public IRepositoryObjectRelationshipProvider Relationships { get; }
        public IRepositoryPermissionProvider Permissions { get { throw new System.NotImplementedException(); } }
        public IRepositorySchedulerProvider Scheduler { get { throw new System.NotImplementedException(); } }
        public IRepositoryUserTrackingProvider UserTracking { get { throw new System.NotImplementedException(); } }
        public IRepositoryDimensionSecurityProvider DimensionSecurity { get; }
        public IRepositoryDataSourceSchemaCacheProvider DataSourceSchemaCache { get;  }

        public string LicenceId { get { throw new System.NotImplementedException(); } }
        public IDataSource DataSource { get { throw new System.NotImplementedException(); } }

        public int CacheExpirySeconds
        {
            get { return 0; }
            set { throw new System.NotImplementedException(); }
        }

        /// <summary>
        /// All five clients come from the container registrations in AddQuasaRiaServerApi, so
        /// within one scope they share a single server connection. Each provider is built once here
        /// and reused on every property access.
        /// </summary>
        public ApiRepository(QuasaRiaServerRepositoryObjectsApi repositoryObjectsApi, 
                             QuasaRiaServerFolderApi folderApi,
                             QuasaRiaServerRelationshipsApi relationshipsApi, 
                             DimensionSecurityApi dimensionSecurityApi, 
                             QuasaRiaServerSchemaCacheApi schemaCacheApi)
        {          
            RepositoryObjects = new ApiRepositoryObjectProvider(repositoryObjectsApi);     
            Folders = new ApiRepositoryFolderProvider(folderApi);
            Relationships = new ApiRepositoryRelationshipsProvider(relationshipsApi);
            DimensionSecurity = new ApiRepositoryDimensionSecurityProvider(dimensionSecurityApi);
            DataSourceSchemaCache = new ApiDataSourceSchemaCacheProvider(schemaCacheApi);
        }
    }
}

/*
 * Exposes the repository's schema-cache operations by forwarding each one to
 * QuasaRiaServerSchemaCacheApi. Each server call is wrapped in ApiProvider.Execute, so a failed
 * result is thrown as ApiRepositoryException with a "SchemaCache.*" label. Reads unwrap the
 * server's response models down to EntitySchemaCache values, and saving an entity first wraps it
 * in a cache object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Repository.Providers;
using QuasaRia.Core.Repository.SchemaCache;
using QuasaRia.Core.ApiClient.SchemaCache;
using QuasaRia.Core.ClassMappings;
using QuasaRia.Core.Data;
using QuasaRia.Core.ApiClient.Models.SchemaCache;

namespace QuasaRia.Core.ApiClient.Repository.Providers
{
    public class ApiDataSourceSchemaCacheProvider : ApiProvider, IRepositoryDataSourceSchemaCacheProvider
    {
        /// <summary>
        /// Holds the server API client supplied at construction and used by every forwarded call.
        /// </summary>
        private readonly QuasaRiaServerSchemaCacheApi schemaCacheApi;

        public ApiDataSourceSchemaCacheProvider(QuasaRiaServerSchemaCacheApi schemaCacheApi)
        {
            this.schemaCacheApi = schemaCacheApi;
        }

        public IEnumerable<EntityCacheStatus> CachedEntities(Guid connectionId)
        {
            return Execute(() => schemaCacheApi.CachedEntities(connectionId), "SchemaCache.CachedEntities");
        }

        public EntityCacheStatus CachedEntity(Guid connectionId, string entityName, string schemaName = null)
        {
            return Execute(() => schemaCacheApi.CachedEntity(connectionId, entityName, schemaName), "SchemaCache.CachedEntity");
        }

        public void ClearCache()
        {
            throw new NotImplementedException();
        }

        public void DeleteSchemaCacheForConnection(Guid connectionId)
        {
            Execute(() => schemaCacheApi.DeleteSchemaCacheForConnection(connectionId), "SchemaCache.DeleteSchemaCacheForConnection");
        }

        public void DeleteSchemaCacheForEntity(Guid connectionId, string entityName, string schemaName = null)
        {
            Execute(() => schemaCacheApi.DeleteSchemaCacheForEntity(connectionId, entityName, schemaName), "SchemaCache.DeleteSchemaCacheForEntity");
        }

        public EntitySchemaCache GetSchemaCache(Guid connectionId, string entityName, string schemaName = null)
        {
            // The server returns a wrapper model; only its Cache property is handed back to the
            // caller.
            return Execute(() => schemaCacheApi.GetSchemaCache(connectionId, entityName, schemaName), "SchemaCache.GetSchemaCache").Cache;
        }

        public IEnumerable<EntitySchemaCache> GetSchemaCaches(Guid connectionId, IEnumerable<IEntity> entities)
        {
            // Execute runs the server call right away, so a failure is thrown here. The Select
            // that pulls out each Cache is deferred and runs only when the caller enumerates the
            // result.
            return Execute(() => schemaCacheApi.GetSchemaCaches(connectionId, entities), "SchemaCache.GetSchemaCaches").Select(m => m.Cache);
        }

        public IEnumerable<EntitySchemaCache> GetSchemaCaches(Guid connectionId, IEnumerable<string> qualifiedNames)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Wraps the entity in a new EntitySchemaCache and hands it to the other overload. Both
        /// save paths therefore reach the server through the same call and error label.
        /// </summary>
        public void SaveSchemaCache(Guid connectionId, IEntity entity)
        {
            var cache = new EntitySchemaCache(entity);

            SaveSchemaCache(connectionId, cache);
        }

        public void SaveSchemaCache(Guid connectionId, EntitySchemaCache cache)
        {
            Execute(() => schemaCacheApi.SaveSchemaCache(connectionId, cache), "SchemaCache.SaveSchemaCache");
        }
    }
}

/*
 * Client for the server's data-source schema cache endpoints, all under one base path. Each method
 * builds a query string from the connection id and, where needed, the entity name and an optional
 * schema name, escaping every value. It then passes the URL to the base class's synchronous
 * ApiGet, ApiDelete or ApiPut helper and returns the wrapped result. Fetching several caches at
 * once sends the qualified entity names as a repeated query parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.ApiClient.Models.SchemaCache;
using QuasaRia.Core.Data;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.QuasaRiaServerApi;
using QuasaRia.Core.Repository.SchemaCache;

namespace QuasaRia.Core.ApiClient.SchemaCache
{
    public class QuasaRiaServerSchemaCacheApi : QuasaRiaServerControllerApi
    {
        private const string BaseUri = "Api/DataSourceSchemaCache/";

        private const string CachedEntitiesUri = BaseUri + "Entities";
        private const string CachedEntityUri = BaseUri + "Entity";
        /// <summary>
        /// Both delete operations use the bare base path, so their requests differ only in whether
        /// entityName and schemaName appear in the query.
        /// </summary>
        private const string DeleteSchemaCacheForConnectionUri = BaseUri;
        private const string DeleteSchemaCacheForEntityUri = BaseUri;
        private const string GetCacheUri = BaseUri + "SchemaCache";
        private const string GetCachesUri = BaseUri + "SchemaCaches";
        private const string SaveCacheUri = BaseUri + "SchemaCache";

        public QuasaRiaServerSchemaCacheApi(QuasaRiaServerApiConnection apiConnection) : base(apiConnection)
        {
        }

        public QuasaRiaServerApiResult<IEnumerable<EntityCacheStatus>> CachedEntities(Guid connectionId)
        {
            // EscapeDataString stops values that contain &, = or spaces from breaking the query. A
            // Guid needs no escaping but goes through the same path.
            string uri = $"connectionId={Uri.EscapeDataString(connectionId.ToString())}";
            return ApiGet<IEnumerable<EntityCacheStatus>>($"{CachedEntitiesUri}?{uri}");
        }

        public QuasaRiaServerApiResult<EntityCacheStatus> CachedEntity(Guid connectionId, string entityName, string schemaName = null)
        {
            string uri = $"connectionId={Uri.EscapeDataString(connectionId.ToString())}";
            uri += $"&entityName={Uri.EscapeDataString(entityName)}";
            // A null schemaName leaves the parameter out entirely, whereas an empty string still
            // sends schemaName= with no value.
            if (schemaName != null)
                uri += $"&schemaName={Uri.EscapeDataString(schemaName)}";

            return ApiGet<EntityCacheStatus>($"{CachedEntityUri}?{uri}");
        }

        public QuasaRiaServerApiResult<bool> DeleteSchemaCacheForConnection(Guid connectionId)
        {
            string uri = $"connectionId={Uri.EscapeDataString(connectionId.ToString())}";
            return ApiDelete($"{DeleteSchemaCacheForConnectionUri}?{uri}");
        }

        public QuasaRiaServerApiResult<bool> DeleteSchemaCacheForEntity(Guid connectionId, string entityName, string schemaName = null)
        {
            string uri = $"connectionId={Uri.EscapeDataString(connectionId.ToString())}";
            uri += $"&entityName={Uri.EscapeDataString(entityName)}";
            if (schemaName != null)
                uri += $"&schemaName={Uri.EscapeDataString(schemaName)}";
            return ApiDelete($"{DeleteSchemaCacheForEntityUri}?{uri}");
        }

        public QuasaRiaServerApiResult<EntitySchemaCacheModel> GetSchemaCache(Guid connectionId, string entityName, string schemaName = null)
        {
            string uri = $"connectionId={Uri.EscapeDataString(connectionId.ToString())}";
            uri += $"&entityName={Uri.EscapeDataString(entityName)}";
            if (schemaName != null)
                uri += $"&schemaName={Uri.EscapeDataString(schemaName)}";

            return ApiGet<EntitySchemaCacheModel>($"{GetCacheUri}?{uri}");
        }

        public QuasaRiaServerApiResult<IEnumerable<EntitySchemaCacheModel>> GetSchemaCaches(Guid connectionId, IEnumerable<IEntity> entities)
        {
            var qualfiedNames = entities.Select(e => EntitySchemaCache.QualifiedName(e)).ToList();
            string uri = $"connectionId={Uri.EscapeDataString(connectionId.ToString())}";
            // Builds a repeated qualifiedNames parameter. For two entities with names a and b, the
            // query ends in qualifiedNames=a&qualifiedNames=b: the first key is written here and
            // the rest come from the join separator.
            uri += $"&qualifiedNames=" + qualfiedNames.Select(s => Uri.EscapeDataString(s)).JoinNonNullOrWhitespace("&qualifiedNames=");
            return ApiGet<IEnumerable<EntitySchemaCacheModel>>($"{GetCachesUri}?{uri}");
        }

        public QuasaRiaServerApiResult<NullApiResult> SaveSchemaCache(Guid connectionId, EntitySchemaCache cache)
        {
            // The schema and entity names are copied out of the cache object and sent alongside
            // the cache itself, and the whole model goes in the PUT body rather than the query.
            var apiModel = new EntitySchemaCacheModel
            {
                ConnectionId = connectionId,
                SchemaName = cache.SchemaName,
                EntityName = cache.EntityName,
                Cache = cache
            };
            return ApiPut<NullApiResult>(SaveCacheUri, apiModel);
        }
    }
}

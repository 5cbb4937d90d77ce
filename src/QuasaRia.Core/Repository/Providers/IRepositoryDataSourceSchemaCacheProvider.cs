using QuasaRia.Core.Data;
using QuasaRia.Core.Repository.SchemaCache;
using System;
using System.Collections.Generic;

namespace QuasaRia.Core.Repository.Providers
{
    /// <summary>
    /// Keeps the cached entity schemas of each connection in the repository.
    /// </summary>
    public interface IRepositoryDataSourceSchemaCacheProvider
    {
        IEnumerable<EntitySchemaCache> GetSchemaCaches(Guid connectionId, IEnumerable<IEntity> entities);

        void SaveSchemaCache(Guid connectionId, IEntity entity);

        void ClearCache();
    }
}

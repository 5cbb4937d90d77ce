/*
 * Keeps cached entity schemas for data source connections in the repository, under the special
 * DataSourceSchemaCache folder. That folder has one subfolder per connection, named by the
 * connection Guid's string form, and each subfolder holds one repository object per entity, named
 * by its qualified name. Every method first resolves the connection folder, and each operation
 * runs as a new SystemUser. Lookups treat a missing or deleted folder or object as absent and
 * return null or an empty list. Saving creates the connection folder on demand and reuses the Id
 * of an existing entity object.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Repository.Folders;
using QuasaRia.Core.Repository.Providers;
using QuasaRia.Core.Repository.SchemaCache;
using QuasaRia.Core.Repository.UserGroups;
using QuasaRia.Core.Validation;

namespace QuasaRia.Core.Repository.Database.Providers
{
    public class DatabaseRepositoryDataSourceSchemaCacheProvider : IRepositoryDataSourceSchemaCacheProvider
    {
        /// <summary>
        /// Repository whose Folders and RepositoryObjects hold every cache entry; the constructor
        /// rejects null.
        /// </summary>
        protected DatabaseRepository repository;

        public DatabaseRepositoryDataSourceSchemaCacheProvider(DatabaseRepository repository)
        {
            Contract.RequiresNotNull(repository, "repository");

            this.repository = repository;
        }

        #region Implementation of IRepositoryDataSourceSchemaCacheProvider

        /// <summary>
        /// Reads only descriptor metadata, not the serialized schema, and returns null when the
        /// connection folder or entity object is missing or deleted.
        /// </summary>
        public EntityCacheStatus CachedEntity(Guid connectionId, string entityName, string schemaName = null)
        {
            Contract.RequiresNotEmpty(connectionId, "connectionId");
            Contract.RequiresNotNullOrEmpty(entityName, "entityName");

            EntityCacheStatus status = null;

            var sysUser = new SystemUser();
            var cacheFolder = repository.Folders.GetSpecialFolder(FolderType.DataSourceSchemaCache);
            var connFolder = repository.Folders.Get(cacheFolder.Id.ToString(), connectionId.ToString(), sysUser);
            if (connFolder != null && !connFolder.Deleted)
            {
                // Get entity schema cache
                string qualifiedName = EntitySchemaCache.QualifiedName(schemaName, entityName);
                // The last argument is false here, whereas GetSchemaCache passes true before it
                // reads SerializedObject.
                var repObj = repository.RepositoryObjects.GetRepositoryObjectDescriptor(connFolder.Id.ToString(), qualifiedName, false);
                if (repObj != null && !repObj.Deleted)
                {
                    int columnCount;
                    // If the ColumnCount property has no value, "0" is parsed; a value that fails
                    // to parse also leaves columnCount at 0.
                    Int32.TryParse(repObj.Properties["ColumnCount"].FirstOrDefault() ?? "0", out columnCount);
                    status = new EntityCacheStatus(connectionId, schemaName, entityName, repObj.DateModified, columnCount);
                }
            }
            return status;
        }

        /// <summary>
        /// Removes the whole connection folder, and with it every entity cache it contains; an
        /// absent or already deleted folder is a no-op.
        /// </summary>
        public void DeleteSchemaCacheForConnection(Guid connectionId)
        {
            var sysUser = new SystemUser();
            var cacheFolder = repository.Folders.GetSpecialFolder(FolderType.DataSourceSchemaCache);
            var connFolder = repository.Folders.Get(cacheFolder.Id.ToString(), connectionId.ToString(), sysUser);
            if (connFolder != null && !connFolder.Deleted)
            {
                repository.Folders.DeleteFolder(connFolder.Id.ToString(), sysUser);
            }
        }

        /// <summary>
        /// Deletes only the one entity object and leaves the connection folder in place, even if it
        /// is now empty.
        /// </summary>
        public void DeleteSchemaCacheForEntity(Guid connectionId, string entityName, string schemaName = null)
        {
            var sysUser = new SystemUser();
            var cacheFolder = repository.Folders.GetSpecialFolder(FolderType.DataSourceSchemaCache);
            var connFolder = repository.Folders.Get(cacheFolder.Id.ToString(), connectionId.ToString(), sysUser);
            if (connFolder != null && !connFolder.Deleted)
            {
                string qualifiedName = EntitySchemaCache.QualifiedName(schemaName, entityName);
                // Verify entity schema caches exists in connection folder
                var entityCacheObj = repository.RepositoryObjects.GetRepositoryObjectDescriptor(connFolder.Id.ToString(), qualifiedName, false);
                if (entityCacheObj != null && !entityCacheObj.Deleted)
                {
                    repository.RepositoryObjects.Delete(entityCacheObj.Id.ToString(), sysUser);
                }
            }
        }

        public EntitySchemaCache GetSchemaCache(Guid connectionId, string entityName, string schemaName = null)
        {
            EntitySchemaCache schemaCache = null;

            var sysUser = new SystemUser();
            var cacheFolder = repository.Folders.GetSpecialFolder(FolderType.DataSourceSchemaCache);
            var connFolder = repository.Folders.Get(cacheFolder.Id.ToString(), connectionId.ToString(), sysUser);
            if (connFolder != null && !connFolder.Deleted)
            {
                // Get entity schema cache
                string qualifiedName = EntitySchemaCache.QualifiedName(schemaName, entityName);
                var entityCacheObj = repository.RepositoryObjects.GetRepositoryObjectDescriptor(connFolder.Id.ToString(), qualifiedName, true);
                if (entityCacheObj != null && !entityCacheObj.Deleted)
                {
                    IEnumerable<ValidationMessage> messages;
                    // Validation messages from deserialization are discarded, so the caller sees
                    // only the returned object.
                    schemaCache = repository.RepositoryObjects.Deserialize<EntitySchemaCache>(entityCacheObj.Id.ToString(), qualifiedName, entityCacheObj.SerializedObject, out messages);
                }
            }
            return schemaCache;
        }

        public IEnumerable<EntitySchemaCache> GetSchemaCaches(Guid connectionId, IEnumerable<IEntity> entities)
        {
            // Builds every qualified name up front so both overloads share the lookup below.
            var qualifiedNames = entities.Select(e => EntitySchemaCache.QualifiedName(e)).ToList();
            return GetSchemaCaches(connectionId, qualifiedNames);
        }

        /// <summary>
        /// Matches names against a single listing of the connection folder, then fetches all
        /// matching descriptors in one bulk call with serialized objects.
        /// </summary>
        public IEnumerable<EntitySchemaCache> GetSchemaCaches(Guid connectionId, IEnumerable<string> qualifiedNames)
        {
            var schemaCacheItems = new List<EntitySchemaCache>();

            var sysUser = new SystemUser();
            var cacheFolder = repository.Folders.GetSpecialFolder(FolderType.DataSourceSchemaCache);
            var connFolder = repository.Folders.Get(cacheFolder.Id.ToString(), connectionId.ToString(), sysUser);
            if (connFolder != null && !connFolder.Deleted)
            {
                // Get entity names
                var folderContents = repository.Folders.ListContents(connFolder.Id.ToString(), sysUser);

                var repObjIds = new List<string>();
                foreach (var name in qualifiedNames)
                {
                    // Matching uses exact, case-sensitive string equality; names with no live
                    // object are skipped silently, so the result can be shorter than the input.
                    var repObj = folderContents.RepositoryObjects.FirstOrDefault(d => d.Name == name && !d.Deleted);
                    if (repObj != null)
                    {
                        repObjIds.Add(repObj.Id.ToString());
                    }
                }

                // Get schema caches
                if (repObjIds.Any())
                {
                    var entitySchemasDescriptors = repository.RepositoryObjects.GetRepositoryObjectDescriptors(repObjIds, true);
                    foreach (var descriptor in entitySchemasDescriptors)
                    {
                        IEnumerable<ValidationMessage> messages;
                        var schemaCache = repository.RepositoryObjects.Deserialize<EntitySchemaCache>(descriptor.Id.ToString(), descriptor.Name, descriptor.SerializedObject, out messages);
                        // Results follow the order GetRepositoryObjectDescriptors returns, not
                        // necessarily the order of qualifiedNames.
                        schemaCacheItems.Add(schemaCache);
                    }
                }
            }
            return schemaCacheItems;
        }

        /// <summary>
        /// Requires a non-empty connection id, an entity name and at least one column before
        /// touching the repository.
        /// </summary>
        public void SaveSchemaCache(Guid connectionId, EntitySchemaCache cache)
        {
            Contract.RequiresNotEmpty(connectionId, "connectionId");
            Contract.RequiresNotNull(cache, "cache");
            Contract.RequiresNotNullOrEmpty(cache.EntityName, "EntityName");
            Contract.RequiresNotNullOrEmpty(cache.Columns, "Columns");

            var sysUser = new SystemUser();
            var cacheFolder = repository.Folders.GetSpecialFolder(FolderType.DataSourceSchemaCache);
            var connFolder = repository.Folders.Get(cacheFolder.Id.ToString(), connectionId.ToString(), sysUser);
            if (connFolder == null || connFolder.Deleted)
            {
                // Create connection folder
                connFolder = repository.Folders.Create(cacheFolder.Id.ToString(), connectionId.ToString(), sysUser, FolderType.NormalFolder, null, connFolder?.Id);
            }

            // Guards against Create returning null; in that case nothing is saved.
            if (connFolder != null)
            {
                // Verify entity schema caches exists in connection folder
                var entityCacheObj = repository.RepositoryObjects.GetRepositoryObjectDescriptor(connFolder.Id.ToString(), cache.Name, false);
                if (entityCacheObj != null && entityCacheObj.Exists)
                {
                    // Copying the existing object's Id onto the cache makes Save write to that
                    // entry instead of leaving the cache's own Id in place.
                    cache.Id = entityCacheObj.Id;
                }
                repository.RepositoryObjects.Save(connFolder.Id.ToString(), cache, sysUser);
            }
        }

        public void SaveSchemaCache(Guid connectionId, IEntity entity)
        {
            // Wraps the entity in a new EntitySchemaCache, so the same contract checks apply to
            // its name and columns.
            this.SaveSchemaCache(connectionId, new EntitySchemaCache(entity));
        }

        /// <summary>
        /// Builds statuses from descriptor properties of every live object in the connection
        /// folder, without deserializing any schema.
        /// </summary>
        public IEnumerable<EntityCacheStatus> CachedEntities(Guid connectionId)
        {
            Contract.RequiresNotEmpty(connectionId, "connectionId");

            var entityCached = new List<EntityCacheStatus>();

            var sysUser = new SystemUser();
            var cacheFolder = repository.Folders.GetSpecialFolder(FolderType.DataSourceSchemaCache);
            var connFolder = repository.Folders.Get(cacheFolder.Id.ToString(), connectionId.ToString(), sysUser);
            if (connFolder != null && !connFolder.Deleted)
            {
                var connFolderContents = repository.Folders.ListContents(connFolder.Id.ToString(), sysUser);
                foreach (var schemaDescriptor in connFolderContents.RepositoryObjects.Where(d => !d.Deleted))
                {
                    int columnCount;
                    // Lists every object in the folder except any marked deleted, like the
                    // single-entity lookups.
                    Int32.TryParse(schemaDescriptor.Properties["ColumnCount"].FirstOrDefault() ?? "0", out columnCount);
                    // SchemaName and EntityName come from stored properties and may be null if
                    // absent.
                    string schemaName = schemaDescriptor.Properties["SchemaName"].FirstOrDefault();
                    string entityName = schemaDescriptor.Properties["EntityName"].FirstOrDefault();

                    var c = new EntityCacheStatus(connectionId, schemaName, entityName, schemaDescriptor.DateModified, columnCount);
                    entityCached.Add(c);
                }
            }
            return entityCached;
        }

        /// <summary>
        /// Deletes each non-deleted connection subfolder of the cache folder; repository objects
        /// placed directly in the cache folder are not touched.
        /// </summary>
        public void ClearCache()
        {
            var sysUser = new SystemUser();
            var cacheFolder = repository.Folders.GetSpecialFolder(FolderType.DataSourceSchemaCache);
            var folders = repository.Folders.ListContents(cacheFolder.Id.ToString(), sysUser).Folders;
            foreach (var folder in folders.Where(f => !f.Deleted))
            {
                repository.Folders.DeleteFolder(folder.Id.ToString(), sysUser);
            }
        }
        #endregion
    }
}

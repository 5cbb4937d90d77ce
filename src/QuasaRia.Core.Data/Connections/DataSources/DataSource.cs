using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Columns.Calculated;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Repository.SchemaCache;
using QuasaRia.Core.Settings;
using Newtonsoft.Json;

namespace QuasaRia.Core.Data.Connections.DataSources
{
    /// <summary>
    /// Base class for a DataSource.  A DataSource represents a connection to a database (our ConversionConnection),
    /// a bunch of Excel workbooks (our ExcelConnection or ExcelFileConnection), or pretty much anything else we 
    /// can dream up.  The implementation details are pretty important to the consumer, while both subclasses
    /// SqlDataSource and ExcelDataSource have a lot of details which don't really matter to the consumer.  
    /// This class is primarily how we hide all of that and have DataSources behave consistently.
    /// <br />
    /// ConversionConnection and ExcelConnection hide the implementation details of SqlDataSource and ExcelDataSource
    /// </summary>
    /// <remarks>
    /// <para>Having the same method names and properties on both a ConversionConnection and an ExcelConnection 
    /// allows us to treat the two interchangeably as DataSources throughout the app.</para>
    /// <para>Superfluous methods that are guaranteed to always return true or not do anything (like Open) are 
    /// not placed upward.</para>
    /// </remarks>
    [JsonObject(MemberSerialization.OptIn)]

    public abstract class DataSource : 

        IDataSource, IRepositoryObject

    {

        /// <summary>
        /// Equality and hashing use only Id, so two sources are equal exactly when their Ids match;
        /// a fresh Guid is assigned unless deserialization supplies one.
        /// </summary>
        [JsonProperty]

        public Guid Id { get; set; } = Guid.NewGuid();

        [JsonProperty]
        public string Name { get; set; }

        /// <summary>
        /// Subclasses set this; Function and FunctionTemplate dereference it, so calling them
        /// before it is set throws.
        /// </summary>
        public DataSourceProperties DataSourceProperties { get; protected set; }

        /// <summary>
        /// Keyed by Entity, so lookups depend on Entity equality; GetEntityMetaData stores the
        /// merged columns here for reuse on later calls.
        /// </summary>
        protected Dictionary<Entity, IEnumerable<Column>> columnsByEntity = 
            new Dictionary<Entity, IEnumerable<Column>>();

        public abstract bool CanDiscoverIndividualEntities { get; }

        public abstract bool CanStripTimeValuesInQuery { get; }

        #region Legacy Schema Meta data cache

        // this booliean property has to be private as a backing store because the json deserializer reallly wants to find the array named UseSchemaMetaDataCacheOnServerIsSet
        // that is deserialized BEFORE the UseSchemaMetaDataCacheOnServer. if this is public we have two properties with the same name and the results depnend on the order of the properties in the file
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        private bool useSchemaMetaDataCacheOnServer = false;

        /// <summary>
        /// When a subclass returns false, UseSchemaMetaDataCacheOnServer is always false whatever
        /// the setting or the stored field says.
        /// </summary>
        public virtual bool CanUseSchemaMetaDataCacheOnServer => true;

        // use the setting as the default if we are allowed to use the service. otherwise it's false.
        public bool UseSchemaMetaDataCacheOnServer { 
            get
            {
                var enabled = false;
                if (CanUseSchemaMetaDataCacheOnServer)
                {
                    // The app setting wins when present; the serialized field is only the fallback
                    // default passed to Get.
                    enabled = IocContainer.Instance.Get<IAppSettings>().Get("UseSchemaMetaDataCacheOnServer", useSchemaMetaDataCacheOnServer);
                }

                return enabled;
            }

            set
            {
                // Only the backing field changes, so the getter can still return a different value
                // after this set.
                useSchemaMetaDataCacheOnServer = value;
            }
        }

        #endregion

        #region IDataSource Members

        /// <summary>
        /// Reads a column list for a single entity.
        /// </summary>
        public virtual Entity GetEntityMetaData(Entity entity)
        {
            // The single-entity overload mutates and returns the same instance; the dictionary
            // result of the batch call is discarded.
            Contract.RequiresNotNull(entity, nameof(entity));

            GetEntityMetaData(new[] { entity });

            return entity;
        }

        /// <summary>
        /// Method that retrieves the columns for a group of entities.
        /// </summary>
        /// <remarks>
        /// Gets columns in the following order
        /// 1. From this.columnsByEntity if they exist
        /// 2. From a cache on the server if the property UseMetaDataCacheOnServer = true and the channel can be successfully CONNECTED to AND the entity is in the cache.
        /// 3. From the data source, using GetDataSourceColumns()
        /// 
        /// In addition each entity has its UniqueKeys property set from the database where available. This must come from the cache as the schema user may not have permission to read it out of the db itself.
        /// </remarks>
        public virtual Dictionary<Entity, IEnumerable<Column>> GetEntityMetaData(IEnumerable<Entity> entities)
        {
            // Null or empty input fails here, so later steps can assume at least one entity.
            Contract.RequiresNotNullOrEmpty(entities, nameof(entities));

            var result = new Dictionary<Entity, IEnumerable<Column>>();

            // get all the entities and their columns that we have already cached in memory
            var cachedEntities = entities.Where(e => columnsByEntity.ContainsKey(e));

            // cachedEntities is a lazy query; Except below re-evaluates it against columnsByEntity
            // as it stands at that moment.
            cachedEntities.ForEach(e => result[e] = columnsByEntity[e]);

            var nonCachedEntities = entities.Except(cachedEntities);

            // if we are caching on the server, check that for any items that are not already cached in memory
            if (UseSchemaMetaDataCacheOnServer)
            {
                // The server cache is only queried when something is missing in memory, avoiding
                // the repository hit when everything is cached.
                if (nonCachedEntities.Any())
                {
                    // we found something so add to the return value
                    var serverCache = ReadPersistentSchemaCache(nonCachedEntities);
                    // Entries returned from the server are removed from the remaining set so
                    // GetEntityMetaDataFromDataSource does not read them again.
                    serverCache.ForEach(kvp => result[kvp.Key] = kvp.Value);

                    // need to cull the return from the ServerCache out of the remaining list so we don't try to read it again from the Data Source
                    nonCachedEntities = nonCachedEntities.Except(serverCache.Keys);
                }
            }

            // ignore those entities for which the application is not allowed to type queries.
            nonCachedEntities = nonCachedEntities.Where(t => t.AutoDiscoverFields);

            // Entities with AutoDiscoverFields false are never read from the data source; they
            // keep only their catalog columns.
            if (nonCachedEntities.Any())
            {
                // get columns from the data source for the ones that are not already cached
                // filtering on AutoDiscoverFields is the responsibility of the subclass DataSource
                var dataSourceFields = GetEntityMetaDataFromDataSource(nonCachedEntities);

                // These fields might be cached including unique keys if the entities flows in from a data source browser
                dataSourceFields.ForEach(kvp => result[kvp.Key] = kvp.Value);

                // if we need to we can write these fields to the cache at this point for future use
                if (UseSchemaMetaDataCacheOnServer && dataSourceFields.Any())
                {
                    // this is where the expensive refresh it happens
                    WritePersistentSchemaCache(dataSourceFields);
                }
            }

            // Every requested entity ends up in the result and in columnsByEntity, even when no
            // source returned columns for it.
            foreach (var entity in entities)
            {
                // With no entry, an empty list is merged, so the entity keeps its catalog columns
                // unchanged.
                if (!result.TryGetValue(entity, out IEnumerable<Column> columns))
                {
                    // if n return entry for this entity, merge nothing with the columns from the entity i.e. leave the catalog columns as is
                    columns = new List<Column>();
                }

                // merges the columns from the catalog with the ones read from the actual entity.
                var mergedColumns = MergeCatalogAndDataSourceColumns(entity.Columns, columns);

                // Each merged column is pointed back at the requested entity instance, including
                // catalog columns carried over.
                mergedColumns.ForEach(c => c.Table = entity);

                entity.Columns = mergedColumns;

                // Matching is by Name, not key equality, so a differently-instanced entity with
                // the same name supplies the unique keys.
                var uniqueKeys = result.Keys.FirstOrDefault(e => e.Name == entity.Name)?.UniqueKeys;

                if (uniqueKeys != null)
                {
                    entity.UniqueKeys = uniqueKeys;
                }

                // Runs after the previous block, so unique keys already held in memory for this
                // name override those just read.
                var columnsEntity = columnsByEntity.Keys.FirstOrDefault(e => e.Name == entity.Name);

                if (columnsEntity != null)
                {
                    // keep any unique keys which were read by the column list. this can include distributional data
                    entity.UniqueKeys = columnsEntity.UniqueKeys;
                }
                
                // update this.columnsByEntity, keyed by the entity not its name
                columnsByEntity[entity] = mergedColumns;

                // update the result entries for this entity with the merged columns
                result.Remove(entity);
                // Remove then Add replaces any entry held under an equal key with the merged
                // columns.
                result.Add(entity, mergedColumns);
            }
            return result;
        }

        #endregion

        /// <summary>
        /// Subclass method for implementing the lead call to the data source.
        /// </summary>
        public virtual Dictionary<Entity, IEnumerable<Column>> GetEntityMetaDataFromDataSource(IEnumerable<Entity> entities)
        {
            // Subclasses that rely on the base GetEntityMetaData or RefreshPersistentSchemaCache
            // must override this.
            throw new NotImplementedException("Required to be overridden in subclasses which exploit the base implementation of Columns() to use persistent schema caching");
        }

        public virtual object Clone()
        {
            // Shallow copy: the clone shares columnsByEntity and DataSourceProperties and keeps
            // the same Id, so it compares equal.
            return MemberwiseClone();
        }

        public override bool Equals(object obj)
        {
            var ret = false;
            var dataSource = obj as DataSource;

            if (dataSource != null)
            {
                ret = this.Id == dataSource.Id;
            }

            return ret;
        }

        public static bool operator ==(DataSource first, DataSource second)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(first, second))
            {
                // Two nulls are equal here; casting to object below avoids recursing into this
                // operator.
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)first == null) || ((object)second == null))
            {
                return false;
            }

            // Return true if the fields match:
            return first.Equals(second);
        }

        public static bool operator !=(DataSource first, DataSource second)
        {
            return !(first == second);
        }

        public override int GetHashCode()
        {
            return this.Id.GetHashCode();
        }       

        public string Function(DataSourceFunctions function, string containedQuery)
        {
            // Empty or null containedQuery fails before the template is formatted.
            Contract.RequiresNotNullOrEmpty(containedQuery, nameof(containedQuery));

            var template = DataSourceProperties.Template(function);

            // The template uses {0} for the inner query; other braces in it must be escaped or
            // string.Format throws.
            return string.Format(template, containedQuery);
        }

        public string FunctionTemplate(DataSourceFunctions function)
        {
            return DataSourceProperties.Template(function);
        }

        #region Abstract Members

        public abstract string ViewExpression(View view);

        public abstract string CalculatedColumnExpression(CalculatedColumn calculatedColumn);

        public abstract string AggregateColumn(SetFunction function, Column column, string alias);

        public abstract DataSourceTestResult TestDataSource();

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Track whether Dispose has been called.
        /// </summary>
        protected bool disposed;

        // Implement IDisposable.
        // Do not make this method virtual.
        // A derived class should not be able to override this method.
        public void Dispose()
        {
            Dispose(true);

            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        #endregion // IDisposable

        /// <summary>
        /// Base default treats every entity as accessible.
        /// </summary>
        public virtual bool EntityAccessible(string entityName)
        {
            return true;
        } 

        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!disposed)
            {
                // Note disposing has been done.
                disposed = true;
            }
        }

        public virtual void InjectCachedColumns(Entity entity, IEnumerable<Column> columns)
        {
            this.columnsByEntity[entity] = columns;
        }

        public void ClearColumnCache()
        {
            // Replaced rather than cleared, so clones made earlier keep the old shared dictionary.
            this.columnsByEntity = new Dictionary<Entity, IEnumerable<Column>>();
        }

        public virtual void RefreshPersistentSchemaCache(IEnumerable<EntityCacheStatus> cached, int pauseSeconds = 0)
        {
            // Cache status rows are turned into Table entities built from schema and entity names
            // only.
            var entities = cached.Select(c => new Table(c.SchemaName, c.EntityName));

            RefreshPersistentSchemaCache(entities, pauseSeconds);
        }

        // this is the hook to which local merging logic is applied. as the catalog knows more about the column
        // than the datasource provider there are plenty of things which need to be merged up rather thnki ust pulled
        // from the data source.
        // PT-1034: If the column exists in the catalog and its datatype is string then we should default to the variant data type and its 
        // data source datatype given by the data source provider which can detemine its data type from the database.
        // if the database datatype is not string then that almost always trumps what is in the catalog. among othger things the catalog 
        // knows nothing about a datetime column which is ok to do date math upon, only those labeled as such in the column name.
        protected IEnumerable<Column> MergeCatalogAndDataSourceColumns(IEnumerable<Column> catalogColumns, IEnumerable<Column> dataSourceColumns)
        {
            // make an index of the catalog columns by name so we can reConcile them with the columns form the entity itself.
            Dictionary<string, Column> fromEntity = dataSourceColumns.ToDictionary(c => c.ColumnName) ;

            // as the datasource provider knows even less about the column from the point of view of xform enums
            foreach (var column in catalogColumns.Where(c => !(c is CalculatedColumn)))
            {
                // catalog can specify a caption. keepp it no matter what
                if (fromEntity.TryGetValue(column.ColumnName, out Column fromDataSource))
                {
                    // The catalog caption always overwrites the one from the data source.
                    fromDataSource.Caption = column.Caption;

                    // A string type in the catalog defers to the type the data source reported;
                    // any other catalog type overrides it.
                    if (column.DataSourceDataType != typeof(string))
                    {
                        fromDataSource.DataSourceDataType = column.DataSourceDataType;
                        fromDataSource.VariantType = column.VariantType;
                    }
                }
                else // a column in the catalog that is not in the database. it might be one that has been hidden because the current object type
                     // is not appropriate. add it in all cases. if the entity does not know about it, the analysis will throw an error.
                {
                    // Catalog columns absent from the data source are still returned; calculated
                    // columns are skipped entirely.
                    fromEntity[column.ColumnName] = column;
                }
            }

            // ToDictionary above throws if the data source returns two columns with the same name.
            return fromEntity.Values;
        }

        protected void RefreshPersistentSchemaCache(IEnumerable<Entity> entities, int pauseSeconds = 0)
        {
            // The count is taken twice from the enumerable for the log lines, so a lazy sequence
            // is enumerated more than once.
            Contract.RequiresNotNullOrEmpty(entities, nameof(entities));

            var logger = IocContainer.Instance.Get<IOldLogger>();

            logger.Info<DataSource>($"Starting to refresh persistent meta data cache for '{entities.Count()}' entities on connection '{Name}'.", null);

            // Always reads from the data source, bypassing both the in-memory and the server
            // cache.
            var columnsByEntity = GetEntityMetaDataFromDataSource(entities);

            WritePersistentSchemaCache(columnsByEntity, pauseSeconds);

            logger.Info<DataSource>($"Finished refreshing persistent meta data cache for '{entities.Count()}' entities on connection '{Name}'.", null);
        }

        /// <summary>
        /// Reads the columns for the set of entities from the local persistent cache
        /// </summary>
        /// <param name="entities">The entities for which to retrieve the columns.</param>
        /// <returns>A dictionary of the columns keyed by the entity.</returns>
        private Dictionary<Entity, IEnumerable<Column>> ReadPersistentSchemaCache(IEnumerable<Entity> entities)
        {
            // this is a bloody expensive hit even on local caches, get all the entity caches from the database
            var entityCaches = IocContainer.Instance.Get<IQuasaRiaRepository>().DataSourceSchemaCache.GetSchemaCaches(Id, entities);

            // Cache entries are indexed by Name, which must match EntitySchemaCache.QualifiedName
            // for lookups to hit; duplicate names make ToDictionary throw.
            var entityCachesIndex = entityCaches.ToDictionary(c => c.Name);

            var result = new Dictionary<Entity, IEnumerable<Column>>();

            var logger = IocContainer.Instance.Get<IOldLogger>();

            // pull the ones we need out of the index instead of running 1+n queries
            foreach (var entity in entities)
            {
                var key = EntitySchemaCache.QualifiedName(entity);

                if (entityCachesIndex.TryGetValue(key, out EntitySchemaCache cache))
                {
                    // Cast is lazy, so the Table assignment below and later enumerations each
                    // re-run it over cache.Columns.
                    var columns = cache.Columns.Cast<Column>();

                    columns.ForEach(c => c.Table = entity);

                    // Entities found in the cache take their unique keys from the cached entity.
                    entity.UniqueKeys = ((Entity)cache.Entity).UniqueKeys;

                    result[entity] = columns;

                    logger.Debug<DataSource>($"Read {columns.Count()} columns from persistent meta data cache for entity '{entity.Name}' on connection '{Name}'.", null);
                }
            }

            return result;
        }

        private void WritePersistentSchemaCache(Dictionary<Entity, IEnumerable<Column>> columnsByEntity, int pauseSeconds = 0)
        {
            // Views are never written to the persistent cache.
            var entities = columnsByEntity.Where(kvp => !(kvp.Key is View));

            foreach (var kvp in entities)
            {
                // clone the list so that calls out to the db don't reset the database name as part of their duties
                Entity entityClone = (Entity)kvp.Key.Clone();
                // Columns are cloned too, so the saved copy is detached from the live entity and
                // its columns.
                entityClone.Columns = kvp.Value.Select(c => (Column)c.Clone()).ToArray();

                WritePersistentSchemaCache(entityClone);
                // The pause runs after every entity, including the last; 0 means no delay.
                Thread.Sleep(TimeSpan.FromSeconds(pauseSeconds));
            }
        }

        private void WritePersistentSchemaCache(Entity entity)
        {
            // Entities with no columns are not saved, so an empty read never overwrites an
            // existing cache entry.
            if (entity.Columns.Any())
            {
                var repository = IocContainer.Instance.Get<IQuasaRiaRepository>();
                var logger = IocContainer.Instance.Get<IOldLogger>();

                logger.Debug<DataSource>($"Writing {entity.Columns.Count()} columns to persistent meta data cache for entity '{entity.Name}' on connection '{Name}'.", null);

                repository.DataSourceSchemaCache.SaveSchemaCache(this.Id, entity);
            }
        }
    }
}

/*
 * Builds and holds one data provider per connection, keyed by that connection's member.
 * LoadDataProviders clears all state, picks out the catalogs and data sources the connections
 * refer to, and validates each catalog once. It records a validation failure against every
 * connection using that catalog and builds the other providers through CreateDataProvider.
 * CreateDataProvider wires a catalog provider, the factory-made provider, a table provider, the
 * PostProcessConnection hook and, when present, a planning provider sharing the same connection
 * member. The provider dictionary, ConnectionDimension and CatalogValidationExceptions are shared
 * state that ClearDataProviders resets together.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using QuasaRia.Core.Catalog;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Connections;
using QuasaRia.Core.Data.Connections.Catalogs;
using QuasaRia.Core.Data.Connections.DatabaseConnections.SapHana;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Connections.DataSources.DatabaseConnections.SapHana;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IO;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Connections;
using QuasaRia.Core.Olap.Elements.Members.Connections;
using QuasaRia.Core.Olap.TypedProviders;

using Microsoft.Extensions.Logging;

namespace QuasaRia.Core.Olap.DataProviders
{
    using Catalog = QuasaRia.Core.Data.Connections.Catalogs.Catalog;

    /// <summary>
    /// Subclasses supply Refresh; LoadDataProviders and ValidateCatalogFilesRead are protected so
    /// that they can use them.
    /// </summary>
    public abstract class DataProviderCollection : IDataProviderCollection, IDisposable
    {
        /// <summary>
        /// Entries are added only by LoadDataProvider, so providers returned straight from
        /// CreateDataProvider or CreateTemporaryDataProvider are never stored here or found by Get.
        /// </summary>
        protected readonly Dictionary<ConnectionMember, IDataProvider> dataProviders = new Dictionary<ConnectionMember, IDataProvider>();
        protected readonly ColumnProvider columnProvider;
        protected readonly IDataProviderFactory dataProviderFactory;
        protected readonly IFile fileService;
        protected readonly ILogger logger;

        /// <summary>
        /// Filled by LoadDataProviders for connections whose catalog failed validation. Only
        /// ClearDataProviders empties it; Dispose does not.
        /// </summary>
        public Dictionary<QuasaRia.Core.Data.Connections.Connection, Exception> CatalogValidationExceptions { get; }
                = new Dictionary<QuasaRia.Core.Data.Connections.Connection, Exception>();
        /// <summary>
        /// ClearDataProviders replaces this with a new instance rather than emptying it, so callers
        /// holding the old instance keep the old members. CreateDataProvider builds each connection
        /// member against whichever instance is current.
        /// </summary>
        public ConnectionDimension ConnectionDimension { get; private set; } = new ConnectionDimension();

        protected DataProviderCollection(ColumnProvider columnProvider,
                                         IDataProviderFactory dataProviderFactory,
                                         IFile fileService,
                                         ILogger logger)
        {
            this.columnProvider = columnProvider;
            this.dataProviderFactory = dataProviderFactory;
            this.fileService = fileService;
            this.logger = logger;
        }

        public virtual IDataProvider Get(ConnectionMember member)
        {
            Contract.RequiresNotNull(member, nameof(member));

            // When no entry matches, TryGetValue leaves dataProvider null, so callers get null
            // rather than an exception.
            dataProviders.TryGetValue(member, out var dataProvider);

            return dataProvider;
        }

        /// <summary>
        /// Returns the dictionary's live value collection, not a copy, so it reflects later loads
        /// and clears. Enumerating it while a load changes the dictionary throws.
        /// </summary>
        public virtual IEnumerable<IDataProvider> GetAll() => dataProviders.Values;

        public abstract RefreshDataProvidersResult Refresh();

        public void ClearDataProviders()
        {
            // Each provider's data source is disposed before the entries are dropped, because
            // after Clear they are no longer reachable from here.
            dataProviders.Values.ForEach(d => d.DataSource.Dispose());
            dataProviders.Clear();
            this.columnProvider.ClearCache();
            CatalogValidationExceptions.Clear();
            ConnectionDimension = new ConnectionDimension();
        }

        private bool disposed;
        /// <summary>
        /// The flag makes a second call do nothing. Unlike ClearDataProviders, this leaves the
        /// column cache, validation errors and ConnectionDimension untouched.
        /// </summary>
        public void Dispose()
        {
            if (!disposed)
            {
                disposed = true;
                dataProviders.Values.ForEach(d => d.DataSource.Dispose());
                dataProviders.Clear();
            }
        }

        public IDataProvider CreateDataProvider(Connection connection, DataSource dataSource, CatalogXmlNavigator catalogXmlNavigator, CatalogXmlNavigator customerOverridesXmlNavigator)
        {
            var schemaProvider = new CatalogProvider(dataSource, catalogXmlNavigator, customerOverridesXmlNavigator);
            // The schema identifier becomes part of the connection member, together with the
            // connection name.
            var schemaIdentifier = schemaProvider.SchemaIdentifier();
            var connectionMember = new ConnectionMember(connection.Name, this.ConnectionDimension, schemaIdentifier);
            var dictionaryProvider = catalogXmlNavigator.DataDictionaryProviderElement();

            // The result is neither stored nor added to ConnectionDimension here; LoadDataProvider
            // does both.
            IDataProvider dataProvider = this.dataProviderFactory.CreateDataProvider(dataSource, connectionMember, connection.Name, schemaProvider, dictionaryProvider);

            // The table provider is resolved against the data provider just created, so it can
            // only be attached to the schema provider after that provider exists.
            ICatalogTableProvider tableProvider = TypedProviderHelper.GetTypedProviderFromCatalog<ICatalogTableProvider>(
                catalogXmlNavigator.TableProviderElement,
                dataProvider);

            schemaProvider.UseTableProvider(tableProvider);

            // Runs after the table provider is attached and before any planning provider is set,
            // for both stored and temporary providers.
            this.PostProcessConnection(dataProvider, catalogXmlNavigator);

            if (connection.PlanningDataSource != null)
            {
                var planningCatalogProvider = new PlanningCatalogProvider(
                    connection.PlanningDataSource,
                    catalogXmlNavigator,
                    customerOverridesXmlNavigator);

                // The planning provider reuses the same connection member and dictionary element,
                // but gets the planning data source, that source's name and a
                // PlanningCatalogProvider.
                var planningDataProvider = this.dataProviderFactory.CreateDataProvider(
                    connection.PlanningDataSource,
                    connectionMember,
                    connection.PlanningDataSource.Name,
                    planningCatalogProvider,
                    dictionaryProvider);

                // The factory must return an IPlanningDataProvider here, or the cast throws
                // InvalidCastException.
                dataProvider.PlanningDataProvider = (Engine.DataProviders.Planning.IPlanningDataProvider)planningDataProvider;
            }

            return dataProvider;
        }

        /// <summary>
        ///     Creates a data provider which is not persisted to the database.
        /// </summary>
        /// <param name="erpDataSource">The data source used by the connection.</param>
        /// <param name="catalog">The catalog whose files are read for the connection.</param>
        /// <param name="planningDataSource">An optional planning data source for the connection.</param>
        public IDataProvider CreateTemporaryDataProvider(DataSource erpDataSource, Catalog catalog, Data.Connections.DataSources.DatabaseConnections.Planning.PlanningDatabaseConnection planningDataSource = null)
        {
            // Unlike LoadDataProviders, which uses the XML already held on the catalog, this reads
            // the catalog file and any overrides file from disk through the file service.
            string catalogText = this.fileService.ReadAllText(catalog.FilePath);

            // Null when the catalog has no customer overrides; CreateDataProvider receives it
            // unchanged.
            CatalogXmlNavigator catalogNavigator = catalog.HasCustomerOverrides
                ? new CatalogXmlNavigator(this.fileService.ReadAllText(catalog.CustomerOverridesFilePath))
                : null;

            

            // The connection exists only in memory: it gets a fresh Id, a fixed name that flows
            // into the connection member, and Guid.Empty as planning Id when no planning source is
            // given.
            Connection connection = new Connection() {
                CatalogId = catalog.Id,
                DataSourceId = erpDataSource.Id,
                DataSource = erpDataSource,
                PlanningDataSource = planningDataSource,
                PlanningDataSourceId = planningDataSource == null ? Guid.Empty : planningDataSource.Id,
                Id = Guid.NewGuid(),
                Name = "Unused"
            };

            return this.CreateDataProvider(connection, erpDataSource,
                new CatalogXmlNavigator(catalogText), catalogNavigator);
        }

        protected void LoadDataProviders(
            IEnumerable<Connection> connections,
            IEnumerable<Catalog> catalogs,
            IEnumerable<DataSource> dataSources)
        {
            // Every load is a full rebuild, because clearing first disposes the data sources of
            // all previously loaded providers.
            this.ClearDataProviders();

            SapHanaWorkingFolder.Set<DataProviderCollection, DataSource, SapHanaDatabaseConnection>(dataSources);   

            // Keeps each planning Id once and drops Guid.Empty, which marks a connection without
            // planning.
            IEnumerable<Guid> planningDataSourceIds = connections.Select(c => c.PlanningDataSourceId).Distinct().Where(id => id != Guid.Empty);

            // Convert to a HashSet
            var connectionDataSourceIds = new HashSet<Guid>(connections
                                     .Select(c => c.DataSourceId)
                                     .Union(planningDataSourceIds)
                                     .Distinct());

            // Only catalogs and data sources that some connection refers to are loaded. For
            // example, with connections using data source A and planning source P, any other data
            // source is ignored.
            var connectionCatalogIds = new HashSet<Guid>(connections
                .Select(c => c.CatalogId));

            // ToDictionary throws if two of the selected data sources share an Id; the same
            // applies to catalogs below.
            var dataSourceById = dataSources.Where(ds => connectionDataSourceIds.Contains(ds.Id))
                .ToDictionary(c => c.Id);

            var catalogById = catalogs.Where(c => connectionCatalogIds.Contains(c.Id))
                .ToDictionary(c => c.Id);

            // Keyed by catalog Id, so a catalog shared by several connections is validated and
            // parsed once.
            var catalogNavigatorById = new Dictionary<Guid, CatalogXmlNavigator>();
            var overrideCatalogNavigatorById = new Dictionary<Guid, CatalogXmlNavigator>();
            var errorsById = new Dictionary<Guid, CatalogValidationException>();

            // Only CatalogValidationException is caught and logged; any other exception type
            // escapes and ends the load partway.
            foreach (var catalog in catalogById.Values)
            {
                try
                {
                    ValidateCatalogFilesRead(catalog);
                    catalogNavigatorById[catalog.Id] = new CatalogXmlNavigator(catalog.CatalogXml, true);

                    // A null entry is stored when there are no overrides so that every valid
                    // catalog has a key, which the indexer in LoadDataProvider relies on.
                    overrideCatalogNavigatorById[catalog.Id] = catalog.HasCustomerOverrides
                    ? new CatalogXmlNavigator(catalog.CustomerOverridesXml, true)
                    : null;
                }
                catch( CatalogValidationException cve)
                {
                    // Sets the catalog name even for exceptions raised while building a navigator,
                    // not only for those raised by ValidateCatalogFilesRead.
                    cve.CatalogName = catalog.Name;
                    errorsById[catalog.Id] = cve;
                    logger.LogError("An error occurred while validating the XML for catalog '" + catalog.Name + "'.", cve);
                }
            }

            // Two connections sharing a failed catalog both get an entry holding the same
            // exception, and no provider is built for either.
            foreach (var connection in connections)
            {
                CatalogValidationException cve;
                if (errorsById.TryGetValue(connection.CatalogId, out cve))
                {
                    CatalogValidationExceptions[connection] = cve;
                }
                else
                {
                    LoadDataProvider(connection, dataSourceById, catalogById, catalogNavigatorById, overrideCatalogNavigatorById);
                }
            }
        }

        /// <summary>
        /// A missing catalog or data source is only logged. No provider is built and nothing goes
        /// into CatalogValidationExceptions. A missing planning source is also only logged, and the
        /// provider is still built. This method also writes data sources onto the passed
        /// connection.
        /// </summary>
        private void LoadDataProvider(Connection connection,
                                      Dictionary<Guid, DataSource> dataSourceById,
                                      Dictionary<Guid, Catalog> catalogById,
                                      Dictionary<Guid, CatalogXmlNavigator> catalogXmlNavigatorById,
                                      Dictionary<Guid, CatalogXmlNavigator> overrideCatalogXmlNavigatorById)
        {
            catalogById.TryGetValue(connection.CatalogId, out Catalog catalog);
            dataSourceById.TryGetValue(connection.DataSourceId, out DataSource dataSource);

            if (catalog != null && dataSource != null)
            {
                connection.DataSource = dataSource;

                if (connection.PlanningDataSourceId != Guid.Empty)
                {
                    if (dataSourceById.TryGetValue(connection.PlanningDataSourceId, out DataSource planningDataSource))
                    {
                        // The cast throws InvalidCastException if the referenced data source is
                        // not a planning database connection.
                        connection.PlanningDataSource = (Data.Connections.DataSources.DatabaseConnections.Planning.PlanningDatabaseConnection)planningDataSource;
                    }
                    else
                    {
                        logger.LogError($"Cannot find planning data source with ID '{connection.PlanningDataSourceId}' for connection '{connection.Name}'");
                    }
                }

                // Connections with failed catalogs never reach this point, and every catalog that
                // passed validation has keys in both navigator dictionaries, so these lookups find
                // their entries.
                var dataProvider = this.CreateDataProvider(connection, dataSource, catalogXmlNavigatorById[catalog.Id], overrideCatalogXmlNavigatorById[catalog.Id]);
                this.ConnectionDimension.Add(dataProvider.ConnectionMember);
                // Assigning by key means that a later connection with an equal member replaces the
                // earlier provider in the dictionary.
                this.dataProviders[dataProvider.ConnectionMember] = dataProvider;
            }
            else
            {
                if (catalog == null)
                {
                    logger.LogError($"Cannot find catalog with ID '{connection.CatalogId}' for connection '{connection.Name}'");
                }

                if (dataSource == null)
                {
                    logger.LogError($"Cannot find data source with ID '{connection.DataSourceId}' for connection '{connection.Name}'");
                }
            }
        }

        /// <summary>
        /// The checks run in order and the first failure throws. With a blank FilePath, the path
        /// message is raised even if the XML is also missing. The overrides check applies only when
        /// an overrides path is set. The XML is not read here; it must already be on the catalog.
        /// </summary>
        protected static void ValidateCatalogFilesRead(Catalog catalog)
        {
            if (string.IsNullOrWhiteSpace(catalog.FilePath))
            {
                throw new CatalogValidationException("Catalog does not have a file path.")
                {
                    CatalogName = catalog.Name
                };
            }
            else if (string.IsNullOrEmpty(catalog.CatalogXml))
            {
                throw new CatalogValidationException("Catalog file could not be read, it may be missing or not accessible to QuasaRia Server.  Catalog file path: " + catalog.FilePath + ".")
                { 
                    CatalogName = catalog.Name
                };
            }
            else if (!string.IsNullOrWhiteSpace(catalog.CustomerOverridesFilePath) && string.IsNullOrWhiteSpace(catalog.CustomerOverridesXml))
            {
                throw new CatalogValidationException("Customer overrides file cannot be found: " + catalog.CustomerOverridesFilePath + ".  Ensure that it is visible to QuasaRia Server.")
                {
                    CatalogName = catalog.Name
                };
            }
        }
      
        /// <summary>
        /// The base does nothing; subclasses can override it to adjust each new provider using its
        /// catalog.
        /// </summary>
        protected virtual void PostProcessConnection(IDataProvider dataProvider, CatalogXmlNavigator catalogNavigator)
        {
        }
    }
}

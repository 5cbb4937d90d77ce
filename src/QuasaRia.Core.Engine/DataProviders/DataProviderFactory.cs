/*
 * Picks the concrete IDataProvider from the runtime type of the DataSource and throws for any type
 * it does not recognise. Database connections may first be wrapped in an ApiDatabaseConnection
 * when three-tier mode applies, and the catalog provider is then switched to the wrapper. Planning
 * database connections get a PlanningDataProvider whose schema provider is replaced by a
 * PlanningSchemaProvider built with the injected planning settings. Each API-based source maps
 * directly to its own provider class. When a data dictionary element is supplied, a typed
 * dictionary provider is loaded from it and attached to the new provider's schema.
 */
using QuasaRia.Core.Applications;
using QuasaRia.Core.Catalog;
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Connections.DataSources.DatabaseConnections.Planning;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Epicor;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.SapBusinessOneServiceLayer;
using QuasaRia.Core.Data.Connections.DataSources.ApiDatabaseConnections;
using QuasaRia.Core.Data.Connections.DatabaseConnections;
using QuasaRia.Core.Engine.DataProviders;
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.EpicorServiceLayer;
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex;
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Gateway;
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.SapBusinessOneServiceLayer;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.Planning;
using QuasaRia.Core.Engine.DataProviders.Planning;
using QuasaRia.Core.Engine.Schema;
using QuasaRia.Core.QuasaRiaServerApi;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Elements.Members.Connections;
using QuasaRia.Core.Olap.Planning;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Olap.Schema.DataDictionary;
using QuasaRia.Core.Olap.TypedProviders;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Xml.Linq;

namespace QuasaRia.Core.Engine.DataProviders
{
    public class DataProviderFactory : IDataProviderFactory
    {
        private readonly IPlanningSettingsProvider planningSettingsProvider;
        private readonly IServiceProvider serviceProvider;
        private readonly ILogger<DataProviderFactory> logger;

        /// <summary>
        /// None of the dependencies is null-checked here. A null service provider only surfaces
        /// when a connection needs wrapping.
        /// </summary>
        public DataProviderFactory(IPlanningSettingsProvider planningSettingsProvider, IServiceProvider serviceProvider, ILogger<DataProviderFactory> logger)
        {
            this.planningSettingsProvider = planningSettingsProvider;
            this.serviceProvider = serviceProvider;
            this.logger = logger;
        }

        /// <summary>
        /// connectionName is not checked here, but both database paths require it, so a null name
        /// throws only for database sources. The type checks are separate ifs rather than else-ifs,
        /// so a source matching more than one of them ends up with the provider from the last
        /// match.
        /// </summary>
        public IDataProvider CreateDataProvider(DataSource dataSource, ConnectionMember connectionMember, string connectionName, ICatalogProvider catalogProvider, XElement dataDictionaryProviderElement)
        {
            Contract.RequiresNotNull(connectionMember, nameof(connectionMember));
            Contract.RequiresNotNull(dataSource, nameof(dataSource));
            Contract.RequiresNotNull(catalogProvider, nameof(catalogProvider));

            IDataProvider dataProvider = null;

            DatabaseConnection databaseDataSource = dataSource as DatabaseConnection;
            if (databaseDataSource != null) 
            {
                // The planning test comes first because PlanningDatabaseConnection is also a
                // DatabaseConnection and would otherwise take the plain database path.
                if (databaseDataSource is PlanningDatabaseConnection planningConnection)
                {
                    dataProvider = CreatePlanningDataProvider(planningConnection, connectionMember, connectionName, catalogProvider);
                }
                else dataProvider = CreateDataProvider(databaseDataSource, connectionMember, connectionName, catalogProvider);
            }

            if (dataSource is PritenexApiDataSource pritenexApiDataSource)
            {
                dataProvider = new PritenexApiDataProvider(connectionMember, connectionName, pritenexApiDataSource, catalogProvider);
            }

            if (dataSource is GatewayDataSource gatewayDataSource)
            {
                dataProvider = new GatewayServiceLayerDataProvider(connectionMember, connectionName, gatewayDataSource, catalogProvider);
            }

            if(dataSource is EpicorServiceLayerDataSource epicorDataSource)
            {
                dataProvider = new EpicorServiceLayerDataProvider(connectionMember, connectionName, epicorDataSource, catalogProvider);
            }

            if (dataSource is SapB1ServiceLayerDataSource sapB1DataSource)
            {
                dataProvider = new SapB1ServiceLayerDataProvider(connectionMember, connectionName, sapB1DataSource, catalogProvider);
            }

            // A null provider here means no type check matched.
            if (dataProvider == null)
            {
                throw new NotImplementedException("Unknown data source: " + dataSource.GetType().FullName);
            }

            // Load the schema provider and set it on the data provider

            if (dataDictionaryProviderElement != null)
            {
                // This runs after the provider, and for planning connections its injected
                // PlanningSchemaProvider, are in place. The dictionary therefore attaches to
                // whatever Schema returns at this point, and the provider itself is passed as
                // context for building the typed provider.
                IDataDictionaryProvider schemaProvider = TypedProviderHelper.GetTypedProviderFromCatalog<IDataDictionaryProvider>(() => { return dataDictionaryProviderElement; }, dataProvider);
                dataProvider.Schema.UseDataDictionaryProvider(schemaProvider);
            }

            logger.LogDebug("Created '{DataProviderType}' using connection type '{DataSourceType}' for data source '{DataSourceName}'.", dataProvider.GetType().FullName, dataProvider.DataSource.GetType().FullName, dataProvider.DataSource.Name);
            return dataProvider;
        }

        /// <summary>
        /// Because databaseDataSource is typed DatabaseConnection at the call site, overload
        /// resolution picks this private overload rather than recursing into the public one.
        /// </summary>
        IDataProvider CreateDataProvider(DatabaseConnection databaseDataSource, ConnectionMember connectionMember, string connectionName, ICatalogProvider catalogProvider)
        {
            Contract.RequiresNotNull(connectionMember, nameof(connectionMember));
            Contract.RequiresNotNull(connectionName, nameof(connectionName));
            Contract.RequiresNotNull(databaseDataSource, nameof(databaseDataSource));
            Contract.RequiresNotNull(catalogProvider, nameof(catalogProvider));

            DatabaseConnection actualDataSource;

            if (ShouldCreateApiWrappedDataProvider(databaseDataSource))
            {
                // GetRequiredService throws if no QuasaRiaServerApiConnection is registered. The
                // wrapper holds the original connection.
                actualDataSource = new ApiDatabaseConnection(serviceProvider.GetRequiredService<QuasaRiaServerApiConnection>(), databaseDataSource);

                // Set the catalog provider to be use with the api database connection
                catalogProvider.UseDataSource(actualDataSource);
            }
            else
            {
                actualDataSource = databaseDataSource;
            }

            // Create the actual external data provider.
            return new DatabaseDataProvider(connectionMember, connectionName, actualDataSource, catalogProvider);
        }

        /// <summary>
        /// Follows the same wrapping rules as the plain database path. The difference is that the
        /// provider is always a PlanningDataProvider and its schema provider is replaced
        /// afterwards.
        /// </summary>
        IDataProvider CreatePlanningDataProvider(PlanningDatabaseConnection databaseDataSource, ConnectionMember connectionMember, string connectionName, ICatalogProvider catalogProvider)
        {
            Contract.RequiresNotNull(connectionMember, nameof(connectionMember));
            Contract.RequiresNotNull(connectionName, nameof(connectionName));
            Contract.RequiresNotNull(databaseDataSource, nameof(databaseDataSource));
            Contract.RequiresNotNull(catalogProvider, nameof(catalogProvider));

            DatabaseConnection actualDataSource;

            if (ShouldCreateApiWrappedDataProvider(databaseDataSource))
            {
                actualDataSource = new ApiDatabaseConnection(serviceProvider.GetRequiredService<QuasaRiaServerApiConnection>(), databaseDataSource);
                // Set the catalog provider to be use with the api database connection
                catalogProvider.UseDataSource(actualDataSource);
            }
            else
            {
                actualDataSource = databaseDataSource;
            }

            // Create the actual external data provider.
            // Always use PlanningDataProvider with PlanningDatabaseConnection
            IPlanningDataProvider dataProvider = new PlanningDataProvider(connectionMember, connectionName, actualDataSource, catalogProvider);

            // Must come after construction, because the base constructor has already built a plain
            // SchemaProvider that this call replaces.
            InjectSpecializedSchemaProvider(dataProvider);
            return dataProvider;
        }

        /// <summary>
        /// Returns false in the server and change management applications whatever the connection
        /// flag says; anywhere else the connection's EnableThreeTierArchitecture flag decides.
        /// </summary>
        private bool ShouldCreateApiWrappedDataProvider(DatabaseConnection databaseDataSource)
        {
            // We don't want to wrap the connection if we're running inside QuasaRiaServer.
            if (ApplicationInfo.Instance.ApplicationCode == QuasaRiaApplication.QuasaRiaServer)
                return false;

            // Don't wrap change management requests as they need to go into the FC database.
            if (ApplicationInfo.Instance.ApplicationCode == QuasaRiaApplication.ChangeManagement)
                return false;

            return databaseDataSource.EnableThreeTierArchitecture;
        }

        private void InjectSpecializedSchemaProvider(IPlanningDataProvider dataProvider)
        {
            // The schema provider takes its catalog and connection name from the provider itself,
            // so it sees the wrapped connection's catalog when wrapping happened.
            var schemaProvider = new PlanningSchemaProvider(dataProvider.CatalogProvider, dataProvider, dataProvider.ConnectionName, planningSettingsProvider);
            dataProvider.SetSchemaProvider(schemaProvider);
        }
    }
}

/*
 * Builds the data providers from the connection, catalog and data source models the server
 * returns. Refresh fetches those models, fills availability and permission flags, maps the models
 * to local types and passes them to the base class's LoadDataProviders. PostProcessConnection
 * overrides a base-class hook given a provider and its catalog navigator. It registers segment
 * providers in the optional SegmentProviderCollection and, for gateway providers, reads the
 * gateway's stored configuration from the repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.ApiClient.Folders;
using QuasaRia.Core.ApiClient.Models.Folders;
using QuasaRia.Core.ApiClient.Models.RepositoryObjects.Connections;
using QuasaRia.Core.ApiClient.Models.RepositoryObjects.Connections.DataSources;
using QuasaRia.Core.ApiClient.RepositoryObjects;
using QuasaRia.Core.Catalog;
using QuasaRia.Core.ClassMappings;
using QuasaRia.Core.Data.Connections;
using QuasaRia.Core.Data.Connections.Catalogs;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway.Models;
using QuasaRia.Core.Engine.DataProviders;
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Gateway;
using QuasaRia.Core.ERP.Generic.Segments;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IO;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.TypedProviders;
using QuasaRia.Core.Repository.Folders;
using Microsoft.Extensions.Logging;

namespace QuasaRia.Core.ApiClient.Helpers
{
    public class ApiClientDataProviderCollection : DataProviderCollection
    {
        private readonly QuasaRiaServerConnectionsApi connectionsApi;

        public ApiClientDataProviderCollection(
            QuasaRiaServerConnectionsApi connectionsApi,
            ColumnProvider columnProvider,
            IDataProviderFactory dataProviderFactory,
            IFile fileService,
            ILogger<ApiClientDataProviderCollection> logger)
            : base(columnProvider, dataProviderFactory, fileService, logger)
        {
            this.connectionsApi = connectionsApi;
        }

        public override RefreshDataProvidersResult Refresh()
        {
            var result = new RefreshDataProvidersResult();

            var connectionResult = connectionsApi.Connections();
            if (connectionResult.ResultOk)
            {
                var m = connectionResult.Result;
                result.RepositoryHasConnections = m.RepositoryHasConnections;
                // True only when the repository has connections but none are returned, e.g.
                // RepositoryHasConnections true with zero connections; an empty repository gives
                // false.
                result.NoPermissionsToRepositoryConnections = m.RepositoryHasConnections && !m.Connections.Any();

                // Each connection naming an unavailable data source adds "data source X of
                // connection Y", and the entries are joined with commas.
                result.UnavailableDataSourcesMessage = m.Connections.Where(c => c.UnavailableDataSourceName != null)
                    .Select(c => $"data source {c.UnavailableDataSourceName} of connection {c.Name}").JoinNonNullOrWhitespace(", ");

                RefreshDataProviders(m.Connections, m.Catalogs, m.DataSources);
                result.CatalogValidationExceptions = CatalogValidationExceptions;

                columnProvider.GroupDatabaseSchemaBySchemaIdentifier = m.GroupDatabaseSchemaBySchemaIdentifier;

                result.Loaded = true;
            }
            else
            {
                // On failure no provider is reloaded and Loaded is false; the server's error
                // message, or the fallback text, is logged.
                var hardError = connectionResult.GetErrorMessage("An unexpected error occurred while retrieving the connections.");
                logger.LogError(hardError);
                result.Loaded = false;
            }

            return result;
        }

        public void RefreshDataProviders(
            IEnumerable<ConnectionModel> connectionModels,
            IEnumerable<CatalogModel> catalogModels,
            IEnumerable<DataSourceModel> dataSourceModels)
        {
            var local_connectionModels = Mappings.Map<IEnumerable<Connection>>(connectionModels);
            var local_catalogModels = Mappings.Map<IEnumerable<Data.Connections.Catalogs.Catalog>>(catalogModels);
            var local_dataSources = Mappings.Map<IEnumerable<DataSource>>(dataSourceModels);

            // Clears earlier segment providers before reloading so that old ones do not remain; if
            // the IoC container holds no collection, segment handling is skipped here and in
            // PostProcessConnection.
            if (TryGetSegmentProviderCollection(out var collection))
            {
                collection.ClearSegmentProviders();
            }

            LoadDataProviders(local_connectionModels, local_catalogModels, local_dataSources);
        }

        protected override void PostProcessConnection(IDataProvider dataProvider, CatalogXmlNavigator catalogNavigator)
        {
            if (TryGetSegmentProviderCollection(out var collection))
            {
                var segmentProvider = TypedProviderHelper.GetTypedProviderFromCatalog<ISegmentProvider>(catalogNavigator.SegmentProviderElement, dataProvider);

                // Nothing is registered when the catalog yields no segment provider.
                if (segmentProvider != null)
                {
                    collection.AddSegmentProvider(dataProvider.ConnectionName, segmentProvider);
                }
            }

            if (dataProvider is GatewayServiceLayerDataProvider gatewayServiceLayerDataProvider)
            {
                // The cast assumes a gateway provider carries a GatewayDataSource; any other type
                // throws InvalidCastException.
                var gatewayDataSource = (GatewayDataSource) gatewayServiceLayerDataProvider.DataSource;
                var gatewayIdentifier = gatewayDataSource.GatewayIdentifier;
                var folderApi = IocContainer.Instance.Get<QuasaRiaServerFolderApi>();

                var gatewayFolderResult = folderApi.GetSpecialFolder(FolderType.GatewaysFolder);

                // The gateways folder's Id is passed as the path, its contents are listed with
                // serialized objects, and the first object named like the gateway identifier is
                // taken.
                var gatewayRepositoryObject = folderApi.ListContents(gatewayFolderResult.Result.Id.ToString(), null, null, true).Result.RepositoryObjects
                    .FirstOrDefault(g => g.Name == gatewayIdentifier);

                // An unmatched gateway identifier stops processing with an exception that names
                // it.
                if (gatewayRepositoryObject == null)
                {
                    throw new Exception($"Can't find Gateway named {gatewayIdentifier}");
                }

                var objectConnectionApi = IocContainer.Instance.Get<QuasaRiaServerRepositoryObjectsApi>();

                // The stored object is deserialized into a GatewayServiceConfiguration, which
                // supplies the SQL Server model and the base URL set on the data source.
                var gatewayServiceConfiguration = objectConnectionApi
                    .Deserialize<GatewayServiceConfiguration>(gatewayRepositoryObject.Id.ToString(), gatewayRepositoryObject.Name, gatewayRepositoryObject.SerializedObject, out _);

                gatewayDataSource.GatewayDataSourceSQLServerModel = gatewayServiceConfiguration.ToSQLServerModel();
                gatewayDataSource.SetGatewayBaseUrl(gatewayServiceConfiguration.GatewayServiceAddressUrl);
            }
        }

        private bool TryGetSegmentProviderCollection(out SegmentProviderCollection segmentProviderCollection)
        {
            return IocContainer.Instance.TryGetService<SegmentProviderCollection>(out segmentProviderCollection);
        }
    }
}

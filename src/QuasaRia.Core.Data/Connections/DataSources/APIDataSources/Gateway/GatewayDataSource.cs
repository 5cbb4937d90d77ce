/*
 * Forwards entity metadata requests and queries to a gateway service through the
 * IGatewayServiceApiClient resolved from the IoC container, so this data source never opens a
 * database connection itself. Before each request, InitialiseGatewayCommandModel copies the
 * persisted connection settings onto a command model: the batched entity list for metadata, or the
 * deserialized query JSON. SQL fragments for aggregates, calculated columns and views are built by
 * IHasSqlDialectHelpers from SqlDialect. The synchronous entry points run the async client calls
 * on the thread pool and block until they finish.
 */
namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Threading;
    using System.Threading.Tasks;
    using QuasaRia.Core.Data.Columns;
    using QuasaRia.Core.Data.Columns.Calculated;
    using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway;
    using QuasaRia.Core.Data.Connections.DatabaseConnections.SqlServer;
    using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway.Models;
    using QuasaRia.Core.Data.Entities;
    using QuasaRia.Core.Data.Parameters;
    using QuasaRia.Core.IoC;
    using QuasaRia.Core.Serialization;
    using Newtonsoft.Json;

    /// <summary>
    /// With OptIn, only members marked [JsonProperty] are written and read, so
    /// GatewayDataSourceSQLServerModel and the capability overrides are not persisted by this
    /// serializer.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class GatewayDataSource : 
        ApiDataSource, 
        IHasSqlDialect
    {
        [JsonProperty] public string GatewayIdentifier { get; set; }
        [JsonProperty] public string EndpointUrl { get; set; }
        [JsonProperty] public string EncryptedAuthenticationData { get; set; }
        [JsonProperty] public string WorkingDatabaseName { get; set; }
        [JsonProperty] public string LookupRefreshTime { get; set; }
        [JsonProperty] public GatewayDataSourceProviderEnum DataSourceProviderIdentifier { get; set; }
        public override bool CanDiscoverIndividualEntities => false;
        public override bool CanStripTimeValuesInQuery => false;
        public override bool CanUseSchemaMetaDataCacheOnServer => false;
        /// <summary>
        /// Virtual so a subclass can supply another dialect; CalculatedColumnExpression and
        /// ViewExpression pass it to the helpers, while the metadata request always reads view
        /// expressions under SqlDialect.Standard.
        /// </summary>
        public virtual SqlDialect SqlDialect => SqlDialect.Standard;
        /// <summary>
        /// Not serialized, but InitialiseGatewayCommandModel reads every member of it, so it must
        /// be assigned before any request is built.
        /// </summary>
        public GatewayDataSourceSQLServerModel GatewayDataSourceSQLServerModel { get; set; }
        /// <summary>
        /// Stays BasicAuth when the stored JSON has no value for this property.
        /// </summary>
        [JsonProperty] public GatewayAuthenticationTypeEnum GatewayAuthenticationType { get; set; } = GatewayAuthenticationTypeEnum.BasicAuth;
        public GatewayDataSource()
        {
            DataSourceProperties = new SqlServerDatabaseProperties();
            // Kept false to agree with the CanUseSchemaMetaDataCacheOnServer override.
            UseSchemaMetaDataCacheOnServer = false;
        }

        public void SetGatewayBaseUrl(string baseUrl)
        {
            // The base URL is set on whatever client instance the container returns; this data
            // source does not store it.
            var api = IocContainer.Instance.Get<IGatewayServiceApiClient>();
            api.SetGatewayBaseUrl(baseUrl);
        }

        public override string AggregateColumn(SetFunction function, Column column, string alias)
        {
            var helpers = new IHasSqlDialectHelpers();
            return helpers.AggregateColumn(function, column, alias, this);
        }

        public override string CalculatedColumnExpression(CalculatedColumn calculatedColumn)
        {
            var helpers = new IHasSqlDialectHelpers();
            return helpers.CalculatedColumnExpression(calculatedColumn, this.SqlDialect); 
        }

        /// <summary>
        /// Every entity name is reported as accessible without asking the gateway.
        /// </summary>
        public override bool EntityAccessible(string entityName)
        {
            return true;
        }

        public override Dictionary<Entity, IEnumerable<Column>> GetEntityMetaDataFromDataSource(IEnumerable<Entity> entities)
        {
            // Task.Result blocks the caller, and a failure in the async method surfaces as an
            // AggregateException.
            var task = Task.Run(() => GetEntityMetaDataFromDataSourceAsync(entities));

            return task.Result;
        }

        /// <summary>
        /// Sends all entities in a single request. The dictionary is keyed by the table objects the
        /// client returns, not by the entities passed in, and a later table with an equal key
        /// replaces the earlier entry.
        /// </summary>
        private async Task<Dictionary<Entity, IEnumerable<Column>>> 
            GetEntityMetaDataFromDataSourceAsync(IEnumerable<Entity> entities)
        {
            var result = new Dictionary<Entity, IEnumerable<Column>>();
            var entityModels = new List<GatewayEntityModel>();
            foreach (var entity in entities)
            {
                var model = new GatewayEntityModel() { Name = entity.Name };
                if (entity is View view)
                {
                    // A view sends its Standard-dialect expression so the gateway can describe the
                    // view's result columns rather than look up a table.
                    model.Expression = view.Expressions[SqlDialect.Standard];
                }
                entityModels.Add(model);
            }

            var command = new GatewayEntityInfoCommandModel();
            // Fills in the connection settings before the entity list is attached; both are needed
            // for a complete command.
            InitialiseGatewayCommandModel(command);
            command.Entities = entityModels;
            var client = IocContainer.Instance.Get<IGatewayServiceApiClient>();
            var tables = await client.GetTableMetadataAsync(command, CancellationToken.None);

            foreach (var table in tables)
            {
                result[table] = table.Columns;
            }
            return result;
        }

        /// <summary>
        /// Any failure, including resolving the client, is rethrown as a DataSourceException tagged
        /// with the command's GatewayIdentifier. Because task.Wait rethrows it inside an
        /// AggregateException, callers receive that wrapper. The caller must have initialised the
        /// command model already.
        /// </summary>
        public string? ExecuteQuery(GatewayCommandModel commandModel, CancellationToken cancellationToken)
        {
            var task = Task.Run(async () =>
            {
                try
                {
                    var client = IocContainer.Instance.Get<IGatewayServiceApiClient>();
                    return await client.ExecuteQueryAsync(commandModel, cancellationToken);
                }
                catch (Exception ex)
                {
                    throw new DataSourceException(ex, commandModel.GatewayIdentifier);
                }
            });


            task.Wait();
            return task.Result;
        }


        /// <summary>
        /// The query is a gateway command as JSON (what the gateway query syntax writes); this data
        /// source's settings are filled in before it is sent to the Gateway Service.
        /// </summary>
        protected override async Task<string> ExecuteQueryAsync(string query, QueryParameterCollection queryParameters, CancellationToken cancellationToken)
        {
            var commandModel = new GenericJsonSerializer<GatewayQueryCommandModel>().Deserialize(query, out _);
            // Overwrites any connection fields carried in the query JSON with this data source's
            // own settings, so the query text only needs to describe the query itself.
            InitialiseGatewayCommandModel(commandModel);
            var client = IocContainer.Instance.Get<IGatewayServiceApiClient>();
            return await client.ExecuteQueryAsync(commandModel, cancellationToken);
        }

        public override string? ViewExpression(View? view)
        {
            var helpers = new IHasSqlDialectHelpers();
            return helpers.ViewExpression(view, this.SqlDialect);
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        /// <summary>
        /// Copies the settings field by field onto the command. EndpointUrl is normalised to end in
        /// exactly one added slash: "gw/api" becomes "gw/api/", and "gw/api/" is left as it is.
        /// </summary>
        public void InitialiseGatewayCommandModel(GatewayCommandModel model)
        {
            model.GatewayIdentifier = GatewayIdentifier;
            model.DataSourceProviderIdentifier = DataSourceProviderIdentifier;
            if (EndpointUrl.EndsWith("/"))
            {
                model.EndpointUrl = EndpointUrl;
            }
            else
            { 
                model.EndpointUrl = EndpointUrl + "/";
            }
            model.GatewayAuthenticationType = GatewayAuthenticationType;
            model.EncryptedAuthenticationData = EncryptedAuthenticationData;
            // Username and EncryptedPassword come from the base data source rather than from the
            // gateway-specific properties.
            model.Username = Username;
            model.EncryptedPassword = EncryptedPassword;
            model.WorkingDatabaseName = WorkingDatabaseName;
            model.LookupRefreshTime = LookupRefreshTime;
            // A new SQL Server model is built so the command does not hold a reference to this
            // data source's instance.
            model.GatewayDataSourceSQLServerModel = new GatewayDataSourceSQLServerModel()
            {
                DataSource = GatewayDataSourceSQLServerModel.DataSource,
                AuthenticationType = GatewayDataSourceSQLServerModel.AuthenticationType,
                Username = GatewayDataSourceSQLServerModel.Username,
                EncryptedPassword = GatewayDataSourceSQLServerModel.EncryptedPassword,
                ConnectTimeout = GatewayDataSourceSQLServerModel.ConnectTimeout,
                SSLEncryptConnection = GatewayDataSourceSQLServerModel.SSLEncryptConnection,
                TrustSSLServerCertificate = GatewayDataSourceSQLServerModel.TrustSSLServerCertificate
            };
        }

        /// <summary>
        /// Reports CannotTest without contacting the gateway.
        /// </summary>
        public override DataSourceTestResult TestDataSource()
        {
            return new DataSourceTestResult { Status = DataSourceStatus.CannotTest };
        }
    }
}

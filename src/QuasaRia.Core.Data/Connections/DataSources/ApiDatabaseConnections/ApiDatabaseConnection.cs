/*
 * Stands in for a database connection by sending queries over HTTP to a server. The server runs
 * each query against the wrapped root data source. Identity, dialect, formatting and schema-cache
 * calls are handed straight to the root. Members that need a local DbConnection or transaction
 * throw UnauthorizedAccessException. ExecuteQuery blocks on the async call, which reauthenticates
 * first, posts a signed JSON request and rebuilds a DataTable from the base64 reply.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Connections.DataSources.ApiDatabaseConnections.Models;
using QuasaRia.Core.Data.Connections.DatabaseConnections;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.Helpers;
using QuasaRia.Core.QuasaRiaServerApi;
using QuasaRia.Core.Helpers;
using QuasaRia.Core.Repository.SchemaCache;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Newtonsoft.Json;

namespace QuasaRia.Core.Data.Connections.DataSources.ApiDatabaseConnections
{
    public class ApiDatabaseConnection : DatabaseConnection
    {
        private readonly QuasaRiaServerApiConnection apiConnection;
        public DatabaseConnection RootDataSource { get; }

        /// <summary>
        /// Copies Name, Id, DataSourceProperties and the schema-cache flag from the root, so this
        /// wrapper looks like the root to callers and to the server.
        /// </summary>
        public ApiDatabaseConnection(QuasaRiaServerApiConnection apiConnection, DatabaseConnection rootDataSource)
        {
            this.apiConnection = apiConnection;
            RootDataSource = rootDataSource;
            this.Name = RootDataSource.Name;
            this.Id = RootDataSource.Id;
            this.DataSourceProperties = RootDataSource.DataSourceProperties;
            UseSchemaMetaDataCacheOnServer = RootDataSource.UseSchemaMetaDataCacheOnServer;
        }

        /// <summary>
        /// Blocks the calling thread through AsyncHelper.RunSync until the HTTP round trip ends.
        /// </summary>
        public override DataTable ExecuteQuery(string query, QueryParameterCollection queryParameters, bool includeSchemaInfo = false,
            CancellationToken cancellationToken = default)
        {
            return AsyncHelper.RunSync(async () => await ExecuteQueryViaApiAsync(query, queryParameters, includeSchemaInfo, cancellationToken));
        }

        private async Task<DataTable> ExecuteQueryViaApiAsync(string query, QueryParameterCollection queryParameters,
            bool includeSchemaInfo,
            CancellationToken cancellationToken)
        {
            // Reauthentication must finish before the request is built and sent.
            await apiConnection.ReauthenticateIfNeeded();

            // The root's Id tells the server which data source to run against. The parameters are
            // converted to DTOs, and the payload is signed with the application code before it is
            // sent as UTF-8 JSON.
            var content = new StringContent(SignedPayloadHelper.CreateSignedPayloadAndSerializeToJson(new ApiQueryRequestModel
            {
                DataSourceId = RootDataSource.Id,
                Query = query,
                QueryParameterCollection = queryParameters.ToQueryParameterCollectionDto(),
                IncludeSchemaInfo = includeSchemaInfo
            }, CommonInterfaces.Application.ApplicationInfo.Instance.ApplicationCode), Encoding.UTF8,
                "application/json");

            
            var uri = GetExecuteQueryUri();
            // The cancellation token cancels only the HTTP call itself.
            var response = await apiConnection.HttpClient.PostAsync(uri, content, cancellationToken);
            // Any non-success status throws HttpRequestException here, before the body is read.
            response.EnsureSuccessStatusCode();
            var resultModel = JsonConvert.DeserializeObject<ApiQueryResultModel>(await response.Content.ReadAsStringAsync());
            // The server returns the table as a base64 string, which DataTableSerializer turns
            // back into a DataTable.
            return DataTableSerializer.ConvertFromBase64(resultModel.DataTableBase64Serialized);
        }

        /// <summary>
        /// Setting Path replaces any path in BaseUri while keeping its scheme, host and port.
        /// </summary>
        private string GetExecuteQueryUri()
        {
            return new UriBuilder(apiConnection.BaseUri)
            {
                Path = "Api/DataSource/ExecuteQuery",
            }.ToString();
        }

        public override string LicenceId => RootDataSource.LicenceId;
        public override bool CanDiscoverIndividualEntities => RootDataSource.CanDiscoverIndividualEntities;
        public override SqlDialect SqlDialect => RootDataSource.SqlDialect;
        public override bool CanStripTimeValuesInQuery => RootDataSource.CanStripTimeValuesInQuery;
        public override bool CanUseSchemaMetaDataCacheOnServer => RootDataSource.CanUseSchemaMetaDataCacheOnServer;

        public override string AggregateColumn(SetFunction function, Column column, string? alias)
        {
            return RootDataSource.AggregateColumn(function, column, alias);
        }

        public override string CalculatedColumnExpression(Columns.Calculated.CalculatedColumn calculatedColumn)
        {
            return RootDataSource.CalculatedColumnExpression(calculatedColumn);
        }

        public override ConnectionStringSettings ConnectionStringSettings()
        {
            throw GetNoAccessException();
        }

        public override DataSourceException CreateDatabaseConnectionException(string message, Exception? innerException = null)
        {
            return RootDataSource.CreateDatabaseConnectionException(message, innerException);
        }

        public override DbConnection GetConnection()
        {
            throw GetNoAccessException();
        }

        /// <summary>
        /// Disposing this wrapper also disposes the root connection it was given, so the root must
        /// not be used afterwards; the base Dispose is not called.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // dispose managed resources
                    RootDataSource.Dispose();
                }
            }

            // do not call base
        }

        public override void InjectCachedColumns(Entity entity, IEnumerable<Column> columns)
        {
            RootDataSource.InjectCachedColumns(entity, columns);
        }

        protected override void PrepareConnection(DbConnection connection)
        {
            throw GetNoAccessException();
        }

        public override void RefreshPersistentSchemaCache(IEnumerable<EntityCacheStatus> cached, int pauseSeconds = 0)
        {
            RootDataSource.RefreshPersistentSchemaCache(cached, pauseSeconds);
        }

        public override void ThrowDatabaseExceptionIfPossible(Exception ex)
        {
            RootDataSource.ThrowDatabaseExceptionIfPossible(ex);
        }

        public override void UsingTransaction(Func<DbTransaction, bool> func)
        {
            throw GetNoAccessException();
        }

        public override string ViewExpression(View view)
        {
            return RootDataSource.ViewExpression(view);
        }

        /// <summary>
        /// The message names both the root type and this type so the caller can see which direct
        /// access was refused.
        /// </summary>
        private Exception GetNoAccessException()
        {
            return new UnauthorizedAccessException("There is no direct access to " + RootDataSource.GetType().Name +  " from " + GetType().Name );
        }
    }
}

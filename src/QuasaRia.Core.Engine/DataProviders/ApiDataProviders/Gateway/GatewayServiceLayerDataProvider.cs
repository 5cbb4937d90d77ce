/*
 * Runs a report's generated gateway queries one after another and turns their results into tuples.
 * Fill generates the queries, then for each one deserializes its JSON into a command model, sends
 * it to the gateway data source, parses the returned JSON into a table and adds that table to one
 * shared query result with a running table level. Cancellation is checked before any query is sent
 * and again after all queries finish. If it was requested, the method returns without generating
 * tuples, so this call leaves the tuple cache untouched. Progress receives each table's row count
 * as the table arrives.
 */
using System.Collections.Generic;
using System.Data;

using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

using QuasaRia.Core.Catalog;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway.Models;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration.QuerySpecs;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration;
using QuasaRia.Core.Olap.Caching;
using QuasaRia.Core.Olap.Elements.Members.Connections;
using QuasaRia.Core.Olap.Reports.Progress;
using QuasaRia.Core.Serialization;
using QuasaRia.Core.Statistics;
using QuasaRia.Core.Validation;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Gateway
{
    public class GatewayServiceLayerDataProvider : ApiDataProvider
    {
        public GatewayServiceLayerDataProvider(ConnectionMember connectionMember, string connectionName, GatewayDataSource gatewayDataSource, ICatalogProvider catalogProvider)
            : base(connectionMember, connectionName, gatewayDataSource, catalogProvider, new GatewayServiceLayerQueryResultParser())
        {
        }

        public override void Fill(ITupleCache tupleCache, OlapQueryProgress olapQueryProgress)
        {
            Contract.RequiresNotNull(olapQueryProgress, "olapQueryProgress");
            // schema is inherited state that must already be set before Fill runs; the contract
            // fails otherwise.
            Contract.RequiresNotNull(schema, "schema");

            QueryGenerator queryGenerator = GenerateQuery(olapQueryProgress.OlapQueryResult.ReportSpec, olapQueryProgress.OlapQueryResult.Statistics);

            if (olapQueryProgress.CancellationToken.IsCancellationRequested)
            {
                logger.LogDebug("DataProvider execution cancelled at the request of the user.");

                return; //Cancelled
            }

            // When the generator yields no query, nothing is executed and no tuples are generated.
            if (queryGenerator.HasQuery)
            {
                DataSourceQueryResult queryResult = new DataSourceQueryResult();

                using (new StatisticStopwatch($"Query Execution ({ConnectionName})", olapQueryProgress.OlapQueryResult.Statistics))
                {
                    // Starts at 1 and is replaced by the value AddTableToQueryResult returns, so
                    // each call receives the level produced by the call before it.
                    int tableLevel = 1;
                    IEnumerable<ValidationMessage> validationMessages = null;
                    var gatewayDataSource = (GatewayDataSource)apiDataSource;

                    foreach (GeneratedQuery generatedQuery in queryGenerator.Queries)
                    {
                        var jsonStr = generatedQuery.Query;
                        GatewayQueryCommandModel queryCommandModel = new GenericJsonSerializer<GatewayQueryCommandModel>().Deserialize(jsonStr, out validationMessages);
                        // The data source fills in its own settings first; IsSchemaQuery is
                        // assigned afterwards so that the command carries the report spec's flag.
                        gatewayDataSource.InitialiseGatewayCommandModel(queryCommandModel);
                        queryCommandModel.IsSchemaQuery = olapQueryProgress.OlapQueryResult.ReportSpec.IsSchemaQuery;

                        logger.LogDebug($"Executing query {generatedQuery.QueryIdentifier} for connection {ConnectionName}: {jsonStr}");

                        // The cancellation token is passed down here, but the loop itself does not
                        // stop between queries; the check after the loop decides whether tuples
                        // are built.
                        string json = gatewayDataSource.ExecuteQuery(queryCommandModel, olapQueryProgress.CancellationToken);

                        // parse the json query result
                        ApiQueryResult queryResultModel = apiQueryResultParser.ParseResult(generatedQuery, json, apiDataSource);
                        DataTable table = queryResultModel.Table;

                        // add the query result to the DataSourceQueryResult
                        tableLevel = AddTableToQueryResult(olapQueryProgress.OlapQueryResult.Statistics, queryResult, tableLevel, table);

                        logger.LogDebug($"Finished executing query {generatedQuery.QueryIdentifier} for connection {ConnectionName}.");

                        // The total is cumulative, so after tables of 100 and 50 rows the message
                        // reports 150.
                        olapQueryProgress.AddToTotalNumberRowsObtained(queryResultModel.Table.Rows.Count);
                        olapQueryProgress.NotifyProgress.UpdateReportProgressAsync($"Downloaded {olapQueryProgress.TotalNumberRowsFetched} rows from {DataSource.Name}.");
                    }
                }

                if (olapQueryProgress.CancellationToken.IsCancellationRequested)
                {
                    logger.LogDebug("DataProvider execution cancelled at the request of the user.");

                    return; // user cancelled while fetching results
                }

                GenerateTuples(tupleCache, olapQueryProgress, queryGenerator, queryResult);
            }
        }
    }
}

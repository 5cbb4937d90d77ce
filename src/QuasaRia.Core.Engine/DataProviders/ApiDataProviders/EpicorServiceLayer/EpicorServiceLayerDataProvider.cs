/*
 * Fetches report data from an API data source. Fill generates queries for the report spec, runs
 * each one, parses the JSON reply into a DataTable, gathers the tables into one
 * DataSourceQueryResult, and then builds tuples into the supplied cache. Cancellation is checked
 * after query generation and again after all queries have run, not between queries. Two helpers
 * run a single SQL text or create a parameterised query object; both cast the data source to the
 * service-layer type.
 */
namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.EpicorServiceLayer
{
    using System.Collections.Generic;
    using System.Data;
    using System.Threading;

    using Microsoft.Extensions.Logging;

    using QuasaRia.Core.Catalog;
    using QuasaRia.Core.Contracts;
    using QuasaRia.Core.Data;
    using QuasaRia.Core.Data.Columns;
    using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Epicor;
    using QuasaRia.Core.Data.Entities;
    using QuasaRia.Core.Data.Parameters;
    using QuasaRia.Core.Engine.DataProviders.QueryGeneration;
    using QuasaRia.Core.Olap.Caching;
    using QuasaRia.Core.Olap.Elements.Members.Connections;
    using QuasaRia.Core.Olap.Reports.Progress;
    using QuasaRia.Core.Statistics;

    public class EpicorServiceLayerDataProvider : ApiDataProvider
    {
        public EpicorServiceLayerDataProvider(ConnectionMember connectionMember, string connectionName, EpicorServiceLayerDataSource epicorServiceLayerDataSource, ICatalogProvider catalogProvider)
            : base(connectionMember, connectionName, epicorServiceLayerDataSource, catalogProvider, new EpicorServiceLayerQueryResultParser())
        {
        }

        public override void Fill(ITupleCache tupleCache, OlapQueryProgress olapQueryProgress)
        {
            Contract.RequiresNotNull(olapQueryProgress, "olapQueryProgress");
            Contract.RequiresNotNull(schema, "schema");
            // Queries are generated from the report spec held by the progress object, together
            // with its statistics.
            QueryGeneration.QueryGenerator queryGeneration = GenerateQuery(olapQueryProgress.OlapQueryResult.ReportSpec, olapQueryProgress.OlapQueryResult.Statistics);

            // Returning here leaves tupleCache untouched.
            if (olapQueryProgress.CancellationToken.IsCancellationRequested)
            {
                this.logger.LogDebug("DataProvider execution cancelled at the request of the user.");
                return;
            }

            // When no query was generated, Fill does nothing more and the cache stays as given.
            if (queryGeneration.HasQuery)
            {
                DataSourceQueryResult dataSourceQueryResult = new DataSourceQueryResult();
                // The stopwatch ends with the using block. Its timing, named after the connection,
                // covers every query and parse but not tuple generation.
                using (new StatisticStopwatch(
                         "Query Execution (" + this.ConnectionName + ")",
                         olapQueryProgress.OlapQueryResult.Statistics))
                {
                    // tableIndex starts at 1. Each return from AddTableToQueryResult replaces it
                    // and decides the index the next table gets.
                    int tableIndex = 1;
                    foreach (var query in queryGeneration.Queries)
                    {
                        string sql = query.Query;
                        this.logger.LogDebug(
                            "Executing query " + query.QueryIdentifier + " for connection " + this.ConnectionName + ": " + sql);

                        // The token is handed to the data source. The loop itself does not check
                        // it between queries.
                        string result = this.apiDataSource.ExecuteQuery(sql, query.Parameters, olapQueryProgress.CancellationToken);
                        ApiQueryResult apiQueryResult = this.apiQueryResultParser.ParseResult(query, result, apiDataSource);
                        DataTable resultTable = apiQueryResult.Table;
                        tableIndex = this.AddTableToQueryResult(olapQueryProgress.OlapQueryResult.Statistics, dataSourceQueryResult, tableIndex, resultTable);
                        this.logger.LogDebug("Finished executing query " + query.QueryIdentifier + " for connection " + this.ConnectionName + ".");

                        // Each table's row count is added to the progress totals before the
                        // progress message is sent.
                        olapQueryProgress.AddToTotalNumberRowsObtained(apiQueryResult.Table.Rows.Count);

                        olapQueryProgress.NotifyProgress.UpdateReportProgressAsync(
                            string.Format(
                                "Downloaded {0} rows from {1}.",
                                olapQueryProgress.TotalNumberRowsFetched,
                                this.DataSource.Name));
                    }
                }

                if (olapQueryProgress.CancellationToken.IsCancellationRequested)
                {
                    this.logger.LogDebug("DataProvider execution cancelled at the request of the user.");
                    return;
                }

                // Tuples are built only once all tables have been gathered, using the combined
                // result and the generated queries.
                this.GenerateTuples(tupleCache, olapQueryProgress, queryGeneration, dataSourceQueryResult);
            }
        }

        public DataTable ExecuteQuery(string query, QueryParameterCollection parameters, CancellationToken cancellationToken, Entity columnDataTypeLookupEntity)
        {
            // The cast throws InvalidCastException if the provider was built with another data
            // source type.
            EpicorServiceLayerDataSource eslds = (EpicorServiceLayerDataSource)apiDataSource;
            string FC;
            // SQLToBAQ turns the SQL text into a builder and an FC value. The builder's query is
            // what gets sent, serialised as JSON.
            EpicorSubQueryBuilder builder = eslds.SQLToBAQ(query, columnDataTypeLookupEntity, out FC);
            string json = builder.Baq.ToJson();
            // The FC value is added under "FCQ" to the caller's own parameter collection, so this
            // call changes that collection.
            parameters.AddParameter("FCQ", new Variant(FC), typeof(string));
            string result = base.apiDataSource.ExecuteQuery(json, parameters, cancellationToken);
            List<Column> ColumnLookup = builder.ColumnLookup;
            // Parsing uses the builder's column list, and only the DataTable is returned.
            return apiQueryResultParser.ParseResult(ColumnLookup, result).Table;
        }

        public EpicorParameterisedDataTableBAQ CreateParameterisedDataTableBAQ(string paramQuery, Entity columnDataTypeLookupEntity)
        {
            // This uses the same cast as ExecuteQuery, so it fails in the same way for any other
            // data source type.
            return new EpicorParameterisedDataTableBAQ((EpicorServiceLayerDataSource)apiDataSource, paramQuery, columnDataTypeLookupEntity);
        }
    }
}

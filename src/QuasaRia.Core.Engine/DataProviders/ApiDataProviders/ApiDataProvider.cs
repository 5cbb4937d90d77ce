/*
 * Runs report queries against a JSON web API and turns the results into OLAP tuples, leaving the
 * response format to the ApiQueryResultParser supplied by each subclass. Fill gets a
 * QueryGenerator from GenerateQuery, runs each generated query step through
 * ExecuteQueryWithPagination, collects the non-null tables into one DataSourceQueryResult and
 * hands it to GenerateTuples. Paging works by putting an offset in place of the "||offset||"
 * placeholder in the query text and re-running the query until the parser reports that the last
 * page was not full. The debug members run the same queries with offset 0 and fetch only the first
 * page.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using QuasaRia.Core.Catalog;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Caching;
using QuasaRia.Core.Olap.Elements.Members.Connections;
using QuasaRia.Core.Olap.Reports.Progress;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Statistics;
using Microsoft.Extensions.Logging;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders
{
    public abstract class ApiDataProvider : DataProvider
    {
        /// <summary>
        /// Typed reference to the same data source given to the base constructor, so
        /// ApiDataSource.ExecuteQuery, which returns the raw JSON text, can be called without a
        /// cast.
        /// </summary>
        protected ApiDataSource apiDataSource;
        /// <summary>
        /// Turns each raw response string into a DataTable plus paging info; the same instance
        /// handles every page of every query step.
        /// </summary>
        protected ApiQueryResultParser apiQueryResultParser;

        public ApiDataProvider(ConnectionMember connectionMember,
                               string connectionName,
                               ApiDataSource apiDataSource,
                               ICatalogProvider catalogProvider,
                               ApiQueryResultParser apiQueryResultParser)
            : base(connectionMember, connectionName, apiDataSource, catalogProvider)
        {
            this.apiDataSource = apiDataSource;
            this.apiQueryResultParser = apiQueryResultParser;
        }

        public override void Fill(ITupleCache tupleCache,
            OlapQueryProgress olapQueryProgress)
        {
            Contract.RequiresNotNull(olapQueryProgress, nameof(olapQueryProgress));
            // schema belongs to the base class and must already be set before Fill runs, so Fill
            // fails at once rather than part way through.
            Contract.RequiresNotNull(schema, nameof(schema));

            // Declared outside the try so the catch block can log which query step was running
            // when a timeout occurred; it stays null if cancellation happens before the first
            // step.
            QueryGenerator queryGenerator = null;
            GeneratedQuery generatedQuery = null;

            try
            {
                queryGenerator = GenerateQuery(
                    olapQueryProgress.OlapQueryResult.ReportSpec,
                    olapQueryProgress.OlapQueryResult.Statistics);

                // Checked between generation and execution so that a cancelled report starts no
                // API call.
                olapQueryProgress.CancellationToken.ThrowIfCancellationRequested();

                // When the generator produced no query, nothing is fetched and GenerateTuples is
                // not called, so the tuple cache is left untouched.
                if (queryGenerator.HasQuery)
                {
                    var dataSourceQueryResult = new DataSourceQueryResult();

                    using (new StatisticStopwatch($"Query Execution ({ConnectionName})",
                        olapQueryProgress.OlapQueryResult.Statistics))
                    {
                        // Running table counter for AddTableToQueryResult; its return value is fed
                        // back in, so numbering carries on across query steps.
                        int resultTableCount = 1;
                        //a cross-table style query ('filters in a page axis') can lead to 
                        //multiple result tables
                        foreach (var generatedQueryStep in queryGenerator.Queries)
                        {
                            generatedQuery = generatedQueryStep;


                            olapQueryProgress.CancellationToken.ThrowIfCancellationRequested();

                            var apiQueryResult = ExecuteQueryWithPagination(
                                olapQueryProgress, generatedQueryStep);

                            // A null table means no page produced a table, and that step adds
                            // nothing to the combined result.
                            if (apiQueryResult != null)
                            {
                                resultTableCount = AddTableToQueryResult(
                                    olapQueryProgress.OlapQueryResult.Statistics, 
                                    dataSourceQueryResult, 
                                    resultTableCount, 
                                    apiQueryResult);
                            }

                            logger.LogDebug($"Finished executing query {generatedQueryStep.QueryIdentifier} for connection { ConnectionName}.");
                        }
                    }

                    // Runs after the stopwatch block, so tuple generation time is not counted as
                    // query execution.
                    GenerateTuples(tupleCache, olapQueryProgress, queryGenerator, dataSourceQueryResult);
                }
            }
            catch (Exception exc) when (exc.IsExceptionOfType<OperationCanceledException>())
            {
                // A cancelled token means the user stopped the report, and Fill ends quietly. An
                // OperationCanceledException while the token is not cancelled is treated as a
                // timeout: the current query text and its parameters are logged and the exception
                // is rethrown.
                if (olapQueryProgress.CancellationToken.IsCancellationRequested)
                {
                    logger.LogDebug("Query execution for connection {ConnectionName} cancelled by user.", ConnectionName);
                }
                else
                {
                    logger.LogWarning("Query '{QueryIdentifier}' for connection '{ConnectionName}' timed out: {Query}",
                        generatedQuery?.QueryIdentifier, ConnectionName, generatedQuery?.Query);
                    logger.LogWarning("Parameters of query '{QueryIdentifier}' which timed out: {Parameters}",
                        generatedQuery?.QueryIdentifier, generatedQuery?.Parameters);
                    throw;
                }
            }
        }


        public override System.Data.DataTable ExecuteQuery(string query, QueryParameterCollection parameters,
                                                           CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Produces the text of every query step as it would be sent for the first page, without
        /// executing anything; parameters are passed through unchanged.
        /// </summary>
        public override IEnumerable<GeneratedQueryForDebug> GenerateDebugQuery(OlapReportSpec reportSpec)
        {
            var generatedQueries = new List<GeneratedQueryForDebug>();

            QueryGenerator queryGenerator = CreateQueryGenerator(reportSpec);
            queryGenerator.Generate();

            foreach (var generatedQuery in queryGenerator.Queries)
            {
                // Offset 0 selects the first page, the same value ExecuteQueryWithPagination uses
                // for its first request.
                string query = generatedQuery.Query
                    .Replace("||offset||", 0.ToString());
                
                var debugQuery = new GeneratedQueryForDebug
                {
                    QueryIdentifier = generatedQuery.QueryIdentifier,
                    Query = query,
                    Parameters = generatedQuery.Parameters
                };

                generatedQueries.Add(debugQuery);
            }

            return generatedQueries;
        }

        /// <summary>
        /// Executes each query step once, first page only, and returns the parsed tables in a
        /// DataSet; returns null when the generator produced no query.
        /// </summary>
        public override System.Data.DataSet GenerateDebugDataSet(OlapReportSpec reportSpec,
                                                                 CancellationToken cancellationToken)
        {
            System.Data.DataSet resultDataSet = null;

            QueryGenerator queryGenerator = CreateQueryGenerator(reportSpec);

            queryGenerator.Generate();

            if (queryGenerator.HasQuery)
            {
                // Counts only the tables actually added, so with three steps where the second
                // yields no table the names are "Table 1" and "Table 2".
                int? grouping = 1;
                resultDataSet = new System.Data.DataSet();

                //a cross-table style query ('filters in a page axis') can lead to 
                //multiple result tables
                foreach (var generatedQuery in queryGenerator.Queries)
                {
                    string query = generatedQuery.Query
                        .Replace("||offset||", 0.ToString());

                    string queryResults = apiDataSource.ExecuteQuery(
                        query,
                        generatedQuery.Parameters,
                        cancellationToken);

                    var queryResult = apiQueryResultParser.ParseResult(generatedQuery, queryResults, apiDataSource);

                    var dataTable = queryResult.Table;

                    if (dataTable != null)
                    {
                        // A full first page means more rows may exist beyond what this debug call
                        // fetched; with a limit of 100 the warning reads "Only the first 100
                        // result rows have been retrieved."
                        if (queryResult.FurtherQueriesRequired)
                        {
                            dataTable.ExtendedProperties.Add("Warning",
                                $"Only the first {queryResult.PagingInfo.Limit} result rows have been retrieved.");
                        }

                        dataTable.TableName = $"Table {grouping++}";
                        resultDataSet.Tables.Add(dataTable);
                    }
                }
            }

            return resultDataSet;
        }


        /// <summary>
        /// Fetches one query step page by page and returns a single table with all rows, or null
        /// when no page produced a table. Example: limit 100 and 250 matching rows give requests at
        /// offsets 0, 100 and 200; the third page holds 50 rows, Count differs from Limit and the
        /// loop stops. With exactly 200 rows a third request returns 0 rows and ends the loop the
        /// same way.
        /// </summary>
        private System.Data.DataTable ExecuteQueryWithPagination(OlapQueryProgress olapQueryProgress, GeneratedQuery generatedQuery)
        {
            System.Data.DataTable apiResult = null;

            bool furtherQueriesRequired = true;
            int offset = 0;

            while (furtherQueriesRequired)
            {
                olapQueryProgress.CancellationToken.ThrowIfCancellationRequested();

                // Only the placeholder differs between page requests; the parameters stay
                // identical.
                string query = generatedQuery.Query.Replace("||offset||", offset.ToString());

                logger.LogDebug($"Executing query {generatedQuery.QueryIdentifier} for connection {ConnectionName}: {query}");

                var queryResult = apiDataSource.ExecuteQuery(
                    query,
                    generatedQuery.Parameters,
                    olapQueryProgress.CancellationToken);

                var result = apiQueryResultParser.ParseResult(
                    generatedQuery,
                    queryResult,
                    apiDataSource);

                // The first page's table becomes the result. If the parser returns a null table,
                // the next page's table is used instead.
                if (apiResult == null)
                {
                    apiResult = result.Table;
                }
                else if (result.Table != null)
                {
                    foreach (System.Data.DataRow row in result.Table.Rows)
                    {
                        // Rows are copied as value arrays because a DataRow cannot belong to two
                        // tables; the columns line up since every page is parsed with the same
                        // alias list.
                        apiResult.Rows.Add(row.ItemArray);
                    }
                }


                furtherQueriesRequired = result.FurtherQueriesRequired;

                if (furtherQueriesRequired)
                {
                    // The next offset comes from what the parser reported, not from the local
                    // variable: reported offset 100 and limit 100 give 200.
                    offset = result.PagingInfo.Offset + result.PagingInfo.Limit;
                }

                // Counts each page as it arrives, so the progress message shows the running total
                // across all pages and steps.
                olapQueryProgress.AddToTotalNumberRowsObtained(
                    result.Table?.Rows.Count ?? 0);

                olapQueryProgress.NotifyProgress
                    .UpdateReportProgressAsync(
                        $"Fetched {olapQueryProgress.TotalNumberRowsFetched} rows from {DataSource.Name}.");
            }

            return apiResult;
        }
    }
}

/*
 * Runs the report's generated SQL queries against a database connection and feeds the results into
 * tuple generation, with debug variants that return the SQL script or the raw tables. Fill asks
 * for a query generator, runs each generated query in turn while reporting row counts and checking
 * for cancellation, and gathers the tables into one result before it builds tuples.
 * GenerateDebugQuery and GenerateDebugDataSet each build their own generator from a report spec
 * and call Generate before reading its queries. DataType turns parameter types into declaration
 * types for the debug script.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using QuasaRia.Core.Catalog;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Connections.DatabaseConnections;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration;
using QuasaRia.Core.Olap.Caching;
using QuasaRia.Core.Olap.Elements.Members.Connections;
using QuasaRia.Core.Olap.Reports.Progress;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Statistics;
using Microsoft.Extensions.Logging;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders
{
    /// <summary>
    /// Represents a Database Server (e.g., SQLServer, Oracle, Sybase)
    /// </summary>
    public class DatabaseDataProvider : DataProvider
    {
        /// <summary>
        /// Casts the provider's data source to a DatabaseConnection. The constructor takes a
        /// DatabaseConnection for it, so the cast depends on that argument reaching the base class
        /// as the data source.
        /// </summary>
        public DatabaseConnection DatabaseConnection
        {
            get { return (DatabaseConnection)base.DataSource; }
        }

        public DatabaseDataProvider(ConnectionMember connectionMember, string connectionName, DatabaseConnection databaseDataSource, ICatalogProvider catalogProvider)
            : base(connectionMember, connectionName, databaseDataSource, catalogProvider)
        {
        }

        public override void Fill(ITupleCache tupleCache, OlapQueryProgress olapQueryProgress)
        {
            // The progress object supplies the report spec, statistics, cancellation token and
            // progress notifier used below. The schema must already be set before any query is
            // generated.
            Contract.RequiresNotNull(olapQueryProgress, "olapQueryProgress");
            Contract.RequiresNotNull(this.schema, "schema");
            // Create a query object which will generate the query based on the measure group and dimensions specified.
            QueryGenerator queryGenerator = this.GenerateQuery(olapQueryProgress.OlapQueryResult.ReportSpec, olapQueryProgress.OlapQueryResult.Statistics);

            // When there is no query to run, Fill does nothing and leaves the tuple cache as it
            // is.
            if (queryGenerator.HasQuery)
            {
                DataSourceQueryResult result = new DataSourceQueryResult();
                CancellationToken cancellationToken = olapQueryProgress.CancellationToken;
                // The query can take a long time to retrieve the data based on the number of records within the fact table.  We pass in a notify
                // progress so that the query client can provide an accurate status to the end-user of what is occurring.
                using (StatisticStopwatch stopwatch = new StatisticStopwatch("Query Execution (" + this.ConnectionName + ")", olapQueryProgress.OlapQueryResult.Statistics))
                {
                    // The index is passed to AddTableToQueryResult and replaced by its return
                    // value, so numbering carries across all queries.
                    int index = 1;
                    foreach (GeneratedQuery generatedQuery in queryGenerator.Queries)
                    {
                        // Cancellation is checked before each query starts, and the token is also
                        // passed into ExecuteQuery. Returning here skips GenerateTuples, so tables
                        // already fetched are not turned into tuples.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            this.logger.LogDebug("DataProvider execution cancelled at the request of the user.");
                            return;
                        }

                        this.logger.LogDebug("Executing query " + generatedQuery.QueryIdentifier + " for connection " + ConnectionName + ".");
                        DataTable dataTable = this.ExecuteQuery(generatedQuery.Query, generatedQuery.Parameters, cancellationToken);
                        index = AddTableToQueryResult(olapQueryProgress.OlapQueryResult.Statistics, result, index, dataTable);
                        this.logger.LogDebug("Finished executing query " + generatedQuery.QueryIdentifier + " for connection " + ConnectionName + ".");
                        // The total accumulates over all queries. For example, after queries
                        // returning 100 and then 50 rows, the message reports 150 rows.
                        olapQueryProgress.AddToTotalNumberRowsObtained(dataTable.Rows.Count);
                        olapQueryProgress.NotifyProgress.UpdateReportProgressAsync(String.Format("Fetched {0} rows from database {1}.", olapQueryProgress.TotalNumberRowsFetched, this.DataSource.Name));
                    }
                }
                
                // This is checked again after the loop because cancellation may be requested
                // during the last query. Tuple generation runs outside the stopwatch, so that
                // statistic covers only query execution.
                if (cancellationToken.IsCancellationRequested)
                {
                    this.logger.LogDebug("DataProvider execution cancelled at the request of the user.");
                    return;
                }
                GenerateTuples(tupleCache, olapQueryProgress, queryGenerator, result);
            }
        }

        public override DataTable ExecuteQuery(string query, QueryParameterCollection parameters, CancellationToken cancellationToken)
        {
            return this.DatabaseConnection.ExecuteQuery(query, parameters, false, cancellationToken);
        }

        public override IEnumerable<GeneratedQueryForDebug> GenerateDebugQuery(OlapReportSpec reportSpec )
        {
            // The result has one debug entry per generated query, in the generator's order.
            List<GeneratedQueryForDebug> result = new List<GeneratedQueryForDebug>();

            QueryGenerator queryGenerator = this.CreateQueryGenerator(reportSpec);
            queryGenerator.Generate();

            foreach (GeneratedQuery generatedQuery in queryGenerator.Queries)
            {
                StringBuilder s = new StringBuilder();
                List<string> queryParameterDeclarations = new List<string>();
                List<string> queryParameters = new List<string>();
                int count = generatedQuery.Parameters.Parameters.Count();
                if (count > 0)
                {
                    for (int i = 0; i < count; ++i)
                    {
                        QueryParameter param = generatedQuery.Parameters.Parameters.ElementAt(i);
                        // A parameter with a blank name gets a positional name, so a blank name at
                        // index 0 becomes p0. The declarations go on one line after "declare", and
                        // each value gets its own set statement. With no parameters, neither part
                        // is written.
                        string parameterName = string.IsNullOrWhiteSpace(param.ParameterName) ? string.Format("p{0}", i) : param.ParameterName;
                        queryParameterDeclarations.Add(parameterName + " " + this.DataType(param));
                        queryParameters.Add("set " + parameterName + " = " + this.DatabaseConnection.DataSourceProperties.QuoteValue(param.DataType, new Variant(param.VariantValue)) + ";");
                    }
                    s.Append("declare ");
                    s.AppendLine(string.Join(", ", queryParameterDeclarations));
                    s.AppendLine(string.Join(Environment.NewLine, queryParameters));
                }
                
                // The script shows the text after the data source's AdjustQuery, not the raw
                // generated query. Parameters still holds the original collection.
                string finalQuery = this.DataSource.DataSourceProperties.AdjustQuery(generatedQuery.Query, this.DatabaseConnection, generatedQuery.Parameters);
                s.AppendLine(finalQuery);
                result.Add(new GeneratedQueryForDebug() { QueryIdentifier = generatedQuery.QueryIdentifier, Query = s.ToString(), Parameters = generatedQuery.Parameters});
            }

            return result;
        }

        public override DataSet GenerateDebugDataSet(OlapReportSpec reportSpec, CancellationToken cancellationToken)
        {
            // Returns null, not an empty DataSet, when the generator produces no query.
            DataSet result = null;
            QueryGenerator queryGenerator = this.CreateQueryGenerator(reportSpec);
            queryGenerator.Generate();
            if (queryGenerator.HasQuery)
            {
                int index = 1;
                result = new DataSet();

                foreach (GeneratedQuery generatedQuery in queryGenerator.Queries)
                {
                    DataTable dataTable = this.ExecuteQuery(generatedQuery.Query, generatedQuery.Parameters, cancellationToken);
                    // A null table is skipped without using up a number. The tables stay named
                    // Table 1, Table 2 in order even if a query between them returns null.
                    if (dataTable != null)
                    {
                        dataTable.TableName = String.Format("Table {0}", index++);
                        result.Tables.Add(dataTable);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Maps a parameter's CLR type to a declaration type for the debug script. Types not listed
        /// fall back to the CLR type name, so a Double parameter is declared as "Double".
        /// </summary>
        string DataType(QueryParameter param)
        {
            string type = param.DataType.Name;
            if (param.DataType == typeof (string))
            {
                // Strings are sized to their current value, with a minimum of 1. For example,
                // "abc" gives nvarchar (3) and an empty string gives nvarchar (1).
                int length = param.VariantValue.GetValueAsString().Length;
                length = Math.Max(1, length);
                type = string.Format("nvarchar ({0})", length);
            }
            else if (param.DataType == typeof (int) || param.DataType == typeof(short))
            {
                type = "int";
            }
            else if (param.DataType == typeof(long))
            {
                type = "decimal";
            }
            else if (param.DataType == typeof (bool) || param.DataType == typeof (byte))
            {
                type = "bit";
            }
            else if (param.DataType == typeof (DateTime))
            {
                type = "datetime";
            }
            return type;
        }

    }
}

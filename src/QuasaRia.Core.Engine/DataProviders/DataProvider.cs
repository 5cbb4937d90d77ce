/*
 * Defines the shared base for per-connection data providers, which turn a report spec into query
 * results and then into tuples. The constructor checks its arguments, takes a logger from the IoC
 * container and builds a SchemaProvider bound to this instance and its connection name. Derived
 * classes implement Fill, ExecuteQuery and the debug methods. For that work they can call
 * GenerateQuery to build the SQL, AddTableToQueryResult to collect the result tables, and
 * GenerateTuples to load the tuple cache. Every statistic stage these helpers record ends with the
 * connection name in parentheses, so results from several connections stay apart.
 */
using System.Collections.Generic;
using System.Data;
using System.Threading;
using QuasaRia.Core.Catalog;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.Planning;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration;
using QuasaRia.Core.Engine.DataProviders.Planning;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.Caching;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Elements.Members.Connections;
using QuasaRia.Core.Olap.Reports.Progress;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Statistics;
using Microsoft.Extensions.Logging;
using System;
using QuasaRia.Core.Olap.Schema;

namespace QuasaRia.Core.Engine.DataProviders
{
    public abstract class DataProvider : IDataProvider
    {
        protected readonly ILogger logger;
        /// <summary>
        /// Not readonly, so a derived class can swap in another schema provider after construction;
        /// Schema always returns the current value.
        /// </summary>
        protected SchemaProvider schema;
        private ConnectionMember m_connectionMember;

        public abstract void Fill(ITupleCache tupleCache, OlapQueryProgress olapQueryProgress);
        public abstract DataTable ExecuteQuery(string query, QueryParameterCollection parameters, CancellationToken cancellationToken);
        public abstract DataSet GenerateDebugDataSet(OlapReportSpec reportSpec, CancellationToken cancellationToken);
        public abstract IEnumerable<GeneratedQueryForDebug> GenerateDebugQuery(OlapReportSpec reportSpec);

        #region Properties

        public QuasaRia.Core.Olap.Schema.ISchemaProvider Schema { get { return schema; } }
        public ICatalogProvider CatalogProvider { get; }
        public DataSource DataSource { get; }

        public string ConnectionName { get; set; }

        public ConnectionMember ConnectionMember
        {
            get { return m_connectionMember; }
        }

        public IPlanningDataProvider PlanningDataProvider { get; set; }
        #endregion

        public DataProvider(ConnectionMember connectionMember, string connectionName, DataSource dataSource, ICatalogProvider catalogProvider)
        {
            Contract.RequiresNotNull(connectionMember, nameof(connectionMember));
            Contract.RequiresNotNull(dataSource, nameof(dataSource));
            Contract.RequiresNotNull(catalogProvider, nameof(catalogProvider));

            // The logger category is the runtime type, so log entries name the concrete subclass
            // rather than DataProvider.
            logger = IocContainer.Instance.Get<ILoggerFactory>().CreateLogger(GetType());

            m_connectionMember = connectionMember;
            ConnectionName = connectionName;
            DataSource = dataSource;
            CatalogProvider = catalogProvider;

            // This runs before any derived constructor body, so the SchemaProvider receives a
            // partly built provider. It also gets the connection name as it is at this moment, and
            // setting ConnectionName later does not change the value passed here.
            schema = new SchemaProvider(CatalogProvider, this, ConnectionName);
        }

        /// <summary>
        /// Derived classes override this to decide activity differently; the default defers
        /// entirely to the scenario selection in the report spec.
        /// </summary>
        public virtual bool IsActive(OlapReportSpec reportSpec)
        {
            // By default, we won't return any errors on IsValid if we're not part of the specified connection scenario.
            return PlanningScenarioHelper.ScenarioSelectionIncludesErp(reportSpec);
        }

        protected virtual QueryGenerator GenerateQuery(OlapReportSpec reportSpec, List<IResultStatistic> statistics)
        {
            QueryGenerator queryGenerator;
            // Both creating and generating fall inside the stopwatch, so the recorded time
            // includes construction of the generator.
            using (new StatisticStopwatch("Query Generation (" + ConnectionName + ")", statistics))
            {
                queryGenerator = CreateQueryGenerator(reportSpec);
                queryGenerator.Generate();
            }

            return queryGenerator;
        }

        /// <summary>
        /// Override point for derived providers that need a specialised generator; GenerateQuery
        /// calls this and then Generate.
        /// </summary>
        protected virtual QueryGenerator CreateQueryGenerator(OlapReportSpec reportSpec)
        {
            return new QueryGenerator(reportSpec, schema, DataSource);
        }

        /// <summary>
        /// Expects queryGenerator to have already run Generate, as GenerateQuery does, and reads
        /// the report spec, cancellation token and statistics list from olapQueryProgress.
        /// </summary>
        protected void GenerateTuples(ITupleCache tupleCache, OlapQueryProgress olapQueryProgress, QueryGenerator queryGenerator,DataSourceQueryResult sqlQueryResult)
        {
            olapQueryProgress.NotifyProgress.UpdateReportProgressAsync("Loading Row Data...");
            using (new StatisticStopwatch("Tuple Generation (" + ConnectionName + ")", olapQueryProgress.OlapQueryResult.Statistics))
            {
                logger.LogDebug("Generating tuples for connection " + ConnectionName + ".");
                DataProviderTupleGenerator tupleGenerator = new DataProviderTupleGenerator(olapQueryProgress.OlapQueryResult.ReportSpec, queryGenerator, sqlQueryResult, m_connectionMember, olapQueryProgress.CancellationToken, DataSource.CanStripTimeValuesInQuery, olapQueryProgress.OlapQueryResult.Statistics);
                int cellCount = tupleGenerator.Fill(tupleCache);
                // Records the count that Fill returns, before any later processing of the tuples.
                olapQueryProgress.OlapQueryResult.Statistics.Add(new CountStatistic() { Stage = "Initial Tuple Count (" + ConnectionName + ")", Count = cellCount });
                logger.LogDebug("Finished Generating tuples for connection " + ConnectionName + ".");
            }
        }

        /// <summary>
        /// Returns the index to pass to the next call: for example, index 0 names the table "Table
        /// 0" and returns 1. A null table is skipped, and the index comes back unchanged so
        /// numbering stays consecutive.
        /// </summary>
        protected int AddTableToQueryResult(List<IResultStatistic> statistics, DataSourceQueryResult queryResult, int tableIndex, DataTable table)
        {
            if (table != null)
            {
                table.TableName = string.Format("Table {0}", tableIndex++);

                queryResult.Data.Tables.Add(table);
                statistics.Add(new CountStatistic() { Stage = table.TableName + " Rows (" + ConnectionName + ")", Count = table.Rows.Count });
            }

            return tableIndex;
        }
    }
}

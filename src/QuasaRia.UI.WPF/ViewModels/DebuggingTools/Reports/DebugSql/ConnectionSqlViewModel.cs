/*
 * Backs the debug view for one connection of a report: it shows the SQL generated for that
 * connection, runs it against the connection's data provider and shows the returned tables. The
 * constructor builds the query text once and, for the token-claims data source type, captures its
 * claims table. GetData clears earlier results, creates fresh cancellation tokens under a lock,
 * runs the provider's debug data set generation on a background task and passes the outcome to
 * RenderResults. RenderResults fills QueryResults and clears the running state. CancelQuery uses
 * the same lock and tokens, and ShowTokenClaims reuses QueryResults to display the claims table.
 */
using QuasaRia.Core.Data;
using QuasaRia.Core.Threading;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Settings;
using QuasaRia.UI.WPF.Helpers.Commands;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;
using System.Threading.Tasks;
using System.Threading;
using System.Data;
using System.Text;
using System.Linq;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Epicor;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex;
using QuasaRia.Core.Security.ClaimTypes;

namespace QuasaRia.UI.WPF.ViewModels.DebuggingTools.Reports.DebugSql
{
    public class ConnectionSqlViewModel : QuasaRiaViewModel
    {
        private IDataProvider dataProvider;
        private OlapReport report;
        private bool queryInProgress = false;
        /// <summary>
        /// Both tokens are created per run in GetData and set to null in RenderResults, each time
        /// under synchRoot. CancelQuery therefore sees either the current run's pair or none.
        /// </summary>
        private ThreadCancellationToken cancellationToken = null;
        private CancellationTokenSource cancellationTokenSource = null;
        /// <summary>
        /// Captured once in the constructor. Null means the source has no claims, which keeps the
        /// claims command disabled.
        /// </summary>
        private DataTable tokenClaims = null;
        private object synchRoot = new object();

        public ConnectionSqlViewModel(string connectionName, IEnumerable<GeneratedQueryForDebug> queries, IDataProvider dataProvider, OlapReport report)
        {
            this.dataProvider = dataProvider;
            this.report = report;
            // Normalized with NameUtils.ToName, the same function DebugSqlViewModel uses when
            // matching providers.
            this.ConnectionName = NameUtils.ToName(connectionName);
            // Runs after dataProvider is assigned because the formatting decision reads the
            // provider's data source.
            this.QueryText = GenerateQueryText(queries);

            // Only Pritenex API sources have token claims; for any other source HasTokenClaims
            // stays false.
            var priteNexDataSource = dataProvider.DataSource as PritenexApiDataSource;
            if(priteNexDataSource != null)
            {
                tokenClaims = priteNexDataSource.RefreshTokenClaims();
                RaisePropertyChanged(() => HasTokenClaims);
            }

            var currentPermissions = new ClaimTypes().Unsecured;
            // Get Data can run only when the query text is not blank and a provider is present.
            GetDataCommand = new RelayCommand("Get Data", currentPermissions,
                p => { GetData(); },
                p => !string.IsNullOrWhiteSpace(QueryText) && dataProvider != null);

            CancelRunningQueryCommand = new RelayCommand("Cancel", currentPermissions,
               p => { CancelQuery(); }, null);

            // Can-execute reads HasTokenClaims, so this command is enabled only when claims were
            // captured above.
            ShowTokenClaimsCommand = new RelayCommand("Show Token Claims", currentPermissions,
                p => { ShowTokenClaims(); }, p => HasTokenClaims);
        }

        public ObservableCollection<ConnectionSqlResultsViewModel> QueryResults { get; } = new ObservableCollection<ConnectionSqlResultsViewModel>();
        public string QueryText
        {
            get;
            private set;
        }

        public string ConnectionName
        {
            get;
            private set;
        }

        public RelayCommand GetDataCommand
        {
            get;
            private set;
        }

        public RelayCommand CancelRunningQueryCommand
        {
            get;
            private set;
        }

        public RelayCommand ShowTokenClaimsCommand
        {
            get;
            private set;
        }

        public bool HasQueryResults
        {
            get
            {
                return QueryResults.Any();
            }
        }

        private ConnectionSqlResultsViewModel selectedQueryResult;
        public ConnectionSqlResultsViewModel SelectedQueryResult
        {
            get { return selectedQueryResult; }
            set
            {
                if (this.selectedQueryResult != value)
                {
                    this.selectedQueryResult = value;
                    RaisePropertyChanged(() => SelectedQueryResult);
                }
            }
        }

        /// <summary>
        /// Set true in GetData before the background run and false in RenderResults. GetData
        /// returns early while it is true, and CancelQuery acts only while it is true.
        /// </summary>
        public bool QueryInProgress
        {
            get { return queryInProgress; }
            set
            {
                if (this.queryInProgress != value)
                {
                    this.queryInProgress = value;
                    RaisePropertyChanged(() => QueryInProgress);
                }
            }
        }

        public bool HasTokenClaims => tokenClaims != null;

        public DataTable TokenClaims => tokenClaims;

        private string GenerateQueryText(IEnumerable<GeneratedQueryForDebug> queries)
        {
            StringBuilder sb = new StringBuilder();

            // The app setting (default true) is combined with the provider check. Queries are
            // formatted only when both allow it; otherwise they are written as generated.
            bool formatQuery = IocContainer.Instance.Get<IAppSettings>().Get("FormatReportSqlQueries", true);
            if (formatQuery && IsFormattableDataProvider(this.dataProvider))
            {
                formatQuery = true;
            }
            else
            {
                formatQuery = false;
            }

            // With more than one query, each gets a header line and is separated from the previous
            // one by a blank line, while a single query is written bare. For example, 2 queries
            // give "-- Query 1 of 2: ..." and the first query, then a blank line, "-- Query 2 of
            // 2: ..." and the second query.
            int queryCount = queries.Count();
            int queryIndex = 1;

            foreach (GeneratedQueryForDebug query in queries)
            {
                string formattedQuery = query.Query;

                if (queryCount > 1)
                {
                    if (queryIndex > 1)
                    {
                        sb.AppendLine();
                    }
                    sb.AppendLine($"-- Query {queryIndex} of {queryCount}: {query.QueryIdentifier} =====================================");
                }

                if (formatQuery)
                {
                    try
                    {
                        // Statement terminators at line ends are stripped before formatting, and
                        // doubled line breaks are collapsed afterwards. If the formatter throws,
                        // formattedQuery still holds the raw query, which is logged and then
                        // appended unformatted.
                        string dataSql = query.Query.Replace(";\r\n", "\r\n");
                        var sqlFormattingEngine = new Laan.Sql.Formatter.FormattingEngine();
                        formattedQuery = sqlFormattingEngine.Execute(dataSql).Replace("\r\n\r\n", "\r\n");
                    }
                    catch (Exception ex)
                    {
                        IocContainer.Instance.Get<IOldLogger>().Warn<ConnectionSqlViewModel>($@"Error formatting SQL query: {formattedQuery}", ex);
                    }
                }
                sb.AppendLine(formattedQuery);
                queryIndex++;
            }
            return sb.ToString();
        }

        private bool IsFormattableDataProvider(IDataProvider dataProvider)
        {
            var hasSqlDialect = dataProvider.DataSource as IHasSqlDialect;
            // Only T-SQL sources qualify, and the excluded service-layer source type stays
            // unformatted even though it reports T-SQL. A source that exposes no dialect is not
            // formatted.
            return hasSqlDialect != null && hasSqlDialect.SqlDialect == SqlDialect.TSql
                && !(hasSqlDialect is EpicorServiceLayerDataSource);
        }

        private void ShowTokenClaims()
        {
            // Showing the claims replaces any query results in the same collection and selects the
            // claims table.
            QueryResults.Clear();
            var rs = new ConnectionSqlResultsViewModel(tokenClaims);
            QueryResults.Add(rs);
            RaisePropertyChanged(() => HasQueryResults);
            SelectedQueryResult = rs;
        }

        /// <summary>
        /// Because this is async void, exceptions from the background run are caught and logged
        /// here. The result then stays null, and RenderResults still runs to reset the running
        /// state.
        /// </summary>
        private async void GetData()
        {
            if (QueryInProgress)
            {
                return;
            }

            // The using block spans the await, so the wait cursor remains until the run completes.
            using (new QuasaRiaWaitCursor())
            {
                QueryResults.Clear();

                lock(synchRoot)
                {
                    cancellationToken = new ThreadCancellationToken();
                    cancellationTokenSource = new CancellationTokenSource();
                }

                QueryInProgress = true;
                DataSet result = null;
                try
                {
                    result = await GenerateDebugDataSetAsync();
                }
                catch (Exception ex)
                {
                    IocContainer.Instance.Get<IOldLogger>().Warn<ConnectionSqlViewModel>("Error running debug query", ex);
                }
                RenderResults(result);
            }
        }

        private async Task<DataSet> GenerateDebugDataSetAsync()
        {
            // The report spec is also generated on the background thread. The source token is
            // given to StartNew, while the thread token is handed to the provider for cancellation
            // during the run.
            return await Task.Factory.StartNew(() =>
            {
                OlapReportSpec reportSpec = (OlapReportSpec)report.GenerateReportSpec();
                return this.dataProvider.GenerateDebugDataSet(reportSpec, cancellationToken.CancellationToken);
            }, cancellationTokenSource.Token);
        }

        private void RenderResults(DataSet queryResults)
        {
            // Results are discarded when the run failed or was cancelled. Before display,
            // underscores and dots in column names become spaces, so "Sales_Amount.Total" becomes
            // "Sales Amount Total".
            if (queryResults != null && !cancellationToken.IsCancellationRequested)
            {
                foreach (DataTable qrTable in queryResults.Tables)
                {
                    foreach (DataColumn column in qrTable.Columns)
                    {
                        column.ColumnName = column.ColumnName.Replace('_', ' ').Replace('.',' ');
                    }
                    
                    var table = new ConnectionSqlResultsViewModel(qrTable);
                    QueryResults.Add(table);
                }
            }

            lock(synchRoot)
            {
                QueryInProgress = false;
                cancellationToken = null;
                cancellationTokenSource = null;
            }
            
            // HasQueryResults is computed, so it is raised by hand. The first table, or null when
            // there is none, becomes the selection.
            RaisePropertyChanged(() => HasQueryResults);
            SelectedQueryResult = QueryResults.FirstOrDefault();
        }

        private void CancelQuery()
        {
            lock(synchRoot)
            {
                // Both checks are made under the lock. A run that has already finished, whose
                // tokens RenderResults set to null, is left alone.
                if (queryInProgress && cancellationToken != null)
                {
                    cancellationToken.Cancel();
                    cancellationTokenSource.Cancel();
                }
            }
        }
    }
}

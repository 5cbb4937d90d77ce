/*
 * Runs an OLAP report: it builds a report spec, validates it, gets a query engine from the
 * factory, and runs the query into a new OlapQueryResult. Progress text goes to the caller through
 * INotifyProgress. The run then hands the result to the report's after-run hook and formatting,
 * and checks for cancellation between each stage. The engine factory and the data provider
 * collection given to the constructor are shared by every call. A full run uses the report's own
 * provider collection, while GetReportDataAsync and GenerateDebugSql use the one passed in here.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using QuasaRia.Core.Data;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Helpers;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Exceptions;
using QuasaRia.Core.Olap.Reports.Progress;
using QuasaRia.Core.Reports;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.Core.Reports.ReportProgress;
using QuasaRia.Core.Threading;

namespace QuasaRia.Core.Olap.Reports
{
    public class OlapReportRunner
    {
        private readonly IReportEngineFactory reportEngineFactory;
        private readonly IDataProviderCollection dataProviderCollection;

        public OlapReportRunner(IReportEngineFactory reportEngineFactory, IDataProviderCollection dataProviderCollection)
        {
            this.reportEngineFactory = reportEngineFactory;
            this.dataProviderCollection = dataProviderCollection;
        }

        public OlapQueryResult RunSync(OlapReport report, INotifyProgress notifyProgress, ThreadCancellationToken cancellationToken)
        {
            // Blocks the calling thread until the async run completes, so it keeps the same
            // validation, cancellation and progress behaviour as RunAsync.
            return AsyncHelper.RunSync(() => this.RunAsync(report, notifyProgress, cancellationToken));
        }

        public async Task<OlapQueryResult> RunAsync(OlapReport report, INotifyProgress notifyProgress,
            ThreadCancellationToken cancellationToken)
        {
            // The work runs on the thread pool, and the token is also passed to Task.Run, so a
            // token that is already cancelled stops the task before any work starts.
            return await Task.Run(() => this.RunReportFuncAsync(report, notifyProgress, cancellationToken.CancellationToken), cancellationToken.CancellationToken).ConfigureAwait(false);
        }

        public async Task<OlapQueryResult> GetReportDataAsync(OlapReportSpec olapReportSpec, INotifyProgress notifyProgress, ThreadCancellationToken cancellationToken)
        {
            // Skips validation, the after-run hook and formatting, and queries with the runner's
            // own provider collection rather than a report's.
            return await this.GetReportDataInternal(olapReportSpec, notifyProgress,
                cancellationToken.CancellationToken, dataProviderCollection);
        }

        public Dictionary<string, IEnumerable<GeneratedQueryForDebug>> GenerateDebugSql(OlapReport report)
        {
            // Builds the engine the same way a real run does, so the debug SQL matches what
            // ExecuteQueryAsync would send.
            var reportSpec = (OlapReportSpec)report.GenerateReportSpec();
            var engine = this.reportEngineFactory.CreateEngine(reportSpec);

            return engine.GenerateDebugSql(reportSpec, this.dataProviderCollection);
        }

        private async Task<OlapQueryResult> RunReportFuncAsync(OlapReport report, INotifyProgress notifyProgress,
            CancellationToken cancellationToken)
        {
            IEnumerable<QuasaRia.Core.Validation.ValidationMessage> validationMessages;

            var reportSpec = (OlapReportSpec)report.GenerateReportSpec(out validationMessages);
            
            // Any validation message, at any level, stops the run before a query is made.
            if (validationMessages.IsNotNullOrEmpty())
            {
                throw new BeforeReportRunValidationException(validationMessages);
            }

            await notifyProgress.UpdateReportProgressAsync("Report In Progress...");
            
            var olapQueryResult = await this.GetReportDataInternal(reportSpec, notifyProgress, cancellationToken, report.DataProviderCollection);
            
            await notifyProgress.UpdateReportProgressAsync(string.Format("Returned {0} rows, calculating layout...", 
                olapQueryResult.SizeOfResult));

            // The query has already finished at this point, so a cancelled run still returns the
            // rows fetched so far, with ReportCancelled set.
            if (await this.CheckCancelled(notifyProgress, olapQueryResult, cancellationToken))
            {
                return olapQueryResult;
            }

            // The after-run hook sees the raw result, before formatting is applied.
            report.InvokeAfterReportRun(olapQueryResult, reportSpec);

            if (await this.CheckCancelled(notifyProgress, olapQueryResult, cancellationToken))
            {
                return olapQueryResult;
            }


            // Formatting changes the result object in place; the same instance is returned below.
            report.Formatting.ApplyFormattingToQueryResult(olapQueryResult);

            if (await this.CheckCancelled(notifyProgress, olapQueryResult, cancellationToken))
            {
                return olapQueryResult;
            }

            await notifyProgress.UpdateReportProgressAsync(string.Format("Displaying {0} rows...", olapQueryResult.SizeOfResult));

            return olapQueryResult;
        }

        private async Task<OlapQueryResult> GetReportDataInternal(OlapReportSpec olapReportSpec, INotifyProgress notifyProgress, CancellationToken cancellationToken, IDataProviderCollection dataProviderCollectionInOlapReport)
        {
            // The result is created first and wrapped in the progress object, which is the only
            // way the engine receives it; the same instance is returned once the engine has
            // finished.
            var olapQueryResult = new OlapQueryResult(olapReportSpec);
            var olapQueryProgress = new OlapQueryProgress(olapQueryResult, cancellationToken, notifyProgress);
            
            var engine = reportEngineFactory.CreateEngine(olapReportSpec); 

            await engine.ExecuteQueryAsync(dataProviderCollectionInOlapReport, olapQueryProgress);
            return olapQueryResult;
        }

        /// <summary>
        /// Sets ReportCancelled at every check, to false as well as to true, so the flag always
        /// reflects the most recent check.
        /// </summary>
        private async Task<bool> CheckCancelled(INotifyProgress notifyProgress, IReportResult queryResult, CancellationToken cancellationToken)
        {
            var isCancelled = cancellationToken.IsCancellationRequested;
                
            if (isCancelled)
            {
                await notifyProgress.UpdateReportProgressAsync("Report Cancelled.");
            }
            
            queryResult.ReportCancelled = isCancelled;

            return isCancelled;
        }
    }
}

/*
 * Starts report runs without waiting for them: StartRunReport wraps the spec in a ReportRunResult,
 * launches RunReportAsync, and returns the handle whose GetOlapQueryResult later blocks for the
 * outcome.
 */
using System.Threading.Tasks;
using QuasaRia.Core.ReportRunner.Models;
using QuasaRia.Core.Olap.Reports;

namespace QuasaRia.Core.ReportRunner.Services
{
    public class ReportRunnerDispatcher
    {
        private readonly OlapReportRunner olapReportRunner;

        private readonly QuasaRiaServerApiConfigurator quasaRiaServerApiConfigurator;

        public ReportRunnerDispatcher(
            OlapReportRunner olapReportRunner,
            QuasaRiaServerApiConfigurator quasaRiaServerApiConfigurator)
        {
            this.olapReportRunner = olapReportRunner;
            this.quasaRiaServerApiConfigurator = quasaRiaServerApiConfigurator;
        }

        public IWaitForReportRunResult StartRunReport(SuperOlapReportSpec superOlapReportSpec)
        {
            var reportRunResult = new ReportRunResult(superOlapReportSpec);
            // RunReportAsync runs synchronously up to its first incomplete await, so the
            // authentication check happens on the caller's thread before this returns.
            reportRunResult.ReportRunTask = RunReportAsync(superOlapReportSpec, reportRunResult);
            return reportRunResult;
        }

        private async Task RunReportAsync(
            SuperOlapReportSpec superOlapReportSpec, 
            ReportRunResult reportRunResult)
        {
            try
            {
                this.quasaRiaServerApiConfigurator.EnsureInitialized();
                var result = await olapReportRunner.RunAsync(
                    superOlapReportSpec.OlapReport,
                    superOlapReportSpec.NotifyProgress,
                    superOlapReportSpec.ThreadCancellationToken).ConfigureAwait(false);

                reportRunResult.SetOlapQueryResult(result);
            }
            catch (System.Exception e)
            {
                // Every failure, including a failed authentication check, is stored rather than
                // rethrown, so the task completes normally and errors surface from
                // GetOlapQueryResult.
                reportRunResult.SetException(e);
            }
        }
    }
}

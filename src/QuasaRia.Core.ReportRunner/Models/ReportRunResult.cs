/*
 * Holds the outcome of one asynchronous report run: the runner stores a query result or an
 * exception, and GetOlapQueryResult blocks until the run task ends, then returns the result,
 * throws the error, or reports cancellation.
 */
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Reports.Olap.Results;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace QuasaRia.Core.ReportRunner.Models
{
    public class ReportRunResult
        : IWaitForReportRunResult
    {
        private OlapQueryResult? olapQueryResult;

        private Exception? exception;

        public SuperOlapReportSpec SuperOlapReportSpec { get; }

        public Task ReportRunTask { get; set; } = default!;
        public ReportRunResult(
            SuperOlapReportSpec superOlapReportSpec)
        {
            this.SuperOlapReportSpec = superOlapReportSpec;
        }

        public OlapQueryResult GetOlapQueryResult()
        {
            // Blocks the caller; the run task catches its own exceptions, so waiting does not
            // throw them.
            ReportRunTask.Wait();
            // On cancellation, an error other than an OperationCanceledException is still
            // rethrown; otherwise a fresh result flagged ReportCancelled is returned instead of
            // any stored data.
            if (this.SuperOlapReportSpec.ThreadCancellationToken!.IsCancellationRequested)
            {
                if (exception != null && !exception.IsExceptionOfType<System.OperationCanceledException>())
                {
                    throw exception;
                }

                olapQueryResult = new OlapQueryResult() { ReportCancelled = true };
                return olapQueryResult;
            }

            if (exception != null)
            {
                throw exception;
            }

            if (olapQueryResult == null)
            {
                throw new InvalidOperationException("Unexpected state for ReportRunResult. WaitHandle has signalled but no OlapQueryResult or Exception found.");
            }

            return olapQueryResult;
        }

        public void SetException(Exception exception)
        {
            // Unwraps an AggregateException to its innermost cause so callers see the real error.
            if (exception is AggregateException)
            {
                this.exception = exception.GetBaseException();
                return;
            }

            this.exception = exception;
        }

        public void SetOlapQueryResult(OlapQueryResult olapQueryResult)
        {
            this.olapQueryResult = olapQueryResult;
        }
    }
}

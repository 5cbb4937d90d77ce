/*
 * Carries the result and spec of a finished report run to handlers; both are required and cannot
 * be replaced after construction.
 */
using QuasaRia.Core.Contracts;

namespace QuasaRia.Core.Reports.EventArgs
{
    public class AfterReportRunEventArgs : System.EventArgs
    {
        public IReportResult QueryResult { get; private set; }

        public ReportSpec ReportSpec { get; private set; }

        public AfterReportRunEventArgs(IReportResult queryResult, ReportSpec reportSpec)
        {
            Contract.RequiresNotNull(queryResult, nameof(queryResult));
            Contract.RequiresNotNull(reportSpec, nameof(reportSpec));

            QueryResult = queryResult;
            ReportSpec = reportSpec;
        }
    }
}

/*
 * Pairs a report with the query result produced for it; both are required and cannot be changed
 * after construction.
 */
using QuasaRia.Core.Contracts;

namespace QuasaRia.Core.Reports.Olap.Results
{
    public class ReportResults
    {
        public OlapReport Report { get; private set; }
        public OlapQueryResult Result { get; private set; }

        public ReportResults(OlapReport report, OlapQueryResult result)
        {
            Contract.RequiresNotNull(report, nameof(report));
            Contract.RequiresNotNull(result, nameof(result));

            Report = report;
            Result = result;
        }
    }
}

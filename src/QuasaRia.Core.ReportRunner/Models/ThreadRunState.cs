/*
 * Pairs a report spec with the result object its run reports into.
 */
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.Core.Security.SecurityInfo;

namespace QuasaRia.Core.ReportRunner.Models
{
    public class ThreadRunState
    {
        public SuperOlapReportSpec SuperOlapReportSpec { get; set; } = default!;

        public ReportRunResult ReportRunResult { get; set; } = default!;
    }
}

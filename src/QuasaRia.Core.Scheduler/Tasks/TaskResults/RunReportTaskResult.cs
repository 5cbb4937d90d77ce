/*
 * Task result holding one OLAP report together with its query result. Later packaging steps can
 * turn this pair into files of any type.
 */
using System.Collections.Generic;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Results;

namespace QuasaRia.Core.Scheduler.Tasks.TaskResults
{
    public class RunReportTaskResult : TaskResult
    {
        public OlapReport OlapReport { get; }
        public OlapQueryResult OlapReportResult { get; }

        public RunReportTaskResult(OlapReport report, OlapQueryResult reportResult)
        {
            OlapReport = report;
            OlapReportResult = reportResult;
        }

        public override bool SupportsReportResultFileGeneration(GenerationFileType fileType)
        {
            // Accepts every file type, so packaging tasks always pick this result up.
            return true;
        }

        public override IEnumerable<ReportResults> GetReportAndResultPairs()
        {
            ReportResults reportResults = new ReportResults(OlapReport, OlapReportResult);
            // Always exactly one pair for each task run.
            return new[] { reportResults };
        }
    }
}

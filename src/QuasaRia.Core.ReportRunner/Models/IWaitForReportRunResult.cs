/*
 * Handle to a started report run: spec, running task and a blocking result getter.
 */
using System.Threading.Tasks;
using QuasaRia.Core.Reports.Olap.Results;

namespace QuasaRia.Core.ReportRunner.Models
{
    public interface IWaitForReportRunResult
    {
        SuperOlapReportSpec SuperOlapReportSpec { get; }

        Task ReportRunTask { get; }

        OlapQueryResult GetOlapQueryResult();
    }
}

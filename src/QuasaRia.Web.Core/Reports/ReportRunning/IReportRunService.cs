/*
 * Declares running and cancelling a report, with an in-progress flag and text progress events.
 */
using System;
using System.Threading.Tasks;

namespace QuasaRia.Web.Core.Reports.ReportRunning;

public interface IReportRunService
{
    event Action<string> OnReportProgressUpdated;
    bool ReportRunInProgress { get; }
    void CancelReport();
    Task RunReport();
}

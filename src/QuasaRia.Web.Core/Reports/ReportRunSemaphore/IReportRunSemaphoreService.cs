/*
 * Declares cancellable waiting for a report-run slot and releasing one slot or all of them.
 */
using System.Threading;
using System.Threading.Tasks;

namespace QuasaRia.Web.Core.Reports.ReportRunSemaphore;

public interface IReportRunSemaphoreService
{
    Task Release();
    Task ReleaseAll();
    Task<bool> WaitForAvailableSlot(CancellationToken cancellationToken);
}

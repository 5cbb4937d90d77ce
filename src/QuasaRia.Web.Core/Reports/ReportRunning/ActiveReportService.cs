using QuasaRia.Core.Contracts;
using QuasaRia.Core.Helpers;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.Web.Core.Reports.ReportOpening;
using Microsoft.Extensions.Logging;

namespace QuasaRia.Web.Core.Reports.ReportRunning;

/// <summary>
///     Maintains a reference to the <see cref="OlapReport" /> that is currently active (loaded and opened).
///     Provides events for the application to use for synchronizing when a report is loaded or unloaded.
///     Also maintains a set of sub-services related to running the report. Services such as that are dependent
///     upon the Report being opened or closed can use the <see cref="IActiveReportService" /> for DI injection.
///     It is expected that a new sub-service will be created each time a new report is being loaded.
/// </summary>
public class ActiveReportService : IActiveReportService
{
    /// <summary>
    /// This holds ReportId and ReportName while a report is open, so later telemetry events carry
    /// them.
    /// </summary>
    private readonly IEventPropertyStore eventPropertyStore;
    private readonly ILogger<ActiveReportService> logger;
    private readonly object locker = new();

    public ReportOpeningResult? ReportOpeningResult { get; private set; }

    public OlapReport? Report => ReportOpeningResult?.OlapReport;

    public ReportFinishedEventArgs? LastReportFinishedEventArgs { get; private set; }

    public bool ReportIsOpen => Report != null;

    public event Action? OnReportOpened;
    public event Action? OnReportClosed;
    public event Action<ReportStartedEventArgs>? OnReportStarted;
    public event Action<ReportFinishedEventArgs>? OnReportFinished;

    public ActiveReportService(
        IEventPropertyStore eventPropertyStore,
        ILogger<ActiveReportService> logger)
    {
        this.eventPropertyStore = eventPropertyStore;
        this.logger = logger;
    }

    /// <summary>
    ///     Opens a report for use.
    /// </summary>
    public void OpenNewReport(ReportOpeningResult reportOpeningResult)
    {
        lock (locker)
        {
            // The check runs inside the lock, before the current report is closed, so a failed
            // open leaves the existing report in place.
            Contract.Requires(reportOpeningResult.IsSuccess, "Expected reportOpeningResult.IsSuccess");

            // Closing first makes subscribers always see OnReportClosed for the old report before
            // OnReportOpened for the new one.
            CloseReport();

            ReportOpeningResult = reportOpeningResult;

            eventPropertyStore.SetProperty("ReportId", reportOpeningResult.OlapReport.Id);
            eventPropertyStore.SetProperty("ReportName", reportOpeningResult.OlapReport.Name);

            logger.LogDebug("Openning Report {ReportName} ({ReportId})", ReportOpeningResult.OlapReport.Name, ReportOpeningResult.OlapReport.Id);

            OnReportOpened?.Invoke();

            // A blank result is published at once so views can draw the report layout before any
            // real run. It is flagged as the initial run.
            InvokeBlankReportRun(true);
        }
    }
    
    /// <summary>
    ///     Closes the currently open report, if there is currently an open report.
    /// </summary>
    public void CloseReport()
    {
        // The lock is re-entrant, so calling this from OpenNewReport while already holding the
        // lock does not deadlock.
        lock (locker)
        {
            // if there is a report open, close it.
            if (ReportOpeningResult != null)
            {
                logger.LogDebug("Closing Report {ReportName} ({ReportId})", ReportOpeningResult.OlapReport.Name, ReportOpeningResult.OlapReport.Id);

                // The last finished result is cleared so a stale result from the previous report
                // is never shown for the next one.
                LastReportFinishedEventArgs = null;
                ReportOpeningResult = null;

                eventPropertyStore.ClearProperty("ReportId");
                eventPropertyStore.ClearProperty("ReportName");

                OnReportClosed?.Invoke();
            }
        }
    }

    public void InvokeBlankReportRun()
    {
        InvokeBlankReportRun(false);
    }

    private void InvokeBlankReportRun(bool isInitialBlankReportRun)
    {
        // The operation id is a random 16-character string, because a blank run has no telemetry
        // operation.
        BlankOlapQueryResult blankQueryResult = BlankOlapQueryResult.GenerateBlankResult(Report, false);

        var reportFinishedEventArgs = new ReportFinishedEventArgs(StringHelpers.RandomString(16), blankQueryResult);
        reportFinishedEventArgs.IsInitialBlankReportRun = isInitialBlankReportRun;

        InvokeOnReportFinished(reportFinishedEventArgs);
    }

    public void InvokeOnReportStarted(ReportStartedEventArgs reportStartedEventArgs)
    {
        OnReportStarted?.Invoke(reportStartedEventArgs);
    }

    public void InvokeOnReportFinished(ReportFinishedEventArgs reportFinishedEventArgs)
    {
        // The result is stored before handlers run, so a handler reading
        // LastReportFinishedEventArgs sees this result.
        LastReportFinishedEventArgs = reportFinishedEventArgs;

        OnReportFinished?.Invoke(reportFinishedEventArgs);
    }
}

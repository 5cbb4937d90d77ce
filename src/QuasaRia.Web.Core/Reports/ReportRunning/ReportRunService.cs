/*
 * Runs the active report one run at a time. RunReport marks a run in progress under a lock, builds
 * the report spec with a fresh cancellation token, raises the started event and waits for a
 * per-user slot. It then dispatches the run, awaits it and publishes the result through the active
 * report service. Errors from reading the result travel inside the finished event args instead of
 * being thrown. Per-run state lives in fields and is cleared by Reset.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Engine.Helpers;
using QuasaRia.Core.Logging;
using QuasaRia.Core.ReportRunner.Models;
using QuasaRia.Core.ReportRunner.Services;
using QuasaRia.Core.Reports;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.Core.Reports.ReportProgress;
using QuasaRia.Core.Security;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Threading;
using QuasaRia.SharedClientServices;
using QuasaRia.Web.Core.ApplicationInsights;
using QuasaRia.Web.Core.CellCountLimit;
using QuasaRia.Web.Core.Reports.ReportRunSemaphore;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.Extensions.Logging;

namespace QuasaRia.Web.Core.Reports.ReportRunning;

/// <summary>
///     Responsible for performing a report run for a currently opened report.
/// </summary>
public class ReportRunService : IReportRunService
{
    /// <summary>
    /// Handle for the dispatched run; it stays null when the run was cancelled before a slot was
    /// obtained.
    /// </summary>
    private IWaitForReportRunResult? waitForReportRunResult;
    private readonly IActiveReportService activeReportService;
    private readonly IReportRunSemaphoreService reportRunSemaphoreService;
    private readonly ILogger<ReportRunService> logger;
    private readonly IEnrichedTelemetryClient telemetryClient;
    private readonly CellCountLimitService cellCountLimitService;
    private readonly ISecurityInfo securityInfo;
    private readonly ReportRunnerDispatcher reportRunnerDispatcher;
    /// <summary>
    /// Spec of the current run; CancelReport cancels through its token, so cancelling does nothing
    /// until StartReportAsync has built it.
    /// </summary>
    private SuperOlapReportSpec? currentSuperOlapReportSpec;
    /// <summary>
    /// Telemetry operation wrapping the whole run; its id becomes the spec's operation id.
    /// </summary>
    private IOperationHolder<DependencyTelemetry>? operationHolder;

    private readonly object locker = new();

    /// <summary>
    /// True only when WaitForAvailableSlot succeeded; it decides whether ReportFinished releases a
    /// slot.
    /// </summary>
    private bool semaphoreSlotObtained;
    /// <summary>
    /// Token of the latest run; RunReport compares it with its own copy to tell whether a newer run
    /// has started.
    /// </summary>
    private ThreadCancellationToken? threadCancellationToken;

    public bool ReportRunInProgress { get; private set; }

    public event Action<string>? OnReportProgressUpdated;

    public ReportRunService(
        IActiveReportService activeReportService,
        IReportRunSemaphoreService reportRunSemaphoreService,
        ILogger<ReportRunService> logger,
        IEnrichedTelemetryClient telemetryClient,
        CellCountLimitService cellCountLimitService,
        ISecurityInfo securityInfo,
        ReportRunnerDispatcher reportRunnerDispatcher)
    {
        this.activeReportService = activeReportService;
        this.reportRunSemaphoreService = reportRunSemaphoreService;
        this.logger = logger;
        this.telemetryClient = telemetryClient;
        this.cellCountLimitService = cellCountLimitService;
        this.securityInfo = securityInfo;
        this.reportRunnerDispatcher = reportRunnerDispatcher;

        Reset();
    }

    /// <summary>
    ///     Runs the report for the active report.  This will run on a worker thread, release the UI thread, and will call
    ///     back to
    ///     the UI thread when the report run has completed.
    /// </summary>
    public async Task RunReport()
    {
        Contract.RequiresNotNull(activeReportService.Report, "There is no open report.");

        ThreadCancellationToken runCancellationToken;

        // The check and the setting of ReportRunInProgress share the lock, so two callers cannot
        // both start a run.
        lock (locker)
        {
            Contract.Requires<InvalidOperationException>(!ReportRunInProgress, "Current report run has not finished.");

            threadCancellationToken = new ThreadCancellationToken();
            runCancellationToken = threadCancellationToken;
            ReportRunInProgress = true;
        }

        try
        {
            using (operationHolder = telemetryClient.StartOperation("QuasaRia.WebReader.Operation.ReportRun"))
            {
                await StartReportAsync();

                // This is null when cancellation came before a slot was taken; the finished event
                // still fires, with a null result.
                if (waitForReportRunResult != null)
                {
                    await waitForReportRunResult.ReportRunTask;
                }

                await ReportFinished();
            }
        }
        finally
        {
            // Reset runs even on exceptions, so a failed run never leaves ReportRunInProgress
            // stuck true. It is skipped when a finished-event handler has already started another run.
            if (ReferenceEquals(threadCancellationToken, runCancellationToken))
            {
                Reset();
            }
        }
    }

    public void CancelReport()
    {
        if (currentSuperOlapReportSpec != null)
        {
            currentSuperOlapReportSpec.ThreadCancellationToken.Cancel();
        }
    }

    private async Task StartReportAsync()
    {
        // create a report progress notifier that can be passed into the report manager so that the report run can
        // provide progress back to the UI.
        INotifyProgress notifyProgress =
            new ReportRunNotifyProgress(progressMessage => { OnReportProgressUpdated?.Invoke(progressMessage); });

        var superOlapReportSpecBuilder = new SuperOlapReportSpecBuilder()
            .SetOlapReport(activeReportService.Report!)
            .SetNotifyProgress(notifyProgress)
            .SetThreadCancellationToken(threadCancellationToken)
            .SetSecurityInfo(securityInfo);

        if (operationHolder != null)
        {
            superOlapReportSpecBuilder.SetOperationId(operationHolder.Telemetry.Id);
        }
        
        currentSuperOlapReportSpec = superOlapReportSpecBuilder.Build();

        var reportStartedEventArgs = new ReportStartedEventArgs()
        {
            OperationId = currentSuperOlapReportSpec.OperationId,
            ReportId = currentSuperOlapReportSpec.OlapReport.Id
        };

        // Started is raised before the slot wait, so listeners see a queued run as already
        // started.
        activeReportService.InvokeOnReportStarted(reportStartedEventArgs);
        
        OnReportProgressUpdated?.Invoke("Waiting for an available slot to run the report...");

        semaphoreSlotObtained =
            await reportRunSemaphoreService.WaitForAvailableSlot(threadCancellationToken!.CancellationToken);

        Contract.Requires<InvalidOperationException>(semaphoreSlotObtained || threadCancellationToken.IsCancellationRequested,
            "Expected to have entered semaphore or cancellation requested.");

        // Cancelled before or during the wait: nothing is dispatched, and ReportFinished reports
        // with no result.
        if (threadCancellationToken.IsCancellationRequested)
        {
            return;
        }

        waitForReportRunResult = reportRunnerDispatcher.StartRunReport(currentSuperOlapReportSpec);
    }

    /// <summary>
    ///     When the report run is complete.
    /// </summary>
    private async Task ReportFinished()
    {
        OlapQueryResult? olapQueryResult = null;
        Exception? reportRunException = null;

        try
        {
            // Reading the result, logging it and checking the cell count limit may throw; the
            // exception is kept for the event args.
            if (waitForReportRunResult != null)
            {
                olapQueryResult = waitForReportRunResult.GetOlapQueryResult();

                // Log the report run.
                string logMessage = ReportRunLog.CreateLogMessage(currentSuperOlapReportSpec.OlapReport.Name,
                    ReportType.Ibm, olapQueryResult);

                logger.LogInformation(logMessage);

                cellCountLimitService.CheckCellCountLimit(olapQueryResult);
            }
        }
        catch (Exception exception)
        {
            reportRunException = exception;
        }

        // Releasing only when a slot was obtained keeps the user's count from rising after a
        // cancelled wait.
        if (semaphoreSlotObtained)
        {
            await reportRunSemaphoreService.Release();
        }

        // Cleared before the finished event so that a handler can start a new run from it.
        ReportRunInProgress = false;

        var reportFinishedEventArgs = new ReportFinishedEventArgs(currentSuperOlapReportSpec.OperationId, olapQueryResult);

        if (reportRunException != null)
        {
            reportFinishedEventArgs.ReportRunException = reportRunException;
        }

        // Copied first because a handler that starts a new run reassigns operationHolder
        // synchronously, and enrichment must target this run's telemetry.
        var runOperationHolder = operationHolder;

        activeReportService.InvokeOnReportFinished(reportFinishedEventArgs);


        // Enriched after the event, while the using block in RunReport still holds this run's
        // operation open.
        if (runOperationHolder?.Telemetry != null)
        {
            ReportRunOperationTelemetryEnricher.EnrichReportRunOperationTelemetry(reportFinishedEventArgs, runOperationHolder.Telemetry);
        }
    }

    private void Reset()
    {
        // Clears per-run state; also called from the constructor so a new service starts idle.
        currentSuperOlapReportSpec = null;
        semaphoreSlotObtained = false;
        waitForReportRunResult = null;
        ReportRunInProgress = false;
    }
}

/*
 * Drives the report-run progress notification from report lifecycle events. A start adds a fresh
 * notification, and progress updates rewrite its message. A finish either shows a rendering
 * message or adds a separate failure notification. The current view model lives in one field
 * shared by all handlers and the public dismiss method, and the lock keeps them from interleaving.
 * Handlers are attached in the constructor and must be detached with Dispose, or the report
 * services keep this instance reachable and keep invoking it.
 */
using QuasaRia.Core.Exceptions;
using QuasaRia.Core.Extensions;

using QuasaRia.Web.Core.ApplicationInsights;

using QuasaRia.Web.Core.Reports.ReportRunning;
using Microsoft.Extensions.Logging;

namespace QuasaRia.WebReader.Components.Notifications.ReportRun;

public class ReportRunNotifierService : IDisposable
{
    private readonly PageNotificationsService pageNotificationsService;
    private readonly IActiveReportService activeReportService;
    private readonly IReportRunService reportRunService;
    private readonly ILogger<ReportRunNotifierService> logger;
    private readonly IEnrichedTelemetryClient telemetryClient;

    private readonly object locker = new();

    /// <summary>
    /// Starts as an instance that was never added to the page list, so progress before the first
    /// start only changes its message and raises nothing. Null means dismissed, and later progress
    /// or finish events are ignored until the next start.
    /// </summary>
    private ReportRunNotificationViewModel? reportRunNotificationViewModel = new();

    public ReportRunNotifierService(PageNotificationsService pageNotificationsService, IActiveReportService activeReportService, IReportRunService reportRunService,
        ILogger<ReportRunNotifierService> logger, IEnrichedTelemetryClient telemetryClient)
    {
        this.pageNotificationsService = pageNotificationsService;
        this.activeReportService = activeReportService;
        this.reportRunService = reportRunService;
        this.logger = logger;
        this.telemetryClient = telemetryClient;

        activeReportService.OnReportStarted += ActiveReportService_OnReportStarted;
        activeReportService.OnReportFinished += ActiveReportService_OnReportFinished;
        reportRunService.OnReportProgressUpdated += ReportRunService_OnReportProgressUpdated;
    }

    public void DismissReportRunNotification()
    {
        lock (locker)
        {
            // Clearing the field after removal stops progress and finish events from touching a
            // notification the user no longer sees.
            if (reportRunNotificationViewModel != null)
            {
                pageNotificationsService.RemoveNotification(reportRunNotificationViewModel);

                reportRunNotificationViewModel = null;
            }
        }
    }

    private void ActiveReportService_OnReportStarted(ReportStartedEventArgs eventArgs)
    {
        lock (locker)
        {
            // A new view model is created for each run; AddNotification drops the previous run's
            // notification before showing this one.
            reportRunNotificationViewModel = new ReportRunNotificationViewModel()
            {
                Message = "Initializing...",
            };

            pageNotificationsService.AddNotification(reportRunNotificationViewModel);
        }
    }

    private void ReportRunService_OnReportProgressUpdated(string progressMessage)
    {
        lock (locker)
        {
            if (reportRunNotificationViewModel != null)
            {
                reportRunNotificationViewModel.Message = progressMessage;

                pageNotificationsService.NotifyNotificationsUpdated(reportRunNotificationViewModel);
            }
        }
    }

    private void ActiveReportService_OnReportFinished(ReportFinishedEventArgs args)
    {
        lock (locker)
        {
            if (reportRunNotificationViewModel != null)
            {
                // On failure the progress notification keeps its last message, and a separate
                // error or warning notification is added beside it.
                if (args.ReportRunException != null)
                {
                    HandleReportRunException(args.ReportRunException);
                }
                else
                {
                    reportRunNotificationViewModel.Message = "Rendering Row Data ...";

                    pageNotificationsService.NotifyNotificationsUpdated(reportRunNotificationViewModel);
                }
            }
        }
    }

    /// <summary>
    /// Chooses level, title and message by exception kind, attaches the active report and adds the
    /// result as its own notification; it runs inside the caller's lock.
    /// </summary>
    private void HandleReportRunException(Exception ex)
    {
        NotificationViewModelBase notificationViewModel;

        if (ex.TryGetExceptionOfType<QuasaRiaException>(out var quasaRiaException))
        {
            // The level is derived from the exception's severity by NotificationLevelHelper,
            // rather than fixed as in the other branches.
            var notificationLevel = NotificationLevelHelper.CalculateNotificationLevel(quasaRiaException.ExceptionSeverityLevel);

            notificationViewModel = new NotificationViewModel()
            {
                NotificationLevel = notificationLevel,
                Title = "Report Run Failed",
                Message = quasaRiaException.Message,
                Report = activeReportService.Report,
                Exception = quasaRiaException,
            };

            // Logging and telemetry happen only when the exception asks for them; the other two
            // branches always log and track.
            if (quasaRiaException.WriteLogMessage)
            {
                var logLevel = quasaRiaException.ExceptionSeverityLevel;
                logger.Log(logLevel, quasaRiaException, quasaRiaException.Message);

                // Tracks the exception passed in, not the QuasaRiaException extracted from it.
                telemetryClient.TrackException(ex);
            }
        }
        else if (ex.IsExceptionOfType<OperationCanceledException>())
        {
            // This might happen if the downstream service times out
            logger.LogError(ex, "Report run failed because a downstream service timed out.");

            notificationViewModel = new NotificationViewModel()
            {
                NotificationLevel = NotificationLevel.Warning,
                Title = "Report Run Timed Out",
                Message = $"The report run was cancelled because it was taking too long. To speed up the process, consider making the filters more restrictive. ({ex.Message})",
                Report = activeReportService.Report,
                Exception = ex,
            };

            telemetryClient.TrackException(ex);
        }
        else
        {
            logger.LogError(ex, "Report run failed.");

            notificationViewModel = new NotificationViewModel()
            {
                NotificationLevel = NotificationLevel.Error,
                Title = "Report Run Failed",
                Message = $"The report run failed due to an exception: {ex.Message}.",
                Report = activeReportService.Report,
                Exception = ex,
            };

            telemetryClient.TrackException(ex);
        }

        // Added after the branch, so every outcome shows exactly one notification.
        pageNotificationsService.AddNotification(notificationViewModel);
    }

    public void Dispose()
    {
        activeReportService.OnReportStarted -= ActiveReportService_OnReportStarted;
        activeReportService.OnReportFinished -= ActiveReportService_OnReportFinished;
        reportRunService.OnReportProgressUpdated -= ReportRunService_OnReportProgressUpdated;
    }
}

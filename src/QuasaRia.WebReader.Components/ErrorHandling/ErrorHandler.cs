using QuasaRia.Core.Contracts;
using QuasaRia.Core.Exceptions;
using QuasaRia.Web.Core.Reports.ReportRunning;
using QuasaRia.Web.Core.ApplicationInsights;
using Microsoft.AspNetCore.Components;
using QuasaRia.WebReader.Components.Notifications;
using QuasaRia.Web.Core.DependencyInjection;
using QuasaRia.Core.Settings;
using QuasaRia.Web.Core.Helpers;
using Microsoft.Extensions.Logging;
using System;

namespace QuasaRia.WebReader.Components.ErrorHandling;

/// <summary>
/// Single place that turns exceptions into user notifications, telemetry and log entries.
/// </summary>
public class ErrorHandler
{
    private readonly PageNotificationsService pageNotificationsService;
    private readonly IActiveReportService activeReportService;
    private readonly IEnrichedTelemetryClient telemetryClient;
    private readonly IocContainerProvider iocContainerProvider;
    private readonly CircuitInfoProvider circuitInfoProvider;
    private readonly ILogger<ErrorHandler> logger;

    public ErrorHandler(PageNotificationsService pageNotificationsService, IActiveReportService activeReportService,
        IEnrichedTelemetryClient telemetryClient, IocContainerProvider iocContainerProvider, CircuitInfoProvider circuitInfoProvider,
        ILogger<ErrorHandler> logger)
    {
        this.pageNotificationsService = pageNotificationsService;
        this.activeReportService = activeReportService;
        this.telemetryClient = telemetryClient;
        this.iocContainerProvider = iocContainerProvider;
        this.circuitInfoProvider = circuitInfoProvider;
        this.logger = logger;
    }

    /// <summary>
    /// Converts the given exception into a readable message for the end user.
    /// </summary>
    public static string GenerateUserMessage(Exception ex)
    {
        Contract.RequiresNotNull(ex, "ex");

        if (ex is QuasaRiaException quasaRiaException)
        {
            // Severity Error or above gets an "An error has occurred" prefix; lower severities
            // show the bare message.
            if (quasaRiaException.ExceptionSeverityLevel >= Microsoft.Extensions.Logging.LogLevel.Error)
            {
                return $"An error has occurred: {quasaRiaException.Message}";
            }

            return quasaRiaException.Message;
        }
        
        // The message of any other exception type is passed on to the user in brackets.
        return $"An unexpected error has occurred. See the logs for more information. ({ex.Message})";
    }

    public void OnError(Exception ex, bool showNotification)
    {
        OnError(ex, GenerateUserMessage(ex), showNotification);
    }

    public void OnError(Exception ex, string message, bool showNotification)
    {
        Contract.RequiresNotNull(ex, "ex");

        // Check for Navigation exceptions, these are intentionally thrown by Blazor to trigger navigations.
        if (ex is NavigationException)
        {
            // Blazor throws this to perform a navigation, so it must not be reported as an error.
            return;
        }

        // Some operations happen on another thread; we catch the issue early on but sleep a bit to let dispose occur on the same thread
        Thread.Sleep(10);

        // We don't want to do anything else after this, technically.
        if (circuitInfoProvider.CircuitIsClosed)
        {
            // After the circuit closes nothing more is done: no notification and no logging.
            return;
        }

        var loggingLevel = LogLevel.Error;
        var writeLogMessage = true;

        // Cancellations and JS disconnects are logged only as warnings.
        if (ex is OperationCanceledException || ex is Microsoft.JSInterop.JSDisconnectedException)
        {
            // Should only be ReportRunningService cancels from those, both of which are expected to work 
            loggingLevel = LogLevel.Warning;
        }
        else if (ex is QuasaRiaException fcex)
        {
            loggingLevel = fcex.ExceptionSeverityLevel;
            // The exception can turn off logging and telemetry, but a notification is still shown
            // if one was requested.
            writeLogMessage = fcex.WriteLogMessage;
        }

        if (showNotification)
        {
            ShowErrorNotification(ex, loggingLevel, message);
        }

        if (writeLogMessage)
        {
            // Note: this doesn't cause extra confusing circuit errors, which only occurs for calls to other
            // services
            telemetryClient.TrackException(ex);

            // Called before logging, so the log call runs inside the current context's container
            // scope.
            iocContainerProvider.InjectScopeForCurrentContext();

            logger.Log(loggingLevel, ex, message);
        }
    }

    private void ShowErrorNotification(Exception e, Microsoft.Extensions.Logging.LogLevel loggingLevel,
        string messageToUser)
    {
        var viewModel = new NotificationViewModel
        {
            NotificationLevel = NotificationLevelHelper.CalculateNotificationLevel(loggingLevel),
            Message = messageToUser,
            Report = activeReportService.Report,

            Exception = e,
            OfferPageReload = true
        };

        // Every notification offers a page reload and carries the active report along with the
        // exception.
        pageNotificationsService.AddNotification(viewModel);
    }
}

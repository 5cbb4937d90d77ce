/*
 * Gates report runs behind per-user slots from ReportRunSemaphore, taking the user id from the
 * current authentication state. A caller awaits WaitForAvailableSlot before a run and calls
 * Release afterwards only if that returned true. ReleaseAll frees every slot the user currently
 * holds. With the per-user limit off, waiting succeeds at once without reading the authentication
 * state, and the semaphore ignores releases.
 */
using QuasaRia.Core.Security;
using QuasaRia.SharedClientServices.Logging;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.Extensions.Logging;
using QuasaRia.Web.Core.ApplicationInsights;

namespace QuasaRia.Web.Core.Reports.ReportRunSemaphore;

public class ReportRunSemaphoreService : IReportRunSemaphoreService
{
    /// <summary>
    /// Longest wait for a slot; once it passes, WaitAsync returns false and a TimeoutException is
    /// thrown.
    /// </summary>
    private static readonly TimeSpan Timeout = TimeSpan.FromMinutes(5);

    private readonly ReportRunSemaphore reportRunSemaphore;
    private readonly IEnrichedTelemetryClient telemetryClient;
    private readonly AuthenticationStateProvider authenticationStateProvider;
    private readonly ILogger<ReportRunSemaphoreService> logger;

    public ReportRunSemaphoreService(
        ReportRunSemaphore reportRunSemaphore,
        IEnrichedTelemetryClient telemetryClient,
        AuthenticationStateProvider authenticationStateProvider,
        ILogger<ReportRunSemaphoreService> logger)
    {
        this.reportRunSemaphore = reportRunSemaphore;
        this.telemetryClient = telemetryClient;
        this.authenticationStateProvider = authenticationStateProvider;
        this.logger = logger;
    }

    public async Task<bool> WaitForAvailableSlot(CancellationToken cancellationToken)
    {
        // With no limit configured, success is reported at once so the run goes ahead without
        // taking a slot.
        if (!reportRunSemaphore.UserSemaphoreEnabled)
        {
            return true;
        }

        var authenticationState = await authenticationStateProvider.GetAuthenticationStateAsync();
        Guid userId = AuthenticationHelper.GetUserId(authenticationState.User);

        try
        {
            SemaphoreSlim userSemaphore = reportRunSemaphore.GetUserSemaphore(userId);

            // No free slot means the wait below will block, so the wait is logged and sent as
            // telemetry first.
            if (userSemaphore.CurrentCount == 0)
            {
                LogUserWaiting();
            }

            // A TimeoutException is not an OperationCanceledException, so it reaches the caller
            // instead of becoming false.
            if (!await userSemaphore.WaitAsync(Timeout, cancellationToken))
            {
                throw new TimeoutException("The wait process timed out waiting for an available user slot to run the report.");
            }
        }
        catch (OperationCanceledException)
        {
            // Cancelled before a slot was taken, so false tells the caller there is nothing to
            // release.
            return false;
        }

        return true;
    }

    public async Task Release()
    {
        AuthenticationState authenticationState = await authenticationStateProvider.GetAuthenticationStateAsync();
        var user = authenticationState.User;

        // Without an authenticated user there is no id to release against, so nothing is released.
        if (AuthenticationHelper.IsAuthenticated(user))
        {
            Guid userId = AuthenticationHelper.GetUserId(user);

            reportRunSemaphore.Release(userId);
        }
    }

    public async Task ReleaseAll()
    {
        AuthenticationState authenticationState = await authenticationStateProvider.GetAuthenticationStateAsync();
        var user = authenticationState.User;

        if (AuthenticationHelper.IsAuthenticated(user))
        {
            Guid userId = AuthenticationHelper.GetUserId(user);

            reportRunSemaphore.ReleaseAll(userId);
        }
    }

    private void LogUserWaiting()
    {
        logger.LogInformation("The user is waiting as they are attempting to run more reports concurrently than the maximum set.");

        var eventTelemetry = new EventTelemetry("QuasaRia.WebReader.ReportRun.Waiting");

        eventTelemetry.AddPropertySafe("ReportRunWaitType", () => "User");

        telemetryClient.TrackEvent(eventTelemetry);
    }
}

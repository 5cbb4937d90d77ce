namespace QuasaRia.WebReader.WebApp.CircuitHandlers;

using System.Diagnostics.CodeAnalysis;

using Microsoft.AspNetCore.Components.Server.Circuits;
using Microsoft.Extensions.Logging;
using Web.Core.Reports.ReportRunning;
using WebReader.Components.DrillThrough;
using WebReader.Components.Security.Authentication;

/// <summary>
/// Releases per-circuit resources when a circuit closes; each step is isolated so one failure does
/// not skip the rest.
/// </summary>
[ExcludeFromCodeCoverage]
public class CircuitCloseCleanupCircuitHandler :
    CircuitHandler // ReSharper disable once ClassNeverInstantiated.Global
{
    readonly IReportRunService reportRunService;
    readonly DrillThroughEventStore drillThroughEventStore;
    readonly UserSessionService userSessionService;
    readonly ILogger<CircuitCloseCleanupCircuitHandler> logger;

    public CircuitCloseCleanupCircuitHandler(IReportRunService reportRunService,
                                             DrillThroughEventStore drillThroughEventStore,
                                             UserSessionService userSessionService,
                                             ILogger<CircuitCloseCleanupCircuitHandler> logger)
    {
        this.reportRunService = reportRunService;
        this.drillThroughEventStore = drillThroughEventStore;
        this.userSessionService = userSessionService;
        this.logger = logger;
    }

    /// <summary>
    /// Runs after the logger handler (-1) during close.
    /// </summary>
    public override int Order => 1;

    public override async Task OnCircuitClosedAsync(Circuit circuit, CancellationToken cancellationToken)
    {
        try
        {
            // A report still running would otherwise keep working for a browser that is gone.
            if (reportRunService.ReportRunInProgress)
            {
                reportRunService.CancelReport();
            }
        }
        catch
        {
            // Swallow any errors occurring when cancelling the report run.
            // There is not much we can do about it anyway since this
            // code is running outside of a Blazor context.
        }

        try
        {
            drillThroughEventStore.ClearDrillThroughEventsByCircuitId(circuit.Id);
        }
        catch
        {
            // Swallow any errors occurring when clearing the drill through events
            // Caching behavior is just a nice-to-have
        }

        try
        {
            // Unlike the steps above, failures here are logged rather than swallowed.
            await userSessionService.OnClientCircuitClosed();
        }
        catch (Exception e)
        {
            logger.LogError(e, "An error occurred during UserSessionService::OnClientCircuitClosed");
        }

        // A forced full collection frees large report data held by the closed circuit immediately,
        // at the cost of a process-wide pause.
        GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
    }
}

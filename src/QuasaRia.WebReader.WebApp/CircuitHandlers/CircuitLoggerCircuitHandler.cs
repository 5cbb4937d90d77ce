/*
 * Tracks how many Blazor circuits are open and reports the count as a telemetry metric and a debug
 * log entry each time a circuit opens or closes. The open and close paths are symmetric: each
 * updates the circuit info provider, changes the shared CircuitCounter, reads the new total and
 * reports it.
 */
namespace QuasaRia.WebReader.WebApp.CircuitHandlers;

using System.Diagnostics.CodeAnalysis;
using QuasaRia.Web.Core.ApplicationInsights;
using QuasaRia.Web.Core.DependencyInjection;
using Microsoft.AspNetCore.Components.Server.Circuits;
using Microsoft.Extensions.Logging;

[ExcludeFromCodeCoverage]
public class CircuitLoggerCircuitHandler : CircuitHandler
{
    private readonly CircuitCounter circuitCounter;
    private readonly IEnrichedTelemetryClient telemetryClient;
    private readonly ILogger<CircuitLoggerCircuitHandler> logger;
    private readonly CircuitInfoProvider circuitInfoProvider;

    /// <summary>
    /// Circuit handlers run in ascending Order, so this one runs before handlers with higher
    /// values, such as the cleanup handler with Order 1.
    /// </summary>
    public override int Order => -1; // high priority

    public CircuitLoggerCircuitHandler(CircuitCounter circuitCounter,
                                       IEnrichedTelemetryClient telemetryClient,
                                       ILogger<CircuitLoggerCircuitHandler> logger,
                                       CircuitInfoProvider circuitInfoProvider)
    {
        this.circuitCounter = circuitCounter;
        this.telemetryClient = telemetryClient;
        this.logger = logger;
        this.circuitInfoProvider = circuitInfoProvider;
    }

    public override Task OnCircuitOpenedAsync(Circuit circuit, CancellationToken cancellationToken)
    {
        // Records this circuit's id on the provider so that code reading the provider later in the
        // circuit can get it; OnCircuitClosedAsync hands it back through OnCircuitClosed.
        circuitInfoProvider.CircuitId = circuit.Id;
        circuitCounter.Increment();
        // The count is read after the increment, so it includes this circuit; for example, 4 open
        // circuits are reported as 5.
        var circuitCount = circuitCounter.Counter;
        telemetryClient.TrackMetricValue("QuasaRia.WebReader.CircuitCount", circuitCount);
        logger.LogDebug("Blazor Circuit Opened with CircuitId: {CircuitId}. Circuit count: {CircuitCount}",
                        circuit.Id, circuitCount);
        return Task.CompletedTask;
    }

    public override Task OnCircuitClosedAsync(Circuit circuit, CancellationToken cancellationToken)
    {
        circuitInfoProvider.OnCircuitClosed();
        circuitCounter.Decrement();
        var circuitCount = circuitCounter.Counter;
        telemetryClient.TrackMetricValue("QuasaRia.WebReader.CircuitCount", circuitCount);
        logger.LogDebug("Blazor Circuit Closed with CircuitId: {CircuitId}. Circuit count: {CircuitCount}",
                        circuit.Id, circuitCount);
        return Task.CompletedTask;
    }
}

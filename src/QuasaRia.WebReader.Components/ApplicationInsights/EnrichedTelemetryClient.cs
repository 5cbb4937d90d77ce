/*
 * Wraps an Application Insights TelemetryClient so that operations, exceptions, events and page
 * views pass through the LogEventEnricher before they are sent. Metric values go straight to the
 * client without enrichment. The constructor calls SetProperties on the context property service,
 * so that setup runs each time a client is built.
 */
using QuasaRia.SharedClientServices.Logging;
using QuasaRia.WebReader.Components.DependencyInjection;
using QuasaRia.Web.Core.ApplicationInsights;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;

namespace QuasaRia.WebReader.Components.ApplicationInsights;
public class EnrichedTelemetryClient : IEnrichedTelemetryClient
{
    private readonly TelemetryClient telemetryClient;
    private readonly LogEventEnricher logEventEnricher;

    public EnrichedTelemetryClient(TelemetryClient telemetryClient, ContextPropertyService contextPropertyService, LogEventEnricher logEventEnricher)
    {
        this.telemetryClient = telemetryClient;
        this.logEventEnricher = logEventEnricher;
        // Runs once per instance, before any tracking call can happen.
        contextPropertyService.SetProperties();
    }

    public IOperationHolder<DependencyTelemetry> StartOperation(string operationName)
    {
        DependencyTelemetry dependency = new DependencyTelemetry();

        //Don't use any 3rd party libraries names
        dependency.Type = "QuasaRia.WebReader";
        dependency.Name = operationName;
        Enrich(dependency);

        // Disposing the returned holder stops the operation and sends its telemetry.
        return telemetryClient.StartOperation(dependency);
    }

    public void TrackException(Exception ex)
    {
        var exceptionTelemetry = new ExceptionTelemetry(ex);
        Enrich(exceptionTelemetry);
        telemetryClient.TrackException(exceptionTelemetry);
    }

    public void TrackEvent(EventTelemetry eventTelemetry)
    {
        Enrich(eventTelemetry);
        telemetryClient.TrackEvent(eventTelemetry);
    }

    public void TrackMetricValue(string metricName, double value)
    {
        // GetMetric aggregates values locally and sends summaries rather than one item per value.
        telemetryClient.GetMetric(metricName).TrackValue(value);
    }

    public void TrackPageView(PageViewTelemetry pageViewTelemetry)
    {
        Enrich(pageViewTelemetry);
        telemetryClient.TrackPageView(pageViewTelemetry);
    }

    /// <summary>
    /// Enrich the telemetry event data contracts using the log event enricher
    /// </summary>
    private void Enrich(ISupportProperties telemetryEventWithProperties)
    {
        logEventEnricher.Enrich(telemetryEventWithProperties);
    }
}

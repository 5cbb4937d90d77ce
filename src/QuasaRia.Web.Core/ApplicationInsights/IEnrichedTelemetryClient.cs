/*
 * Defines the telemetry calls the web layer makes: starting a dependency operation by name and
 * tracking events, exceptions, metric values and page views.
 */
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;

namespace QuasaRia.Web.Core.ApplicationInsights;

public interface IEnrichedTelemetryClient
{
    IOperationHolder<DependencyTelemetry> StartOperation(string operationName);
    void TrackEvent(EventTelemetry eventTelemetry);
    void TrackException(Exception e);
    void TrackMetricValue(string metricName, double value);
    void TrackPageView(PageViewTelemetry pageViewTelemetry);
}

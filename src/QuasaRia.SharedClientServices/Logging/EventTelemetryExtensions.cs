/*
 * Extension methods that copy one value onto an Application Insights telemetry item's Properties
 * or Metrics dictionary. The value is computed through a callback inside a try block, so any of
 * these leave the item unchanged instead of failing: a throwing callback, a null or empty string,
 * or a null metric.
 */
using System;
using Microsoft.ApplicationInsights.DataContracts;

namespace QuasaRia.SharedClientServices.Logging
{
    public static class EventTelemetryExtensions
    {
        public static void AddPropertySafe(this ISupportProperties telemetryWithPropertiesSupport, string propertyName, Func<string> propertyValueFunc)
        {
            try
            {
                var propertyValue = propertyValueFunc();
                if (!string.IsNullOrEmpty(propertyValue))
                {
                    telemetryWithPropertiesSupport.Properties[propertyName] = propertyValue;
                }
            }
            catch
            {
                // do not throw, simply do not log the value
            }
        }

        public static void AddMetricSafe(this ISupportMetrics telemetryWithMetricsSupport, string metricName, Func<double?> metricValueFunc)
        {
            try
            {
                var metricValue = metricValueFunc();
                if (metricValue.HasValue)
                {
                    // A metric of 0 still has a value and is written, and an existing entry with
                    // the same name is overwritten.
                    telemetryWithMetricsSupport.Metrics[metricName] = metricValue.Value;
                }
            }
            catch
            {
                // do not throw, simply do not log the value
            }
        }
    }
}

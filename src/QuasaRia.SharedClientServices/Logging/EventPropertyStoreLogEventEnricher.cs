/*
 * This Serilog enricher hands each log event to a LogEventEnricher. It prefers the instance
 * registered in the IoC container and falls back to LogEventEnricher.EnrichStatic when none
 * resolves. Any exception during enrichment is written to standard error and to Trace and then
 * swallowed, so the event is still logged, only without the extra properties.
 */
using Serilog.Core;
using System;
using System.Diagnostics;
using Serilog.Events;
using QuasaRia.Core.IoC;

namespace QuasaRia.SharedClientServices.Logging
{
    public class EventPropertyStoreLogEventEnricher : ILogEventEnricher
    {
        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            try
            {
                EnrichLogEvent(logEvent, propertyFactory);
            }
            catch (Exception e)
            {
                // Do not rethrow, it is not critical
                Console.Error.WriteLine("Failed to enrich logs using EventPropertyStoreLogEventEnricher");
                Console.Error.WriteLine(e.ToString());
                Trace.TraceError("Failed to enrich logs using EventPropertyStoreLogEventEnricher");
                Trace.TraceError(e.ToString());
            }
        }

        private static void EnrichLogEvent(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            // The container is asked on every event, so an enricher registered later is used from
            // then on.
            if (IocContainer.Instance.TryGetService(out LogEventEnricher logEventEnricher))
            {
                logEventEnricher.Enrich(logEvent, propertyFactory);
            }
            else
            {
                // For when IoC does not exist yet
                LogEventEnricher.EnrichStatic(logEvent, propertyFactory);
            }
        }
    }
}

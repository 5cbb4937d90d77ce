/*
 * Sends each log event to the server as soon as it is emitted, one entry per call, using the
 * gateway service API when the running application is the GatewayService and the general logging
 * API otherwise.
 */
using QuasaRia.Core.ApiClient.GatewayServices;
using QuasaRia.Core.ApiClient.Logging;
using Serilog.Core;
using Serilog.Events;
using System.Collections.Generic;
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.Applications;
using QuasaRia.Core.Helpers;

namespace QuasaRia.SharedClientServices.Logging
{
    /// <summary>
    /// JIT log sink. No batch size or throttling should be used for this.
    /// </summary>
    public class QuasaRiaServerApiSinkRealTime : QuasaRiaServerApiSinkBase, ILogEventSink
    {
        public void Emit(LogEvent logEvent)
        {
            // With no cached authenticated connection, the event is dropped rather than queued.
            if (TryGetValidApiConnection(out var apiConnection))
            {
                var logEntries = new List<QuasaRia.Core.Logging.LogEntryModel>(1) { CreateLogEntry(logEvent) };

                if (ApplicationInfo.Instance.ApplicationCode == QuasaRiaApplication.GatewayService)
                {
                    var gatewayServiceApi = new GatewayServiceApi(apiConnection);

                    // The send is not awaited, so Emit returns at once and the result of the
                    // append is not checked here.
                    AsyncHelper.FireAndForget(async () =>
                    {
                        await gatewayServiceApi.AppendLogEntries(logEntries);
                    });
                }
                else
                {
                    var loggingApi = new QuasaRiaServerLoggingApi(apiConnection);

                    AsyncHelper.FireAndForget(async () =>
                    {
                        await loggingApi.AppendLogEntries(logEntries);
                    });
                }
            }
        }
    }
}

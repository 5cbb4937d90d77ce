/*
 * Sends batches of log events to the QuasaRia server logging API, converting each event with the
 * shared base class and skipping the whole batch when no authenticated connection is cached.
 */
using QuasaRia.Core.ApiClient.Logging;
using Serilog.Core;
using Serilog.Events;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace QuasaRia.SharedClientServices.Logging
{
    public class QuasaRiaServerApiSinkBatched : QuasaRiaServerApiSinkBase, IBatchedLogEventSink
    {
        public async Task EmitBatchAsync(IReadOnlyCollection<LogEvent> batch)
        {
            if (TryGetValidApiConnection(out var apiConnection))
            {
                var logEntries = batch.Select(e => CreateLogEntry(e)).ToList();
                var loggingApi = new QuasaRiaServerLoggingApi(apiConnection);
                var result = await loggingApi.AppendLogEntries(logEntries);
                // The result is checked once per batch, after every entry in it has been sent in a
                // single call.
                result.EnsureSuccess();
            }
        }

        public Task OnEmptyBatchAsync()
        {
            return Task.CompletedTask;
        }
    }
}

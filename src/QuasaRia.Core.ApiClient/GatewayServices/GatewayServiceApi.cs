/*
 * Calls the server's gateway service endpoints: a ping, an authenticated test and posting a batch
 * of log entries. Each is one async call through the controller base class, with the response
 * typed as NullApiResult.
 */
using QuasaRia.Core.QuasaRiaServerApi;
using QuasaRia.Core.Logging;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace QuasaRia.Core.ApiClient.GatewayServices
{
    public class GatewayServiceApi : QuasaRiaServerControllerApi
    {
        private const string PingUrl = "Api/GatewayService/Ping";
        private const string TestAuthenticatedUrl = "Api/GatewayService/TestAuthenticated";
        private const string AppendLogEntriesUrl = "Api/GatewayService/AppendLogEntries";

        public GatewayServiceApi(QuasaRiaServerApiConnection apiConnection)
            : base(apiConnection)
        {
        }

        public async Task<QuasaRiaServerApiResult<NullApiResult>> Ping()
        {
            return await ApiGetAsync<NullApiResult>(PingUrl);
        }

        public async Task<QuasaRiaServerApiResult<NullApiResult>> TestAuthenticated()
        {
            return await ApiGetAsync<NullApiResult>(TestAuthenticatedUrl);
        }

        public async Task<QuasaRiaServerApiResult<NullApiResult>> AppendLogEntries(List<LogEntryModel> logEntries)
        {
            // The whole list is posted as one body to the gateway service's append endpoint,
            // separate from the logging API's endpoint.
            return await ApiPostAsync<NullApiResult>(AppendLogEntriesUrl, logEntries);
        }

    }
}

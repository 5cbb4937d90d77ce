/*
 * Task result that carries the HTTP response of an API call and offers no report results for file
 * generation.
 */
using System.Net.Http;

namespace QuasaRia.Core.Scheduler.Tasks.TaskResults
{
    public class ApiCallTaskResult : TaskResult
    {
        public HttpResponseMessage HttpResponseMessage { get; }

        public ApiCallTaskResult(HttpResponseMessage httpResponseMessage)
        {
            HttpResponseMessage = httpResponseMessage;
        }
    }
}

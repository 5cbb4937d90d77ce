/*
 * Workflow task that makes one HTTP GET or POST to a configured URI with configured headers and
 * wraps the response in an ApiCallTaskResult. Execute blocks on the asynchronous HttpClient call,
 * so the task runs synchronously, and a non-success status throws instead of returning a result.
 */
using QuasaRia.Core.Scheduler.Tasks.TaskResults;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Nito.AsyncEx.Synchronous;
using System;
using System.Net.Http;

namespace QuasaRia.Core.Scheduler.Tasks.Api
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ApiCallTask : WorkflowTask
    {
        [JsonProperty]
        private string uri = null;

        [JsonProperty]
        private HttpMethodType httpMethod;

        [JsonProperty]
        private HeaderCollection headers;

        [JsonProperty]
        private string requestBody = null;

        public string Uri { get => uri; set { uri = value; } }
        public HttpMethodType HttpMethod { get => httpMethod; set { httpMethod = value; } }
        public HeaderCollection Headers { get => headers; set { headers = value; } }
        public string RequestBody { get => requestBody; set { requestBody = value; } }

        public ApiCallTask() : base()
        {
            headers = new HeaderCollection();
        }

        public override TaskResult Execute(WorkflowRunArgs runArgs)
        {
            // A new client is created for each run, and the stored headers are added as default
            // request headers so they accompany whichever request follows.
            HttpClient client = new HttpClient();
            AddHeaders(client);

            HttpResponseMessage response;

            switch(httpMethod)
            {
                case HttpMethodType.Get:
                    logger.LogDebug($"Performing an HTTP GET {Uri}");
                    // WaitAndUnwrapException blocks until the call completes and rethrows the
                    // original exception rather than an AggregateException.
                    response = client.GetAsync(uri).WaitAndUnwrapException();
                    break;

                case HttpMethodType.Post:
                    logger.LogDebug($"Performing an HTTP POST {Uri}");
                    // StringContent is built from requestBody, so a POST with no body set sends
                    // empty content.
                    var postData = new StringContent(requestBody ?? string.Empty);
                    response = client.PostAsync(uri, postData).WaitAndUnwrapException();
                    break;

                default:
                    throw new NotImplementedException(this.httpMethod.ToString());
            }

            // Throws HttpRequestException for any status outside 2xx, so only successful responses
            // reach the result and the final log line.
            response.EnsureSuccessStatusCode();
            ApiCallTaskResult result = new ApiCallTaskResult(response);
            logger.LogDebug($"Finished Task. Status Code: {result.HttpResponseMessage.StatusCode}");
            return result;
        }

        public override object Clone()
        {
            ApiCallTask result = (ApiCallTask)base.Clone();
            // Headers are copied into a new collection so the clone and the original can change
            // their headers independently.
            result.headers = new HeaderCollection(this.headers.Items);
            return result;
        }

        private void AddHeaders(HttpClient client)
        {
            foreach (var pair in headers.Items)
            {
                // Pairs with the same name are added one after another to the same default header.
                client.DefaultRequestHeaders.Add(pair.Key, pair.Value);
            }
        }
    }
}

/*
 * Records a finished HTTP exchange as plain strings for display or logging. Create copies the
 * method and URI from the response's RequestMessage and the status from the response. It takes the
 * request body from the caller and reads the response body as text. ToString then prints a request
 * block and, when there is a body, a response block.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace QuasaRia.Core.Web
{
    public class HttpRequestResponse
    {
        public string RequestMethod { get; private set; }
        public string RequestUri { get; private set; }
        /// <summary>
        /// Defaults to empty, but Create assigns the caller's value, which may be null; ToString
        /// handles both.
        /// </summary>
        public string RequestBody { get; private set; } = string.Empty;
        public HttpStatusCode ResponseStatus { get; private set; }
        public MediaTypeHeaderValue ResponseContentType { get; private set; }
        public string ResponseContent { get; private set; }
        /// <summary>
        /// Controls ToString: the status and content type are printed only when there is a body, so
        /// an empty response shows the request alone.
        /// </summary>
        public bool HasResponseContent => !string.IsNullOrEmpty(ResponseContent);

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("HTTP Request: " + RequestMethod + " " + RequestUri);

            if (!string.IsNullOrEmpty(RequestBody))
            {
                sb.AppendLine(RequestBody);
            }

            if (HasResponseContent)
            {
                sb.AppendLine();
                // Prints the status as a number and a name, e.g. "404 NotFound".
                sb.AppendLine(string.Format("HTTP Response: {0} {1}", (int)ResponseStatus, ResponseStatus));
                sb.AppendLine("Content Type: " + ResponseContentType?.MediaType);
                sb.AppendLine(ResponseContent);
            }

            return sb.ToString();
        }

        public static async Task<HttpRequestResponse> Create(HttpResponseMessage response, string requestBody)
        {
            var result = new HttpRequestResponse
            {
                RequestMethod = response.RequestMessage.Method.Method,
                RequestUri = response.RequestMessage.RequestUri.ToString(),
                RequestBody = requestBody,
                ResponseStatus = response.StatusCode
            };

            // When Content is null, the content type and body stay unset and HasResponseContent is
            // false.
            if (response.Content != null)
            {
                result.ResponseContentType = response.Content.Headers.ContentType;
                result.ResponseContent = await response.Content.ReadAsStringAsync();
            }

            return result;
        }
    }
}

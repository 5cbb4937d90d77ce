/*
 * Wraps one HTTP response from the server together with its deserialized payload, and turns the
 * status code into error state. CreateFromApiResult is the entry point: it reads the body for some
 * statuses and fills Errors and RequiresLogin. ResultOk, HasErrors and ServerNotRunning are then
 * computed from that state and the response. Callers choose how to handle a failure: EnsureSuccess
 * throws, GetErrorMessage returns text, and ResultOrError returns a Result<T>. The exception type
 * keeps a reference to the result, so its ToString can report the status, media type, login state
 * and URL.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using QuasaRia.Core.Exceptions;
using QuasaRia.Core.GenericClasses;

namespace QuasaRia.Core.ApiClient
{
    [Serializable]
    public class QuasaRiaServerApiResult<T>
    {
        public T Result { get; }
        public HttpResponseMessage ResponseMessage { get; }

        public string Errors { get; private set; }
        public bool RequiresLogin { get; private set; }
        public bool ServerReturnedExpectedType { get; private set; }

        /// <summary>
        /// A 2xx status alone is not enough, because error text or a login request also makes the
        /// result fail. Example: a 201 falls to the default case, Errors stays empty, and ResultOk
        /// is true.
        /// </summary>
        public bool ResultOk
        {
            get { return ResponseMessage.IsSuccessStatusCode && !RequiresLogin && !HasErrors; }
        }

        public bool HasErrors
        {
            get { return !string.IsNullOrWhiteSpace(Errors); }
        }

        public System.Net.HttpStatusCode HttpStatusCode
        {
            get { return ResponseMessage.StatusCode; }
        }

        public string MediaType
        {
            // Falls back to "Unknown" when the response has no Content-Type header, so this
            // property never returns null.
            get { return ResponseMessage.Content.Headers.ContentType?.MediaType ?? "Unknown"; }
        }

        public bool ServerNotRunning
        {
            get { return HttpStatusCode == System.Net.HttpStatusCode.BadGateway; }
        }

        public QuasaRiaServerApiResult()
        {
        }

        private QuasaRiaServerApiResult(T apiResult, HttpResponseMessage responseMessage)
        {
            Result = apiResult;
            ResponseMessage = responseMessage;
        }

        /// <summary>
        /// Awaits only to read the body for BadRequest, Unauthorized and Conflict; the other
        /// statuses get a fixed message and the body is left unread.
        /// </summary>
        public static async Task<QuasaRiaServerApiResult<T>> CreateFromApiResult(T apiResult, HttpResponseMessage responseMessage)
        {
            var result = new QuasaRiaServerApiResult<T>(apiResult, responseMessage);

            switch (result.HttpStatusCode)
            {
                case HttpStatusCode.OK:
                    if (result.MediaType == "text/html")
                        result.ServerReturnedExpectedType = false;

                    break;
                case HttpStatusCode.BadRequest:
                    var errorMessage = await responseMessage.Content.ReadAsStringAsync();
                    // Regex.Unescape turns backslash escapes in the body, such as \" or \n, into
                    // the characters they stand for. A blank body gets a generic message, so
                    // HasErrors is still true.
                    result.Errors = string.IsNullOrWhiteSpace(errorMessage) ? "Bad request, no further info given by the server." : Regex.Unescape(errorMessage);
                    break;
                case HttpStatusCode.Unauthorized:
                    var error = await responseMessage.Content.ReadAsStringAsync();
                    // Unauthorized is the only case that sets RequiresLogin, and that flag alone
                    // makes ResultOk false.
                    result.RequiresLogin = true;
                    if (!string.IsNullOrEmpty(error))
                        result.Errors = error;
                    else
                        result.Errors = "User is not authenticated.";
                    break;

                case HttpStatusCode.Forbidden:
                    result.Errors = "User is not allowed to perform that action. Server responsed with Http status 'Forbidden'.";
                    break;

                case HttpStatusCode.Conflict:
                    var conflict = await responseMessage.Content.ReadAsStringAsync();
                    result.Errors = string.IsNullOrWhiteSpace(conflict) ? "HTTP Conflict, no further info given by the server." : Regex.Unescape(conflict);
                    break;

                case HttpStatusCode.NotFound:
                    result.Errors = "The API endpoint was not found on the server.";
                    break;

                case HttpStatusCode.InternalServerError:
                    result.Errors = "An unexpected error occurred on the server, further information may be in the QuasaRia log.";
                    break;

                case HttpStatusCode.BadGateway:
                    result.Errors = $"QuasaRia Server is not running. Server address: {responseMessage.RequestMessage.RequestUri}";
                    break;

                // Any status not listed, success or not, leaves Errors empty, so HasErrors is
                // false. For example, a 503 is not a success status yet has no error text, so
                // ResultOrError falls through to its status-code message.
                default:
                    // Unexpected error
                    result.Errors = string.Empty;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Returns the exception's detailed ToString when the call failed, and otherwise returns
        /// the base message unchanged.
        /// </summary>
        public string GetErrorMessage(string baseMessage)
        {
            return GetCommunicationException(baseMessage)?.ToString() ?? baseMessage;
        }

        public void EnsureSuccess()
        {
            var exception = GetCommunicationException("QuasaRia Server Api Error.");
            if (exception != null)
                throw exception;
        }

        public QuasaRiaServerCommunicationException<T> GetCommunicationException(string baseMessage)
        {
            QuasaRiaServerCommunicationException<T> exception = null;
            // An exception is built whenever ResultOk is false, which covers every case where
            // HasErrors is true.
            if (!ResultOk || HasErrors)
                exception = new QuasaRiaServerCommunicationException<T>(this, baseMessage);

            return exception;
        }

        /// <summary>
        /// Checks for success first, then for server error text, and falls back to a message naming
        /// the raw status code.
        /// </summary>
        public Result<T> ResultOrError
        {
            get
            {
                if (ResultOk)
                    return Result<T>.Success(Result);
                if (HasErrors)
                    return Result<T>.Error(Errors);
                return Result<T>.Error($"Error communicating with QuasaRia Server. Server returned: {ResponseMessage.StatusCode}");
            }
        }
    }

    public class NullApiResult
    {

    }

    [Serializable]
    public class QuasaRiaServerCommunicationException<T> : Exception
    {
        private QuasaRiaServerApiResult<T> apiResult;

        public QuasaRiaServerCommunicationException(QuasaRiaServerApiResult<T> apiResult, string baseMessage)
        : base(baseMessage)
        {
            this.apiResult = apiResult;
        }

        public QuasaRiaServerCommunicationException()
        {
        }

        public QuasaRiaServerCommunicationException(string message)
        : base(message)
        {
        }

        public QuasaRiaServerCommunicationException(string message, Exception inner)
        : base(message, inner)
        {
        }

        protected QuasaRiaServerCommunicationException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {

        }

        public override string ToString()
        {
            var message = new System.Text.StringBuilder();
            // The Errors section is written only when there is error text, with a blank line
            // separating it from the status details.
            if (apiResult.HasErrors)
            {
                message.AppendLine($"Errors: {apiResult.Errors}");
                message.AppendLine();
            }
            message.AppendLine($"Status Code: {apiResult.HttpStatusCode}");
            message.AppendLine($"Server returned expected type: {apiResult.ServerReturnedExpectedType}");
            message.AppendLine($"Media Type: {apiResult.MediaType}");
            message.AppendLine($"Server Running: {!apiResult.ServerNotRunning}");
            message.AppendLine($"Requries Login: {apiResult.RequiresLogin}");
            message.AppendLine();
            if (!string.IsNullOrWhiteSpace(apiResult.ResponseMessage?.RequestMessage?.RequestUri.ToString()))
            {
                message.AppendLine($"URL: {apiResult.ResponseMessage.RequestMessage.RequestUri}");
            }
            message.AppendLine();
            message.AppendLine($"Exception Type: {GetType().Name}");
            // Trim removes the trailing newline left by the last AppendLine.
            return message.ToString().Trim();
        }
    }
}

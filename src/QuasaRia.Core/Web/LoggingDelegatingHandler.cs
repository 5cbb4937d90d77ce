/*
 * Logs each HTTP request's method, URI, status and elapsed milliseconds at Debug level. SendAsync
 * asks ShouldLogRequestResponse whether to log. That method skips three paths by substring and
 * otherwise gets a logger through the IoC container and checks that Debug is enabled. Logged sends
 * go through SendWithLoggingAsync, which times the inner call, logs the result or the exception,
 * and rethrows any exception. Sends that are not logged go straight to the inner handler.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using QuasaRia.Core.IoC;
using Microsoft.Extensions.Logging;

namespace QuasaRia.Core.Web
{
    public class LoggingDelegatingHandler : DelegatingHandler
    {
        private const string MessageFormat = "HTTP Request Sent: {Method} {Path} Response:{Response} Elapsed:{Elapsed}ms";
        private const string MessageFormatCancelled = "HTTP Request Cancelled: {Method} {Path} Elapsed:{Elapsed}ms";

        /// <summary>
        /// The given handler becomes the inner handler that does the actual sending.
        /// </summary>
        public LoggingDelegatingHandler(HttpClientHandler httpClientHandler)
            : base(httpClientHandler)
        {
        }

        /// <summary>
        /// Builds its own HttpClientHandler to use as the inner handler.
        /// </summary>
        public LoggingDelegatingHandler()
            : base(new HttpClientHandler())
        {
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (ShouldLogRequestResponse(request.RequestUri, out var logger))
            {
                return await SendWithLoggingAsync(request, cancellationToken, logger).ConfigureAwait(false);
            }

            return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }

        private bool ShouldLogRequestResponse(Uri requestUri, out ILogger<LoggingDelegatingHandler> logger)
        {
            logger = null;

            // Matching ignores case and looks at the path only, e.g. /api/AppendLogEntries is
            // skipped. Query text is not checked.
            var uri = requestUri.AbsolutePath.ToLower();

            if (uri.Contains("appendlogentries"))
            {
                return false;
            }

            if (uri.Contains("testauthenticated"))
            {
                return false;
            }

            if (uri.Contains("loginwithrefreshtoken"))
            {
                return false;
            }

            // A new logger is created for each send that gets past the filters. The container must
            // already hold an ILoggerFactory.
            var loggerFactory = IocContainer.Instance.Get<ILoggerFactory>();

            logger = loggerFactory.CreateLogger<LoggingDelegatingHandler>();

            return logger.IsEnabled(LogLevel.Debug);
        }

        private async Task<HttpResponseMessage> SendWithLoggingAsync(HttpRequestMessage request, CancellationToken cancellationToken, ILogger<LoggingDelegatingHandler> logger)
        {
            var stopwatch = Stopwatch.StartNew();

            try
            {
                HttpResponseMessage response;
                try
                {
                    // The inner try stops the clock in finally, so the logged time covers only the
                    // send, whether it succeeds or throws.
                    response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
                }
                finally
                {
                    stopwatch.Stop();
                }

                LogRequestResponse(request, response, stopwatch, logger);

                return response;
            }
            catch (Exception e)
            {
                // Logging happens before the rethrow, and "throw;" keeps the original stack trace.
                LogException(request, e, stopwatch, logger);

                throw;
            }
        }

        private void LogException(HttpRequestMessage request, Exception e, Stopwatch stopwatch, ILogger<LoggingDelegatingHandler> logger)
        {
            // A cancellation writes the cancelled message. Every exception, cancelled or not, then
            // also writes the general message with status 500 and the exception.
            if (e is OperationCanceledException)
            {
                logger.LogDebug(MessageFormatCancelled, request.Method, request.RequestUri, stopwatch.ElapsedMilliseconds);
            }

            logger.LogDebug(e, MessageFormat, request.Method, request.RequestUri, HttpStatusCode.InternalServerError, stopwatch.ElapsedMilliseconds);
        }

        private void LogRequestResponse(HttpRequestMessage request, HttpResponseMessage response, Stopwatch stopwatch, ILogger<LoggingDelegatingHandler> logger)
        {
            // Written only after a response arrives; failed sends are logged through LogException
            // instead.
            logger.LogDebug(MessageFormat, request.Method, request.RequestUri, response.StatusCode, stopwatch.ElapsedMilliseconds);
        }
    }
}

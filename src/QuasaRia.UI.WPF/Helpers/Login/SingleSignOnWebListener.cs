using QuasaRia.Core.Exceptions;
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace QuasaRia.UI.WPF.Helpers.Login
{
    /// <summary>
    /// This is a one-shot localhost HTTP listener on a random free port. It receives the browser
    /// redirect at the end of single sign-on, and stops when the token is cancelled or when it is
    /// disposed.
    /// </summary>
    public class SingleSignOnWebListener : IDisposable
    {
        public string ListeningAddress { get; private set; }

        private static string htmlSuccessResponseContent =
@"
<!DOCTYPE html>
<html>
<head><title>QuasaRia | Single Sign On</title></head>
<body>
    <h4>QuasaRia Single Sign On</h4>
    <p>You can now close this window and return to your application.</p>
</body>
</html>
";

        private static string htmlErrorResponseContent =
            @"
<!DOCTYPE html>
<html>
<head><title>QuasaRia | Single Sign On</title></head>
<body>
    <h4>QuasaRia Single Sign On - Error</h4>
    <p>{0}<p>
    <p>You can now close this window and return to your application.</p>    
</body>
</html>
";

        private readonly CancellationToken cancellationToken;
        private HttpListener httpListener;

        public SingleSignOnWebListener(CancellationToken cancellationToken)
        {
            this.cancellationToken = cancellationToken;
            BindHttpListenerOnFreePort();

            //register for cancellation
            cancellationToken.Register(OnCancelRequested);
        }

        /// <summary>
        /// Calling this method will block until the <see cref="CancellationToken"/> is signalled cancelled or
        /// a request is received with a challenge. Once this method returns, the web listener will stop listening for requests.
        /// </summary>
        /// <returns>The generated challenge from the server</returns>
        public async Task<string> ListenForCallbackWithChallenge()
        {
            try
            {
                // Blocks until a request is received or the application is shutting down
                var context = await httpListener.GetContextAsync();

                // Handle the situation where this method was blocking and the client has cancelled before we received a request
                cancellationToken.ThrowIfCancellationRequested();

                Uri requestUrl = context.Request.Url;
                NameValueCollection query = HttpUtility.ParseQueryString(requestUrl.Query);

                //check for an errorMessage (the querystring might be from the server and entirely from the browser)
                string errorMessage = query.Get("errorMessage");
                // The error is reported on the browser page as well as thrown, so the user sees
                // why the sign-in stopped in both places.
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    SendErrorResponseToBrowser(context, errorMessage);
                    throw new QuasaRiaException(errorMessage);
                }

                string challenge = query.Get("challenge");
                if (string.IsNullOrEmpty(challenge))
                {
                    errorMessage = $"The challenge was not found in the local web request: {requestUrl}";
                    SendErrorResponseToBrowser(context, errorMessage);
                    throw new QuasaRiaException(errorMessage);
                }

                SendSuccessResponseToBrowser(context);
                return challenge;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch
            {
                // The request has been cancelled from the client side, let's throw a different exception.
                // This keeps the exceptions thrown from this method to a narrower set.
                if (cancellationToken.IsCancellationRequested)
                {
                    throw new OperationCanceledException("Listening operation either timed out or was cancelled.");
                }

                throw;
            }
        }

        /// <summary>
        /// The request to the HTTP server was successful, display a success response to the user.
        /// </summary>
        private static void SendSuccessResponseToBrowser(HttpListenerContext listenerContext)
        {
            WriteResponseOnListenerContext(listenerContext, htmlSuccessResponseContent);
        }

        private static void SendErrorResponseToBrowser(HttpListenerContext listenerContext, string message)
        {
            // The message is HTML-encoded because it can come straight from the query string or
            // the request URL.
            string htmlContent = string.Format(htmlErrorResponseContent, HttpUtility.HtmlEncode(message));
            WriteResponseOnListenerContext(listenerContext, htmlContent);
        }

        private static void WriteResponseOnListenerContext(HttpListenerContext listenerContext, string htmlContent)
        {
            HttpListenerResponse response = listenerContext.Response;
            response.StatusCode = 200;
            response.ContentType = "text/html";

            // Construct a response.
            byte[] buffer = System.Text.Encoding.UTF8.GetBytes(htmlContent);
            // The content length is set before writing, and closing the stream completes the
            // response to the browser.
            response.ContentLength64 = buffer.Length;
            response.OutputStream.Write(buffer, 0, buffer.Length);
            response.OutputStream.Write(new byte[0], 0, 0); // Firefox requires the response to be written twice to complete the interaction :/ weird.
            response.OutputStream.Close();
        }

        private void BindHttpListenerOnFreePort()
        {
            Random rand = new Random();
            const int maxRetries = 5;
            int tries = 0;

            try
            {
                while (cancellationToken.IsCancellationRequested == false)
                {
                    // Try again to bind using a different random port
                    int portToListenOn = rand.Next(49215, 65535);
                    ListeningAddress = $"http://localhost:{portToListenOn}/";

                    httpListener = new HttpListener();
                    httpListener.Prefixes.Add(ListeningAddress);

                    try
                    {
                        httpListener.Start();

                        // succeeded bind to the port
                        return;
                    }
                    catch
                    {
                        // Failed to bind on that port.
                        // Might have a race condition with another process, let's retry.
                        if (tries >= maxRetries)
                        {
                            // retries exceeded
                            throw;
                        }
                        // else - allow retries to continue
                    }

                    tries++;
                }

                //The above while loop was exited because the cancellation token was signalled
                cancellationToken.ThrowIfCancellationRequested();
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new QuasaRiaException("Could not open a HTTP listener on this machine.", ex);
            }
        }

        private void OnCancelRequested()
        {
            try
            {
                httpListener.Stop();
            }
            catch
            {
                // SWALLOW
            }
        }

        public void Dispose()
        {
            if (httpListener != null && httpListener.IsListening)
            {
                httpListener.Stop();
            }
        }
    }
}

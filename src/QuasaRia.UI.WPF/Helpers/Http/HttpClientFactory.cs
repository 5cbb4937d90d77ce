/*
 * Builds HttpClient instances for the core web layer, either with default certificate checks or
 * with a server certificate callback supplied by the caller. Both paths share CreateClient. It
 * configures one HttpClientHandler and wraps it in LoggingDelegatingHandler, so every request
 * passes through that handler first.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Web;
using System;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;

namespace QuasaRia.UI.WPF.Helpers.Http
{
    public class HttpClientFactory : QuasaRia.Core.Web.IHttpClientFactory
    {
        public HttpClient Create()
        {
            return HttpClientFactory.CreateClient();
        }

        public HttpClient Create(Func<HttpRequestMessage, X509Certificate2, System.Security.Cryptography.X509Certificates.X509Chain, System.Net.Security.SslPolicyErrors, bool> serverCertificateCustomValidationCallback)
        {
            Contract.RequiresNotNull(serverCertificateCustomValidationCallback, nameof(serverCertificateCustomValidationCallback));
            return HttpClientFactory.CreateClient(serverCertificateCustomValidationCallback);
        }

        private static HttpClient CreateClient(Func<HttpRequestMessage, X509Certificate2, System.Security.Cryptography.X509Certificates.X509Chain, System.Net.Security.SslPolicyErrors, bool> serverCertificateCustomValidationCallback = null)
        {
            var httpClientHandler = new HttpClientHandler();

            // Only enable decompression where the handler supports it
            if (httpClientHandler.SupportsAutomaticDecompression)
            {
                // GZip and Deflate responses are decompressed transparently, and the handler adds
                // the matching Accept-Encoding header.
                httpClientHandler.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            }

            if (serverCertificateCustomValidationCallback != null)
            {
                // Only the custom-validation path turns cookies off, so those clients neither send
                // nor store cookies; the default client keeps them.
                httpClientHandler.ServerCertificateCustomValidationCallback = serverCertificateCustomValidationCallback;
                httpClientHandler.UseCookies = false;
            }

            return new HttpClient(new LoggingDelegatingHandler(httpClientHandler));
        }
    }
}

using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Web;

namespace QuasaRia.Web.Core.Http;

/// <summary>
/// Creates the HTTP clients of the web programs: compressed responses where supported and every
/// request logged through <see cref="LoggingDelegatingHandler"/>.
/// </summary>
public class HttpClientFactory : QuasaRia.Core.Web.IHttpClientFactory
{
    public HttpClient Create()
    {
        return CreateClient(null);
    }

    public HttpClient Create(Func<HttpRequestMessage, X509Certificate2, X509Chain, SslPolicyErrors, bool> serverCertificateCustomValidationCallback)
    {
        Contract.RequiresNotNull(serverCertificateCustomValidationCallback, nameof(serverCertificateCustomValidationCallback));
        return CreateClient(serverCertificateCustomValidationCallback);
    }

    private static HttpClient CreateClient(Func<HttpRequestMessage, X509Certificate2, X509Chain, SslPolicyErrors, bool> serverCertificateCustomValidationCallback)
    {
        var httpClientHandler = new HttpClientHandler();
        if (httpClientHandler.SupportsAutomaticDecompression)
        {
            httpClientHandler.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
        }

        if (serverCertificateCustomValidationCallback != null)
        {
            httpClientHandler.ServerCertificateCustomValidationCallback = serverCertificateCustomValidationCallback;
            httpClientHandler.UseCookies = false;
        }

        return new HttpClient(new LoggingDelegatingHandler(httpClientHandler));
    }
}

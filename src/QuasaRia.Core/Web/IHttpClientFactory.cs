/*
 * Creates HttpClient instances. The second overload takes a callback shaped like
 * HttpClientHandler.ServerCertificateCustomValidationCallback.
 */
using System;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;

namespace QuasaRia.Core.Web;

public interface IHttpClientFactory
{
    HttpClient Create();
    HttpClient Create(Func<HttpRequestMessage, X509Certificate2, X509Chain, System.Net.Security.SslPolicyErrors, bool> serverCertificateCustomValidationCallback);
}

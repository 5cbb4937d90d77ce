/*
 * Registers web-core services: server-side Application Insights telemetry, and HttpClientFactory
 * as a transient QuasaRia IHttpClientFactory, so every resolution gets a new instance.
 */
using QuasaRia.Core.IoC;
using QuasaRia.SharedClientServices.Helpers;
using QuasaRia.Core.Web;
using QuasaRia.Web.Core.Http;
using Microsoft.Extensions.DependencyInjection;

namespace QuasaRia.Web.Core;

public class IocModule : QuasaRiaIocModule
{
    public override void Load(IServiceCollection services)
    {
        //Add application insights (not the browser equivalent)
        services.AddApplicationInsightsTelemetry();

        services.AddTransient<QuasaRia.Core.Web.IHttpClientFactory, HttpClientFactory>();
    }
}

/*
 * Registers the API-backed planning settings provider as the planning settings provider, created
 * anew on each resolve, when this module's Load runs.
 */
using QuasaRia.Core.ApiClient.Repository.Providers;
using QuasaRia.Core.Olap.Planning;

using Microsoft.Extensions.DependencyInjection;

using QuasaRia.Core.IoC;

namespace QuasaRia.Core.ApiClient
{
    public class IocModule : QuasaRiaIocModule
    {
        public override void Load(IServiceCollection services)
        {
            services.AddTransient<IPlanningSettingsProvider, ApiPlanningSettingsProvider>();
        }
    }
}

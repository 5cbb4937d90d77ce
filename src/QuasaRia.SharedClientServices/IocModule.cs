/*
 * Registers one shared AppSettings instance for IAppSettings and adds the in-memory cache service
 * when this module's Load is called.
 */
using QuasaRia.Core.IoC;
using QuasaRia.Core.Settings;
using Microsoft.Extensions.DependencyInjection;

namespace QuasaRia.SharedClientServices
{
    public class IocModule : QuasaRiaIocModule
    {
        public override void Load(IServiceCollection services)
        {
            services.AddSingleton<IAppSettings, AppSettings>();
            services.AddMemoryCache();
        }
    }
}

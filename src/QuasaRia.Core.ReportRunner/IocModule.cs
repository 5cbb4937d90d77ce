/*
 * Registers the report runner's services with the dependency injection container as transients, so
 * each resolution yields a new instance, and adds the column provider through its extension.
 */
using QuasaRia.Core.Catalog;
using QuasaRia.Core.Dates;
using QuasaRia.Core.IoC;
using QuasaRia.Core.ReportRunner.Services;
using Microsoft.Extensions.DependencyInjection;

namespace QuasaRia.Core.ReportRunner
{
    public class IocModule : QuasaRiaIocModule
    {
        public override void Load(IServiceCollection services)
        {
            services.AddTransient<QuasaRiaServerApiConfigurator>();
            services.AddTransient<ReportRunnerDispatcher>();
            services.AddTransient<ICurrentDateProvider, CurrentDateProvider>();
            services.AddColumnProvider(true);
        }
    }
}

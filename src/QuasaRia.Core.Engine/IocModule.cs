/*
 * Registers the engine's data provider factory and report engine factory with dependency injection
 * as transient services, so each resolution gets a new instance.
 */
using QuasaRia.Core.Engine.DataProviders;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Reports.Olap;
using Microsoft.Extensions.DependencyInjection;

namespace QuasaRia.Core.Engine
{
    public class IocModule : QuasaRiaIocModule
    {
        public override void Load(IServiceCollection services)
        {
            services.AddTransient<IDataProviderFactory, DataProviderFactory>();
            services.AddTransient<IReportEngineFactory, ReportEngineFactory>();
        }
    }
}

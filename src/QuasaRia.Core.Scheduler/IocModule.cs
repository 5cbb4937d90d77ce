/*
 * Registers the scheduler's services with the dependency container as transient, so each resolve
 * gets a new instance: the current date provider behind its interface, and the workflow repository
 * provider.
 */
using QuasaRia.Core.Dates;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Scheduler.Repository;
using Microsoft.Extensions.DependencyInjection;

namespace QuasaRia.Core.Scheduler
{
    public class IocModule : QuasaRiaIocModule
    {
        public override void Load(IServiceCollection services)
        {
            services.AddTransient<ICurrentDateProvider, CurrentDateProvider>();
            services.AddTransient<ScheduledWorkflowRepositoryProvider>();
		}
    }
}

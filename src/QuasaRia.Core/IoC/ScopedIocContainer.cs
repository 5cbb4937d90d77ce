using System;
using System.Linq;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;

namespace QuasaRia.Core.IoC
{
    /// <summary>
    /// Keeps the current scope in an AsyncLocal, so each async flow, for example a request, sees
    /// its own scope.
    /// </summary>
    public class ScopedIocContainer : IocContainer
    {
        private readonly AsyncLocal<ServiceHolder> currentScopedServicesHolder;

        internal ScopedIocContainer(IServiceCollection serviceCollection) : base(serviceCollection)
        {
            currentScopedServicesHolder = new AsyncLocal<ServiceHolder>();
        }

        public override System.IServiceProvider ScopedServiceProvider
        {
            // A new holder is stored on each set, so changes made in a child async flow do not
            // replace the parent's scope.
            get => currentScopedServicesHolder.Value?.Services;
            set
            {
                if (value != null)
                {
                    currentScopedServicesHolder.Value = new ServiceHolder { Services = value };
                }
                else if (currentScopedServicesHolder.Value != null)
                {
                    currentScopedServicesHolder.Value = null;
                }
            }
        }

        public override void ChangeScopedServicesToSingletons()
        {
            throw new NotImplementedException("Use StaticIocContainer if you do not want to support scopes.");
        }

        /// <summary>
        /// The caller owns the returned scope and must dispose it; it also becomes the current
        /// scope for this async flow.
        /// </summary>
        public IServiceScope CreateScope()
        {
            var scope = rootServiceProvider.CreateScope();
            ScopedServiceProvider = scope.ServiceProvider;
            return scope;
        }

        protected override object GetService(Type serviceType, bool isServiceRequired)
        {
            if (rootServiceProvider == null)
                throw new IocException("You must call BuildServiceProvider before requesting services.");

            // A service registered as Scoped and asked for outside a scope fails rather than being
            // resolved from the root.
            if (ScopedServiceProvider == null
                && serviceCollection.Any(x => x.ServiceType == serviceType && x.Lifetime == ServiceLifetime.Scoped))
            {
                if (isServiceRequired)
                {
                    throw new ScopeMissingException();
                }

                return null;
            }

            try
            {
                if (ScopedServiceProvider != null)
                {
                    if (isServiceRequired)
                    {
                        return ScopedServiceProvider.GetRequiredService(serviceType);
                    }

                    return ScopedServiceProvider.GetService(serviceType);
                }
            }
            catch (System.ObjectDisposedException) // This can occured if:
            {
                // it is run within Parallel.ForEach.
                // Sometimes the service allocated to the custom scope gets disposed prematurely.
                // We don't know why this happens but making ScopedServiceProvider null allows
                // the parallel code to run to complete.
                // The downsize is that a scoped service will be instantiated without access to a scope.
                // Scoped services requiring an active scope will thus fail.
                // Make them Singletons if possible.
                ScopedServiceProvider = null;
            }
   
            // With no scope, or after the scope was dropped, services come from the root provider,
            // where scoped ones act like singletons.
            if (isServiceRequired)
                return rootServiceProvider.GetRequiredService(serviceType);
            else
                return rootServiceProvider.GetService(serviceType);
        }

        private sealed class ServiceHolder
        {
            public System.IServiceProvider Services { get; set; }
        }
    }
}

using System;
using Microsoft.Extensions.DependencyInjection;

namespace QuasaRia.Core.IoC
{
    /// <summary>
    /// Container without scopes, for desktop hosts: every service resolves from the root provider.
    /// </summary>
    public class StaticIocContainer : IocContainer
    {
        internal StaticIocContainer(IServiceCollection serviceCollection) : base(serviceCollection)
        {
        }

        /// <summary>
        /// There are no scopes here, so this is always null.
        /// </summary>
        public override System.IServiceProvider ScopedServiceProvider
        {
            get => null;
            set => throw new NotSupportedException("Use ScopedIocContainer if you want to support scopes.");
        }

        /// <summary>
        /// Re-registers each scoped service as a singleton; call before the provider is built.
        /// </summary>
        public override void ChangeScopedServicesToSingletons()
        {
            lock (locker)
            {
                for (int i = 0; i < serviceCollection.Count; i++)
                {
                    ServiceDescriptor descriptor = serviceCollection[i];
                    if (descriptor.Lifetime != ServiceLifetime.Scoped)
                        continue;

                    serviceCollection[i] = descriptor.ImplementationFactory != null
                        ? new ServiceDescriptor(descriptor.ServiceType, descriptor.ImplementationFactory, ServiceLifetime.Singleton)
                        : new ServiceDescriptor(descriptor.ServiceType, descriptor.ImplementationType, ServiceLifetime.Singleton);
                }
            }
        }

        protected override object GetService(Type serviceType, bool isServiceRequired)
        {
            if (rootServiceProvider == null)
                throw new IocException("You must call BuildServiceProvider before requesting services.");

            if (isServiceRequired)
                return rootServiceProvider.GetRequiredService(serviceType);
            else
                return rootServiceProvider.GetService(serviceType);
        }
    }
}

/*
 * Holds one process-wide dependency container in a static Instance and resolves services through
 * providers chosen by subclasses. A factory sets Instance, the host then passes the built provider
 * to InjectRootServiceProvider, and Get, Get(Type) and TryGetService all funnel into the abstract
 * GetService, differing only in whether the service is required.
 */
using System;
using QuasaRia.Core.Contracts;
using Microsoft.Extensions.DependencyInjection;

namespace QuasaRia.Core.IoC
{


    public abstract class IocContainer
    {

        private static IocContainer iocContainer = null;
        protected static readonly object locker = new object();
        protected readonly IServiceCollection serviceCollection;

        /// <summary>
        /// Reading before any factory call fails the contract check with this message instead of
        /// returning null.
        /// </summary>
        public static IocContainer Instance
        {
            get
            {
                Contract.RequiresNotNull(iocContainer, "Create IocContainer Instance via IocContainerFactory before accessing.");
                return iocContainer;
            }
            // Writes take the lock; reads do not.
            internal set
            {
                lock (locker)
                {
                    iocContainer = value;
                }
            }
        }

        /// <summary>
        /// Set by InjectRootServiceProvider; ScopedIocContainer throws IocException from GetService
        /// while it is still null.
        /// </summary>
        protected System.IServiceProvider rootServiceProvider;
        public abstract System.IServiceProvider ScopedServiceProvider { get; set; }


        internal IocContainer(IServiceCollection serviceCollection)
        {
            Contract.RequiresNotNull(serviceCollection, nameof(serviceCollection));

            this.serviceCollection = serviceCollection;
        }

        public TService Get<TService>() where TService : class
        {
            return (TService)GetService(typeof(TService), true);
        }

        public object Get(Type serviceType)
        {
            return GetService(serviceType, true);
        }

        /// <summary>
        /// Every exception during resolution is swallowed, so a service whose construction fails
        /// reports false exactly like an unregistered one.
        /// </summary>
        public bool TryGetService<TService>(out TService service) where TService : class
        {
            service = null;
            try
            {
                service = (TService)GetService(typeof(TService), false);
            }
            catch { }

            return service != null;
        }

        /// <summary>
        /// Replaces any earlier root provider without disposing it.
        /// </summary>
        public void InjectRootServiceProvider(System.IServiceProvider serviceProvider)
        {
            rootServiceProvider = serviceProvider;
        }

        public abstract void ChangeScopedServicesToSingletons();

        protected abstract object GetService(Type serviceType, bool isServiceRequired);
    }
}

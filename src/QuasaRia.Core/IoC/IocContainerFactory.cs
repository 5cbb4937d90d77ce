/*
 * Installs IocContainer.Instance as either a static container or a scoped one that tracks a
 * provider per async flow; each call replaces the previous container, so the root provider must be
 * injected again afterwards.
 */
using Microsoft.Extensions.DependencyInjection;

namespace QuasaRia.Core.IoC
{
    public static class IocContainerFactory
    {
        /// <summary>
        /// Use dependancy injection container - reduce singletons.
        /// </summary>
        public static void InitializeStaticIocContainer(IServiceCollection serviceCollection)
        {
            IocContainer.Instance = new StaticIocContainer(serviceCollection);
        }

        public static void InitializeScopedIocContainer(IServiceCollection serviceCollection)
        {
            IocContainer.Instance = new ScopedIocContainer(serviceCollection);
        }
    }
}

using Microsoft.Extensions.DependencyInjection;
using QuasaRia.Core.IoC;
using Xunit;

namespace QuasaRia.Tests.Core.IoC
{
    [Collection("IocContainer")]
    public class IocContainerTests
    {
        private class Service
        {
        }

        [Fact]
        public void StaticContainerTurnsScopedServicesIntoSingletons()
        {
            var services = new ServiceCollection();
            IocContainerFactory.InitializeStaticIocContainer(services);
            services.AddScoped<Service>();

            IocContainer.Instance.ChangeScopedServicesToSingletons();
            IocContainer.Instance.InjectRootServiceProvider(services.BuildServiceProvider());

            Assert.Same(IocContainer.Instance.Get<Service>(), IocContainer.Instance.Get<Service>());
            Assert.Null(IocContainer.Instance.ScopedServiceProvider);
        }

        [Fact]
        public void ScopedContainerNeedsAScopeForScopedServices()
        {
            var services = new ServiceCollection();
            IocContainerFactory.InitializeScopedIocContainer(services);
            services.AddScoped<Service>();
            IocContainer.Instance.InjectRootServiceProvider(services.BuildServiceProvider());
            var container = (ScopedIocContainer)IocContainer.Instance;

            Assert.Throws<ScopeMissingException>(() => container.Get<Service>());
            Assert.False(container.TryGetService(out Service _));

            using (container.CreateScope())
            {
                Assert.Same(container.Get<Service>(), container.Get<Service>());
            }
        }
    }
}

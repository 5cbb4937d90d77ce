/*
 * Registers the reader web app's services on the builder in a fixed sequence. The scoped IoC
 * container is initialized first, then logging, options settings, AutoMapper mappings and the
 * services from a list of IoC modules. Cloud deployments also get data protection backed by Azure
 * storage. RegisterServices returns the same builder so that calls can be chained.
 */
namespace QuasaRia.WebReader.WebApp.DependencyInjection
{
    using AutoMapper;
    using DependencyInjection.DataProtection;
    using QuasaRia.Core;
    using QuasaRia.Core.ClassMappings;
    using QuasaRia.Core.IoC;
    using QuasaRia.SharedClientServices.Logging;
    using Microsoft.AspNetCore.Builder;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.DependencyInjection;
    using WebApp.DependencyInjection;
    using WebReader.Components.VersionRedirect;

    public static class WebReaderServices
    {
        public static WebApplicationBuilder RegisterServices(this WebApplicationBuilder builder)
        {
            // Setting up the IOC for this instance of the client app
            // so that other libraries can access the IOC container
            var services = builder.Services;
            // This runs before any other registration here, so the container is set up before
            // services are added to the collection.
            IocContainerFactory.InitializeScopedIocContainer(services);

            services.AddCoreLoggingServices(builder.Configuration);

            AddSettings(services, builder.Configuration);

            RegisterClassMappings(services);
            RegisterServicesFromIocModules(services);

            // Outside cloud deployments this method adds no data protection setup.
            if (QuasaRia.Core.RuntimeInfo.EnvironmentVars.QuasaRia.IsCloudDeployment())
            {
                RegisterCloudSpecificServices(builder);
            }

            return builder;
        }

        private static void RegisterClassMappings(IServiceCollection services)
        {
            // The mappings from the API client and engine profiles are combined into one builder
            // so that a single mapper covers both.
            var mappingsBuilder = new MappingsBuilder()
                                  .AddProfile<QuasaRia.Core.ApiClient.Models.ClassMappings>()
                                  .AddProfile<QuasaRia.Core.Engine.ClassMappings>();
            var mapper = mappingsBuilder.Build();
            // The mapper is built once here and shared as a singleton, so every consumer gets the
            // same instance.
            services.AddSingleton(mapper);
        }

        private static void RegisterServicesFromIocModules(IServiceCollection services)
        {
            // Each module registers its own library's services, and IocLoader applies all of them
            // to the same service collection.
            QuasaRiaIocModule[] iocModules =
                [
                    new QuasaRia.Core.Olap.IocModule(),
                    new QuasaRia.Core.Engine.IocModule(),
                    new QuasaRia.Core.ApiClient.IocModule(),
                    new Web.Core.IocModule(),
                    new QuasaRia.Core.ReportRunner.IocModule(),
                    new SharedClientServices.IocModule(),
                    new QuasaRia.WebReader.Components.DependencyInjection.IocModule(),
                    new DependencyInjection.Core.IocModule()
                ];
            var iocLoader = new IocLoader(services);
            iocLoader.RegisterServicesFromIocModules(iocModules);
        }

        private static void RegisterCloudSpecificServices(WebApplicationBuilder builder)
        {
            builder.AddDataProtectionWithAzureKeyStore();
        }

        private static void AddSettings(IServiceCollection services, IConfiguration configuration)
        {
            // Binds the OldVersionRedirect configuration section to VersionRedirectAppSettings so
            // that the settings can be injected as options.
            services.Configure
                <VersionRedirectAppSettings>(configuration.GetSection("OldVersionRedirect"));
        }
    }
}

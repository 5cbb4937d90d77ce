/*
 * Extension methods that Program calls to register services and build the request pipeline.
 * ConfigureServices sets up the scoped IoC container, logging, database providers, mappings, IoC
 * modules and MVC with Newtonsoft JSON. It also adds a startup hosted service, a custom
 * authentication scheme and Swagger. ConfigureMiddleware then orders logging, Swagger, error
 * handling, static files, health checks, API-client and IoC setup, authentication and MVC routing.
 */
using System;
using QuasaRia.Core.ApiClient;
using QuasaRia.Core.Data;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Repository;
using QuasaRia.GatewayService.Middleware;
using QuasaRia.GatewayService.TimedHostedService;
using QuasaRia.Web.Core.Data.Hana;
using QuasaRia.Web.Core.Middleware;
using QuasaRia.SharedClientServices;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Swashbuckle.AspNetCore.SwaggerGen;
using QuasaRia.Web.Core;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.Mvc;
using QuasaRia.SharedClientServices.Logging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;

namespace QuasaRia.GatewayService;

public static class StartupExtensions
{
    public static void ConfigureServices(this IServiceCollection services,
            IConfiguration configuration)
    {
        IocContainerFactory.InitializeScopedIocContainer(services);

        services.AddCoreLoggingServices(configuration);

        DbProviderFactoryCollection.RegisterInIoC(services);
        DbProviderFactoryCollection.UseSqlServer();

        // Register the Hana providers.
        SapHanaDbProviderFactoryCollectionHelper.UseSapHanaNetCore();

        // This must be the first called ... because other methods relly on it.
        ClassMappings.Load(services);

        LoadIocModules(services);

        services.AddMvc(options =>
        {
                    // UseMvc with route templates requires endpoint routing to be turned off.
                    options.EnableEndpointRouting = false;
        }).AddNewtonsoftJson(options =>
        {
                    // Enums are written as camel-case names, e.g. a value named Error becomes
                    // "error", while integer values are still accepted when reading.
                    options.SerializerSettings.Converters.Add(
                        new StringEnumConverter(new CamelCaseNamingStrategy(), allowIntegerValues: true));
                // No $type metadata is written or honoured.
                options.SerializerSettings.TypeNameHandling = TypeNameHandling.None;
        });
        
        // Loads the configuration file when the host starts.
        services.AddHostedService<ConfigureApiClientHostedService>(); 
        services.AddAuthentication(options =>
                {
                    // The same string serves as both the scheme name and its display name.
                    options.AddScheme<CustomAuthenticationHandler>("CustomGatewayServiceAuth",  "CustomGatewayServiceAuth");
                });
        
        services.AddSwaggerGen();
        
        services.AddSwaggerGenNewtonsoftSupport();
    }

    public static void ConfigureMiddleware(this WebApplication app)
    {
        // First in the pipeline, so every request is logged, including ones that later middleware
        // ends early.
        app.UseMiddleware<RequestLoggerMiddleware>();

        app.ConfigureSwagger();

        if (app.Environment.IsDevelopment())
        {
            app.UseDeveloperExceptionPage();
        }

        // Placed after the developer exception page, so in development errors pass through this
        // logger before that page renders them.
        app.UseMiddleware<ErrorLoggerMiddleware>();

        app.UseStaticFiles();

        app.UseQuasaRiaHealthChecks();
        
        app.UseMiddleware<ConfigureApiClientMiddleware>();

        // The IoC middleware runs only for requests where ShouldUseMiddleware returns true; other
        // requests continue without it.
        app.UseWhen(ConfigureIocMiddleware.ShouldUseMiddleware, builder =>
                                                                {
                                                                    builder.UseMiddleware<ConfigureIocMiddleware>();
                                                                });

        // Placed before MVC so controllers see the authenticated user.
        app.UseAuthentication();

        app.UseMvc(routes =>
        {
                // A request to / routes to HomeController.Index, and id is optional.
                routes.MapRoute(
                    name: "default",
                    template: "{controller=Home}/{action=Index}/{id?}");
        });
    }

    private static void LoadIocModules(IServiceCollection services)
    {
        QuasaRiaIocModule[] modules =
        {
            new Core.Repository.IocModule(),
            new QuasaRia.Web.Core.IocModule(),
            new SharedClientServices.IocModule(),
            new IocModule()
        };

        var iocLoader = new IocLoader(services);
        iocLoader.RegisterServicesFromIocModules(modules);
    }
}

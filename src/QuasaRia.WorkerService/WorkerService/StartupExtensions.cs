/*
 * Wires up the web host for the worker service. ConfigureServices registers logging, the SQL
 * Server and SAP HANA database providers, the AutoMapper mapper and every IoC module's services.
 * It also registers MVC controllers with Newtonsoft JSON, the hosted service that runs the
 * workflow manager, and Swagger. ConfigureMiddleware then builds the request pipeline and maps the
 * controllers. Program calls ConfigureServices while configuring the builder, and
 * ConfigureMiddleware after the app is built and the root service provider is injected.
 */
using AutoMapper;
using QuasaRia.Core;
using QuasaRia.Core.ApiClient;
using QuasaRia.Core.ClassMappings;
using QuasaRia.Core.Data;
using QuasaRia.Core.Engine;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Scheduler;
using QuasaRia.Core.Scheduler.ClassMapping;
using QuasaRia.Scheduler.Services;
using QuasaRia.Scheduler.TimedHostedService;
using QuasaRia.SharedClientServices;
using QuasaRia.SharedClientServices.Logging;
using QuasaRia.Web.Core;
using QuasaRia.Web.Core.Data.Hana;
using QuasaRia.Web.Core.Middleware;
using QuasaRia.WorkerService.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.Internal;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Serilog;

namespace QuasaRia.WorkerService;

public static class StartupExtensions
{
    public static void ConfigureServices(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddCoreLoggingServices(configuration);

        DbProviderFactoryCollection.RegisterInIoC(services);
        DbProviderFactoryCollection.UseSqlServer();

        // Hana --------------------------------
        // By default, QuasaRia only works with SqlConnection (.NET Core SQL Client For Microsoft SQL Server)
        SapHanaDbProviderFactoryCollectionHelper.UseSapHanaNetCore();
        // Hana --------------------------------

        services.AddClassMappings();
        services.LoadIocModules();

        services.AddControllers()
                .AddNewtonsoftJson(options =>
                {
                    // Enums are written as camelCase strings, e.g. a member RunNow becomes
                    // "runNow", and the true argument still lets integer values be read.
                    options.SerializerSettings.Converters.Add(new StringEnumConverter(new CamelCaseNamingStrategy(), true));
                    // None stops the serializer from reading or writing $type names, so incoming
                    // JSON cannot pick which .NET type gets created.
                    options.SerializerSettings.TypeNameHandling = TypeNameHandling.None;
                });

        // BackgroundService
        services.AddHostedService<RunningWorkflowManagerHostedService>();

        // Swagger
        services.AddSwaggerGen();
        services.AddSwaggerGenNewtonsoftSupport();
    }

    public static void ConfigureMiddleware(this WebApplication app)
    {
        // Registered first so it wraps every later middleware, seeing each request before and each
        // response after the rest of the pipeline.
        app.UseMiddleware<RequestLoggerMiddleware>();

        AddSwaggerMiddleware.ConfigureSwagger(app);

        // Development shows detailed exception pages instead of adding the security headers; every
        // other environment adds the headers to responses.
        if (app.Environment.IsDevelopment()) app.UseDeveloperExceptionPage();
        else app.UseMiddleware<AddSecurityHeadersMiddleware>();

        // Sits after Swagger and the exception or header middleware, so it wraps only the health
        // checks and the controllers.
        app.UseMiddleware<ErrorLoggerMiddleware>();

        app.UseQuasaRiaHealthChecks();

        app.MapControllers();
    }

    private static void LoadIocModules(this IServiceCollection services)
    {
        var iocModules = new QuasaRiaIocModule[]
        {
            new Core.Olap.IocModule(),
            new Core.Engine.IocModule(),
            new Core.Repository.IocModule(),
            new Core.ApiClient.IocModule(),
            new Web.Core.IocModule(),
            new SharedClientServices.IocModule(),
            new IocModule()
        };

        var iocLoader = new IocLoader(services);
        iocLoader.RegisterServicesFromIocModules(iocModules);
    }

    private static void AddClassMappings(this IServiceCollection services)
    {
        // The factory runs once, on the first resolve of IMapper, and that single mapper is shared
        // by all consumers.
        services.AddSingleton<IMapper>(serviceProvider =>
        {
            // Order CHANGES behaviour
            var mappingsBuilder = new MappingsBuilder()
                                  .AddProfile<Core.ApiClient.Models.ClassMappings>()
                                  .AddProfile<Core.Engine.ClassMappings>()
                                  .AddProfile<SchedulerClassMappings>();

            return mappingsBuilder.Build();
        });
    }
}

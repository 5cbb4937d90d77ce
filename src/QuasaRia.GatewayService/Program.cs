/*
 * Starts the gateway as an ASP.NET Core web application, either as a Windows service, behind IIS
 * or on Kestrel. Main reads the port argument and installs application info and a startup logger.
 * It then builds the host through ConfigureWebHost and hands the built service provider to the
 * core IoC container and logger factory. Only after that does it wire middleware and block in Run.
 * Only a ReflectionTypeLoadException is caught here, so any other startup failure ends the
 * process.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using QuasaRia.Core;
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.Extensions;
using QuasaRia.GatewayService.Services;
using QuasaRia.SharedClientServices.Logging;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.WindowsServices;
using Microsoft.Extensions.Logging;
using Serilog;

namespace QuasaRia.GatewayService;

public class Program
{
    /// <summary>
    /// Computed once when the type is initialised, and read both for the content root and in
    /// ConfigureWebHost.
    /// </summary>
    private static readonly bool isWindowsService = WindowsServiceHelpers.IsWindowsService();
    /// <summary>
    /// Default Kestrel port; CalculateCommandLineArgs can replace it, so it must run before
    /// ConfigureWebHost reads it.
    /// </summary>
    private static int port = 5103;
    
    public static void Main(string[] args)
    {
        try
        {
            AppDomain.CurrentDomain.SetPrincipalPolicy(PrincipalPolicy.UnauthenticatedPrincipal);
            
            CalculateCommandLineArgs(args);

            // Application info must exist before the log line below reads
            // ApplicationInfo.Instance.
            ApplicationInfoHelper.ConfigureApplicationInfo();
            LoggingConfigurator.ConfigureInitialStaticLogger();

            Log.Information("Starting {App} in {Assembly} ...",
                ApplicationInfo.Instance.ApplicationName,
                Assembly.GetExecutingAssembly().GetName().FullName);

            // A Windows service does not start in the application folder, so its content root is
            // pinned to the base directory; null keeps the default.
            var options = new WebApplicationOptions
                          {
                              Args = args,
                              ContentRootPath = isWindowsService
                                                    ? AppContext.BaseDirectory
                                                    : null 
                          };

            var builder = WebApplication.CreateBuilder(options);

            ConfigureWebHost(builder);

            Log.Information("Building Web Application ...");

            var app = builder.Build();

            // Must follow Build, since the root service provider exists only once the app is
            // built.
            Core.IoC.IocContainer.Instance.InjectRootServiceProvider(app.Services);

            // Give all of Quasaria Core a handle on a Logger Factory.
            Core.Logging.StaticLoggerFactory.SetLoggerFactory(app.Services.GetRequiredService<ILoggerFactory>());

            Log.Information("Configuring Middleware ...");

            app.ConfigureMiddleware();

            Log.Information("Running {App} ...", ApplicationInfo.Instance.ApplicationName);

            // Blocks until Program is Terminated
            app.Run();
        }
        catch (ReflectionTypeLoadException reflectTypeLoadException)
        {
            // This CANNOT be in a method or the types required to call the method being loaded will not be loaded.
            reflectTypeLoadException.WriteStartupExceptionOut();
        }
    }

    private static void ConfigureWebHost(WebApplicationBuilder builder)
    {
        if (isWindowsService)
        {
            Log.Information("Web App is being hosted in a Windows Service.");
            builder.Host.UseWindowsService();
        }

        builder.Configuration
               .AddJsonFile("appsettings.customer.json", optional: true, reloadOnChange: true);

        // Kestrel or IIS
        var deploymentSection = builder.Configuration.GetSection("DeploymentOptions");
        // A missing section or key reads as false, which selects Kestrel.
        var isHostedByIIS = deploymentSection?.GetValue<bool>("IsHostedByIIS", false) ?? false;

        if (isHostedByIIS)
        {
            if (isWindowsService)
            {
                throw new InvalidOperationException("The `IsHostedByIIS` option should be set to false when running as a Windows Service.");
            }
            builder.WebHost.UseIISIntegration();
        }
        else
        {
            builder.WebHost.UseUrls($"http://*:{port}")
                    .UseKestrel(options => { options.AddServerHeader = false; });
        }

        Log.Information("Registering services ...");

        builder.Services.ConfigureServices(builder.Configuration);
        // preserveStaticLogger false lets the logger configured here replace the static startup
        // logger. writeToProviders false keeps events out of other registered logging providers.
        builder.Host.UseSerilog((context, serviceProvider, loggerConfiguration) =>
                                {
                                    var loggingConfigurator = new LoggingConfigurator(serviceProvider, loggerConfiguration);
                                    loggingConfigurator.Configure();
                                }, preserveStaticLogger: false, writeToProviders: false);

        // NOTE: This is extremely important. RuntimeInfo.IsDebug must always be determined at startup as it is used inside of IoC configuration.
        Core.RuntimeInfo.ConfigurationMode.DetermineIsDebug(builder.Environment, builder.Configuration);
    }

    private static void CalculateCommandLineArgs(string[] args)
    {
        // Takes the first argument that starts with /port= in any letter case and parses the text
        // after its last '='. For example, /PORT=8080 sets port to 8080; with no such argument,
        // port stays 5103.
        var portArg = args.FirstOrDefault(a => a.ToLowerInvariant().StartsWith("/port="));
        if (portArg != null && !int.TryParse(portArg.StringAfterLast("="), out port))
        {
            // A value such as /port=abc throws here, and Main does not catch this exception type,
            // so startup stops.
            throw new ArgumentException($"Cannot parse port argument : '{portArg}'");
        }
    }
}

using System.Reflection;
using QuasaRia.Core;
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Scheduler.Services;
using QuasaRia.SharedClientServices.Logging;
using QuasaRia.Web.Core.Middleware;
using QuasaRia.WorkerService.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.WindowsServices;
using Serilog;
using IocContainer = QuasaRia.Core.IoC.IocContainer;

namespace QuasaRia.WorkerService;

public class Program
{
    private static readonly bool isWindowsService = WindowsServiceHelpers.IsWindowsService();
    private static int port = 5102;

    public static void Main(string[] args)
    {
        try
        {
            // It trips the web sites auth and tries to load them as real user principals.
            // So whenever an HttpContext request is made you get an exception about the user not being valid/found
            // An alternative approach is using default ASP.Net Core authentication/authorization (which we don't want to because it's slow/confusing/mess)
            AppDomain.CurrentDomain.SetPrincipalPolicy(System.Security.Principal.PrincipalPolicy.UnauthenticatedPrincipal);

            CalculateCommandLineArgs(args);

            ApplicationInfoHelper.ConfigureApplicationInfo();

            LoggingConfigurator.ConfigureInitialStaticLogger();

            Log.Information("Starting {App} in {Assembly} ...", ApplicationInfo.Instance.ApplicationName, Assembly.GetExecutingAssembly().GetName().FullName);

            var builder = WebApplication.CreateBuilder(args);

            ConfigureWebHost(builder);

            Log.Information("Building Web Application ...");
            var app = builder.Build();

            IocContainer.Instance.InjectRootServiceProvider(app.Services);

            Core.Logging.StaticLoggerFactory.SetLoggerFactory(app.Services.GetRequiredService<Microsoft.Extensions.Logging.ILoggerFactory>());

            Log.Information("Configuring Middleware ...");
            app.ConfigureMiddleware();

            Log.Information("Running {App} ...", ApplicationInfo.Instance.ApplicationName);
            app.Run();
        }
        catch (Exception ex)
        {
            ex.WriteStartupExceptionOut();
        }
    }

    private static void ConfigureWebHost(WebApplicationBuilder builder)
    {
        if (isWindowsService)
        {
            Log.Information("Web App is being hosted in a Windows Service.");
            builder.Host.UseWindowsService();
        }

        builder.Configuration.AddJsonFile("appsettings.customer.json", true, true);

        var deploymentOptionsSection = builder.Configuration.GetSection("DeploymentOptions");
        var hostedByIIS = deploymentOptionsSection?.GetValue("IsHostedByIIS", false) ?? false;

        if (hostedByIIS)
        {
            if (isWindowsService) throw new InvalidOperationException($"The `IsHostedByIIS` option should be set to false when running as a Windows Service.");

            // Utilize IIS framework so that it is configured based on request-based IIS.
            // UseIIS() on the other hand will also IIS in-process, which is NOT CORRECT for a .NET project. 
            builder.WebHost.UseIISIntegration();
        }
        else
        {
            if (string.IsNullOrEmpty(Core.RuntimeInfo.EnvironmentVars.Azure.Urls))
                builder.WebHost.UseUrls($"http://*:{port}");

            builder.WebHost.UseKestrel(options =>
            {
                // This is for PEN testing
                // The default behaviour is for kestrel to send 'Server: Kestrel'
                // This just turns this off
                options.AddServerHeader = false;
            });
        }

        Log.Information("Registering services ...");
        IocContainerFactory.InitializeScopedIocContainer(builder.Services);
        builder.Services.ConfigureServices(builder.Configuration);

        builder.Host.UseSerilog((context, serviceProvider, loggerConfiguration) =>
        {
            var loggingConfigurator = new LoggingConfigurator(serviceProvider, loggerConfiguration);
            loggingConfigurator.Configure();
        });

        Core.RuntimeInfo.ConfigurationMode.DetermineIsDebug(builder.Environment, builder.Configuration);
    }

    private static void CalculateCommandLineArgs(string[] args)
    {
        var portArgument = args.FirstOrDefault(a => a.ToLowerInvariant().StartsWith("/port="));

        if (portArgument != null)
            if (!int.TryParse(portArgument.StringAfterLast("="), out port))
                throw new ArgumentException($@"Cannot parse port argument : '{portArgument}'");
    }
}

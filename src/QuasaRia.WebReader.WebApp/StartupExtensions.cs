/*
 * Provides the two setup steps for the reader web app: one is called on the builder, the other on
 * the built app. The first layers configuration files by deployment type, registers services,
 * turns on service-provider validation in development and sets up Serilog. The second builds the
 * request pipeline, ending in the Blazor hub and the _Host fallback page.
 */
using QuasaRia.Core.ApplicationPaths;
using QuasaRia.Core.RuntimeInfo;
using QuasaRia.SharedClientServices.Logging;
using QuasaRia.Web.Core.Middleware;
using QuasaRia.WebReader.WebApp.DependencyInjection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Serilog;

namespace QuasaRia.WebReader.WebApp
{
    public static class StartupExtensions
    {
        public static WebApplicationBuilder ConfigureReaderWebApp(this WebApplicationBuilder builder)
        {
            Serilog.Log.Information("Configuring Reader WebApp ...");

            builder.WebHost.UseStaticWebAssets();
            
            var environmentVars = EnvironmentVars.QuasaRia;
            
            if (environmentVars.IsCloudDeployment())
            {
                Serilog.Log.Information("Detected that this process is a cloud deployment - loading cloud settings.");
                // optional: false makes a missing cloud settings file an error when configuration
                // is loaded, whereas the standalone customer file below is optional.
                builder.Configuration.AddJsonFile("appsettings.cloud.json", optional: false, reloadOnChange: true);
            }
            else
            {
                Serilog.Log.Information("Detected that this process is a standalone deployment - attempting to load any customer settings.");
                var readerCustomerSettingsFile = AppSettingsFiles.ReaderWebAppServerCustomerSettingsFile();
                builder.Configuration.AddJsonFile(readerCustomerSettingsFile.FullName, optional: true, reloadOnChange: true);
            }
            
            


            // This is for when we are doing local dev. 
            if (builder.Environment.IsDevelopment())
            {
                Serilog.Log.Information("Detected that this process is a development deployment - attempting to load any dev settings.");
                // Added last, so in development its keys override those from the cloud or customer
                // files and from earlier sources.
                builder.Configuration.AddJsonFile("appsettings.LocalDev.json", optional: true, reloadOnChange: true);
            }

            Serilog.Log.Information("Configuring and registering services ...");
            WebReaderServices.RegisterServices(builder);

            builder.Host.UseDefaultServiceProvider((o) =>
            {
                if (builder.Environment.IsDevelopment())
                {
                    // ValidateOnBuild checks at build time that every registered service can be
                    // constructed. ValidateScopes rejects scoped services resolved from the root
                    // provider.
                    o.ValidateOnBuild = true;
                    o.ValidateScopes = true;
                }
            });

            builder.Host.UseSerilog((context, serviceProvider, loggerConfiguration) =>
            {
                var configurator = new LoggingConfigurator(serviceProvider, loggerConfiguration);
                configurator.Configure();
            });

            ConfigurationMode.DetermineIsDebug(builder.Environment, builder.Configuration);
            
            Serilog.Log.Information("Finished Configuring Reader WebApp.");

            return builder;
        }

        public static void ConfigureMiddleware(this WebApplication app)
        {
            if (!app.Environment.IsDevelopment())
            {
                // The exception handler comes first so it catches failures from all middleware
                // added after it.
                app.UseExceptionHandler("/Error");
                app.UseResponseCompression();

                app.UseMiddleware<AddSecurityHeadersMiddleware>();
            }
            
            

            app.UseStaticFiles();

            app.UseQuasaRiaHealthChecks();

            // Routing must come before authentication and authorization, and both must come before
            // the mapped endpoints, so endpoint metadata is known when the checks run.
            app.UseRouting();

            app.UseAuthentication();
            app.UseAuthorization();

            app.MapBlazorHub();
            // Any URL not matched by a file or an endpoint serves the _Host page, so client-side
            // routes such as /login load the Blazor app.
            app.MapFallbackToPage("/_Host");
        }
    }
}

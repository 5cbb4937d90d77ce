// Stand-in for the QuasaRia server: the HTTP API that 007's QuasaRiaServerControllerApi and its
// *Api classes (and through them 011, 013, 018, 021, 024 and 025) call. The real server is not in
// this tree. This one serves those paths with the shapes 007 and 014 send and read, doing the
// work itself: it stores what clients save (plain JSON files in the data folder) and returns it,
// logs in the users it holds (also by single sign-on, through its SingleSignOn/SignIn form), and
// answers licencing as a licence server without licences does: always refused.
//
// Start: dotnet run --project stubs/QuasaRiaServer -- --urls http://127.0.0.1:5101
// Settings (section QuasaRiaServer, from appsettings.json, environment or --QuasaRiaServer:Name=value):
// DataFolder, AdminUser, AdminPassword (needed while no user exists), AccessTokenMinutes,
// RefreshTokenDays, IdleTimeMinutes, PasswordPolicy:*, SaveFileFolder, SystemSettings:*,
// ServerVersion, MinimumClientVersion, RepositoryName, RepositoryVersion, ChatbotAvailable.
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using QuasaRia.Core.IoC;

namespace QuasaRiaServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Saved reports are read for their properties; their formatting takes its logger from
            // the product's container (tests running the stand-in in-process set up their own).
            var services = new ServiceCollection().AddLogging();
            IocContainerFactory.InitializeStaticIocContainer(services);
            IocContainer.Instance.InjectRootServiceProvider(services.BuildServiceProvider());
            CreateApp(args).Run();
        }

        public static WebApplication CreateApp(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
            IConfigurationSection settings = builder.Configuration.GetSection("QuasaRiaServer");

            var store = new JsonStore(Path.GetFullPath(settings["DataFolder"] ?? "QuasaRiaServerData", builder.Environment.ContentRootPath));
            var repository = new Repository(store);
            var auth = new Auth(store, repository, settings);
            lock (store.Sync)
            {
                auth.EnsureAdministrator();
            }

            WebApplication app = builder.Build();
            auth.UseBearerTokens(app);
            auth.MapAuthentication(app);
            auth.MapSingleSignOn(app);
            app.MapRepository(store, repository);
            app.MapServices(store, repository, settings);
            return app;
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using QuasaRia.Core.ApiClient.Licencing;
using QuasaRia.Core.ApiClient.Login;
using QuasaRia.Core.ApiClient.Models.ServerVersion;
using QuasaRia.Core.Applications;
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.GenericClasses;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Licencing;
using QuasaRia.Core.QuasaRiaServerApi;
using QuasaRia.Core.Security;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Web;
using QuasaRia.SharedClientServices.Licencing;
using QuasaRia.SharedClientServices.Logging;
using QuasaRia.SharedClientServices.RepositoryServerProvider;
using QuasaRia.SharedClientServices.SSO;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Serilog;
using Xunit;

namespace QuasaRia.Tests.SharedClientServices
{
    /// <summary>
    /// Sign-in, licence checks and logging of the client programs against the server stand-in.
    /// </summary>
    [Collection("IocContainer")]
    public class ClientServicesTests : IAsyncLifetime
    {
        private const string Password = ServerStandIn.Password;
        private readonly ServerStandIn server = new ServerStandIn();
        private readonly QuasaRiaServerApiConnection connection = new QuasaRiaServerApiConnection();

        public async Task InitializeAsync()
        {
            await server.StartAsync();
            server.Connect(connection);
            ApplicationInfo.SetApplicationInfo(new ApplicationInfo(QuasaRiaApplication.ReaderWebApp, "Test", "Test", true, string.Empty, null));
        }

        public async Task DisposeAsync()
        {
            await server.StopAsync();
        }

        private Task<ClientSignInResult> SignIn(string password)
        {
            var service = new ClientSignInService(connection, new LoginApi(connection), new Server(connection.BaseUri), NullLogger<ClientSignInService>.Instance);
            return service.SignIn(new SignInRequestUsernamePassword { Username = "Admin", Password = password, DeviceName = "Tests" });
        }

        [Fact]
        public async Task SignsInWithTheRightPasswordOnly()
        {
            var refused = await SignIn("wrong");
            Assert.False(refused.IsAuthenticated);
            Assert.Equal("Username or Password incorrect.", refused.ErrorMessage);

            var signedIn = await SignIn(Password);
            Assert.True(signedIn.IsAuthenticated);
            Assert.Equal("Admin", AuthenticationHelper.GetUsername(signedIn.ClaimsPrincipal));
            Assert.True(connection.IsAuthenticated);
        }

        [Fact]
        public async Task AFeatureTheServerHasNoLicenceForIsRefused()
        {
            await SignIn(Password);
            var checker = new LicencedFeatureCheckerByApi(new LicencingApi(connection, new SecurityInfoStub()), new MemoryCache(new MemoryCacheOptions()));

            Assert.False(checker.CheckLicencedFeatureExists(LicencedFeature.Planning));
        }

        [Theory]
        [InlineData(QuasaRiaApplication.GatewayService)]
        [InlineData(QuasaRiaApplication.WorkerService)]
        [InlineData(QuasaRiaApplication.ReaderWebApp)]
        public async Task EachProgramsLoggingWritesToTheServer(QuasaRiaApplication application)
        {
            await SignIn(Password);
            ApplicationInfo.SetApplicationInfo(new ApplicationInfo(application, "Test", "Test", false, string.Empty, null));
            var configuration = new ConfigurationBuilder()
                .AddInMemoryCollection(new Dictionary<string, string> { ["Logging:LogLevel:Default"] = "Information" }).Build();
            var services = new ServiceCollection().AddCoreLoggingServices(configuration).AddSingleton(connection);
            IocContainerFactory.InitializeStaticIocContainer(services);
            var serviceProvider = services.BuildServiceProvider();
            IocContainer.Instance.InjectRootServiceProvider(serviceProvider);

            var loggerConfiguration = new LoggerConfiguration();
            new LoggingConfigurator(serviceProvider, loggerConfiguration).Configure();
            using (var logger = loggerConfiguration.CreateLogger())
            {
                logger.ForContext("SourceContext", "QuasaRia.Tests").Information("Logged by {Application}", application);
            }

            string logFile = Path.Combine(server.DataFolder, "logs.jsonl");
            for (int i = 0; i < 50 && !(File.Exists(logFile) && File.ReadAllText(logFile).Contains("Logged by " + application)); i++)
            {
                await Task.Delay(100);
            }

            Assert.Contains("Logged by " + application, File.ReadAllText(logFile));
        }

        private class Server : IRepositoryServerProvider
        {
            public Server(string url) => ServerUrl = url;
            public bool HasServerInfo => true;
            public QuasaRiaServerInfo ServerInfo => new QuasaRiaServerInfo();
            public string ServerUrl { get; }
            public Task ClearRepositoryServer() => Task.CompletedTask;
            public Task<EmptyResult> SetRepositoryServerUrl(string repositoryUrl) => Task.FromResult(EmptyResult.Success());
            public Task<EmptyResult> SetRepositoryServerUrl(ServerUrl serverUrl) => Task.FromResult(EmptyResult.Success());
            public Task<string> TryGetRepositoryServerUrlToPopulate() => Task.FromResult(ServerUrl);
        }
    }
}

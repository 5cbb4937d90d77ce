using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Repository.Folders;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.SharedClientServices.ReportSelector;
using QuasaRia.SharedClientServices.RepositoryServerProvider;
using QuasaRia.SharedClientServices.Security;
using QuasaRia.SharedClientServices.SpecialFolders;
using QuasaRia.SharedClientServices.SSO;
using QuasaRia.Web.Core.BrowserStorage;
using QuasaRia.Web.Core.DependencyInjection;
using QuasaRia.WebReader.Components.Security.Authentication;
using QuasaRia.WebReader.Components.Security.Licencing;
using QuasaRia.WebReader.WebApp;
using Xunit;

namespace QuasaRia.Tests.WebReader
{
    /// <summary>
    /// A circuit of the web reader's own container (built as Program.Main builds it, with only the browser's
    /// storage in memory) signed in on the server stand-in as the sign-in callback signs in, up to the licence
    /// check it then runs: the test begins behind that check.
    /// </summary>
    [Collection("IocContainer")]
    public class WebReaderSignedInTests : IAsyncLifetime
    {
        private readonly ServerStandIn server = new ServerStandIn();

        public Task InitializeAsync() => server.StartAsync();

        public Task DisposeAsync() => server.StopAsync();

        [Fact]
        public async Task TheSignedInUserBrowsesReportsAndChangesThePassword()
        {
            typeof(Program).Assembly.GetType("QuasaRia.WebReader.WebApp.DependencyInjection.Core.ApplicationInfoHelper").GetMethod("ConfigureApplicationInfo", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            var builder = WebApplication.CreateBuilder(new[] { "--ValidRepositories:Urls:0=" + server.Url }).ConfigureReaderWebApp();
            builder.Services.AddScoped<IBrowserStorage, MemoryStorage>();
            await using var app = builder.Build();
            IocContainer.Instance.InjectRootServiceProvider(app.Services);
            await using var circuit = app.Services.CreateAsyncScope();
            T Get<T>() => circuit.ServiceProvider.GetRequiredService<T>();
            Get<IocContainerProvider>().InjectScopeForCurrentContext();
            await Get<BrowserIdentifierProvider>().EnsureBrowserIdentifierIsSet();
            await Get<IRepositoryServerProvider>().SetRepositoryServerUrl(server.Url);
            var request = new SignInRequestUsernamePassword { Username = "Admin", Password = ServerStandIn.Password, DeviceName = "Tests" };
            await Get<UserSessionService>().SignInFromSsoAuthentication(await Get<ClientSignInService>().SignIn(request));
            // A switch to a server that does not answer fails and leaves the circuit on the signed-in server.
            Assert.False((await Get<IRepositoryServerProvider>().SetRepositoryServerUrl("http://127.0.0.1:" + ServerStandIn.FreePort())).IsSuccess);

            var report = new OlapReportSerializer().Deserialize("{'$type':'QuasaRia.Core.Reports.Olap.OlapReport, QuasaRia.Core.Olap','moduleName':'Sales'}".Replace('\'', '"'), out _);
            report.Name = "Margins";
            Get<QuasaRia.Core.ApiClient.QuasaRiaServerApi>().RepositoryObjects.Save(Get<SpecialRepositoryFolders>().SpecialFolders(new[] { FolderType.Reports }).Single().Id.ToString(), report).EnsureSuccess();
            var listed = (await Get<ReportAndFolderService>().GetFoldersAndReportsForUser()).Reports.Single();
            Assert.Equal(("Margins", "Sales"), (listed.Name, listed.RepositoryObjectDescriptor.Properties["OlapReport.Module"].Single()));

            var changed = await Get<ChangePasswordService>().ChangePassword(Get<ISecurityInfo>().Username, ServerStandIn.Password, "N3w-Passw0rd!");
            Assert.True(changed.IsSuccess, changed.ErrorMessage);
            request.Password = "N3w-Passw0rd!";
            Assert.True((await Get<ClientSignInService>().SignIn(request)).IsAuthenticated);
        }

        private class MemoryStorage : Dictionary<string, object>, IBrowserStorage
        {
            public ValueTask<bool> StorageIsReady() => ValueTask.FromResult(true);
            public ValueTask<T> GetAsync<T>(string key) => ValueTask.FromResult(TryGetValue(key, out object item) ? (T)item : default);
            public ValueTask SetAsync<T>(string key, T item) => new ValueTask(Task.FromResult(this[key] = item));
            public ValueTask DeleteAsync(string key) => new ValueTask(Task.FromResult(Remove(key)));
        }
    }
}

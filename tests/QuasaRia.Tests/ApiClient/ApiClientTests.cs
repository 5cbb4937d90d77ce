using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using QuasaRia.Core.ApiClient.Commands;
using QuasaRia.Core.ApiClient.Folders;
using QuasaRia.Core.ApiClient.Login;
using QuasaRia.Core.ApiClient;
using QuasaRia.Core.ApiClient.Models.RepositoryObjects;
using QuasaRia.Core.ApiClient.Relationships;
using QuasaRia.Core.ApiClient.RepositoryObjects;
using QuasaRia.Core.ApiClient.SchemaCache;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Repository.SchemaCache;
using QuasaRia.Core.Repository.UserGroups;
using QuasaRia.Core.Settings;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using QuasaRia.Core.Applications;
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.QuasaRiaServerApi;
using QuasaRia.Core.Repository.Folders;
using QuasaRia.Core.Repository.Relationships;
using Newtonsoft.Json;
using QuasaRia.Core.Web;
using Xunit;

namespace QuasaRia.Tests.ApiClient
{
    /// <summary>
    /// 007's API classes against the server stand-in on a free localhost port.
    /// </summary>
    [Collection("IocContainer")]
    public class ApiClientTests : IAsyncLifetime
    {
        private const string Password = ServerStandIn.Password;
        private readonly ServerStandIn server = new ServerStandIn();
        private readonly QuasaRiaServerApiConnection connection = new QuasaRiaServerApiConnection();
        public async Task InitializeAsync()
        {
            await server.StartAsync();
            ApplicationInfo.SetApplicationInfo(new ApplicationInfo(QuasaRiaApplication.Reader, "Reader", "Reader", true, null, null));
            server.Connect(connection);
        }

        public async Task DisposeAsync()
        {
            await server.StopAsync();
        }

        [Fact]
        public async Task LogsInCreatesAFolderSavesReadsBackAndListsAnObject()
        {
            var login = await new LoginApi(connection).DoLoginQuasaRiaAuthenticationAsync("Admin", Password, "test");
            Assert.True(login.ResultOk);
            connection.SaveTokens(login.Result.TokenSet);

            var folders = new QuasaRiaServerFolderApi(connection);
            var root = folders.GetSpecialFolder(FolderType.Root).Result;
            var created = folders.Create(root.Id.ToString(), "Reports", "Monthly").Result;

            Assert.Equal("Monthly", folders.Get(created.Id.ToString()).Result.Description);
            Assert.Contains(folders.ListContents(root.Id.ToString()).Result.Folders, f => f.Id == created.Id && f.Name == "Reports");
            Assert.True((await new QuasaRiaServerCommandApi(connection).PingAuthorized()).ResultOk);

            var services = new ServiceCollection();
            IocContainerFactory.InitializeStaticIocContainer(services);
            services.AddSingleton<IAppSettings>(new AppSettings(new ConfigurationBuilder().Build()));
            IocContainer.Instance.InjectRootServiceProvider(services.BuildServiceProvider());
            var objects = new QuasaRiaServerRepositoryObjectsApi(connection);
            string id = Guid.NewGuid().ToString();
            var save = new SaveRepositoryObjectModel { Id = id, Name = "Sales", Path = created.Id.ToString(), ObjectTypeFullName = "QuasaRia.Core.Web.ServerUrl", SerializedObject = "{\"Url\":\"http://localhost\"}" };
            Assert.True(objects.Import(new[] { save }, new User { Name = "Admin" }).ResultOk);

            var read = objects.GetRepositoryObjectDescriptor(id, true).Result;
            Assert.Equal((save.SerializedObject, 1), (read.SerializedObject, read.Version));
            Assert.Equal("Sales", folders.ListContents(created.Id.ToString()).Result.RepositoryObjects.Single().Name);

            var profitAndLoss = new SaveRepositoryObjectModel { Id = Guid.NewGuid().ToString(), Name = "Profit & Loss", Path = save.Path, ObjectTypeFullName = save.ObjectTypeFullName, SerializedObject = save.SerializedObject };
            Assert.True(objects.Import(new[] { profitAndLoss }, new User { Name = "Admin" }).ResultOk);
            Assert.Equal(profitAndLoss.Id, objects.GetRepositoryObjectDescriptor(save.Path, "Profit & Loss", false).Result?.Id.ToString());

            var ledger = new Table("dbo", "Ledger");
            ledger.Columns = new[] { new Column(ledger, "Amount") };
            var schemaCaches = new QuasaRiaServerSchemaCacheApi(connection);
            Guid connectionId = Guid.NewGuid();
            Assert.True(schemaCaches.SaveSchemaCache(connectionId, new EntitySchemaCache(ledger)).ResultOk);
            Assert.Equal("Amount", schemaCaches.GetSchemaCache(connectionId, "Ledger", "dbo").Result.Cache.Columns.Cast<Column>().Single().ColumnName);
        }

        [Fact]
        public async Task RefusesAWrongPasswordAndCallsWithoutAToken()
        {
            var login = await new LoginApi(connection).DoLoginQuasaRiaAuthenticationAsync("Admin", "wrong", "test");
            Assert.False(login.ResultOk);
            Assert.True(login.ResultOrError.IsError);

            var ping = await new QuasaRiaServerCommandApi(connection).PingAuthorized();
            Assert.False(ping.ResultOk);
            Assert.True(ping.RequiresLogin);
        }

        [Fact]
        public async Task AnAnswerNamingATypeOutsideTheServerMessagesIsRefused()
        {
            await server.StopAsync();
            await server.StartAsync("--QuasaRiaServer:SystemSettings:EmailSettings:$type=System.Text.StringBuilder, System.Private.CoreLib");
            server.Connect(connection);
            connection.SaveTokens((await new LoginApi(connection).DoLoginQuasaRiaAuthenticationAsync("Admin", Password, "test")).Result.TokenSet);

            Assert.IsType<Relationship>(new QuasaRiaServerRelationshipsApi(connection).GetRelationships(RelationshipType.Member).Result.First());
            Assert.IsType<JsonSerializationException>(Assert.Throws<AggregateException>(() => new ServerAnswer(connection).Get("Api/EmailSettings")).InnerException);
        }

        private class ServerAnswer : QuasaRiaServerControllerApi
        {
            public ServerAnswer(QuasaRiaServerApiConnection apiConnection) : base(apiConnection)
            {
            }

            public object Get(string relativeUri) => ApiGet<object>(relativeUri).Result;
        }
    }
}

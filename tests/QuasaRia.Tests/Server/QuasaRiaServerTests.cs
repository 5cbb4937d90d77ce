using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using QuasaRia.Core.Applications;
using QuasaRia.Core.CommonInterfaces.Application;
using Newtonsoft.Json.Linq;
using QuasaRia.Core.ApiClient.Login;
using QuasaRia.Core.ApiClient.Models.Scheduler;
using QuasaRia.Core.ApiClient.WorkerServices;
using QuasaRia.Core.QuasaRiaServerApi;
using QuasaRia.Core.Scheduler;
using QuasaRia.Core.Web;
using Xunit;

namespace QuasaRia.Tests.Server
{
    /// <summary>
    /// The server stand-in on a free localhost port, called through 007's worker service API as
    /// the WorkerService's scheduled workflow engine calls it (login paths: tests/ApiClient).
    /// </summary>
    public class QuasaRiaServerTests : IAsyncLifetime
    {
        private const string Password = "Test-Passw0rd";
        private readonly string dataFolder = Path.Combine(Path.GetTempPath(), "QuasaRiaServerTests-" + Guid.NewGuid().ToString("N"));
        private readonly QuasaRiaServerApiConnection connection = new QuasaRiaServerApiConnection();
        private WebApplication app;

        public async Task InitializeAsync()
        {
            app = QuasaRiaServer.Program.CreateApp(new[] { "--urls", "http://127.0.0.1:0", "--QuasaRiaServer:DataFolder=" + dataFolder, "--QuasaRiaServer:AdminPassword=" + Password });
            await app.StartAsync();
            ApplicationInfo.SetApplicationInfo(new ApplicationInfo(QuasaRiaApplication.Reader, "Reader", "Reader", true, null, null));
#pragma warning disable CS0618
            connection.ChangeBaseUri(new ServerUrl { Url = app.Urls.First() });
#pragma warning restore CS0618
        }

        public async Task DisposeAsync()
        {
            await app.StopAsync();
            Directory.Delete(dataFolder, true);
        }

        [Fact]
        public async Task KeepsTheWorkflowStatusTheWorkerServiceSends()
        {
            connection.SaveTokens((await new LoginApi(connection).DoLoginQuasaRiaAuthenticationAsync("Admin", Password, "test")).Result.TokenSet);
            var worker = new WorkerServiceApi(connection);
            Guid resultId = Guid.NewGuid();

            Assert.True((await worker.PingAsync()).ResultOk);
            Assert.True(worker.ChangeWorkflowStatus(new WorkflowResultStatusChangedApiModel { WorkflowResultId = resultId, Status = WorkflowStatus.Running }).ResultOk);
            Assert.True(worker.CreateTaskRunResultEntry(new WorkflowTaskResultApiModel { Id = Guid.NewGuid(), ScheduledWorkflowResultId = resultId, TaskDescription = "Generate file" }).ResultOk);
            Assert.True(worker.MarkScheduledWorkflowRunFinished(resultId, DateTime.UtcNow, WorkflowStatus.Success).ResultOk);

            var result = JObject.Parse(File.ReadAllText(Path.Combine(dataFolder, "workflowresults.json")))[resultId.ToString()];
            Assert.Equal(new[] { 0, 1 }, result["StatusHistory"].Select(s => (int)s["Status"]));
            Assert.Equal("Generate file", (string)result["Tasks"].Single()["TaskDescription"]);
        }
    }
}

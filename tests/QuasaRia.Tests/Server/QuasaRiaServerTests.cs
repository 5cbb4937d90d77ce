using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using QuasaRia.Core.Applications;
using QuasaRia.Core.CommonInterfaces.Application;
using Newtonsoft.Json.Linq;
using QuasaRia.Core.ApiClient.Login;
using QuasaRia.Core.ApiClient.Models.Scheduler;
using QuasaRia.Core.ApiClient.WorkerServices;
using QuasaRia.Core.QuasaRiaServerApi;
using QuasaRia.Core.Scheduler;
using Xunit;

namespace QuasaRia.Tests.Server
{
    /// <summary>
    /// The server stand-in on a free localhost port, called through 007's worker service API as
    /// the WorkerService's scheduled workflow engine calls it (login paths: tests/ApiClient).
    /// </summary>
    public class QuasaRiaServerTests : IAsyncLifetime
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
        public async Task KeepsTheWorkflowStatusTheWorkerServiceSends()
        {
            connection.SaveTokens((await new LoginApi(connection).DoLoginQuasaRiaAuthenticationAsync("Admin", Password, "test")).Result.TokenSet);
            var worker = new WorkerServiceApi(connection);
            Guid resultId = Guid.NewGuid();

            Assert.True((await worker.PingAsync()).ResultOk);
            Assert.True(worker.ChangeWorkflowStatus(new WorkflowResultStatusChangedApiModel { WorkflowResultId = resultId, Status = WorkflowStatus.Running }).ResultOk);
            Assert.True(worker.CreateTaskRunResultEntry(new WorkflowTaskResultApiModel { Id = Guid.NewGuid(), ScheduledWorkflowResultId = resultId, TaskDescription = "Generate file" }).ResultOk);
            Assert.True(worker.MarkScheduledWorkflowRunFinished(resultId, DateTime.UtcNow, WorkflowStatus.Success).ResultOk);

            var result = JObject.Parse(File.ReadAllText(Path.Combine(server.DataFolder, "workflowresults.json")))[resultId.ToString()];
            Assert.Equal(new[] { 0, 1 }, result["StatusHistory"].Select(s => (int)s["Status"]));
            Assert.Equal("Generate file", (string)result["Tasks"].Single()["TaskDescription"]);
        }
    }
}

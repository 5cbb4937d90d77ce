using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace QuasaRia.Tests.WorkerService
{
    /// <summary>
    /// The built WorkerService (025) started on a free localhost port, talking to the server stand-in.
    /// </summary>
    public class WorkerServiceTests : IAsyncLifetime
    {
        private readonly ServerStandIn server = new ServerStandIn();
        private Process worker;
        private HttpClient serverClient;
        private HttpClient workerClient;

        public async Task InitializeAsync()
        {
            await server.StartAsync();
            serverClient = new HttpClient { BaseAddress = new Uri(server.Url + "/") };
            await server.SignInAsync(serverClient);

            // tests/QuasaRia.Tests/bin/<Configuration>/net10.0 -> src/QuasaRia.WorkerService/bin/<Configuration>/net10.0
            var testBin = new DirectoryInfo(AppContext.BaseDirectory);
            string workerBin = Path.Combine(testBin.Parent.Parent.Parent.Parent.Parent.FullName, "src", "QuasaRia.WorkerService", "bin", testBin.Parent.Name, testBin.Name);
            int port = ServerStandIn.FreePort();
            worker = Process.Start(new ProcessStartInfo("dotnet", $"QuasaRia.WorkerService.dll /port={port}") { WorkingDirectory = workerBin, RedirectStandardOutput = true });
            worker.OutputDataReceived += (s, e) => { };
            worker.BeginOutputReadLine();
            workerClient = new HttpClient { BaseAddress = new Uri($"http://localhost:{port}/") };
            for (int i = 0; i < 120 && !await Answers("Api/Status/Health"); i++)
            {
                await Task.Delay(500);
            }
        }

        public async Task DisposeAsync()
        {
            worker.Kill();
            worker.WaitForExit();
            await server.StopAsync();
        }

        [Fact]
        public async Task RefusesToRunAGenerateFileWorkflowWithoutALicenceAndPostsTheErrorToTheServer()
        {
            Assert.Empty((await Json(workerClient, "Api/Status/Health"))["queuedWorkflows"]);
            var claims = await Json(serverClient, "Api/Authentication/MyClaims");
            string runAs = (string)claims["Claims"].First(c => ((string)c["Key"]).EndsWith("nameidentifier"))["Value"];
            string resultId = Guid.NewGuid().ToString();
            string workflow = ("{'$type':'QuasaRia.Core.Scheduler.ScheduledWorkflow, QuasaRia.Core.Scheduler','name':'Files','runAs':'" + runAs + "','tasks':[{'$type':'QuasaRia.Core.Scheduler.Tasks.Files.GenerateFileTask, QuasaRia.Core.Scheduler','description':'Generate file','targetDirectory':'out','generatedFileName':'Sales'}]}").Replace('\'', '"');

            Assert.Equal(HttpStatusCode.Accepted, (await Post(workerClient, "Api/Workflow/Start", Run(Guid.NewGuid(), resultId, workflow, DateTime.UtcNow, true))).StatusCode);

            JToken result = null;
            for (int i = 0; i < 60 && (result as JObject)?["DateFinished"]?.Type is null or JTokenType.Null; i++)
            {
                await Task.Delay(500);
                string stored = Path.Combine(server.DataFolder, "workflowresults.json");
                result = File.Exists(stored) ? JObject.Parse(File.ReadAllText(stored))[resultId] : null;
            }

            // The stand-in holds no licence key, so the run is refused before any task: Error, no task result, no file.
            Assert.Equal(new[] { 2 }, result["StatusHistory"].Select(s => (int)s["Status"]));
            Assert.Empty(result["Tasks"]);
            Assert.False(Directory.Exists(Path.Combine(server.DataFolder, "files")));
        }

        [Fact]
        public async Task CancelsAQueuedWorkflowAndRefusesOneWithoutId()
        {
            var workflowId = Guid.NewGuid();
            var run = Run(workflowId, Guid.NewGuid().ToString(), "{}", DateTime.UtcNow.AddDays(1), false);
            Assert.Equal(HttpStatusCode.Accepted, (await Post(workerClient, "Api/Workflow/Start", run)).StatusCode);
            Assert.Equal(workflowId, (Guid)(await Json(workerClient, "Api/Status/Health"))["queuedWorkflows"].Single());

            await Post(workerClient, "Api/Workflow/Cancel", new { ScheduledWorkflowId = workflowId });

            Assert.Empty((await Json(workerClient, "Api/Status/Health"))["queuedWorkflows"]);
            var unknown = await Post(workerClient, "Api/Workflow/Start", new { WorkflowResultId = Guid.NewGuid() });
            Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
        }

        private object Run(Guid workflowId, string resultId, string workflow, DateTime dateScheduled, bool runNow)
        {
            string token = serverClient.DefaultRequestHeaders.Authorization.Parameter;
            return new { ScheduledWorkflowId = workflowId, WorkflowResultId = resultId, DateScheduled = dateScheduled, RunNow = runNow, SchedulerService = "WorkerService", SerializedWorkflow = workflow, Credentials = new { QuasaRiaServerBaseUrl = server.Url, AccessToken = token } };
        }


        private async Task<bool> Answers(string path)
        {
            try
            {
                return (await workerClient.GetAsync(path)).IsSuccessStatusCode;
            }
            catch (HttpRequestException)
            {
                return false;
            }
        }

        private static Task<HttpResponseMessage> Post(HttpClient client, string path, object body)
        {
            return client.PostAsync(path, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"));
        }

        private static async Task<JToken> Json(HttpClient client, string path)
        {
            return JToken.Parse(await (await client.GetAsync(path)).Content.ReadAsStringAsync());
        }
    }
}

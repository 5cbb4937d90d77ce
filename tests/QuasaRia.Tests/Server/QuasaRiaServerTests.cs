using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace QuasaRia.Tests.Server
{
    /// <summary>
    /// The server stand-in on a free localhost port, called with the paths and bodies 007's API
    /// classes send.
    /// </summary>
    public class QuasaRiaServerTests : IAsyncLifetime
    {
        private const string Password = "Test-Passw0rd";
        private readonly string dataFolder = Path.Combine(Path.GetTempPath(), "QuasaRiaServerTests-" + Guid.NewGuid().ToString("N"));
        private WebApplication app;
        private HttpClient client;

        public async Task InitializeAsync()
        {
            app = QuasaRiaServer.Program.CreateApp(new[] { "--urls", "http://127.0.0.1:0", "--QuasaRiaServer:DataFolder=" + dataFolder, "--QuasaRiaServer:AdminPassword=" + Password });
            await app.StartAsync();
            client = new HttpClient { BaseAddress = new Uri(app.Urls.First() + "/") };
        }

        public async Task DisposeAsync()
        {
            client.Dispose();
            await app.StopAsync();
            Directory.Delete(dataFolder, true);
        }

        [Fact]
        public async Task LogsInWithTheRightPasswordOnlyAndNeedsTheBearerToken()
        {
            var bad = await Send(HttpMethod.Post, "Api/Authentication/Login", new { Username = "Admin", Password = "wrong", MachineName = "UNKNOWN" });
            Assert.Equal(HttpStatusCode.BadRequest, bad.StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await Send(HttpMethod.Get, "Api/Command/PingAuthorized")).StatusCode);

            await LogIn();

            Assert.Equal(HttpStatusCode.OK, (await Send(HttpMethod.Get, "Api/Command/PingAuthorized")).StatusCode);
            Assert.Contains("Admin", (await Json(HttpMethod.Get, "Api/Authentication/MyClaims"))["Claims"].Select(c => (string)c["Value"]));
        }

        [Fact]
        public async Task SavesReadsBackAndListsARepositoryObject()
        {
            await LogIn();
            var root = await Json(HttpMethod.Get, "Api/RepositoryFolders/SpecialFolder?FolderType=Root");
            var folder = await Json(HttpMethod.Post, "Api/RepositoryFolders/", new { ParentFolderPath = (string)root["Id"], Name = "Reports", Description = (string)null, IsSysUser = false });
            string id = Guid.NewGuid().ToString();
            var save = new[] { new { Id = id, Name = "Sales", Path = (string)folder["Id"], ObjectTypeFullName = "QuasaRia.Core.Reports.Olap.OlapReport", SerializedObject = "{\"x\":1}", CompressionScheme = 0, CompressedSerializedObject = new byte[0] } };
            Assert.Equal(HttpStatusCode.OK, (await Send(HttpMethod.Put, "Api/RepositoryObjects/Import", save)).StatusCode);

            var read = await Json(HttpMethod.Get, $"Api/RepositoryObjects/RepositoryObject?path={id}&includeSerializedObject=True");
            var list = await Json(HttpMethod.Get, $"Api/RepositoryFolders/ListContents?path={Uri.EscapeDataString((string)folder["Id"])}&includeSerializedObject=False");

            Assert.Equal("{\"x\":1}", (string)read["SerializedObject"]);
            Assert.Equal(1, (int)read["Version"]);
            Assert.Equal("Sales", (string)list["RepositoryObjects"].Single()["Name"]);
        }

        [Fact]
        public async Task KeepsTheWorkflowStatusTheWorkerServiceSends()
        {
            await LogIn();
            string resultId = Guid.NewGuid().ToString();
            await Send(HttpMethod.Post, "Api/SchedulerService/SetWorkflowStatus", new { WorkflowResultId = resultId, Status = 0 });
            await Send(HttpMethod.Post, "Api/SchedulerService/CreateWorkflowTaskResult", new { Id = Guid.NewGuid(), ScheduledWorkflowResultId = resultId, TaskDescription = "Generate file" });
            await Send(HttpMethod.Post, "Api/SchedulerService/MarkScheduledWorkflowFinished", new { WorkflowResultId = resultId, DateFinished = DateTime.UtcNow, Status = 1 });

            var result = await Json(HttpMethod.Get, "Api/SchedulerService/WorkflowResult?id=" + resultId);

            Assert.Equal(1, (int)result["Status"]);
            Assert.Equal(new[] { 0, 1 }, result["StatusHistory"].Select(s => (int)s["Status"]));
            Assert.Equal("Generate file", (string)result["Tasks"].Single()["TaskDescription"]);
        }

        private async Task LogIn()
        {
            var login = await Json(HttpMethod.Post, "Api/Authentication/Login", new { Username = "Admin", Password, MachineName = "UNKNOWN" });
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", (string)login["TokenSet"]["AccessToken"]);
        }

        private async Task<HttpResponseMessage> Send(HttpMethod method, string path, object body = null)
        {
            var request = new HttpRequestMessage(method, path);
            if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }

            return await client.SendAsync(request);
        }

        private async Task<JToken> Json(HttpMethod method, string path, object body = null)
        {
            HttpResponseMessage response = await Send(method, path, body);
            Assert.Equal("application/json", response.Content.Headers.ContentType?.MediaType);
            return JToken.Parse(await response.Content.ReadAsStringAsync());
        }
    }
}

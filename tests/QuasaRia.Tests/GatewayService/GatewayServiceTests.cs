using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using QuasaRia.Core.Applications;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway.Models;
using QuasaRia.Core.Gateway;
using QuasaRia.Core.Gateway.Helpers;
using QuasaRia.Core.Helpers;
using Newtonsoft.Json.Linq;
using Xunit;

namespace QuasaRia.Tests.GatewayService
{
    /// <summary>
    /// The built GatewayService program started with `dotnet` on a free localhost port, pointed at the
    /// server stand-in through a configuration posted to it.
    /// </summary>
    public class GatewayServiceTests : IAsyncLifetime
    {
        private readonly ServerStandIn server = new ServerStandIn();
        private readonly HttpClient client = new HttpClient();
        private Process gateway;

        public async Task InitializeAsync()
        {
            await server.StartAsync();
            int port = ServerStandIn.FreePort();
            gateway = Start($"/port={port}", "--RepositoryOptions:ConfigurationFile=" + Path.Combine(server.DataFolder, "GatewayServiceConfig.fcl"));
            client.BaseAddress = new Uri($"http://localhost:{port}/");
            for (int i = 0; i < 300 && !await Answers(); i++)
            {
                Assert.False(gateway.HasExited, "The gateway stopped at its start.");
                await Task.Delay(200);
            }
        }

        public async Task DisposeAsync()
        {
            gateway.Kill(true);
            gateway.WaitForExit();
            await server.StopAsync();
        }

        [Fact]
        public async Task ShowsItsStatusAndKeepsASignedConfiguration()
        {
            Assert.Contains("not been configured", (string)JObject.Parse(await client.GetStringAsync("Status"))["errorMessage"]);
            Assert.Contains("not been configured", await client.GetStringAsync(""));

            await Configure();

            var page = await client.GetStringAsync("Home");
            Assert.Contains("Test Gateway", page);
            Assert.Contains(server.Url, page);
            Assert.DoesNotContain("Could not communicate", page);
            var status = JObject.Parse(await client.GetStringAsync("Status"));
            Assert.Equal("Test Gateway", (string)status["serviceName"]);
            Assert.True(File.Exists(Path.Combine(server.DataFolder, "GatewayServiceConfig.fcl")));
        }

        [Fact]
        public async Task GatewayClientPingsAndChecksHealth()
        {
            var gatewayClient = new GatewayServiceApiClient(null);
            gatewayClient.SetGatewayBaseUrl(client.BaseAddress.ToString());
            Assert.True(await gatewayClient.Ping());
            Assert.Contains("not been configured", (await gatewayClient.HealthCheck()).ErrorMessage);

            await Configure();
            Assert.True(await gatewayClient.Ping());
            var health = await HealthCheckHelper.PerformHealthCheck(new GatewayServiceConfiguration { Name = "Gateway", GatewayServiceAddressUrl = client.BaseAddress.ToString() });
            Assert.True(health.ServiceOk);
            Assert.Equal("Test Gateway", health.ServiceName);

            var down = await HealthCheckHelper.PerformHealthCheck(new GatewayServiceConfiguration { Name = "Down", GatewayServiceAddressUrl = $"http://localhost:{ServerStandIn.FreePort()}" });
            Assert.False(down.ServiceOk);
            Assert.Equal("Down", down.ServiceName);
        }

        [Fact]
        public async Task RefusesABadSignatureAndABadPort()
        {
            var payload = JObject.Parse(SignedPayloadHelper.CreateSignedPayloadAndSerializeToJson(new { Name = "Test Gateway", ServerAddress = server.Url }, QuasaRiaApplication.QuasaRiaServer));
            payload["Payload"] = payload["Payload"].ToString().Replace("Test Gateway", "Other Gateway");
            var set = await client.PostAsync("Configuration/Set", new StringContent(payload.ToString(), Encoding.UTF8, "application/json"));

            Assert.False(set.IsSuccessStatusCode);
            Assert.Contains("not been configured", await client.GetStringAsync(""));

            using var badPort = Start("/port=abc");
            Assert.True(badPort.WaitForExit(60000));
            Assert.NotEqual(0, badPort.ExitCode);
        }

        /// <summary>
        /// Begin starts the job after its request has ended, so each of several jobs must still reach its state
        /// (here the refused SQL Server connection).
        /// </summary>
        [Fact]
        public async Task ReinitialiseJobsReachTheirState()
        {
            await Configure();
            await server.SignInAsync(client);
            for (int job = 0; job < 5; job++)
            {
                var begin = await client.PostAsync("DatabaseReinitializer/Begin", Body(new { DataSourceProviderIdentifier = "acumatica", EndpointUrl = server.Url, WorkingDatabaseName = "Job" + job, GatewayDataSourceSQLServerModel = new { DataSource = "127.0.0.1," + ServerStandIn.FreePort(), ConnectTimeout = 1 } }));
                Assert.True((bool)JObject.Parse(await begin.Content.ReadAsStringAsync())["success"]);
            }

            for (int job = 0; job < 5; job++)
            {
                JObject state = null;
                for (int i = 0; i < 100 && (string)state?["state"] is null or "processing"; i++)
                {
                    await Task.Delay(100);
                    var answer = await client.GetAsync("DatabaseReinitializer/GetProcessState/Job" + job);
                    state = answer.IsSuccessStatusCode ? JObject.Parse(await answer.Content.ReadAsStringAsync()) : null;
                }
                Assert.Equal("error", (string)state?["state"]);
                Assert.Contains("SQL Server", (string)state["latestMessage"]);
            }
        }

        private static StringContent Body(object body) => new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

        private async Task Configure()
        {
            var payload = SignedPayloadHelper.CreateSignedPayloadAndSerializeToJson(new { Name = "Test Gateway", ServerAddress = server.Url, LogLevel = "Information" }, QuasaRiaApplication.QuasaRiaServer);
            var set = await client.PostAsync("Configuration/Set", new StringContent(payload, Encoding.UTF8, "application/json"));
            Assert.Equal(HttpStatusCode.OK, set.StatusCode);
        }


        /// <summary>
        /// Runs the program from its build folder (beside its appsettings.json), built in this test's configuration.
        /// </summary>
        private static Process Start(params string[] args)
        {
            var testFolder = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            var programFolder = Path.Combine(testFolder.Parent.Parent.Parent.Parent.Parent.FullName, "src", "QuasaRia.GatewayService", "bin", testFolder.Parent.Name, testFolder.Name);
            var startInfo = new ProcessStartInfo("dotnet") { WorkingDirectory = programFolder };
            startInfo.ArgumentList.Add("QuasaRia.GatewayService.dll");
            foreach (var arg in args)
            {
                startInfo.ArgumentList.Add(arg);
            }
            return Process.Start(startInfo);
        }

        private async Task<bool> Answers()
        {
            try
            {
                return (await client.GetAsync("Status")).IsSuccessStatusCode;
            }
            catch (HttpRequestException)
            {
                return false;
            }
        }
    }
}

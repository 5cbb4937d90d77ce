using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace QuasaRia.Tests.WebReader
{
    /// <summary>
    /// The web reader program (013) started as the README says, on a free localhost port, answering
    /// through its real pipeline with the pages its Blazor router renders before the circuit starts.
    /// </summary>
    public class WebReaderAppTests : IAsyncLifetime
    {
        private Process app;
        private HttpClient client;

        public async Task InitializeAsync()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "QuasaRia.sln")))
            {
                root = Path.GetDirectoryName(root);
            }

            string project = Path.Combine(root, "013_QuasaRiaWebReaderWebApp");
            string configuration = AppContext.BaseDirectory.Contains("Release") ? "Release" : "Debug";
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = project, RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(project, "bin", configuration, "net10.0", "QuasaRia.WebReader.WebApp.dll"));
            start.ArgumentList.Add($"--urls=http://127.0.0.1:{port}");
            app = Process.Start(start);
            app.OutputDataReceived += (_, _) => { };
            app.ErrorDataReceived += (_, _) => { };
            app.BeginOutputReadLine();
            app.BeginErrorReadLine();

            client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri($"http://127.0.0.1:{port}/") };
            for (var waited = 0; ; waited++)
            {
                try
                {
                    await client.GetAsync("login");
                    return;
                }
                catch (HttpRequestException) when (waited < 120 && !app.HasExited)
                {
                    await Task.Delay(500);
                }
            }
        }

        public Task DisposeAsync()
        {
            client.Dispose();
            app.Kill(true);
            app.WaitForExit();
            return Task.CompletedTask;
        }

        [Fact]
        public async Task ServesTheSignInPageAndSendsASignedOutUserFromTheReportToIt()
        {
            string login = await client.GetStringAsync("login");
            Assert.Contains("<title>QuasaRia Reader | Sign in</title>", login);
            Assert.Contains("_framework/blazor.server.js", login);
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("_content/QuasaRia.WebReader.Components/WaitCursorService.js")).StatusCode);

            var report = await client.GetAsync("report?reportId=" + Guid.NewGuid());
            Assert.Equal(HttpStatusCode.Redirect, report.StatusCode);
            Assert.StartsWith("/login?returnUrl=report", report.Headers.Location.PathAndQuery);
        }

        [Fact]
        public async Task TheHomePageChoosesTheServerAndAnUnknownAddressShowsNotFound()
        {
            Assert.Contains("<title>QuasaRia Reader | Choose your Server</title>", await client.GetStringAsync(""));
            Assert.Contains("Sorry, there's nothing at this address.", await client.GetStringAsync("no/such/page"));
        }
    }
}

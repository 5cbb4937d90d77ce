using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using PuppeteerSharp;
using Xunit;

namespace QuasaRia.Tests.WebReader
{
    /// <summary>
    /// The web reader program (013) started as the README says, on a free localhost port, answering
    /// through its real pipeline with the pages its Blazor router renders before the circuit starts,
    /// and with the server stand-in (in-process) as its one repository server for the sign-in.
    /// </summary>
    public class WebReaderAppTests : IAsyncLifetime
    {
        private const string Password = ServerStandIn.Password;
        private readonly ServerStandIn server = new ServerStandIn();
        private Process app;
        private HttpClient client;

        public async Task InitializeAsync()
        {
            await server.StartAsync();
            int port = ServerStandIn.FreePort();

            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "QuasaRia.sln")))
            {
                root = Path.GetDirectoryName(root);
            }

            string project = Path.Combine(root, "src", "QuasaRia.WebReader.WebApp");
            string configuration = AppContext.BaseDirectory.Contains("Release") ? "Release" : "Debug";
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = project, RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(project, "bin", configuration, "net10.0", "QuasaRia.WebReader.WebApp.dll"));
            start.ArgumentList.Add($"--urls=http://127.0.0.1:{port}");
            start.ArgumentList.Add("--ValidRepositories:Urls:0=" + server.Url);
            start.ArgumentList.Add("--SuggestedRepositories:Urls:0=" + server.Url);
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

        public async Task DisposeAsync()
        {
            client.Dispose();
            app.Kill(true);
            app.WaitForExit();
            await server.StopAsync();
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

        /// <summary>
        /// Needs the Blazor circuit (the callback page answers the challenge after its first render),
        /// so it runs in headless Chromium.
        /// </summary>
        [Fact]
        public async Task SignsInThroughTheServersSingleSignOnAndEndsSignedOutByTheLicenceRefusal()
        {
            string chromium = Environment.GetEnvironmentVariable("PATH").Split(':').Select(d => Path.Combine(d, "chromium")).First(File.Exists);
            await using IBrowser browser = await Puppeteer.LaunchAsync(new LaunchOptions { ExecutablePath = chromium, Args = new[] { "--no-sandbox" } });
            IPage page = await browser.NewPageAsync();
            await page.GoToAsync(client.BaseAddress + "login");
            await Task.WhenAll(page.WaitForNavigationAsync(), (await page.WaitForSelectorAsync("a[href*='/SingleSignOn/SignIn']")).ClickAsync());

            await page.TypeAsync("input[name=Username]", "Admin");
            await page.TypeAsync("input[name=Password]", "wrong");
            await Task.WhenAll(page.WaitForNavigationAsync(), page.ClickAsync("button"));
            Assert.Contains("Username or Password incorrect.", await page.EvaluateExpressionAsync<string>("document.body.innerText"));

            await page.TypeAsync("input[name=Password]", Password);
            await Task.WhenAll(page.WaitForNavigationAsync(), page.ClickAsync("button"));
            Assert.StartsWith(client.BaseAddress + "callback?returnUrl=", page.Url);
            await page.WaitForFunctionAsync("() => document.body.innerText.includes('Could not sign in')");
            Assert.Contains("The QuasaRia Server does not have a licence installed.", await page.EvaluateExpressionAsync<string>("document.body.innerText"));

            // Signed out again: the sign-in page offers the single sign-on instead of moving on.
            await page.GoToAsync(client.BaseAddress + "login");
            await page.WaitForSelectorAsync("a[href*='/SingleSignOn/SignIn']");
        }
    }
}

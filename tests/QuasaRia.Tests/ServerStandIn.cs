using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuasaRia.Core.QuasaRiaServerApi;
using QuasaRia.Core.Web;

namespace QuasaRia.Tests
{
    /// <summary>
    /// The QuasaRia server stand-in started in-process on a free localhost port over a data folder of its own,
    /// with the administrator "Admin" and <see cref="Password"/>.
    /// </summary>
    internal sealed class ServerStandIn
    {
        public const string Password = "Test-Passw0rd";

        private WebApplication app;

        public string DataFolder { get; } = Path.Combine(Path.GetTempPath(), "QuasaRiaServer-" + Guid.NewGuid().ToString("N"));

        public string Url => app.Urls.First();

        /// <summary>
        /// Starts the stand-in; settings are further command-line settings of the stand-in.
        /// </summary>
        public async Task StartAsync(params string[] settings)
        {
            app = QuasaRiaServer.Program.CreateApp(new[] { "--urls", "http://127.0.0.1:0", "--QuasaRiaServer:DataFolder=" + DataFolder, "--QuasaRiaServer:AdminPassword=" + Password }.Concat(settings).ToArray());
            await app.StartAsync();
        }

        public async Task StopAsync()
        {
            await app.StopAsync();
            Directory.Delete(DataFolder, true);
        }

        /// <summary>
        /// Points a client connection at the stand-in, as the programs do with a configured server URL.
        /// </summary>
        public QuasaRiaServerApiConnection Connect(QuasaRiaServerApiConnection connection)
        {
#pragma warning disable CS0618
            connection.ChangeBaseUri(new ServerUrl { Url = Url });
#pragma warning restore CS0618
            return connection;
        }

        /// <summary>
        /// Signs the administrator in over HTTP and sends its bearer token with the client's further requests.
        /// </summary>
        public async Task SignInAsync(HttpClient client)
        {
            var login = await client.PostAsync(Url + "/Api/Authentication/Login", new StringContent(JsonConvert.SerializeObject(new { Username = "Admin", Password }), Encoding.UTF8, "application/json"));
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", (string)JObject.Parse(await login.Content.ReadAsStringAsync())["TokenSet"]["AccessToken"]);
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}

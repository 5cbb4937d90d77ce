using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuasaRia.Core.QuasaRiaServerApi;
using Xunit;

namespace QuasaRia.Tests.QuasaRiaServerApi
{
    /// <summary>
    /// The session against the server stand-in: the login's tokens, renewal with the refresh token, a refused one.
    /// </summary>
    public class QuasaRiaServerApiConnectionTests
    {
        [Fact]
        public async Task RenewsTheAccessTokenWithTheRefreshTokenAndDropsARefusedOne()
        {
            var server = new ServerStandIn();
            await server.StartAsync();
            try
            {
                var connection = server.Connect(new QuasaRiaServerApiConnection());
                var login = new StringContent(JsonConvert.SerializeObject(new { Username = "Admin", Password = ServerStandIn.Password }), Encoding.UTF8, "application/json");
                var loginResult = JObject.Parse(await (await connection.HttpClient.PostAsync(connection.BaseUri + "/Api/Authentication/Login", login)).Content.ReadAsStringAsync());
                connection.SaveTokens(loginResult["TokenSet"].ToObject<TokenSetModel>());
                string firstToken = connection.ApiCredentials.AccessToken;

                await connection.Reauthenticate();

                Assert.True(connection.IsAuthenticated);
                Assert.NotEqual(firstToken, connection.ApiCredentials.AccessToken);
                Assert.Equal(HttpStatusCode.OK, (await connection.HttpClient.GetAsync(connection.BaseUri + "/Api/Authentication/MyClaims")).StatusCode);

                connection.SaveTokens(new TokenSetModel { RefreshToken = "not-a-token" });
                await connection.ReauthenticateIfNeeded();

                Assert.False(connection.IsAuthenticated);
            }
            finally
            {
                await server.StopAsync();
            }
        }
    }
}

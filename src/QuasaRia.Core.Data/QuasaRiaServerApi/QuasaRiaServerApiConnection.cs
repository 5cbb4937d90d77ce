using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using QuasaRia.Core.Utilities;
using QuasaRia.Core.Web;
using Newtonsoft.Json.Linq;

namespace QuasaRia.Core.QuasaRiaServerApi
{
    /// <summary>
    /// The session with the QuasaRia server: its address, the HTTP client the API classes send
    /// through (carrying the bearer access token) and the tokens, renewed with the refresh token.
    /// </summary>
    public class QuasaRiaServerApiConnection
    {
        public const string LoginWithRefreshTokenRelativeUrl = "Api/Authentication/LoginWithRefreshToken";

        /// <summary>
        /// An access token this close to its end is renewed before the next call.
        /// </summary>
        private static readonly TimeSpan RenewBefore = TimeSpan.FromSeconds(60);

        // One handler for all connections, so their requests share pooled sockets.
        private static readonly HttpClientHandler SharedHandler = new HttpClientHandler();

        private DateTime? accessTokenExpiresUtc;

        public string BaseUri { get; private set; }

        public HttpClient HttpClient { get; } = new HttpClient(SharedHandler, false);

        public TokenSetModel ApiCredentials { get; private set; } = new TokenSetModel();

        public bool IsConfigured => !string.IsNullOrWhiteSpace(BaseUri);

        public bool IsAuthenticated => !string.IsNullOrEmpty(ApiCredentials.AccessToken);

        [Obsolete("Points this connection at another server; the tokens held are kept.")]
        public void ChangeBaseUri(ServerUrl serverUrl)
        {
            BaseUri = serverUrl.Url;
        }

        /// <summary>
        /// Replaces the tokens held; the access token goes on every request from now on.
        /// </summary>
        public void SaveTokens(TokenSetModel tokenSet)
        {
            ApiCredentials = tokenSet ?? new TokenSetModel();
            accessTokenExpiresUtc = ApiCredentials.AccessTokenValidForSeconds > 0
                ? DateTime.UtcNow.AddSeconds(ApiCredentials.AccessTokenValidForSeconds)
                : null;
            HttpClient.DefaultRequestHeaders.Authorization = string.IsNullOrEmpty(ApiCredentials.AccessToken)
                ? null
                : new AuthenticationHeaderValue("Bearer", ApiCredentials.AccessToken);
        }

        /// <summary>
        /// Renews the access token when there is none or it is about to end, if a refresh token is held.
        /// </summary>
        public async Task ReauthenticateIfNeeded()
        {
            if (!IsAuthenticated || (accessTokenExpiresUtc.HasValue && accessTokenExpiresUtc.Value - RenewBefore < DateTime.UtcNow))
            {
                await Reauthenticate();
            }
        }

        /// <summary>
        /// Trades the refresh token for a new access token. Without a refresh token nothing changes;
        /// when the server refuses it, the access token is dropped (IsAuthenticated turns false).
        /// </summary>
        public async Task Reauthenticate()
        {
            var refreshToken = ApiCredentials.RefreshToken;
            if (!IsConfigured || string.IsNullOrEmpty(refreshToken))
            {
                return;
            }

            var body = new JObject { ["RefreshToken"] = refreshToken }.ToString();
            using (var content = new StringContent(body, Encoding.UTF8, "application/json"))
            using (var response = await HttpClient.PostAsync(UriUtilities.CreateUri(BaseUri, LoginWithRefreshTokenRelativeUrl), content))
            {
                var tokens = new TokenSetModel { RefreshToken = refreshToken };
                if (response.IsSuccessStatusCode)
                {
                    var result = JObject.Parse(await response.Content.ReadAsStringAsync());
                    tokens.AccessToken = (string)result["AccessToken"];
                    tokens.AccessTokenValidForSeconds = (int?)result["AccessTokenValidForSeconds"] ?? 0;
                }

                SaveTokens(tokens);
            }
        }
    }
}

/*
 * Returns a new access token and the number of seconds it stays valid.
 */
namespace QuasaRia.Core.ApiClient.Models.Security.Authentication {
    public class LoginWithRefreshTokenResponse {
        public string AccessToken { get; set; }
        public int AccessTokenValidForSeconds { get; set; }
    }
}

namespace QuasaRia.Core.QuasaRiaServerApi
{
    /// <summary>
    /// The tokens the QuasaRia server gives at login: the bearer access token, the refresh token
    /// that gets a new access token, and how long the access token lasts.
    /// </summary>
    public class TokenSetModel
    {
        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }

        public int AccessTokenValidForSeconds { get; set; }
    }
}

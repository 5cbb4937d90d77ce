namespace QuasaRia.SharedClientServices.SSO
{
    /// <summary>
    /// Each subtype fixes its own ClientAuthenticationType, which is used in sign-in logging.
    /// Username is optional and is not logged for Windows sign-in.
    /// </summary>
    public abstract class SignInRequest
    {
        public abstract ClientAuthenticationType ClientAuthenticationType { get; }

        public string DeviceName { get; set; }

        public string Username { get; set; }

        protected SignInRequest()
        {
        }
    }

    public class SignInRequestUsernamePassword : SignInRequest
    {
        public override ClientAuthenticationType ClientAuthenticationType => ClientAuthenticationType.UsernamePassword;

        public string Password { get; set; }
    }

    public class SignInRequestChallengeResponse : SignInRequest
    {
        public override ClientAuthenticationType ClientAuthenticationType => ClientAuthenticationType.ChallengeResponse;

        public string Challenge { get; set; }
    }

    /// <summary>
    /// The token must be set before signing in, because its raw data is read without a null check.
    /// </summary>
    public class SignInRequestPritenexToken : SignInRequest
    {
        public override ClientAuthenticationType ClientAuthenticationType => ClientAuthenticationType.PritenexToken;

        // we pass through all the query params in the callback URL from NW, once we have decoded them then set them up here so we can do the login
        public System.IdentityModel.Tokens.Jwt.JwtSecurityToken PritenexRefreshToken { get; set; }
    }

    /// <summary>
    /// Carries no credentials; the identity comes from the Windows authentication of the login call
    /// itself.
    /// </summary>
    public class SignInRequestWindowsAuth : SignInRequest
    {
        public override ClientAuthenticationType ClientAuthenticationType => ClientAuthenticationType.Windows;
    }
}

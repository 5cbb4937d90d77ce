/*
 * Holds the outcome of one sign-in attempt. Success is derived, not stored: a result counts as
 * authenticated until a non-empty ErrorMessage is set.
 */
using System.Security.Claims;

namespace QuasaRia.SharedClientServices.SSO
{
    public class ClientSignInResult
    {
        public SignInRequest Request { get; }

        public ClaimsPrincipal ClaimsPrincipal { get; set; }

        public bool UserMustChangePassword { get; set; }

        public string ErrorMessage { get; set; }

        public bool IsAuthenticated => string.IsNullOrEmpty(ErrorMessage);

        public int IdleTimeMinutes { get; set; }

        public ClientSignInResult(SignInRequest request)
        {
            Request = request;
        }
    }
}

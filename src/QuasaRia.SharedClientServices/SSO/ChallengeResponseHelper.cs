using QuasaRia.Core.Applications;
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.Extensions;

namespace QuasaRia.SharedClientServices.SSO
{
    public static class ChallengeResponseHelper
    {
        private const string Salt = "<CHALLENGE_RESPONSE_SALT>";

        /// <summary>
        /// Computes the response to the given challenge using the Name/secret from the given quasaRiaApplication
        /// </summary>
        public static string ComputeResponse(QuasaRiaApplication clientApplication, string challenge)
        {
            // The client secret comes before the challenge in the hashed text, with a fixed salt.
            // The server has to derive the identical string for the response to be accepted.
            return (clientApplication.ClientSecret() + challenge).Sha512Hash(Salt);
        }
    }
}

using QuasaRia.Core.Applications;
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.Extensions;

namespace QuasaRia.SharedClientServices.SSO
{
    public static class QueryParameterHasher
    {
        //This static salt string is shared between a client and the server so DO NOT change without updating the server website to match, so both server and client have the same value.
        private const string Salt = "<QUERY_PARAMETER_SALT>";

        /// <summary>
        /// Computes the hash of the given query parameters using the secret from the given quasaRiaApplication
        /// </summary>
        public static string ComputeHash(QuasaRiaApplication quasaRiaApplication, string callback, string deviceName)
        {
            // Parts are joined without separators. For example, callback "ab" with device "c"
            // hashes the same as callback "a" with device "bc".
            return (quasaRiaApplication.ClientSecret() + callback + deviceName).Sha512Hash(Salt);
        }
    }
}

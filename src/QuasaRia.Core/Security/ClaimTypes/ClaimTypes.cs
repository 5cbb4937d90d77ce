/*
 * Builds claim-type identifiers by appending a name to a fixed root namespace. Subclasses override
 * the virtual BaseNamespace to add path segments. Unsecured and the static properties use the
 * private constant directly, so they stay at the root even when read through a subclass.
 */
using QuasaRia.Core.Contracts;

namespace QuasaRia.Core.Security.ClaimTypes
{
    public class ClaimTypes
    {
        private const string baseNamespace = "http://quasaria.uk/GenericClaims/20151211/";

        protected virtual string BaseNamespace
        {
            get { return baseNamespace; }
        }

        public string Unsecured
        {
            // Built from the constant and not from BaseNamespace, so on a ReportDesignClaimTypes
            // instance this still gives the root plus "Unsecured".
            get { return baseNamespace + "Unsecured"; }
        }

        public static string IsQuasaRiaAdmin
        {
            get { return baseNamespace + "IsQuasaRiaAdmin"; }
        }

        public static string QuasaRiaGroupIds
        {
            get { return baseNamespace + "QuasaRiaGroupIds"; }
        }

        public static string IsWorkerService
        {
            get { return baseNamespace + "WorkerService"; }
        }

        public static string ExternalAuthenticationRefreshToken
        {
            get { return baseNamespace + "ExternalAuthenticationRefreshToken"; }
        }
    }
}

/*
 * Gateway client that never sends a bearer token, for use without a server connection.
 */
using System.Threading.Tasks;

namespace QuasaRia.Core.Gateway
{
    public class TestGatewayServiceApiClient : GatewayServiceApiClient
    {
        public TestGatewayServiceApiClient()
            : base(null)
        {
        }

        /// <summary>
        /// Returning null makes AuthenticateApiClient clear the header, so the null service
        /// provider passed to the base class is not used.
        /// </summary>
        protected override Task<string> GetValidQuasaRiaServerAccessToken()
        {
            return Task.FromResult<string>(null);
        }
    }
}

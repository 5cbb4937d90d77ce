using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Contracts;

namespace QuasaRia.Core.ApiClient.Models.Security.Authentication
{
    /// <summary>
    /// Encapsulates an API model of a user's claims.
    /// </summary>
    public class ClaimsResponseModel
    {
        /// <summary>
        /// Gets or sets the claims as a list of key-value pairs.
        /// </summary>
        /// <value>
        /// The claims.
        /// </value>
        public List<KeyValuePair<string, string>> Claims { get; set; }

        /// <summary>
        /// Gets or sets the type of the authentication.
        /// </summary>
        /// <value>
        /// The type of the authentication.
        /// </value>
        public string AuthenticationType { get; set; }

        /// <summary>
        /// Creates a new instance of <see cref="ClaimsResponseModel" /> from a
        /// given ClaimsPrincipal.
        /// </summary>
        /// <param name="claimsPrincipal">The claims principal.</param>
        /// <returns></returns>
        public static ClaimsResponseModel CreateFromPrincipal(ClaimsPrincipal claimsPrincipal)
        {
            // Only the first identity is converted; claims on any other identities are dropped.
            var identity = claimsPrincipal.Identities.OfType<ClaimsIdentity>().FirstOrDefault();
            Contract.RequiresNotNull(identity, "Requires a ClaimsIdentity");

            return new ClaimsResponseModel()
            {
                AuthenticationType = identity.AuthenticationType,
                Claims = identity.Claims.Select(x => new KeyValuePair<string, string>(x.Type, x.Value)).ToList()
            };
        }

        /// <summary>
        /// Creates a new instance of <see cref="ClaimsPrincipal"/> from a
        /// given response model.
        /// </summary>
        /// <param name="responseModel">The response model.</param>
        /// <returns></returns>
        public static ClaimsPrincipal CreateFromModel(ClaimsResponseModel responseModel)
        {
            // Throws if Claims is null. Only type and value survive the round trip; issuer and
            // value type are lost.
            var claims = responseModel.Claims.Select(x => new Claim(x.Key, x.Value));
            return CreateFromClaims(claims, responseModel.AuthenticationType);
        }

        /// <summary>
        /// Creates a new instance of <see cref="ClaimsPrincipal"/> from a
        /// given collection of claims.
        /// </summary>
        /// <param name="claims">The claims.</param>
        /// <param name="authenticationType">Type of the authentication.</param>
        /// <returns></returns>
        public static ClaimsPrincipal CreateFromClaims(IEnumerable<Claim> claims, string authenticationType)
        {
            // A null or empty authentication type yields an identity whose IsAuthenticated is
            // false.
            var identity = new ClaimsIdentity(claims, authenticationType);
            return new ClaimsPrincipal(identity);
        }
    }
}

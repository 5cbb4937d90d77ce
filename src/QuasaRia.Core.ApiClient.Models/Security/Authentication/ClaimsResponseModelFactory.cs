/*
 * Converts between a ClaimsPrincipal and the ClaimsResponseModel sent over the API, flattening
 * claims to type and value pairs and rebuilding a principal with one identity from them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Contracts;

namespace QuasaRia.Core.ApiClient.Models.Security.Authentication {
    public static class ClaimsResponseModelFactory {
        public static ClaimsResponseModel CreateFromPrincipal(ClaimsPrincipal claimsPrincipal) {
            // Only the first identity is read, so claims on any further identities of the
            // principal are dropped; Contract fails when the principal has none.
            var identity = claimsPrincipal.Identities.OfType<ClaimsIdentity>().FirstOrDefault();
            Contract.RequiresNotNull(identity, "Requires a ClaimsIdentity");

            return new ClaimsResponseModel() {
                AuthenticationType = identity.AuthenticationType,
                Claims = identity.Claims.Select(x => new KeyValuePair<string, string>(x.Type, x.Value)).ToList()
            };
        }

        public static ClaimsPrincipal CreateFromModel(ClaimsResponseModel responseModel) {
            // Only each claim's type and value survive the round trip; issuer and value type are
            // not carried by the model.
            var claims = responseModel.Claims.Select(x => new Claim(x.Key, x.Value));
            // Passing the stored AuthenticationType back in matters because a ClaimsIdentity
            // reports IsAuthenticated only when that type is non-empty.
            var identity = new ClaimsIdentity(claims, responseModel.AuthenticationType);
            return new ClaimsPrincipal(identity);
        }
    }
}

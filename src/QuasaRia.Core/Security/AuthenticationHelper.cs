/*
 * Static helpers that read identity facts from a ClaimsPrincipal. Every public reader except
 * IsAuthenticated first calls EnsureAuthenticated, which throws SecurityException for a null or
 * unauthenticated principal. Claims are then read in one of two ways. Required claims go through
 * GetClaimValue, which throws SecurityException when the claim is missing or empty. Optional
 * claims (given name, surname, admin flag, refresh token) go through TryGetClaimValue, and a
 * missing claim becomes an empty string or false.
 */
using QuasaRia.Core.Security.ClaimTypes;
using System;
using System.Collections.Generic;
using System.Security;
using System.Security.Claims;

namespace QuasaRia.Core.Security
{
    public static class AuthenticationHelper
    {
        /// <summary>
        /// Works on a null principal or null identity: both yield false instead of throwing, which
        /// is what lets EnsureAuthenticated rely on it.
        /// </summary>
        public static bool IsAuthenticated(ClaimsPrincipal claimsPrincipal)
        {
            return claimsPrincipal?.Identity?.IsAuthenticated ?? false;
        }

        public static string GetUsername(ClaimsPrincipal user)
        {
            EnsureAuthenticated(user);
            return user.Identity.Name;
        }

        public static Guid GetUserId(ClaimsPrincipal user)
        {
            EnsureAuthenticated(user);
            // A missing or empty claim throws SecurityException; a value that is not a GUID throws
            // FormatException from Guid.Parse.
            return Guid.Parse(GetClaimValue(user, "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier"));
        }


        public static string GetCulture(ClaimsPrincipal user)
        {
            EnsureAuthenticated(user);
            // Returns the country claim; a missing or empty claim throws SecurityException.
            return GetClaimValue(user, "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/country");
        }


        public static string GetFirstName(ClaimsPrincipal user)
        {
            EnsureAuthenticated(user);
            string result = string.Empty;

            if (TryGetClaimValue(user, "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/givenname", out string firstName))
            {
                result = firstName;
            }

            return result;
        }

        public static string GetSurname(ClaimsPrincipal user)
        {
            EnsureAuthenticated(user);
            string result = string.Empty;
            if (TryGetClaimValue(user, "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/surname", out string surname))
            {
                result = surname;
            }

            return result;
        }

        public static string GetFullName(ClaimsPrincipal user)
        {
            EnsureAuthenticated(user);

            string firstName = GetFirstName(user);
            string surname = GetSurname(user);

            // Trim drops the joining space when one part is empty, so a given name "Ann" with no
            // surname gives "Ann", and neither name gives "".
            return $"{firstName} {surname}".Trim();
        }

        public static AuthenticationType GetClientAuthenticationMethod(ClaimsPrincipal user)
        {
            EnsureAuthenticated(user);
            string method = GetClaimValue(user, "http://schemas.microsoft.com/ws/2008/06/identity/claims/authenticationmethod");

            // Enum.TryParse is case-sensitive here and also accepts numeric strings, so "1" parses
            // even when no member has that value.
            bool converted = Enum.TryParse(method, out AuthenticationType methodType);

            if (!converted)
            {
                throw new InvalidCastException($"Cannot cast {method} to {typeof(AuthenticationType).FullName}.");
            }

            return methodType;
        }

        public static bool IsQuasaRiaAdmin(ClaimsPrincipal user)
        {
            EnsureAuthenticated(user);
            // Only the claim's presence counts, not its value, so a claim whose value is "false"
            // still returns true.
            return TryGetClaimValue(user, ClaimTypes.ClaimTypes.IsQuasaRiaAdmin, out string _);
        }

        public static IEnumerable<Guid> AllQuasaRiaGroups(ClaimsPrincipal user)
        {
            EnsureAuthenticated(user);

            var groups = new List<Guid>();
            var groupClaim = GetClaimValue(user, ClaimTypes.ClaimTypes.QuasaRiaGroupIds);

            // The claim must be a comma-separated list of GUIDs: "a,b" gives two entries, while an
            // empty segment such as a trailing comma makes Guid.Parse throw FormatException.
            foreach (var group in groupClaim.Split(','))
            {
                groups.Add(Guid.Parse(group));
            }

            return groups;
        }

        public static bool TryGetExternalAuthenticationRefreshToken(ClaimsPrincipal user, out string refreshToken)
        {
            EnsureAuthenticated(user);
            // When the claim is absent, refreshToken is null and the result is false.
            return TryGetClaimValue(user, ClaimTypes.ClaimTypes.ExternalAuthenticationRefreshToken, out refreshToken);
        }

        private static string GetClaimValue(ClaimsPrincipal user, string claimType)
        {
            // FindFirst returns only the first claim of this type when several exist.
            Claim claim = user.FindFirst(claimType);

            if (string.IsNullOrEmpty(claim?.Value))
            {
                throw new SecurityException($"Claim not found of type '{claimType}' for user '{user.Identity.Name}'");
            }

            return claim.Value;
        }

        private static bool TryGetClaimValue(ClaimsPrincipal user, string claimType, out string claimValue)
        {
            claimValue = null;

            Claim claim = user.FindFirst(claimType);

            if (claim != null)
            {
                claimValue = claim.Value;
            }

            // Unlike GetClaimValue, a present claim with an empty value counts as found and
            // returns true.
            return claimValue != null;
        }

        private static void EnsureAuthenticated(ClaimsPrincipal claimsPrincipal)
        {
            if (!IsAuthenticated(claimsPrincipal))
            {
                throw new SecurityException("User is not authenticated.");
            }
        }
    }
}

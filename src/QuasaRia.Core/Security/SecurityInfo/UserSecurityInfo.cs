/*
 * ISecurityInfo over a settable ClaimsPrincipal that reads user facts through
 * AuthenticationHelper. Username is null when there is no authenticated principal. UserId throws
 * SecurityException in that case. MachineName starts as the current machine's name.
 */
using QuasaRia.Core.Security.ClaimTypes.Repository;
using System;
using System.Security.Claims;

namespace QuasaRia.Core.Security.SecurityInfo
{
    public class UserSecurityInfo : ISecurityInfo
    {
        public ClaimsPrincipal ClaimsPrincipal { get; set; }

        public string Username
        {
            get
            {
                if (!AuthenticationHelper.IsAuthenticated(ClaimsPrincipal))
                {
                    return null;
                }

                return AuthenticationHelper.GetUsername(ClaimsPrincipal);
            }

        }

        public Guid UserId
        {
            get
            {
                // Has no authentication guard, so a missing principal surfaces as
                // SecurityException and not as null.
                return AuthenticationHelper.GetUserId(ClaimsPrincipal);
            }
        }

        public bool IsPermitted(string claimType)
        {
            return true;
        }

        public string MachineName { get; set; } = Environment.MachineName;
    }
}

/*
 * Partial ISecurityInfo implementation that wraps a settable ClaimsPrincipal. Username returns
 * null for an unauthenticated or missing principal. UserId has no such guard, so it throws
 * SecurityException from AuthenticationHelper. MachineName defaults to the current machine's name
 * when the object is created.
 */
using System;
using System.Security.Claims;

namespace QuasaRia.Core.Security.SecurityInfo
{
    public partial class SecurityInfoStub : ISecurityInfo
    {
        public SecurityInfoStub()
        {

        }

        public SecurityInfoStub(ClaimsPrincipal claimsPrincipal)
        {
            ClaimsPrincipal = claimsPrincipal;
        }

        public string MachineName { get; set; } = Environment.MachineName;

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
                // Throws SecurityException when the principal is missing or unauthenticated,
                // unlike Username.
                return AuthenticationHelper.GetUserId(ClaimsPrincipal);
            }
        }
    }
}

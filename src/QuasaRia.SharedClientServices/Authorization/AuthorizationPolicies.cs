using QuasaRia.Core.Security;
using Microsoft.AspNetCore.Authorization;

namespace QuasaRia.SharedClientServices.Authorization
{
    public static class AuthorizationPolicies
    {
        /// <summary>
        /// Users signed in with a QuasaRia username and password (the only ones with a password to
        /// change).
        /// </summary>
        public const string PasswordAuthOnly = nameof(PasswordAuthOnly);

        /// <summary>
        /// Users holding the QuasaRia administrator claim.
        /// </summary>
        public const string QuasaRiaAdminsOnly = nameof(QuasaRiaAdminsOnly);

        public static void ConfigureSharedClientPolicies(AuthorizationOptions options)
        {
            options.AddPolicy(PasswordAuthOnly, policy => policy.RequireAssertion(context =>
                AuthenticationHelper.IsAuthenticated(context.User)
                && AuthenticationHelper.GetClientAuthenticationMethod(context.User) == AuthenticationType.QuasaRia));

            options.AddPolicy(QuasaRiaAdminsOnly, policy => policy.RequireAssertion(context =>
                AuthenticationHelper.IsAuthenticated(context.User)
                && AuthenticationHelper.IsQuasaRiaAdmin(context.User)));
        }
    }
}

/*
 * Turns a Pritenex refresh token into an access token. ParseAndCheck reads an encoded JWT and
 * rejects it unless its issuer, expiry and username claim pass. Validate loads every data source,
 * narrows them to Pritenex ones matching the token's tenant and environment, or to open ones when
 * none match, and tries each in turn until one yields an access token. The only shared state is
 * one JWT handler.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex.Errors;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Repository.UserGroups;
using QuasaRia.Core.Settings;
using QuasaRia.SharedClientServices.Data;

namespace QuasaRia.Web.Core.PritenexTokenLogin
{
    public static class PritenexTokenValidator
    {
        /// <summary>
        /// Compared with the token's issuer ignoring case, so "NW" passes too.
        /// </summary>
        private const string ExpectedIssuer = "nw";

        private static readonly JwtSecurityTokenHandler jwtSecurityTokenHandler = new JwtSecurityTokenHandler();

        public static async Task<JwtSecurityToken> Validate(JwtSecurityToken refreshToken, IQuasaRiaRepository quasaRiaRepository, IAppSettings appSettings)
        {
            // All data sources are fetched as a SystemUser; the Pritenex filtering below is done
            // in memory.
            ICollection<DataSource> dataSources = DataSourceService.GetAll(quasaRiaRepository, new SystemUser());

            // Throws PritenexTokenException when there is no candidate; that exception is not
            // caught here and leaves Validate.
            var pritenexDataSources = GetPritenexDataSourcesForAuthToken(refreshToken, dataSources);

            JwtSecurityToken result = null;

            // Get the auth token and return it, we only need one data source to hit the pritenex env in the token so we will loop though the ones that match
            foreach (var pritenexDataSource in pritenexDataSources)
            {
                // Each attempt gets its own HttpClient, disposed before the next data source is
                // tried.
                using (var httpClient = new HttpClient())
                {
                    var authservice = new PritenexUserTokenAuthService(pritenexDataSource, httpClient, appSettings, refreshToken);
                    try
                    {
                        // Any exception here is swallowed and result stays null, so the loop moves
                        // on; if every source fails, Validate returns null rather than throwing.
                        await authservice.AuthenticateAsync();
                        result = authservice.AccessToken;
                    }
                    catch
                    {
                        // Try the next one
                    }
                }
                // A call that completes but leaves AccessToken null also counts as a failure, and
                // the next source is tried.
                if (result != null)
                {
                    break;
                }
            }
            return result;
        }

        public static JwtSecurityToken ParseAndCheck(string refreshTokenEncoded)
        {
            JwtSecurityToken refreshToken;

            try
            {
                // Read throws on a string that is not a well-formed JWT; that error is wrapped
                // below like a validation failure.
                refreshToken = Read(refreshTokenEncoded);
                ValidateProperties(refreshToken);
            }
            catch (Exception e)
            {
                // Every failure, including the PritenexTokenException from ValidateProperties, is
                // rethrown with a common prefix, e.g. "The Pritenex tokens failed validation. The
                // token has expired."
                throw new PritenexTokenException("The Pritenex tokens failed validation. " + e.Message);
            }

            return refreshToken;
        }

        public static JwtSecurityToken Read(string token)
        {
            // Parses the compact JWT without checking its signature or lifetime.
            return jwtSecurityTokenHandler.ReadJwtToken(token);
        }

        private static void ValidateProperties(JwtSecurityToken token)
        {
            // we don't need to validate the signature as this is being given to us directly from pritenex.

            if (!string.Equals(ExpectedIssuer, token.Issuer, StringComparison.OrdinalIgnoreCase))
            {
                throw new PritenexTokenException("The token's Issuer is invalid.");
            }

            // ValidTo is DateTime.MinValue when the token has no exp claim, which separates a
            // missing expiry from an expired one.
            if (token.ValidTo == DateTime.MinValue)
            {
                throw new PritenexTokenException("The token is missing the Expriy key.");
            }

            // Compared with UtcNow and no clock skew, so a token is rejected from the first moment
            // past its expiry.
            if (DateTime.UtcNow > token.ValidTo)
            {
                throw new PritenexTokenException("The token has expired.");
            }

            // The checks run in the order issuer, expiry, username, so a token failing several
            // reports only the first.
            if (string.IsNullOrEmpty(PritenexApiTokenHelper.GetUsername(token)))
            {
                throw new PritenexTokenException("No Username claim was found inside the token.");
            }
        }

        public static IEnumerable<PritenexApiDataSource> GetPritenexDataSourcesForAuthToken(JwtSecurityToken refreshToken, ICollection<DataSource> dataSources)
        {
            // Only PritenexApiDataSource instances take part; other data sources are ignored.
            var pritenexDataSources = dataSources.OfType<PritenexApiDataSource>();
            if (!pritenexDataSources.Any())
            {
                throw new PritenexTokenException("Could not find any data source of type Pritenex to validate the token against.");
            }

            // Tenant and environment must both match, ignoring case; e.g. tenant "T1" and
            // environment "live" in the token match a source with "t1" and "Live".
            string tenantFromToken = PritenexApiTokenHelper.GetTenant(refreshToken);
            string envFromToken = PritenexApiTokenHelper.GetEnvironment(refreshToken);

            // first try to find a data source that matches the tenant and env from the token
            var pritenexDataSourcesForAuthToken = pritenexDataSources
                        .Where(dataSource => string.Equals(tenantFromToken, dataSource.PritenexTenant, StringComparison.OrdinalIgnoreCase))
                        .Where(dataSource => string.Equals(envFromToken, dataSource.PritenexEnvironment, StringComparison.OrdinalIgnoreCase));

            // if that fails then just find a data source that allows logins and we can see if they have access in the token
            if (!pritenexDataSourcesForAuthToken.Any())
            {
                // Fallback: every open data source is a candidate, whatever its tenant or
                // environment.
                pritenexDataSourcesForAuthToken = pritenexDataSources
                    .Where(dataSource => dataSource.IsOpenDataSource);
            }

            // if we don't have one then throw an error.
            if (!pritenexDataSourcesForAuthToken.Any())
            {
                throw new PritenexTokenException("Could not find a Pritenex data source where the Tenant and Environment match from the token: Tenant:" + tenantFromToken + " Environment:" + envFromToken);
            }

            // The result is a deferred LINQ query, evaluated again each time it is enumerated.
            return pritenexDataSourcesForAuthToken;
        }
    }
}

/*
 * Reads string claims from a JWT payload. Values are trimmed, and a missing, null or blank claim
 * counts as absent. The Get methods throw PritenexTokenException when a claim is absent, while
 * TryGetClaimFromToken returns false instead. The release number comes from the data source's
 * override when one is set, and from the token's "ApZn" claim otherwise.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex.Errors;
using System;
using System.IdentityModel.Tokens.Jwt;

namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex
{
	public static class PritenexApiTokenHelper
	{
		public static string GetPritenexRelease(JwtSecurityToken refreshToken,
			PritenexApiDataSource pritenexApiDataSource)
		{
			// Only the token is checked, and it must be non-null even when the override will be
			// used.
			Contract.RequiresNotNull(refreshToken, nameof(refreshToken));

			string releaseNumber;

			if (!string.IsNullOrEmpty(pritenexApiDataSource.ReleaseVersionOverride))
			{
				releaseNumber = pritenexApiDataSource.ReleaseVersionOverride;
			}
			else
			{
				releaseNumber = GetClaimFromToken(refreshToken, "ApZn");
			}

			// Trimming matters only for the override, since claim values are already trimmed.
			releaseNumber = releaseNumber.Trim();
			return releaseNumber;
		}

		public static string GetTenant(JwtSecurityToken token)
		{
			return GetClaimFromToken(token, "Tnt");
		}

		public static string GetEnvironment(JwtSecurityToken token)
		{
			return GetClaimFromToken(token, "Zn");
		}

		public static string GetUsername(JwtSecurityToken accessToken)
		{
			return GetClaimFromToken(accessToken, "Usr");
		}

		public static string GetClaimFromToken(JwtSecurityToken token, string claimType)
		{
			if (TryGetClaimFromToken(token, claimType, out var value))
			{
				return value;
			}

			throw new PritenexTokenException($"Claim '{claimType}' was not found in token.");
		}

		public static bool TryGetClaimFromToken(JwtSecurityToken token, string claimType, out string claimValue)
		{
			claimValue = null;
			// A payload value of " 12 " yields "12"; a value of "   " trims to empty and is
			// reported as not found.
			if (token.Payload.TryGetValue(claimType, out object val))
			{
				claimValue = val?.ToString()?.Trim();
			}

			return !string.IsNullOrEmpty(claimValue);
		}
	}
}

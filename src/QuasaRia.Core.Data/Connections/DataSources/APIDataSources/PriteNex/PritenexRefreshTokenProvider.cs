/*
 * Takes the refresh token JWT carried on a signed-in user, if there is one, and stores it for
 * later use. Each call replaces the stored token, and clears it when the user carries none. The
 * JWT string is parsed only: no signature or lifetime check is done here.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Security;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;

namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex
{
	public class PritenexRefreshTokenProvider
	{
		/// <summary>
		/// A single static handler is shared by all instances, since it is used only to parse
		/// tokens.
		/// </summary>
		private static readonly JwtSecurityTokenHandler jwtSecurityTokenHandler = new JwtSecurityTokenHandler();

		public bool IsRefreshTokenProvided => RefreshToken != null;

		public JwtSecurityToken RefreshToken { get; private set; }

		public void TryInjectRefreshToken(ClaimsPrincipal user)
		{
			if (AuthenticationHelper.TryGetExternalAuthenticationRefreshToken(user, out string refreshTokenJwtString))
			{
				AuthenticationType authenticationType = AuthenticationHelper.GetClientAuthenticationMethod(user);
				// A refresh token is only accepted when the user signed in through Pritenex.
				Contract.Assert(AuthenticationType.PritenexTokens, authenticationType);

				RefreshToken = jwtSecurityTokenHandler.ReadJwtToken(refreshTokenJwtString);
			}
			else
			{
				RefreshToken = null;
			}
		}
	}
}

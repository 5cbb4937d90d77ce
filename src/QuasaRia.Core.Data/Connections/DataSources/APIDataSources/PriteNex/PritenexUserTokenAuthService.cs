using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex.Errors;
using QuasaRia.Core.Settings;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http;
using System.Threading.Tasks;

namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex
{
	//Pritenex user access/refresh tokens mode, so only use pritenexApiDataSource.Username and Password as last resort.
	public class PritenexUserTokenAuthService : PritenexAuthService
	{
		public PritenexUserTokenAuthService(PritenexApiDataSource pritenexApiDataSource, HttpClient httpClient,
			IAppSettings appSettings, JwtSecurityToken refreshToken) : base(pritenexApiDataSource, httpClient, appSettings)
		{
			RefreshToken = refreshToken;
		}

		/// <summary>
		/// Never falls back to user/password; an expired refresh token leaves AccessToken null and
		/// the base class throws.
		/// </summary>
		protected override async Task DoAuthenticationInternal()
		{
			if (!RefreshTokenExpired())
			{
				await AuthenticateWithRefreshToken();
			}

			// Runs only after a successful refresh, so the tenant and environment come from a
			// fresh access token.
			if (AccessToken != null)
			{
				CheckDataSourceMatchesTokenDetails();
			}
		}

		private void CheckDataSourceMatchesTokenDetails()
		{
			if (pritenexApiDataSource.IsOpenDataSource)
			{
				//if we are using a shared data source, we can't be sure what the tenant and environment will be.
				//so we have to just trust that it is set up correctly in the UI.
				return;
			}

			//check tenant
			string tokenTenant = PritenexApiTokenHelper.GetTenant(AccessToken);
			string nwTenant = pritenexApiDataSource.PritenexTenant;
			// Case-insensitive; a missing claim throws from the token helper before this compare.
			if (!string.Equals(nwTenant, tokenTenant, StringComparison.OrdinalIgnoreCase))
			{
				throw new PritenexTokenException(
					$"Pritenex Token Login failed for the data source {pritenexApiDataSource.Name} because the tenant from the token was wrong. Expected:{nwTenant} Actual:{tokenTenant}");
			}

			//check environment
			string tokenEnvironment = PritenexApiTokenHelper.GetEnvironment(AccessToken);

			string nwEnvironment = pritenexApiDataSource.PritenexEnvironment;
			if (!string.Equals(nwEnvironment, tokenEnvironment, StringComparison.OrdinalIgnoreCase))
			{
				throw new PritenexTokenException(
					$"Pritenex Token Login failed for the data source {pritenexApiDataSource.Name} because the environment from the token was wrong. Expected:{nwEnvironment} Actual:{tokenEnvironment}");
			}
		}
	}
}

/*
 * Service-credential authentication. It first tries the current refresh token while that token has
 * more than 60 seconds left. A failed attempt is logged as a warning and swallowed, so the
 * username and password fallback can still run.
 */
using QuasaRia.Core.Settings;
using Microsoft.Extensions.Logging;
using System.Net.Http;
using System.Threading.Tasks;

namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex
{
	//service credentials mode, so don't try to use user access/refresh tokens from external authentication at all.
	public class PritenexServiceCredentialsAuthService : PritenexAuthService
	{
		private readonly ILogger logger;

		public PritenexServiceCredentialsAuthService(PritenexApiDataSource pritenexApiDataSource, HttpClient httpClient,
			IAppSettings appSettings, ILogger logger) : base(pritenexApiDataSource, httpClient, appSettings)
		{
			this.logger = logger;
		}

		protected override async Task DoAuthenticationInternal()
		{
			if (!RefreshTokenExpired())
			{
				try
				{
					await AuthenticateWithRefreshToken();
				}
				catch (System.Exception ex)
				{
					logger.LogWarning(ex, "Failed to authenticate with a valid refresh token.");
				}
			}

			// Null both when no usable refresh token existed and after a failed refresh, because
			// AuthenticateAsync cleared the access token beforehand.
			if (AccessToken is null)
			{
				await AuthenticateWithUserPass();
			}
		}
	}
}

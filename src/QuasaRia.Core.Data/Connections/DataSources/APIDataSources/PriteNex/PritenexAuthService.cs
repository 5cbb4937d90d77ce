/*
 * Abstract base that holds the access token, the refresh token and the environment URL for one
 * data source. Subclasses implement DoAuthenticationInternal using AuthenticateWithUserPass or
 * AuthenticateWithRefreshToken. Both POST to AuthenticationApiUrl and pass the reply to
 * ProcessAuthenticationResponse, which alone sets the tokens and the URL. AuthenticateAsync judges
 * success only by whether a new access token appeared. Callers use ShouldReauthenticate to decide
 * when to call it again.
 */
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex.Models;
using QuasaRia.Core.Settings;
using Newtonsoft.Json;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex
{
	public abstract class PritenexAuthService
	{
		/// <summary>
		/// A token counts as expired once 60 seconds or less remain; for example, one valid for
		/// another 45 seconds is treated as expired.
		/// </summary>
		private const int ExpiryDeltaSeconds = 60;

		protected readonly PritenexApiDataSource pritenexApiDataSource;
		private readonly HttpClient httpClient;
		private readonly IAppSettings appSettings;

		protected PritenexAuthService(PritenexApiDataSource pritenexApiDataSource,
			HttpClient httpClient, IAppSettings appSettings)
		{
			this.pritenexApiDataSource = pritenexApiDataSource;
			this.httpClient = httpClient;
			this.appSettings = appSettings;
		}

		/// <summary>
		/// Only this class can assign the access token; subclasses can read it but must
		/// authenticate to change it.
		/// </summary>
		public JwtSecurityToken AccessToken { get; private set; }

		public JwtSecurityToken RefreshToken { get; protected set; }

		public string EnvironmentUrl { get; protected set; }

		public async Task TestAuthentication()
		{
			//just do authentication and make sure it works, then blow away the access token so that a new one must be generated later.
			try
			{
				// The refresh token and environment URL obtained here are kept; only the access
				// token is cleared, even when authentication throws.
				await AuthenticateAsync();
			}
			finally
			{
				AccessToken = null;
			}
		}

		protected abstract Task DoAuthenticationInternal();

		public async Task AuthenticateAsync()
		{
			// Clearing first means a subclass that swallows its own failure cannot leave an older
			// token looking like success.
			AccessToken = null;
			await DoAuthenticationInternal();

			if (AccessToken is null)
			{
				PritenexApiErrorHandler.ThrowError(pritenexApiDataSource,
					$"Failed to authenticate against Pritenex API at {pritenexApiDataSource.AuthenticationApiUrl}");
			}
		}

		public bool ShouldReauthenticate()
		{
			//return true if either token is missing or expiring
			return AccessTokenExpired() || RefreshTokenExpired();
		}

		/// <summary>
		/// A null token is treated as expired. If ValidTo is 10:05:00 UTC and now is 10:04:30, 30
		/// seconds remain, which is not above 60, so this returns true.
		/// </summary>
		protected bool AccessTokenExpired()
		{
			bool shouldReauth = true;
			if (AccessToken != null)
			{
				if (AccessToken.ValidTo.Subtract(DateTime.UtcNow).TotalSeconds > ExpiryDeltaSeconds)
				{
					shouldReauth = false;
				}
			}

			return shouldReauth;
		}

		protected bool RefreshTokenExpired()
		{
			bool shouldReauth = true;
			if (RefreshToken != null)
			{
				if (RefreshToken.ValidTo.Subtract(DateTime.UtcNow).TotalSeconds > ExpiryDeltaSeconds)
				{
					shouldReauth = false;
				}
			}

			return shouldReauth;
		}



		/// <summary>
		/// Sends Basic credentials as the UTF-8 "username:password" string in base64. When the
		/// ForcePritenexEnvironment setting exists, a second exchange uses the fresh refresh token
		/// to request that zone, with the lifecycle defaulting to "base". Its reply overwrites the
		/// tokens and the URL.
		/// </summary>
		protected async Task AuthenticateWithUserPass()
		{
			string authenticationUrl = pritenexApiDataSource.AuthenticationApiUrl;
			string pritenexUsername = pritenexApiDataSource.Username;
			string pritenexPassword = pritenexApiDataSource.DecryptedPassword();
			var authenticationRequest = new HttpRequestMessage(HttpMethod.Post, authenticationUrl);
			AddDefaultHeadersToRequest(authenticationRequest);
			byte[] byteArray = Encoding.UTF8.GetBytes($"{pritenexUsername}:{pritenexPassword}");
			authenticationRequest.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(byteArray));

			HttpResponseMessage authenticationResponse = await httpClient.SendAsync(authenticationRequest);

			await ProcessAuthenticationResponse(authenticationResponse);

			string forcePritenexEnvironment = appSettings.Get<string>("ForcePritenexEnvironment");
			if (forcePritenexEnvironment != null)
			{
				string forcePritenexLifecycle = appSettings.Get<string>("ForcePritenexLifecycle", "base");
				await AuthenticateWithRefreshToken(forcePritenexEnvironment, forcePritenexLifecycle);
			}
		}

		/// <summary>
		/// Requires RefreshToken to be set. When no environment is given, the request has no body.
		/// </summary>
		protected async Task AuthenticateWithRefreshToken(string environment = null, string lifecycle = null)
		{
			var authenticationRequest = new HttpRequestMessage(HttpMethod.Post, pritenexApiDataSource.AuthenticationApiUrl);
			AddDefaultHeadersToRequest(authenticationRequest);
			authenticationRequest.Headers.Authorization = new AuthenticationHeaderValue("Bearer", RefreshToken.RawData);

			if (environment != null)
			{
				var content = new StringContent($@"{{
""Zone"": ""{environment}"",
""Lifecycle"": ""{lifecycle}"",
""Roles"": null
}}");

				// StringContent defaults to text/plain, so the media type is switched to JSON.
				content.Headers.ContentType.MediaType = "application/json";
				authenticationRequest.Content = content;
			}

			HttpResponseMessage authenticationResponse = await httpClient.SendAsync(authenticationRequest);

			await ProcessAuthenticationResponse(authenticationResponse);
		}

		private async Task ProcessAuthenticationResponse(HttpResponseMessage authenticationResponse)
		{
			//parse the response and make sure it's valid
			if (!authenticationResponse.IsSuccessStatusCode)
			{
				// The error handler always throws, so the lines below run only for a success
				// status.
				await PritenexApiErrorHandler.ThrowError(pritenexApiDataSource, authenticationResponse, "Redacted Authentication API Request");
			}

			string authenticationResponseContent = await authenticationResponse.Content.ReadAsStringAsync();
			var authenticationResponseModel = JsonConvert.DeserializeObject<AuthenticationResponseModel>(authenticationResponseContent);

			// A forced password change stops authentication before any token is read.
			if (authenticationResponseModel.ForcePasswordChange)
			{
				PritenexApiErrorHandler.ThrowError(pritenexApiDataSource,
					$"The Pritenex user '{pritenexApiDataSource.Username}' must change their password in Pritenex.");
			}

			// Any failure while reading or checking the tokens clears both of them so no
			// half-updated pair remains. EnvironmentUrl is left as it was set.
			try
			{
				var tokenHandler = new JwtSecurityTokenHandler();
				if (tokenHandler.CanReadToken(authenticationResponseModel.AccessToken))
				{
					AccessToken = tokenHandler.ReadJwtToken(authenticationResponseModel.AccessToken);
				}
				else
				{
					PritenexApiErrorHandler.ThrowError(pritenexApiDataSource,
						"Cannot read the access token from the API Auth Response.");
				}

				if (tokenHandler.CanReadToken(authenticationResponseModel.RefreshToken))
				{
					RefreshToken = tokenHandler.ReadJwtToken(authenticationResponseModel.RefreshToken);
				}
				else
				{
					PritenexApiErrorHandler.ThrowError(pritenexApiDataSource,
						"Cannot read the refresh token from the API Auth Response.");
				}

				if (Uri.IsWellFormedUriString(authenticationResponseModel.ApiBaseURL, UriKind.Absolute))
				{
					EnvironmentUrl = authenticationResponseModel.ApiBaseURL;
				}
				else
				{
					PritenexApiErrorHandler.ThrowError(pritenexApiDataSource,
						$"The API Base URL received from the API Auth Response was invalid: {authenticationResponseModel.ApiBaseURL}");
				}

				// Applies the same 60-second margin, so tokens that are already almost expired are
				// rejected.
				ValidateNewTokens();
			}
			catch
			{
				AccessToken = null;
				RefreshToken = null;
				throw;
			}
		}

		private void ValidateNewTokens()
		{
			if (AccessTokenExpired())
			{
				PritenexApiErrorHandler.ThrowError(pritenexApiDataSource,
					"The newly generated access token has already expired.");
			}

			if (RefreshTokenExpired())
			{
				PritenexApiErrorHandler.ThrowError(pritenexApiDataSource,
					"The newly generated refresh token has already expired.");
			}
		}

		private static void AddDefaultHeadersToRequest(HttpRequestMessage request)
		{
			//we want json always
			request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

			//required according to http://developer.pritenex.net/docs/integrations
			request.Headers.Add("NwIsIntegrator", true.ToString());
		}
	}
}

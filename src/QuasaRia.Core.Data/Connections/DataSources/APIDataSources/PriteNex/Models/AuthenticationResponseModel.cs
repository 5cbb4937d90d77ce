/*
 * Holds an authentication response: the two tokens bind from snake_case JSON names, while
 * ApiBaseURL and ForcePasswordChange bind under their own property names.
 */
using Newtonsoft.Json;

namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex.Models
{
	using System.Net.Http;

	using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources;
	using QuasaRia.Core.IoC;
	using QuasaRia.Core.Logging;

	public class AuthenticationResponseModel
	{
	    [JsonProperty(PropertyName = "access_token")]
		public string AccessToken { get; set; }

		[JsonProperty(PropertyName = "refresh_token")]
		public string RefreshToken { get; set; }

		[JsonProperty]
		public string ApiBaseURL { get; set; }

		[JsonProperty]
		public bool ForcePasswordChange { get; set; }
	}
}

/*
 * Keeps track of the repository server the client talks to. Setting a URL checks it, points the
 * shared API connection at it, then asks the server for its info. Only a successful reply stores
 * both ServerInfo and the URL, so HasServerInfo reflects the last server that answered. Clearing
 * drops both, and no URL is ever offered for prefilling.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using QuasaRia.Core.ApiClient.Commands;
using QuasaRia.Core.ApiClient.Models.ServerVersion;
using QuasaRia.Core.QuasaRiaServerApi;
using QuasaRia.Core.GenericClasses;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Web;
using QuasaRia.SharedClientServices.RepositoryServerProvider;

namespace QuasaRia.UI.WPF.Services
{
	internal class WpfRepositoryServerProvider : IRepositoryServerProvider
	{
		private const string GenericErrorMessage = "Could not communicate to QuasaRia Server when trying to get Server Info.";

		private readonly QuasaRiaServerApiConnection apiConnection;
		private readonly QuasaRiaServerCommandApi commandApi;
		private readonly IOldLogger logger;
		/// <summary>
		/// Null until a server answers successfully; the ServerUrl property dereferences it, so
		/// check HasServerInfo first.
		/// </summary>
		private ServerUrl serverUrl;

		public WpfRepositoryServerProvider(
			QuasaRiaServerApiConnection apiConnection,
			QuasaRiaServerCommandApi commandApi,
			IOldLogger logger)
		{
			this.apiConnection = apiConnection;
			this.commandApi = commandApi;
			this.logger = logger;
		}

		public bool HasServerInfo => serverUrl != null;

		public QuasaRiaServerInfo ServerInfo { get; private set; }

		public string ServerUrl => serverUrl.Url;

		public Task ClearRepositoryServer()
		{
			serverUrl = null;
			ServerInfo = null;
			return Task.CompletedTask;
		}

		public async Task<EmptyResult> SetRepositoryServerUrl(
			string repositoryUrl)
		{
			// This local shadows the field. An invalid URL returns its validation messages joined
			// with ". " and leaves the connection untouched.
			var serverUrl = new ServerUrl { Url = repositoryUrl };
			if (serverUrl.IsValid == false)
			{
				var validationMessages = serverUrl.Validate();
				return EmptyResult.Error("The provided Server URL is not valid: " + string.Join(". ", validationMessages.Select(x => x.Message)));
			}

			return await SetRepositoryServerUrl(serverUrl);
		}

		public async Task<EmptyResult> SetRepositoryServerUrl(
			ServerUrl serverUrl)
		{
			// The base URI changes before the request and stays changed on failure. The connection
			// then targets the new server while the stored URL and ServerInfo still describe the
			// previous one.
			apiConnection.ChangeBaseUri(serverUrl);

			try
			{
				var result = await commandApi.ServerInfoAsync();
				// Logs the communication exception and returns the server's own error message.
				if (result.ResultOrError.IsError)
				{
					var communicationException = result.GetCommunicationException(GenericErrorMessage);
					logger.Warn<WpfRepositoryServerProvider>(communicationException.Message, communicationException);
					return EmptyResult.Error(result.ResultOrError.ErrorMessage);
				}

				if (result.Result == null)
				{
					return EmptyResult.Error(GenericErrorMessage);
				}

				ServerInfo = result.Result;
				this.serverUrl = serverUrl;
				return EmptyResult.Success();
			}
			catch (Exception e)
			{
				logger.Warn<WpfRepositoryServerProvider>(GenericErrorMessage, e);
				return EmptyResult.Error(GenericErrorMessage);
			}
		}


		/// <summary>
		/// Always completes with null, meaning there is no URL to prefill.
		/// </summary>
		public Task<string> TryGetRepositoryServerUrlToPopulate()
		{
			return Task.FromResult<string>(null);
		}


	}
}

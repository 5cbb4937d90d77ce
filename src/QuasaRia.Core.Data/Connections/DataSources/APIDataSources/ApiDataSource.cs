using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources;
using QuasaRia.Core.Data.Connections.DataSources.Errors;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Helpers;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Web;
using Newtonsoft.Json;
using System.Net.Http;
using System.Threading.Tasks;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Extensions;

namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources
{
	[JsonObject(MemberSerialization.OptIn)]
	public abstract class ApiDataSource : DataSource
	{
		private static System.TimeSpan DefaultTimeout = System.TimeSpan.FromMinutes(2);

		protected HttpClient httpClient;
		protected string important;
		protected System.DateTime authenticationExpiry;

		protected SelfSignedCertificateValidator selfSignedCertificateValidator;

		[JsonProperty]
		private int maxQueryResultsPerPage;

		[JsonProperty]
		protected string username;

		[JsonProperty]
		protected int encryptionVersion;
		
		[JsonProperty]
		protected string encryptedPassword;

        /// <summary>
        /// The user name required to connect to API
        /// </summary>
        public string Username
        {
	        get => this.username;
	        set => this.username = value;
        }

        /// <summary>
        /// The encrypted user password required to connect to API
        /// </summary>
        public string EncryptedPassword
        {
	        get => this.encryptedPassword;
	        set => this.encryptedPassword = value;
        }

        /// <summary>
        /// The maximum number of results allowed per page for an API that supports paging
        /// </summary>
        public int MaxQueryResultsPerPage
        {
            get => this.maxQueryResultsPerPage;
            set => this.maxQueryResultsPerPage = value;
        }

        /// <summary>Initializes a new instance of the <see cref="ApiDataSource"/> class</summary>
        public ApiDataSource()
		{
			this.Initialize();
		}

        /// <summary>Initializes a new instance of the <see cref="ApiDataSource"/> class</summary>
		/// <param name="selfSignedCertificateValidator">The validator for self-signed certificates that is being used</param>
        public ApiDataSource(SelfSignedCertificateValidator selfSignedCertificateValidator)
		{
			Contract.RequiresNotNull(selfSignedCertificateValidator, nameof(selfSignedCertificateValidator));

			this.selfSignedCertificateValidator = selfSignedCertificateValidator;
			
			this.Initialize();
		}

		private void Initialize()
		{
			this.encryptionVersion = 1;
			// The key is built from a fixed seed plus a database-provided part, so passwords
			// decrypt only where that same part is available.
			this.important = Contract.Important("ENCRYPTION_KEY_SEED_PLACEHOLDER" + DatabaseService.Important());
			this.authenticationExpiry = System.DateTime.MinValue;

			var httpClientFactory = IocContainer.Instance.Get<IHttpClientFactory>();
			if (this.selfSignedCertificateValidator != null)
			{
				// The validator, when given, must be in place before the client is created,
				// because the client binds its callback here.
				this.httpClient = httpClientFactory.Create(this.selfSignedCertificateValidator.Validate);
			}
			else
			{
				this.httpClient = httpClientFactory.Create();
			}

			// Two minutes applies to every request, including long-running queries.
			this.httpClient.Timeout = DefaultTimeout;
		}

		protected override void Dispose(bool disposing)
		{
			// The base Dispose and the client disposal both run only on an explicit dispose that
			// has not run before.
			if (!disposed)
			{
				if (disposing)
				{
					base.Dispose(disposing);
					httpClient.Dispose();
				}
			}
		}
		
		protected abstract Task<string> ExecuteQueryAsync(string query, QueryParameterCollection queryParameters, System.Threading.CancellationToken cancellationToken);

        /// <summary>Executes the given query</summary>
		/// <param name="query">The query to execute</param>
		/// <param name="queryParameters">Query Parameters</param>
		/// <param name="cancellationToken">Cancellation Token</param>
		/// <returns>A String representation of the result</returns>
		public string ExecuteQuery(string query, QueryParameterCollection queryParameters, System.Threading.CancellationToken cancellationToken)
        {
            // Blocks the caller on the async query; the cancellation token is passed to the query
            // itself, not to the wait.
            return AsyncHelper.RunSync(async () => await this.ExecuteQueryAsync(query, queryParameters, cancellationToken), default(System.Threading.CancellationToken)); 
        }

        /// <summary>Encrypts the given password for storage with this data source</summary>
        /// <param name="password">The password to encrypt</param>
        /// <returns>The encrypted password</returns>
        public string EncryptPassword(string password)
		{
			// A new service per call picks up the current key and version; passwords are encrypted
			// only when the version is 1.
			ApiPasswordService passwordService = new ApiPasswordService(important, encryptionVersion);
			return passwordService.EncryptPassword(password);
		}

		public string DecryptedPassword() => this.DecryptPassword(this.encryptedPassword);

		public string DecryptPassword(string password)
		{
			ApiPasswordService passwordService = new ApiPasswordService(important, encryptionVersion);
			return passwordService.DecryptPassword(password);
		}
    }
}

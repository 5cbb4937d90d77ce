/*
 * Runs SQL against the SAP Business One Service Layer over HTTP by registering each query as a
 * stored SQL query, running it, then deleting it. Authenticate logs in with the temporary
 * credentials and keeps the returned session cookies and an expiry, which every later request
 * reuses until the session is within a minute of ending. Column metadata comes from an XML file,
 * read once by LoadEntities, rather than from the API; GetEntityMetaData merges those columns with
 * catalog columns. Error responses are turned into typed exceptions by ThrowError from the JSON
 * error body.
 */
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.SapBusinessOneServiceLayer.Errors;
using QuasaRia.Core.Data.Connections.DataSources.Errors;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Catalog;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Helpers;
using QuasaRia.Core.IO;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Utilities;
using QuasaRia.Core.Web;
using Humanizer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Columns.Calculated;

namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.SapBusinessOneServiceLayer
{
	[JsonObject(MemberSerialization.OptIn)]
	public class SapB1ServiceLayerDataSource : ApiDataSource, IHasSqlDialect
	{
		[JsonProperty]
		private string endpointUrl;

		[JsonProperty]
		private string companyDb;

		/// <summary>
		/// Read only on the first metadata request; changing it later has no effect because
		/// entitiesLoaded is already set.
		/// </summary>
		[JsonProperty]
		private string columnsXmlFile = @"c:\temp\BusinessOne9.3_Columns.xml";

		/// <summary>
		/// Copied into the certificate validator both by the property setter and after
		/// deserialization.
		/// </summary>
		[JsonProperty]
		private string selfSignedCertificateThumbprint;

		/// <summary>
		/// Only the encrypted form is serialized; TemporaryPassword decrypts it on read.
		/// </summary>
		[JsonProperty]
		private string encryptedTemporaryPassword;

		private bool useWindowAuthentication;

		/// <summary>
		/// Set before the file is read, so a missing or empty file is not read again on later
		/// requests.
		/// </summary>
		private bool entitiesLoaded = false;
		/// <summary>
		/// Case-insensitive, so an entity named "OCRD" finds a table loaded as "ocrd".
		/// </summary>
		private Dictionary<string, Table> tablesByName = new Dictionary<string, Table>(
			StringComparer.InvariantCultureIgnoreCase);

		private const string LoginApiRelativeUrl = "b1s/v1/Login";
		private const string LogoutApiRelativeUrl = "b1s/v1/Logout";
		private const string SingleSignOnApiRelativeUrl = "b1s/v1/ssob1s";
		private const string CreateDeleteQueryRelativeUrl = "b1s/v1/SQLQueries";
		/// <summary>
		/// The placeholder takes the generated query code, so each run addresses only the stored
		/// query it created.
		/// </summary>
		private const string ExecuteQueryRelativeUrlFormatString = "b1s/v1/SQLQueries('{0}')/List";
		private const string DeleteQueryRelativeUrlFormatString = "b1s/v1/SQLQueries('{0}')";

		/// <summary>
		/// Minutes added to the current UTC time after a successful login.
		/// </summary>
		private const int DefaultSessionTimeout = 30;
		/// <summary>
		/// Response header whose values are kept and sent back as the Cookie header on each later
		/// request.
		/// </summary>
		private const string AuthenticationCookieName = "Set-Cookie";
		/// <summary>
		/// Replaced as a whole on each successful login.
		/// </summary>
		private readonly List<string> authenticationCookies = new List<string>();

		/// <summary>Initializes a new instance of the <see cref="SapB1ServiceLayerDataSource"/> class</summary>
		public SapB1ServiceLayerDataSource()
			: base(new SelfSignedCertificateValidator())
		{
			// Supplies AdjustQuery and QuoteValue used when building and running queries.
			this.DataSourceProperties = new SapB1ServiceLayerDataSourceProperties();
		}

        /// <summary>Generates an expression for the given Column for this DataSource</summary>
        /// <param name="function">The Aggregation Function</param>
        /// <param name="column">The column to aggregate</param>
        /// <param name="alias">The alias to use for the aggregate</param>
        /// <returns>The expression</returns>
        public override string AggregateColumn(SetFunction function, Column column, string alias)
		{
			return new IHasSqlDialectHelpers().AggregateColumn(function, column, alias, this);
		}

		public override string CalculatedColumnExpression(CalculatedColumn calculatedColumn)
		{
			return new IHasSqlDialectHelpers().CalculatedColumnExpression(calculatedColumn, this.SqlDialect);
		}

        /// <summary>
        /// Only tables with AutoDiscoverFields take columns from the XML; other entities have their
        /// catalog columns merged with an empty set.
        /// </summary>
        public override Dictionary<Entity,IEnumerable<Column>> GetEntityMetaData(IEnumerable<Entity> entities)
        {
            LoadEntities();

            var entityMetaData = new Dictionary<Entity, IEnumerable<Column>>();

            foreach (var entity in entities)
            {
                var dataSourceColumnsByName = new Dictionary<string, Column>();

                if (entity.AutoDiscoverFields)
                {
                    var entityAsTable = entity as Table;

                    if (entityAsTable != null)
                    {
                        Table table;
                        // An auto-discover table missing from the XML, including one whose XML
                        // entry had no columns and so was never stored, is an error rather than an
                        // empty table.
                        if (this.tablesByName.TryGetValue(entityAsTable.Name, out table))
                        {
                            foreach (var column in table.Columns)
                            {
                                // Each column is rebuilt against a clone of the requested entity
                                // instead of the table loaded from the file.
                                var col = new Column((Entity)entity.Clone(), column.ColumnName)
                                {
									DataSourceDataType = column.VariantType.ToDotNetType(),
									VariantType = column.VariantType
                                };

                                dataSourceColumnsByName.Add(col.ColumnName, col);
                            }
                        }
                        else
                        {
                            throw new CatalogValidationException("Entity " + entity.Name + " requires its fields to be discovered but there is no columns provided by the column xml file: " + this.columnsXmlFile);
                        }
                    }
                }

                entityMetaData[entity] = MergeCatalogAndDataSourceColumns(
                    entity.Columns, dataSourceColumnsByName.Values);
            }

            return entityMetaData;
        }

		/// <summary>
		/// Returns the raw JSON body of the List call, or null if Authenticate reports no session.
		/// </summary>
		protected override async Task<string> ExecuteQueryAsync(string query, QueryParameterCollection queryParameters, System.Threading.CancellationToken cancellationToken)
		{
			string result = null;

			var authenticated = await this.Authenticate();

			if (authenticated)
			{
				query = this.DataSourceProperties.AdjustQuery(query, this, queryParameters);

				// A new GUID per call keeps concurrent runs from sharing a stored query; the "s"
				// format gives the sortable yyyy-MM-ddTHH:mm:ss form.
				var queryCode = string.Format("QuasaRia_{0}", Guid.NewGuid());
				var queryDescription = string.Format("QuasaRia Query - {0:s}", DateTime.UtcNow);
				string contentAsString;

				// Parameter names are declared only when parameters exist, e.g. ":from" and ":to"
				// become "from,to".
				if (queryParameters.Parameters.Any())
				{
					contentAsString = JsonConvert.SerializeObject(new
					{
						QueryCode = queryCode,
						QueryDescription = queryDescription,
						QueryText = query,
						QueryParameters = GenerateQueryParameterList(queryParameters.Parameters)
					});
				}
				else
				{
					contentAsString = JsonConvert.SerializeObject(new
					{
						QueryCode = queryCode,
						QueryDescription = queryDescription,
						QueryText = query,
					});
				}

				// Create the stored procedure
				var createQueryRequest = new HttpRequestMessage
				{
					RequestUri = endpointUrl.CreateUri(CreateDeleteQueryRelativeUrl),
					Method = HttpMethod.Post,
					Content = new StringContent(contentAsString)
				};

				// Each request carries the cookies from the last login to stay in that session.
				this.AddAuthenticationCookies(createQueryRequest);

				using (var createQueryResponse = await this.httpClient.SendAsync(createQueryRequest, cancellationToken))
				{
					// Registration must answer 201 Created; any other status goes to ThrowError
					// and there is nothing to delete.
					if (createQueryResponse.StatusCode == HttpStatusCode.Created)
					{
						// Run the stored procedure
						var runQueryRelativeUrl = string.Format(ExecuteQueryRelativeUrlFormatString, queryCode);
						Uri executeQueryUri = endpointUrl.CreateUri(runQueryRelativeUrl);

						var executeQueryRequest = new HttpRequestMessage
						{
							RequestUri = executeQueryUri,
							Method = HttpMethod.Post,
						};

						// Values go in QueryOptions as name=value pairs, e.g. ":from" and ":to"
						// give "from=<quoted>,to=<quoted>", quoted by DataSourceProperties.
						if (queryParameters.Parameters.Any())
						{
							var queryParameterValuesList = new
							{
								QueryOptions = GenerateQueryParameterValuesList(queryParameters)
							};

							executeQueryRequest.Content = new StringContent(
								JsonConvert.SerializeObject(queryParameterValuesList));
						}		

						this.AddAuthenticationCookies(executeQueryRequest);

						using (var runQueryResponse = await httpClient.SendAsync(executeQueryRequest))
						{
							// A run status other than 200 throws, but only after the stored query
							// is deleted.
							if (runQueryResponse.StatusCode == HttpStatusCode.OK)
							{
								result = await runQueryResponse.Content.ReadAsStringAsync();
							}

							// Delete the stored procedure
							var deleteQueryRelativeUrl = string.Format(DeleteQueryRelativeUrlFormatString, queryCode);
							var deleteQueryUri = endpointUrl.CreateUri(deleteQueryRelativeUrl);
						
							var deleteQueryRequest = new HttpRequestMessage
							{
								RequestUri = deleteQueryUri,
								Method = HttpMethod.Delete
							};
						
							this.AddAuthenticationCookies(deleteQueryRequest);
						
							// The delete response is disposed without being read, so its status
							// never changes the result.
							using (var deleteQueryResponse = await httpClient.SendAsync(deleteQueryRequest))
							{
								// nothing
							}

							// The run error is raised only now, after the stored query has been
							// deleted.
							if (runQueryResponse.StatusCode != HttpStatusCode.OK)
							{
								await this.ThrowError(runQueryResponse);
							}
						}
					}
					else
					{
						await this.ThrowError(createQueryResponse);
					}
				}
			}

			// Null means authentication did not succeed.
			return result;
		}

        /// <summary>
        /// Generates an expression for the given View for this DataSource
        /// </summary>
        /// <param name="view">The View</param>
        /// <returns>The query expression</returns>
        public override string ViewExpression(Entities.View view)
		{
			return new IHasSqlDialectHelpers().ViewExpression(view, this.SqlDialect);
		}

		public override bool CanDiscoverIndividualEntities
		{
			get
			{
				return false;
			}
		}

		public override bool CanStripTimeValuesInQuery => false;

		/// <summary>
		/// Clears the expiry to force a fresh login, then maps a login rejection to CouldNotLogin
		/// and any other failure to CouldNotConnect; the status stays OK if Authenticate completes.
		/// The call blocks until the check ends.
		/// </summary>
		public override DataSourceTestResult TestDataSource()
		{
			var result = new DataSourceTestResult();
			result.Status = DataSourceStatus.OK;

			Task.Run(async () =>
				{
					try
					{
						this.authenticationExpiry = DateTime.MinValue;
						await this.Authenticate();
					}
					catch (DataSourceLoginFailedException ex)
					{
						result.Status = DataSourceStatus.CouldNotLogin;
						result.Exception = ex;
					}
					catch (Exception ex)
					{
						result.Status = DataSourceStatus.CouldNotConnect;
						result.Exception = ex;
					}
				}).Wait();

			return result;
		}

		/// <summary>
		/// The expiry is cleared first, so the next query logs in again even if the logout request
		/// fails.
		/// </summary>
		public async Task Logout()
		{
			try
			{
				this.authenticationExpiry = DateTime.MinValue;
				var logoutUrl = endpointUrl.CreateUri(LogoutApiRelativeUrl);
				await this.httpClient.PostAsync(logoutUrl, new StringContent(string.Empty));
			}
			catch (Exception logoutException)
			{
				// Failures while logging the error are swallowed too, so Logout never throws.
				try		// don't crash on logout
				{
					IocContainer.Instance.Get<IOldLogger>().Error<SapB1ServiceLayerDataSource>(
						"Error logging out.", logoutException);
				}
				catch { }
			}
		}

		public override bool EntityAccessible(string entityName)
		{
			return true;
		}

		public string EndpointUrl
		{
			get
			{
				return this.endpointUrl;
			}
			set
			{
				this.endpointUrl = value;
			}
		}

		public string CompanyDB
		{
			get 
			{
				return this.companyDb;
			}
			set
			{
				this.companyDb = value;
			}
		}

		public string SelfSignedCertificateThumbprint
		{
			get
			{
				return this.selfSignedCertificateThumbprint;
			}
			set
			{
				this.selfSignedCertificateThumbprint = value;
				// Keeps the validator in step with the stored value; OnDeserialized does the same
				// when the field is set directly during loading.
				this.selfSignedCertificateValidator.CertificateThumbprint = value;
			}
		}

		public bool UseWindowsAuthentication
		{
			get
			{
				return this.useWindowAuthentication;
			}
			set
			{
				this.useWindowAuthentication = value;
			}
		}

		public string ColumnsXmlFile
		{
			get
			{
				return this.columnsXmlFile;
			}
			set
			{
				this.columnsXmlFile = value;
			}
		}

		[JsonProperty]
		public string TemporaryUsername { get; set; }

		/// <summary>
		/// Stored encrypted, as encryptedTemporaryPassword.
		/// </summary>
		public string TemporaryPassword
		{
			// Null passes through unchanged on read and on write.
			get => this.encryptedTemporaryPassword?.Decrypt(this.important);
			set => this.encryptedTemporaryPassword = value?.Encrypt(this.important);
		}

		/// <summary>
		/// Reads the plain password that configurations saved before held.
		/// </summary>
		[JsonProperty("TemporaryPassword")]
		private string PlainTemporaryPassword { set => this.TemporaryPassword = value; }

		/// <summary>
		/// Dialect passed to the helpers in AggregateColumn, CalculatedColumnExpression and
		/// ViewExpression; subclasses may override it.
		/// </summary>
		public virtual SqlDialect SqlDialect => SqlDialect.TSql;


		/// <summary>
		/// Logs in only when the session ends within a minute: after a login at minute 0 with a
		/// 30-minute timeout, requests up to minute 29 reuse it and later ones log in again.
		/// </summary>
		private async Task<bool> Authenticate()
		{
			var authenticated = true;

			if (this.authenticationExpiry < DateTime.UtcNow.AddMinutes(1))
			{
				authenticated = false;
				// Reset before the request so a failed login leaves no session that looks valid.
				this.authenticationExpiry = DateTime.MinValue;
				
				var authenticationUrl = this.endpointUrl.CreateUri(LoginApiRelativeUrl);
				var content = new StringContent(
					JsonConvert.SerializeObject(new
					{
						CompanyDB = companyDb,
						UserName = TemporaryUsername,
						Password = TemporaryPassword,
					}));

				var request = new HttpRequestMessage
				{
					RequestUri = authenticationUrl,
					Method = HttpMethod.Post,
					Content = content,
				};				

				using (var authenticationResponse = await this.httpClient.SendAsync(request))
				{
					if (authenticationResponse.StatusCode == HttpStatusCode.OK)
					{
						authenticated = true;
						this.authenticationExpiry = DateTime.UtcNow.AddMinutes(DefaultSessionTimeout);

						// All Set-Cookie values from the login replace the previous cookies.
						var cookieHeader =
							authenticationResponse.Headers.SingleOrDefault(h => h.Key == AuthenticationCookieName);

						this.authenticationCookies.Clear();
						this.authenticationCookies.AddRange(cookieHeader.Value);
					}
					else
					{
						authenticated = false;
						await this.ThrowError(authenticationResponse);
					}
				}
			}

			return authenticated;
		}

		/// <summary>
		/// A missing file leaves tablesByName empty; tables with no columns are dropped.
		/// </summary>
		private void LoadEntities()
		{
			if (!entitiesLoaded)
			{
				this.entitiesLoaded = true;
				
				var fileHandler = IocContainer.Instance.Get<IFile>();

				if (fileHandler.Exists(columnsXmlFile))
				{
					var catalogNavigator = new CatalogXmlNavigator(fileHandler.ReadAllText(columnsXmlFile), false);

					foreach (var tableElement in catalogNavigator.Tables.Tables())
					{
						// Tables are created with an empty first argument and AutoDiscoverFields
						// set, matching what GetEntityMetaData looks up by name.
						var table = new Table(String.Empty, tableElement.NameAttributeValue())
						{
							AutoDiscoverFields = true,
						};

						var dataSourceColumnsByName = new Dictionary<string, Column>(StringComparer.InvariantCultureIgnoreCase);

						foreach (var columnElement in catalogNavigator.Columns.Columns(tableElement))
						{
							var columnName = columnElement.NameAttributeValue();

							// Columns with no dataType attribute, or one that cannot be parsed,
							// default to String.
							VariantType variantType = VariantType.String;

							var dataTypeAttribute = columnElement.Attribute(XName.Get("dataType", CatalogXmlNavigator.XmlNamespace));

							VariantType parsedDataType;

							if (dataTypeAttribute != null && Enum.TryParse<VariantType>(dataTypeAttribute.Value, out parsedDataType))
							{
								variantType = parsedDataType;
							}

							// Bound to a clone of the table so each column holds its own entity.
							var column = new Column((Entity)table.Clone(), columnName);
							column.Caption = columnElement.CaptionAttributeValue();

							if (string.IsNullOrWhiteSpace(column.Caption))
							{
								// A blank caption falls back to the humanized name, e.g.
								// "CardCode" becomes "Card Code".
								column.Caption = column.ColumnName.Humanize(LetterCasing.Title);
							}

							column.VariantType = variantType;
							column.DataSourceDataType = variantType.ToDotNetType();

							// Names compare case-insensitively, so a later column with the same
							// name replaces an earlier one.
							dataSourceColumnsByName[column.ColumnName] = column;
						}

						if (dataSourceColumnsByName.Any())
						{
							table.Columns = dataSourceColumnsByName.Values;

							this.tablesByName[table.Name] = table;
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns null when there are no parameters; otherwise the names without colons joined by
		/// commas.
		/// </summary>
		private string GenerateQueryParameterList(IEnumerable<QueryParameter> parameters)
		{
			string result = null;

			if (parameters != null && parameters.Any())
			{
				result = parameters.Select(p => this.StripLeadingColon(p)).JoinNonNullOrWhitespace(",");
			}

			return result;
		}

		/// <summary>
		/// Builds the comma-separated name=value list; no trailing comma because the delimiter is
		/// set only after the first pair.
		/// </summary>
		private string GenerateQueryParameterValuesList(QueryParameterCollection queryParameters)
		{
			StringBuilder stringBuilder = new StringBuilder();
			string delimiter = string.Empty;
			
			foreach (var param in queryParameters.Parameters)
			{
				var paramName = this.StripLeadingColon(param);
				var valueAsString =  this.DataSourceProperties.QuoteValue(param.DataType, param.VariantValue);

				stringBuilder.AppendFormat("{0}{1}={2}", delimiter, paramName, valueAsString);

				delimiter = ",";
			}
			
			return stringBuilder.ToString();
		}

		private string StripLeadingColon(QueryParameter param)
		{
			// Removes every colon, not only a leading one, e.g. ":a:b" gives "ab".
			return param.ParameterName.Replace(":", string.Empty);
		}

		[System.Runtime.Serialization.OnDeserialized()]
		private void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
		{
			this.selfSignedCertificateValidator.CertificateThumbprint =
				this.SelfSignedCertificateThumbprint;
		}

		/// <summary>
		/// Logs out synchronously before the base class disposes the HTTP client.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Task.Run(async () =>
					{
						await this.Logout();
					}).Wait();
			}

			base.Dispose(disposing);
		}

		private void AddAuthenticationCookies(HttpRequestMessage request)
		{
			request.Headers.Add("Cookie", this.authenticationCookies);
		}

		/// <summary>
		/// Always throws. An empty body gives a generic exception with the HTTP status; otherwise
		/// error.code and error.message.value are read from the JSON.
		/// </summary>
		private async Task ThrowError(HttpResponseMessage response)
		{
			var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

			if (string.IsNullOrWhiteSpace(content))
			{
				throw new DataSourceException(
					string.Format("SP B1 API: An unexpected error occurred, no additional information has been provided by the SAP Business One Service Layer.  Http Status Code: {0}", response.StatusCode), this.Name);
			}

			var apiError = JObject.Parse(content)["error"];

			var code = apiError["code"]?.Value<string>();
			var message = apiError["message"]?["value"]?.Value<string>();

			int codeAsInt;

			// Non-numeric or unlisted codes fall through to the generic exception with code and
			// message.
			if (code != null && int.TryParse(code, out codeAsInt))
			{
				switch (codeAsInt)
				{
					case 701:
						throw new SapB1ServiceLayerInvalidQueryException(
							"The query generated by QuasaRia is invalid.", this.Name);
					case 702:
						throw new SapB1ServiceLayerTableNotAccessibleException(message, this.Name);
					case 703:
						throw new SapB1ServiceLayerColumnNotAccessibleException(message, this.Name);
					case 100000027:
						// Uses a fixed message when the service sends none.
						throw new DataSourceLoginFailedException(message ?? "Invalid SAP B1 Credentials.", this.Name);
				}
			}

			throw new DataSourceException(
				"SAP B1 API Error Code: '" + code + "', Message: '" + message + "'",
				this.Name);
		}
	}
}

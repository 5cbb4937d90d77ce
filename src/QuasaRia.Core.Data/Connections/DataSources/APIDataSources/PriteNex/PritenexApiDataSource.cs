/*
 * Runs queries and schema discovery against a JSON REST API over HTTP. Query text from the shared
 * query machinery is adjusted by the properties class and posted to an aggregate endpoint, while
 * metadata and describe calls go to sibling endpoints. All three go through one private POST
 * helper, which first has the lazily created authentication service refresh its access token if
 * needed, then builds the URL from the service's environment URL, adds a bearer header and turns
 * failed responses into thrown errors. Column discovery classifies each describe response by table
 * type to choose a primary table, and prefixes columns that come from other tables. The properties
 * class supplies the JSON filter templates, identifier formats and value quoting that the query
 * text relies on.
 */
using QuasaRia.Core.Caching;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Columns.Api;
using QuasaRia.Core.Data.Columns.Api.ComponentFields;
using QuasaRia.Core.Data.Columns.Calculated;
using QuasaRia.Core.Data.Connections;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex.Errors;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex.ResultParsers;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex.Models;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Data.Entities.Api;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Exceptions;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Repository.SchemaCache;
using QuasaRia.Core.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Variant = QuasaRia.Core.Data.Variant;


namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex
{
    /// <summary>
    /// Opt-in serialization means only members marked JsonProperty are persisted; the auth service,
    /// column parser and lookup cache are rebuilt by the constructor whenever an instance is
    /// created.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PritenexApiDataSource : ApiDataSource
    {
        /// <summary>
        /// Relative paths are joined to the auth service's environment URL in
        /// ExecuteApiPostRequest.
        /// </summary>
        private const string AggregateApiRelativeUrl = "v2/aggregate";
        private const string MetaDataApiRelativeUrl = "v2/metadata";
        /// <summary>
        /// The {table} placeholder is replaced with the entity name as given, so entity Orders
        /// posts to "v2/data/Orders:describe".
        /// </summary>
        private const string DescribeApiRelativeUrl = "v2/data/{table}:describe";

        /// <summary>
        /// Default endpoint for token requests; it is persisted and can be replaced only through
        /// the validating setter below.
        /// </summary>
        [JsonProperty]
        private string authenticationApiUrl = "https://auth.prod.pritenex.net/v2/Authenticate/Tokens";

        public string AuthenticationApiUrl
        {
            get => authenticationApiUrl;
            // A relative or unparseable value throws in the Uri constructor, and one that parses
            // but is not well formed fails the contract with ArgumentException; in both cases the
            // previous value is kept.
            set
            {
                Contract.RequiresNotNullOrEmpty(value, nameof(value));
                var uri = new Uri(value);
                Contract.Requires<ArgumentException>(uri.IsWellFormedOriginalString(), $"Authentication API Url is an invalid url.  Value: '{value}'");
                authenticationApiUrl = value;
            }
        }
        [JsonProperty]
        private string releaseVersionOverride;

        public string ReleaseVersionOverride
        {
            get => releaseVersionOverride;
            set
            {
                releaseVersionOverride = value;
            }
        }

        [JsonProperty]
        public string PritenexTenant { get; set; }

        [JsonProperty]
        public string PritenexEnvironment { get; set; }

        [JsonProperty]
        public bool IsOpenDataSource { get; set; }

        /// <summary>
        /// Lazy defers building the auth service until the first request, test or claims read, so a
        /// freshly deserialized instance does no IoC lookup until it is used.
        /// </summary>
        private readonly Lazy<PritenexAuthService> authenticationService;

        private readonly ColumnParser columnParser = new ColumnParser();

        /// <summary>
        /// Public cache owned by this data source and disposed together with it in Dispose.
        /// </summary>
        public ThreadSafeMemoryCache ListLookupCache = new ThreadSafeMemoryCache();

        public PritenexApiDataSource()
        {
            // The properties object set here supplies every template and identifier format used
            // when this source's query text is built.
            this.DataSourceProperties = new PritenexApiDataSourceProperties();
            this.UseSchemaMetaDataCacheOnServer = true;

            authenticationService = new Lazy<PritenexAuthService>(() => { return CreatePritenexAuthService(); });
        }

        public override bool CanDiscoverIndividualEntities => false;

        public override bool CanStripTimeValuesInQuery => false;


        public override string AggregateColumn(SetFunction function, Column column, string alias)
        {
            string columnExpression = column.ToQuery(this, new QueryParameterCollection(this));

            return string.Format(DataSourceProperties.Template(function), columnExpression);
        }
        public override string CalculatedColumnExpression(CalculatedColumn calculatedColumn)
        {
            throw new FeatureNotSupportedInPritenexException("Catalog Calculated Columns");
        }

        /// <summary>
        /// Calls the describe endpoint once per entity, one after another, and stores that entity's
        /// columns ordered by ColumnName. An empty input gives an empty dictionary, and an entity
        /// whose describe result is unusable maps to an empty sequence rather than failing.
        /// </summary>
        public override Dictionary<Entity, IEnumerable<Column>> GetEntityMetaDataFromDataSource(IEnumerable<Entity> entities)
        {
            var metadata = new Dictionary<Entity, IEnumerable<Column>>();
            var logger = IocContainer.Instance.Get<IOldLogger>();


            foreach (var entity in entities)
            {
                logger.Debug<PritenexApiDataSource>($"Retrieving columns from Pritenex for entity '{entity.Name}' on connection '{Name}'.");

                // Task.Run moves the async call off the caller's synchronization context before
                // blocking; GetAwaiter().GetResult() rethrows the original exception instead of an
                // AggregateException.
                var columns = Task.Run(async () => { return await GetColumnsForEntityUsingDescribeApi(entity.Name); }).GetAwaiter().GetResult();

                metadata[entity] = columns.OrderBy(c => c.ColumnName);

                logger.Debug<PritenexApiDataSource>($"Finished retrieving columns from Pritenex for entity '{entity.Name}' on connection '{Name}'.  Found {metadata[entity].Count()} columns.");
            }
            return metadata;
        }

        protected override async Task<string> ExecuteQueryAsync(string query, QueryParameterCollection queryParameters, CancellationToken cancellationToken)
        {
            // The properties class rewrites the query first; the adjusted text is then posted as
            // the JSON body of the aggregate request.
            query = this.DataSourceProperties.AdjustQuery(query, this, queryParameters);
            return await ExecuteApiPostRequest(AggregateApiRelativeUrl, query, cancellationToken);
        }

        public override string ViewExpression(QuasaRia.Core.Data.Entities.View view)
        {
            throw new FeatureNotSupportedInPritenexException("Catalog Views");
        }

        /// <summary>
        /// Starts as OK and switches to CouldNotConnect on any failure, including failure to create
        /// the auth service on first use. Because Task.WaitAll is used, the stored exception is the
        /// AggregateException that wraps the real cause.
        /// </summary>
        public override DataSourceTestResult TestDataSource()
        {
            var result = new DataSourceTestResult();
            result.Status = DataSourceStatus.OK;
            try
            {
                Task.WaitAll(Task.Run(async () =>
                {
                    await this.authenticationService.Value.TestAuthentication();
                    return;
                }));
            }
            catch (Exception ex)
            {
                result.Exception = ex;
                result.Status = DataSourceStatus.CouldNotConnect;
            }

            return result;
        }

        /// <summary>
        /// Sends the serialized request to the metadata endpoint and returns only the Data member
        /// of the deserialized root object.
        /// </summary>
        public async Task<MetadataResponse> ExecuteMetadataRequest(MetadataRequest request, CancellationToken cancellationToken)
        {

            var requestBody = JsonConvert.SerializeObject(request);


            var result = await this.ExecuteApiPostRequest(MetaDataApiRelativeUrl, requestBody, cancellationToken);
            var metadata = JsonConvert.DeserializeObject<RootMetadataResponse>(result);

            return metadata.Data;
        }

        /// <summary>
        /// Builds a two-column Type/Value table from the refresh token's claims; if there is no
        /// refresh token, the table has no rows. Reading the auth service here creates it if it
        /// does not exist yet.
        /// </summary>
        public DataTable RefreshTokenClaims()
        {
            var table = new DataTable("Claims");
            table.Columns.Add("Type", typeof(string));
            table.Columns.Add("Value", typeof(string));
            var claims = this.authenticationService.Value.RefreshToken?.Claims;

            if (claims != null)
            {
                foreach (var claim in claims)
                {
                    table.Rows.Add(new object[] { claim.Type, claim.Value });
                }
            }

            return table;
        }

        /// <summary>
        /// Turns each cache status into an ApiEntity that carries only the name, then hands the
        /// entities to the overload that takes entities.
        /// </summary>
        public override void RefreshPersistentSchemaCache(IEnumerable<EntityCacheStatus> cached, int pauseSeconds = 0)
        {
            var entities = cached.Select(c => new ApiEntity() { Name = c.EntityName });

            this.RefreshPersistentSchemaCache(entities, pauseSeconds);
        }

        /// <summary>
        /// Never throws for a malformed describe result: an empty body, a missing Data or TableType
        /// record, an unknown table type, no primary table or no fields record each log a warning
        /// and return an empty sequence. Network and HTTP errors still propagate from
        /// ExecuteApiPostRequest.
        /// </summary>
        private async Task<IEnumerable<ApiEntityField>> GetColumnsForEntityUsingDescribeApi(string entityName)
        {
            IEnumerable<ApiEntityField> result = Enumerable.Empty<ApiEntityField>();

            var logger = IocContainer.Instance.Get<IOldLogger>();

            var endpt = DescribeApiRelativeUrl.Replace("{table}", entityName);
            // A body of "{}" is sent because ExecuteApiPostRequest attaches no content for an
            // empty body.
            var apiResult = await ExecuteApiPostRequest(endpt, "{}", new CancellationToken());
            if (string.IsNullOrWhiteSpace(apiResult))
            {
                logger.Warn<PritenexApiDataSource>($"Could not retrieve the columns for entity '{entityName}': the result returned was empty.");
            }
            else
            {
                var resultJObj = JObject.Parse(apiResult);
                var data = ApiResultParser.Data(resultJObj);
                if (data is null)
                {
                    logger.Warn<PritenexApiDataSource>($"Could not retrieve the columns for entity '{entityName}': the result contained no Data record.");
                }
                else
                {
                    var tableType = data is not null ? TableSchemasApiResultParser.TableType(data) : null;
                    if (tableType is null)
                    {
                        logger.Warn<PritenexApiDataSource>($"Could not retrieve the columns for entity '{entityName}': the result contained no TableType record.");
                    }
                    else
                    {
                        // For these plain table types, the response does not identify a primary
                        // table, so the requested entity itself is treated as primary.
                        TableSchemasApiResultParser.MetaDataTableType[] allowableTableTypes =
                        {
                            TableSchemasApiResultParser.MetaDataTableType.Main,
                            TableSchemasApiResultParser.MetaDataTableType.Summary,
                            TableSchemasApiResultParser.MetaDataTableType.Header,
                            TableSchemasApiResultParser.MetaDataTableType.Detail,
                        };

                        string primaryTable = null;
                        // The lookups below use null-conditional chains, so missing join or
                        // header-detail metadata leaves primaryTable null, which is then reported
                        // by the warning that follows.
                        if (tableType == TableSchemasApiResultParser.TableTypeString(TableSchemasApiResultParser.MetaDataTableType.Join))
                        {
                            //  Primary table is identified by the "Primary" tag, which implies that this view is a JOIN
                            primaryTable = TableSchemasApiResultParser.JoinTablesMetaData(data)?.PrimaryJoinTable()?.TableName();
                        }
                        else if (tableType == TableSchemasApiResultParser.TableTypeString(TableSchemasApiResultParser.MetaDataTableType.HeaderDetail))
                        {
                            //  Primary table is identified by the "Primary" tag, which implies that this view represents a Header -> Detail relation
                            primaryTable = TableSchemasApiResultParser.HeaderDetailMetadata(data)?.HeaderTable()?.TableName();
                        }
                        else if (allowableTableTypes.Where(t => TableSchemasApiResultParser.TableTypeString(t) == tableType).Any())
                        {
                            //  If none of the above, just use the entity that was passed, since there's no way to tell the difference between main, header, detail, summary
                            primaryTable = entityName;
                        }
                        else
                        {
                            logger.Warn<PritenexApiDataSource>($"When retrieving the columns for entity '{entityName}': the table type of '{tableType}' was not recognized.");
                        }

                        if (string.IsNullOrWhiteSpace(primaryTable))
                        {
                            logger.Warn<PritenexApiDataSource>($"When retrieving the columns for entity '{entityName}': the primary table was not identified.");
                        }
                        else
                        {
                            var fields = TableSchemasApiResultParser.Fields(data);

                            if (fields is null)
                            {
                                logger.Warn<PritenexApiDataSource>($"Could not retrieve the columns for entity '{entityName}': no fields record was found in the result.");
                            }
                            else
                            {
                                var compositeFields = TableSchemasApiResultParser.CompositeFields(data);

                                List<ApiEntityField> resultFields = new List<ApiEntityField>();

                                // One field can yield several columns, using the composite field
                                // definitions. Columns from the primary table are kept as they
                                // are; columns from any other table are prefixed. For example,
                                // table Customer and column Name give ColumnName "Customer_Name"
                                // and SelectClauseSyntax "Customer$Name", and ResultPath gets the
                                // same "Customer$" prefix.
                                foreach (var field in fields.Children())
                                {
                                    //  Exclude any table in the result that is part of an application and not for general use
                                    if (!TableSchemasApiResultParser.IsWorkField(field))
                                    {
                                        var columns = columnParser.ParseColumnMetaData(field, compositeFields);
                                        var fieldTable = TableSchemasApiResultParser.TableName(field);
                                        if (fieldTable != primaryTable)
                                        {
                                            foreach (var col in columns)
                                            {
                                                col.Caption = col.Caption;
                                                col.ColumnName = fieldTable + "_" + col.ColumnName;
                                                col.SelectClauseSyntax = fieldTable + "$" + col.SelectClauseSyntax;
                                                col.ResultPath = fieldTable + "$" + col.ResultPath;
                                            }
                                        }
                                        resultFields.AddRange(columns);
                                    }
                                }
                                result = resultFields;
                            }
                        }
                    }
                }
            }
            return result;
        }




        /// <summary>
        /// Order matters: the token is refreshed before ApplyDefaultHeaders, because that method
        /// requires an access token to exist. A body that is null or whitespace sends the POST with
        /// no content at all.
        /// </summary>
        private async Task<string> ExecuteApiPostRequest(string path, string body, CancellationToken cancellationToken)
        {
            Contract.RequiresNotNullOrEmpty(path, nameof(path));
            await this.EnsureAccessTokenIsValid();
            var uri = UriUtilities.CreateUri(this.authenticationService.Value.EnvironmentUrl, path);
            var request = new HttpRequestMessage(HttpMethod.Post, uri);
            ApplyDefaultHeaders(request);

            if (!string.IsNullOrWhiteSpace(body))
            {
                var content = new StringContent(body);
                // StringContent defaults to text/plain with a UTF-8 charset; only the media type
                // is replaced, so the charset parameter is kept.
                content.Headers.ContentType.MediaType = @"application/json";
                request.Content = content;
            }

            try
            {
                var apiResponse = await this.httpClient.SendAsync(request, cancellationToken);
                return await ProcessApiResponse(apiResponse, body);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (DataSourceException)
            {
                throw;
            }
            catch (Exception ex)
            {
                if (ex.TryGetExceptionOfType(out DataSourceException dse))
                {
                    throw dse;
                }
                throw new PritenexException(ex.Message, this.Name, ex);
            }
        }

        /// <summary>
        /// A success status returns the raw body text. Any other status is passed, together with
        /// the request body, to the error handler; null is returned only if that handler returns
        /// without throwing.
        /// </summary>
        private async Task<string> ProcessApiResponse(HttpResponseMessage apiResponse, string requestBody)
        {
            string result = null;

            if (apiResponse.IsSuccessStatusCode)
            {
                result = await apiResponse.Content.ReadAsStringAsync();
            }
            else
            {
                await PritenexApiErrorHandler.ThrowError(this, apiResponse, requestBody);
            }

            return result;
        }



        /// <summary>
        /// Authenticates again only when the service reports that it should, so most calls reuse
        /// the token they already have.
        /// </summary>
        private async Task EnsureAccessTokenIsValid()
        {
            if (this.authenticationService.Value.ShouldReauthenticate())
            {
                await this.authenticationService.Value.AuthenticateAsync();
            }
        }

        /// <summary>
        /// Every request asks for JSON and carries the current access token's raw text as a bearer
        /// credential.
        /// </summary>
        private void ApplyDefaultHeaders(HttpRequestMessage request)
        {
            Contract.RequiresNotNull(this.authenticationService.Value.AccessToken, "AuthService has no valid Access Token.");
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(@"application/json"));
            request.Headers.Authorization = new AuthenticationHeaderValue(@"Bearer", this.authenticationService.Value.AccessToken.RawData);
        }

        /// <summary>
        /// The factory is given this data source and the same HttpClient, so authentication and
        /// data calls share one client.
        /// </summary>
        private PritenexAuthService CreatePritenexAuthService()
        {
            var serviceFactory = IocContainer.Instance.Get<PritenexAuthServiceFactory>();
            return serviceFactory.CreatePritenexAuthService(this, this.httpClient);
        }



        /// <summary>
        /// Disposes the base and the lookup cache only for an explicit dispose that has not already
        /// happened.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    base.Dispose(disposing);
                    ListLookupCache.Dispose();
                }
            }
        }

    }

    /// <summary>
    /// Query-dialect settings for this source: filters are JSON fragments, identifiers are
    /// double-quoted, and non-main tables are addressed through prefixed aliases.
    /// </summary>
    public class PritenexApiDataSourceProperties : DataSourceProperties
    {
        /// <summary>
        /// Both prefixes are prepended in FormatColumnIdentifier and FormatComponentPartIdentifier
        /// below.
        /// </summary>
        private const string TableLookupPrefix = @"$sl_";
        private const string ComponentPrefix = @"$ex_";

        public override string MultipleCharacterWildCard => @"*";

        /// <summary>
        /// Only the multi-character wildcard is supported; asking for a single-character wildcard
        /// throws.
        /// </summary>
        public override string SingleCharacterWildCard
        {
            get
            {
                throw new FeatureNotSupportedInPritenexException("SingleCharacterWildCard");
            }
        }

        public PritenexApiDataSourceProperties()
        {
            // Identifiers are wrapped in double quotes, so Amount becomes "Amount". An empty
            // boolean delimiter lets QuoteValue emit bare true and false literals.
            this.IdentifierFormatString = @"""{0}""";
            this.StringColumnDelimiter = @"""";
            this.BooleanColumnDelimiter = @"";
            this.ApiComponentFieldSeparator = ":";
            this.MinDate = new DateTime(1, 1, 1);
            this.AllowWildcardWithNumericType = false;

        }

        /// <summary>
        /// Only the date part is written, in quotes and in yyyy-MM-dd form, so any time of day is
        /// dropped; this matches the StripTime template passing its argument through.
        /// </summary>
        public override string ApplyDelimitersToDateTime(DateTime value)
        {
            return $"\"{value.ToString("yyyy-MM-dd")}\"";
        }

        public override string FormatCommandParameterName(string parameterName)
        {
            throw new FeatureNotSupportedInPritenexException("Command parameters");
        }

        public override string Template(SetFunction function)
        {
            string result = null;
            switch (function)
            {
                case SetFunction.Sum:
                    result = @"@sum:{0}";
                    break;
                case SetFunction.Count:
                    result = @"@count:{0}";
                    break;
                default:
                    throw new InvalidOperationException($"Set function has not been implemented: {function.ToString()}");
            }
            return result;
        }
        /// <summary>
        /// Doubled braces are string.Format escapes. Between on Amount with 1 and 10 becomes
        /// {"$and": [{"Amount": {"$gte": 1}}, {"Amount": {"$lte": 10}}]}, and IsNull on Amount
        /// becomes { "Amount": { "$empty": null }}. Length, Trim and any function without a
        /// template throw.
        /// </summary>
        public override string Template(DataSourceFunctions function)
        {
            switch (function)
            {
                case DataSourceFunctions.IsNotNull:
                    return "{{ \"{0}\": {{ \"$notempty\": null }}}}";
                case DataSourceFunctions.IsNull:
                    return "{{ \"{0}\": {{ \"$empty\": null }}}}";
                case DataSourceFunctions.Length:
                    throw new FeatureNotSupportedInPritenexException("Data Source Function Template " + function.ToDescription());
                case DataSourceFunctions.Trim:
                    throw new FeatureNotSupportedInPritenexException("Data Source Function Template " + function.ToDescription());
                case DataSourceFunctions.Like:
                    return @"{{ ""{0}"":  {{ ""$like"": {1}}}}}";
                case DataSourceFunctions.Between:
                    return "{{\"$and\": [{{\"{0}\": {{\"$gte\": {1}}}}}, {{\"{0}\": {{\"$lte\": {2}}}}}]}}";
                case DataSourceFunctions.StripTime:
                    return "{0}";
                default:
                    throw new FeatureNotSupportedInPritenexException("DataSource function has not been implemented: " + function.ToString());
            }
        }


        public override string FormatIdentifierForColumn(Entity tableView)
        {
            throw new FeatureNotSupportedInPritenexException("FormatIdentifierForColumn");
        }

        /// <summary>
        /// A column of the main table is used bare. A column of a joined table gets the lookup
        /// prefix plus the table alias, so alias c1 and column Name give "$sl_c1_Name".
        /// </summary>
        public override string FormatColumnIdentifier(Entity table, string column)
        {
            if (table.MainTableInQuery)
            {
                return column;
            }
            return TableLookupPrefix + table.Alias + "_" + column;
        }

        /// <summary>
        /// For the main table, the component's select syntax gets the component prefix. Other
        /// tables use the same lookup-prefix form as FormatColumnIdentifier.
        /// </summary>
        public override string FormatComponentPartIdentifier(Entity table, ApiComponentField apiComponentField)
        {
            string result = string.Empty;

            if (table.MainTableInQuery)
            {
                result += ComponentPrefix + apiComponentField.SelectClauseSyntax;
            }
            else
            {
                result += TableLookupPrefix + table.Alias + "_" + apiComponentField.SelectClauseSyntax;
            }

            return result;
        }

        /// <summary>
        /// The entity name is returned raw, without IdentifierFormatString's quotes.
        /// </summary>
        public override string FormatTableIdentifier(Entity entity)
        {
            return entity.Name;
        }

        /// <summary>
        /// Booleans become lower-case true or false with the empty boolean delimiter. Strings go
        /// through JsonConvert.ToString with a double-quote delimiter, which escapes quotes,
        /// backslashes and control characters, so O"Brien becomes "O\"Brien". All other types use
        /// the base quoting.
        /// </summary>
        public override string QuoteValue(Type columnType, Variant value)
        {
            string result = null;
            if (columnType == typeof(bool))
            {
                var delimiter = this.BooleanColumnDelimiter;
                var content = value.GetValueAsBoolean().ToString().ToLower();
                result = $@"{delimiter}{content}{delimiter}";
            }
            else if (columnType == typeof(string))
            {
                //Newtonsoft.Json.JsonConvert.ToString() will escape any special chars
                result = JsonConvert.ToString(value.GetValueAsString(), this.StringColumnDelimiter[0]);
            }
            else
            {
                result = base.QuoteValue(columnType, value);
            }
            return result;
        }
    }



}

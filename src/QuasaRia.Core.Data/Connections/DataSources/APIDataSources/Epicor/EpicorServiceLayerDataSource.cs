/*
 * Talks to an Epicor OData REST service by creating temporary BAQs, running them with query-string
 * parameters and then deleting them. Every request is built by BuildRequest, which fills the
 * company and query name into a relative URL and adds Basic credentials, the API key header and
 * the stored cookies. Authenticate must succeed before ExecuteQueryAsync creates anything. Column
 * discovery builds one parameterised schema BAQ over Ice.ZDataField, runs it once per table, and
 * reuses those results to resolve the columns of views parsed with the T-SQL parser. Failed HTTP
 * steps become DataSourceException through BuildError, which uses FindError to read the service's
 * JSON error bodies; BAQ names come from MakeBAQName and start with FC, which RemoveOldQueries
 * relies on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Columns.Api.Epicor;
using QuasaRia.Core.Data.Columns.Calculated;
using QuasaRia.Core.Data.Connections.DataSources.Errors;
using QuasaRia.Core.Data.Connections.DatabaseConnections.SqlServer;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Settings;
using QuasaRia.Core.Utilities;
using IO.Swagger.Model;
using Microsoft.Extensions.Logging;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Epicor
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public partial class EpicorServiceLayerDataSource : ApiDataSource, IHasSqlDialect
    {
        /// <summary>
        /// ExecuteQueryAsync reads the name of the BAQ to create, run and delete from the parameter
        /// with this name, so every query run through it must carry one.
        /// </summary>
        public const string QuasaRiaQueryNameParameterIdentifier = "FCQ";
        /// <summary>
        /// Appended to a table name to form the UDTableName parameter, so Customer gives
        /// Customer_UD; a discovered row whose DataTableID ends with it marks its column as user
        /// defined.
        /// </summary>
        public const string userDefinedTableNameSuffix = "_UD";

        /// <summary>
        /// The logger and settings are resolved while the instance is being constructed, so the
        /// static factory and the container have to be set up before any instance is created,
        /// including one made by deserialization.
        /// </summary>
        private readonly ILogger<EpicorServiceLayerDataSource> logger = StaticLoggerFactory.CreateLogger<EpicorServiceLayerDataSource>();
        private readonly IAppSettings appSettings = IocContainer.Instance.Get<IAppSettings>();
        /// <summary>
        /// Sent as the Cookie header on every request that BuildRequest builds; it starts empty.
        /// </summary>
        private List<string> authenticationCookies = new List<string>();

        #region Constant endpoints
        /// <summary>
        /// Serialized through the private field; BuildRequest joins this base address to each
        /// relative endpoint with UriUtilities.CreateUri.
        /// </summary>
        [JsonProperty]
        private string endpointUrl;
        public string EndpointUrl
        {
            get
            {
                return endpointUrl;
            }

            set
            {
                endpointUrl = value;
            }
        }
        /// <summary>
        /// Endpoints with '/' at the start and no '/' on the end.
        /// </summary>
        private const string LoginApiRelativeUrl = "/api/v2/odata/{Company}/Ice.BO.DynamicQuerySvc";
        /// <summary>
        /// CreateBAQ posts definitions to this URL, RunBAQ sends a GET to the execute URL and
        /// DeleteBAQ posts the query ID to the delete URL; the login URL is only fetched by
        /// Authenticate, where an OK status counts as a successful login.
        /// </summary>
        private const string CreateQueryRelativeUrl = "/api/v2/odata/{Company}/Ice.BO.BAQDesignerSvc/UpdateExt";
        /// <summary>
        /// {QueryName} appears only in this URL; BuildRequest fills it only when it is given a
        /// non-empty query name, and replaces {Company} with DefaultCompany in every URL.
        /// </summary>
        private const string ExecuteQueryRelativeUrl = "/api/v2/odata/{Company}/BaqSvc/{QueryName}/Data";
        private const string DeleteQueryRelativeUrl = "/api/v2/odata/{Company}/Ice.BO.BAQDesignerSvc/DeleteByID";
        #endregion
        /// <summary>
        /// Sent unchanged on every request as the x-api-key header.
        /// </summary>
        [JsonProperty]
        public string XApiKey { get; set; }
         /// <summary>
         /// Company code that BuildRequest puts into every endpoint URL and that is stamped on
         /// every row of each BAQ built here.
         /// </summary>
         [JsonProperty]
        public string DefaultCompany { get; set; }


        /// <summary>
        /// These properties will be converted to normal username and encrypted password fields once loaded from
        /// the SecureJsonSerializer (this class mimics the normal classes in the QuasaRia serializer).
        /// </summary>
        [JsonProperty("EpicorFCUsername")]
        [Obsolete]
        public string EpicorFCUsernameObsolete { get; set; }

        [JsonProperty("EpicorFCPassword")]
        [Obsolete]
        public string EpicorFCPasswordObsolete { get; set; }

        public override bool CanDiscoverIndividualEntities
        {
            get
            {
                return false;
            }
        }

        public override bool CanStripTimeValuesInQuery { get { return false; } }
        /// <summary>
        /// The T-SQL dialect is passed to the shared helpers for aggregates, calculated columns and
        /// view expressions, and it is also the key used to read a view's expression during column
        /// discovery.
        /// </summary>
        public virtual SqlDialect SqlDialect => SqlDialect.TSql;

        /// <summary>
        /// The SQL Server database properties supply the AdjustQuery step that ExecuteQueryAsync
        /// applies to every query before the BAQ is created.
        /// </summary>
        public EpicorServiceLayerDataSource() : base()
        {
            // This data source type is limited to a SQL Server DOM or MDO/MDS.
            this.DataSourceProperties = new SqlServerDatabaseProperties();
            this.UseSchemaMetaDataCacheOnServer = true;
        }

        /// <summary>
        /// Clears BAQs that the current user authored. It lists their IDs by running a BAQ over
        /// Ice.QueryHdr through ExecuteQuery, keeps the IDs that begin with FC, and then awaits a
        /// delete for each one in turn.
        /// </summary>
        public async Task RemoveOldQueries()
        {
            // Get columns for the QueryHdr table, this is used during the SQLToBAQ process.
            Table entity = new Table("Ice", "QueryHdr");
            // Loads the QueryHdr columns so that the sub-query builder can look up the data types
            // of QueryID and AuthorID while it converts the SQL below.
            this.GetEntityMetaData(entity);

            // The listing query gets its own FC name; that name is passed as the FCQ parameter and
            // is left out of the delete list.
            string queryName = this.MakeBAQName("CleanUp");

            // Generate the list of queries to be deleted.
            string sql = @"select qh.QueryID from Ice.QueryHdr qh where qh.AuthorID = '" + this.username?.Replace("'", "''") + "'";
            // The author is spliced into the SQL as a literal with each single quote doubled, so a
            // username such as ab'c becomes 'ab''c'.
            EpicorSubQueryBuilder sub = new EpicorSubQueryBuilder(this) { ColumnDatatypeLookupEntity = entity };
            sub.Baq = new EpicorBAQ(this.DefaultCompany, queryName, this.username, "Generate query cleanup list", false);
            sub.Parse(sql);
            // The same Parse then ProcessRootSubQuery sequence is used by SQLToBAQ, and ToJson is
            // read only after both steps have run.
            sub.ProcessRootSubQuery();

            string baqJson = sub.Baq.ToJson();

            // Run the BAQ.
            QueryParameterCollection queryParameters = new QueryParameterCollection(this);
            // Without this FCQ parameter, ExecuteQueryAsync would have no name for the BAQ it
            // creates, runs and deletes.
            queryParameters.AddParameter(QuasaRiaQueryNameParameterIdentifier, new Variant(queryName), typeof(string));

            // This call runs without a cancellation token; the rows of the JSON text it returns
            // are read from the 'value' array below.
            string unparsedResult = this.ExecuteQuery(baqJson, queryParameters, CancellationToken.None);

            // Put generated names into a list of strings.
            List<string> queryIDs = new List<string>();
            // Each element of 'value' is one QueryHdr row, and only its QueryID is used.
            IJEnumerable<JToken> items = JObject.Parse(unparsedResult)["value"].Children();
            if (items.Count() > 0)
            {
                foreach (var item in items)
                {
                    string queryID = item["QueryID"].ToString();
                    // The listing query's own ID is skipped, and only IDs whose first two
                    // characters are FC, the prefix that MakeBAQName always produces, are queued
                    // for deletion.
                    if (queryID != queryName)
                    {
                        if (queryID.Substring(0, 2) == "FC")
                        {
                            // Found one.
                            queryIDs.Add(queryID);
                        }
                    }
                }
            }

            // Delete the selected BAQs.
            foreach (string item in queryIDs)
            {
                // DeleteBAQ returns its error instead of throwing, and the result is not checked
                // here, so one failed delete does not stop the remaining ones.
                await this.DeleteBAQ(item);
            }
        }

        /// <summary>
        /// Delegates to the shared dialect helpers and passes this data source along with the
        /// arguments.
        /// </summary>
        public override string AggregateColumn(SetFunction function, Column column, string alias)
        {
            return new IHasSqlDialectHelpers().AggregateColumn(function, column, alias, this);
        }

        /// <summary>
        /// Only the T-SQL dialect is passed to the helper here, not the data source.
        /// </summary>
        public override string CalculatedColumnExpression(CalculatedColumn calculatedColumn)
        {
            return new IHasSqlDialectHelpers().CalculatedColumnExpression(calculatedColumn, this.SqlDialect);
        }

        /// <summary>
        /// No access check is made: every entity name is reported as accessible.
        /// </summary>
        public override bool EntityAccessible(string entityName)
        {
            return true;
        }

        /// <summary>
        /// Blocking wrapper: it runs the async discovery on the thread pool and waits on Result, so
        /// failures arrive wrapped in an AggregateException; each EpicorColumn list is then widened
        /// to Column.
        /// </summary>
        public override Dictionary<Entity, IEnumerable<Column>> GetEntityMetaDataFromDataSource(IEnumerable<Entity> entities)
        {
            return Task.Run(async () =>
            {
                return await this.GetEntityMetaDataFromDataSourceAsync(entities);
            }).Result.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Cast<Column>());
        }

        /// <summary>
        /// Creates one schema BAQ and runs it once per table with that table's parameters. It then
        /// derives view columns from each view's T-SQL by matching select-list aliases against the
        /// discovered table columns, and finally deletes the BAQ. Results are keyed by entity, and
        /// views without AutoDiscoverFields get no entry.
        /// </summary>
        private async Task<Dictionary<Entity, IEnumerable<EpicorColumn>>> GetEntityMetaDataFromDataSourceAsync(IEnumerable<Entity> entities)
        {
            Dictionary<Entity, IEnumerable<EpicorColumn>> result = new Dictionary<Entity, IEnumerable<EpicorColumn>>();

            string queryName = this.MakeBAQName("Schema");
            // The definition is built once; every GetTableColumnsBAQ call runs it under queryName,
            // and the same name is deleted at the end.
            string baqJson = BuildColumnDiscoveryJson(queryName);

            // Run the BAQ.
            using (HttpResponseMessage createQueryResponse = await this.CreateBAQ(baqJson))
            {
                Exception apiError = null;
                // CreateBAQ already throws when the response body carries an error, so this check
                // covers responses with a plain non-OK status.
                if (createQueryResponse.StatusCode == HttpStatusCode.OK)
                {
                    // Get columns for each table from the baq results.
                    foreach (Table table in entities.OfType<Table>())
                    {
                        List<EpicorColumn> columns = new List<EpicorColumn>();
                        try
                        {
                            // A DataSourceException from a run is captured and rethrown straight
                            // away, so the first failing table ends the whole discovery.
                            columns = await this.GetTableColumnsBAQ(table, queryName, baqJson);
                        }
                        catch (DataSourceException error)
                        {
                            apiError = error;
                        }
                        if (apiError != null)
                        {
                            throw apiError;
                        }
                        result[table] = columns;
                    }

                    // Views are handled after all tables, so that columns already fetched for a
                    // table can be reused instead of running the BAQ again.
                    foreach (View view in entities.OfType<View>())
                    {
                        // Only views flagged for auto discovery are examined.
                        if (view.AutoDiscoverFields)
                        {
                            IList<ParseError> parseErrors;

                            TSql140Parser parser = new TSql140Parser(false);
                            // The view's T-SQL expression is parsed with TSql140Parser with quoted
                            // identifiers turned off; the parsed script drives both the table list
                            // and the alias map.
                            TSqlScript script = parser.Parse(new StringReader(view.Expressions[SqlDialect.TSql]), out parseErrors) as TSqlScript;

                            // tableList holds each FROM table with its alias, and viewColumnData
                            // maps each output alias to its source column name, or to * for star
                            // selects.
                            List<Table> tableList = this.TableListFromView(script);
                            Dictionary<string, string> viewColumnData = this.ColumnListFromView(script, tableList);

                            List<EpicorColumn> columns = new List<EpicorColumn>();
                            // Columns are gathered table by table, and AddIfDoesntExist keeps the
                            // first column of each name, so a name found in an earlier table of
                            // tableList wins over a later one.
                            foreach (Table table in tableList)
                            {
                                EpicorColumn column = null;
                                IEnumerable<EpicorColumn> tableColumns = null;
                                // A table already found in the table pass is reused; otherwise the
                                // schema BAQ is run for it here.
                                if (result.ContainsKey(table))
                                {
                                    tableColumns = result[table];
                                }
                                else
                                {
                                    try
                                    {
                                        tableColumns = await this.GetTableColumnsBAQ(table, queryName, baqJson);
                                    }
                                    catch (DataSourceException error)
                                    {
                                        apiError = error;
                                    }
                                    if (apiError != null)
                                    {
                                        throw apiError;
                                    }
                                }

                                foreach (string columnAlias in viewColumnData.Keys)
                                {
                                    // A star entry expands to every column of the current table,
                                    // but only when the alias before '.*' names this same table.
                                    if (columnAlias.Contains("*"))
                                    {
                                        // All columns in this table.

                                        Table matchedTable = table;
                                        string tableAlias = matchedTable.Alias;

                                        // Note --> we dont use the column name as we may have a calulated column alias that has the pattern "name.*"
                                        int index = columnAlias.IndexOf('.');
                                        // Only qualified stars are accepted: a bare * has no '.',
                                        // so it is rejected below.
                                        if (index >= 0)
                                        {
                                            // If the table portion of the expression matches then this column can be added.
                                            tableAlias = columnAlias.Substring(0, columnAlias.IndexOf("."));
                                            // Example: for select c.* from Erp.Customer c join
                                            // Erp.Orders o on ..., the key c.* gives tableAlias c,
                                            // which matches only the Customer entry of tableList.
                                            matchedTable = tableList.FirstOrDefault(t => t.Alias == tableAlias);
                                        }
                                        else
                                        {
                                            throw new FeatureNotSupportedInDataSourceException("Where a view uses a 'select *', the * must be prefixed with the table alias, eg 'select c.*': "
                                                + table.GetType().Name + " " + table.Name, this.Name);
                                        }

                                        // Both name and alias must match, so a table joined twice
                                        // under different aliases expands only for the alias that
                                        // is given.
                                        if (matchedTable.Name == table.Name && matchedTable.Alias == tableAlias)
                                        {
                                            foreach (EpicorColumn tc in tableColumns)
                                            {
                                                AddIfDoesntExist(view, columns, tc);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A normal column. Match on column aliases.
                                        column = tableColumns.FirstOrDefault(tc => (tc.ColumnName == columnAlias));

                                        // The alias is tried first as a column name. If that
                                        // fails, the underlying column name is tried: c.CustNum as
                                        // Num finds no column called Num, so CustNum is cloned and
                                        // renamed Num.
                                        if (column == null)
                                        {
                                            // Otherwise restrict the search to the named column only.
                                            column = tableColumns.FirstOrDefault(tc => (tc.ColumnName == viewColumnData[columnAlias]));

                                            // Cloning leaves the discovered table column
                                            // unchanged, while the copy takes the view's alias as
                                            // its name.
                                            if (column != null)
                                            {
                                                // When the column name doesn't match or no alias is used, use the alias as the column.
                                                column = (EpicorColumn)column.Clone();
                                                column.ColumnName = columnAlias;
                                            }
                                        }
                                        if (column != null)
                                        {
                                            AddIfDoesntExist(view, columns, column);
                                        }
                                    }
                                }
                                tableColumns = null;
                            }
                            // Each view's list holds clones whose Table is the view itself, set by
                            // AddIfDoesntExist.
                            result[view] = columns;
                        }
                    }

                    // Cleanup, we assume the BAQ can be deleted.
                    apiError = await this.DeleteBAQ(queryName);
                }
                else
                {
                    // A plain non-OK create status becomes the error that is thrown below.
                    apiError = await this.BuildError(createQueryResponse);
                }
                // A delete error is thrown here too, even when every entity's columns were found.
                if (apiError != null)
                {
                    throw apiError;
                }
            }
            return result;
        }

        /// <summary>
        /// Adds a clone of the column, re-parented to the view, unless a column with the same name
        /// (exact, case-sensitive match) is already listed. Cloning keeps the table's own column,
        /// which may also be in the result, pointing at its table.
        /// </summary>
        private void AddIfDoesntExist(View view, List<EpicorColumn> columnList, EpicorColumn columnToAdd)
        {
            if (!columnList.Any(c => c.ColumnName == columnToAdd.ColumnName))
            {
                columnToAdd = (EpicorColumn)columnToAdd.Clone();
                columnToAdd.Table = view;
                columnList.Add(columnToAdd);
            }
        }

        /// <summary>
        /// Runs the schema BAQ for one table and turns its rows into columns; an entity that is not
        /// a Table gives an empty list.
        /// </summary>
        private async Task<List<EpicorColumn>> GetTableColumnsBAQ(Entity table, string queryName, string baqJson)
        {
            List<EpicorColumn> result = new List<EpicorColumn>();
            Table t = table as Table;
            if (t != null)
            {
                // User defined tables are suffixed with '_UD' to identify them.
                QueryParameterCollection queryParameters = new QueryParameterCollection(this);
                // These three names match the parameters declared in BuildColumnDiscoveryJson. For
                // example, Ice.QueryHdr gives TableName=QueryHdr, UDTableName=QueryHdr_UD and
                // SystemCode=ICE.
                queryParameters.AddParameter("TableName", new Variant(table.Name), typeof(string));
                queryParameters.AddParameter("UDTableName", new Variant(table.Name + userDefinedTableNameSuffix), typeof(string));

                // The schema is compared case-insensitively: only ice maps to ICE, and any other
                // schema, such as Erp, maps to ERP.
                string systemCode = t.Schema.ToLowerInvariant() == "ice" ? "ICE" : "ERP";
                queryParameters.AddParameter("SystemCode", new Variant(systemCode), typeof(string));

                // Run the BAQ.
                string unparsedResult = await this.RunBAQ(queryName, queryParameters, baqJson);

                // Put the result into Epicor columns.
                result = ParseColumns(table, unparsedResult).Values.ToList();
            }
            // Empty when the entity is not a Table, or when the BAQ returns no rows that can be
            // used.
            return result;
        }

        /// <summary>
        /// Converts a T-SQL view query into a table entity list where the columns use Table References
        /// of type NamedTableReference (basic references eg `select * from some_table_name a`).
        /// </summary>
        /// <param name="script">Parsed view creation query.</param>
        /// <returns>Table list.</returns>
        private List<Table> TableListFromView(TSqlScript script)
        {
            List<Table> tableList = new List<Table>();
            // Only the first statement of the first batch is read, and it is expected to be a
            // SELECT.
            SelectStatement select = script.Batches.First()?.Statements.First() as SelectStatement;
            switch (select.QueryExpression)
            {
                case QuerySpecification querySpec:
                    // Only the first FROM entry is walked; joined tables are reached through the
                    // join tree beneath it.
                    TableReference table = querySpec.FromClause.TableReferences.First();
                    RecursiveBuildTableListFromQualifiedJoins(table, tableList);
                    break;
                // For UNION, EXCEPT or INTERSECT, only the tables of the first query are
                // collected.
                case BinaryQueryExpression binaryQuerySpec:
                    if (binaryQuerySpec.FirstQueryExpression is QuerySpecification firstQuerySpec)
                    {
                        TableReference tableInBinaryFirstQuery = firstQuerySpec.FromClause.TableReferences.First();
                        RecursiveBuildTableListFromQualifiedJoins(tableInBinaryFirstQuery, tableList);
                    }
                    else
                    {
                        throw new FeatureNotSupportedInDataSourceException(
                            $"Column discover not supported for expression type : {binaryQuerySpec.FirstQueryExpression}",
                            Name);
                    }
                    break;
                // Any other form, such as a parenthesised query, stops discovery with
                // FeatureNotSupportedInDataSourceException.
                default:
                    throw new FeatureNotSupportedInDataSourceException(
                        $"Column discover not supported for expression type : {select.QueryExpression}",
                        Name);
            }

            return tableList;
        }

        /// <summary>
        /// Recursively iterates through the tree produced by the T-SQL parser for SELECT statements and builds up
        /// a list of the referenced tables in the join.
        /// </summary>
        /// <param name="sqlTableOrJoin">Object represenationg the table reference or qualified JOIN (a JOIN of JOINs of tables).</param>
        /// <param name="result">The final list of tables joined in the query (in no particular order - order isn't important for the purposes here).</param>
        private void RecursiveBuildTableListFromQualifiedJoins(object sqlTableOrJoin, List<Table> result)
        {
            switch (sqlTableOrJoin)
            {
                // A QualifiedJoin is a join with an ON clause; either side may itself be a join,
                // which is why the method recurses.
                case QualifiedJoin qualifiedJoin:
                    RecursiveBuildTableListFromQualifiedJoins(qualifiedJoin.FirstTableReference, result);
                    RecursiveBuildTableListFromQualifiedJoins(qualifiedJoin.SecondTableReference, result);
                    break;

                case NamedTableReference namedTableReference:
                    result.Add(this.GetNamedTableRef(namedTableReference));
                    break;

                // Derived tables, cross joins, table-valued functions and any other reference type
                // stop discovery.
                default:
                    throw new FeatureNotSupportedInDataSourceException(
                        "Column discovery not supported for table reference type: "+sqlTableOrJoin.GetType().Name,
                        Name);
            }
        }

        /// <summary>
        /// Expects a schema-qualified name such as Erp.Customer. The alias is copied when present,
        /// because star expansion and column matching for views go by alias.
        /// </summary>
        private Table GetNamedTableRef(NamedTableReference namedTableRef)
        {
            string schemaName = namedTableRef.SchemaObject.SchemaIdentifier.Value;
            string tableName = namedTableRef.SchemaObject.BaseIdentifier.Value;

            Table result = new Table(schemaName, tableName);
            if (namedTableRef.Alias != null)
            {
                result.Alias = namedTableRef.Alias.Value;
            }
            return result;
        }

        /// <summary>
        /// Retrieves a list of column names from a T-SQL query.
        /// </summary>
        /// <param name="script">Parsed T-SQL query.</param>
        /// <param name="tableList">List of tables referenced from the query (used for qualified expressions).</param>
        /// <returns>List of column names.</returns>
        private Dictionary<string, string> ColumnListFromView(TSqlScript script, IEnumerable<Table> tableList)
        {
            SelectStatement select = script.Batches.First()?.Statements.First() as SelectStatement;
            return ColumnListFromView(select.QueryExpression, tableList);
        }

        /// <summary>
        /// Retrieves a list of column names from a T-SQL query using a `QueryExpression` object instead of the whole script
        /// (this is a recursive function).
        /// </summary>
        /// <param name="expression">QueryExpression object from the select statement.</param>
        /// <param name="tableList">List of tables referenced from thef query (used for qualified expressions).</param>
        /// <returns>List of column names.</returns>
        private Dictionary<string, string> ColumnListFromView(QueryExpression expression, IEnumerable<Table> tableList)
        {
            // Maps each output alias to its source column name; star selects map to *, keyed
            // alias.* or bare *. When an alias appears twice, the last one is kept.
            Dictionary<string, string> result = new Dictionary<string, string>();
            switch (expression)
            {
                case QuerySpecification querySpecification:
                    foreach (SelectElement selElement in querySpecification.SelectElements)
                    {
                        switch (selElement)
                        {
                            case SelectScalarExpression scalarExpression:
                                string columnName = "";
                                string columnAlias = scalarExpression.ColumnName?.Value;

                                // Only a plain column reference gives a source name, taken from
                                // its last identifier, so c.CustNum gives CustNum; that name also
                                // becomes the alias when none is written. Other expressions keep
                                // no source name.
                                if (scalarExpression.Expression is ColumnReferenceExpression colRefExpression &&
                                    colRefExpression.ColumnType == ColumnType.Regular)
                                {
                                    columnName = colRefExpression.MultiPartIdentifier.Identifiers.Last().Value;
                                    if (string.IsNullOrEmpty(columnAlias))
                                    {
                                        columnAlias = columnName;
                                    }
                                }

                                result[columnAlias] = columnName;
                                break;

                            case SelectStarExpression starExpression:
                                // The first identifier of the qualifier is used, so c.* gives the
                                // key c.*.
                                string tableSpecifier = starExpression.Qualifier?.Identifiers.First().Value;
                                if (tableSpecifier != null)
                                {
                                    result[$"{tableSpecifier}.*"] = "*";
                                }
                                else
                                {
                                    result["*"] = "*";
                                }
                                break;
                        }
                    }
                    break;
                // Set operations take their column names from the first query only, recursing in
                // case that query is itself a set operation; any other expression type falls
                // through and gives an empty map.
                case BinaryQueryExpression bqe:
                    QueryExpression firstExpression = bqe.FirstQueryExpression;
                    if (firstExpression != null)
                    {
                        foreach (var itemPair in ColumnListFromView(firstExpression, tableList))
                        {
                            result.Add(itemPair.Key, itemPair.Value);
                        }
                    }
                    else
                    {
                        throw new FeatureNotSupportedInDataSourceException(
                            $"Column discover not supported for expression type : {bqe.FirstQueryExpression}",
                            Name);
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// Finds both standard and calculated columns, primarily used to find a AggrByNum entity.
        /// </summary>
        public EpicorColumn FindColumn(string tableName, string columnName, bool getAnyColumn = false)
        {
            // Looks in columnsByEntity for the first entity with this name. With getAnyColumn set,
            // it falls back to the first column of that name on any entity.
            EpicorColumn result = null;
            Column column = null;

            var columns = columnsByEntity.FirstOrDefault(e => e.Key.Name == tableName).Value;
            if (columns != null)
            {
                column = columns.FirstOrDefault(c => c.ColumnName == columnName);
            }
            if (column == null & getAnyColumn)
            {
                column = columnsByEntity.Values.SelectMany(e => e).FirstOrDefault(c => c.ColumnName == columnName);
            }
            result = column as EpicorColumn;
            // A matching column that is not an EpicorColumn, such as a calculated one, is copied
            // into a new EpicorColumn; null is returned when nothing matches.
            if (column != null && result == null)
            {
                // Perhaps return a EpicorColumn that matches column and is calculated.
                result = new EpicorColumn().CopyFrom(column);
            }
            return result;
        }

        private string BuildColumnDiscoveryJson(string queryName)
        {
            string username = this.username;
            // One sub-query GUID ties the sort, where, table, field and attribute rows to the same
            // sub-query; each criterion and control gets a fresh GUID of its own.
            Guid subQueryGuid = Guid.NewGuid();
            IceTablesetsDynamicQueryDesignerRow initialSetupRow = new IceTablesetsDynamicQueryDesignerRow(
                queryID: queryName,
                authorID: username,
                company: this.DefaultCompany,
                description : "Parameterised Query ZField Data"
            );

            IceTablesetsQuerySubQueryDesignerRow subQuery = new IceTablesetsQuerySubQueryDesignerRow(
                company: this.DefaultCompany,
                queryID: queryName,
                subQueryID: subQueryGuid,
                name: "SubQuery1",
                type: "TopLevel"
            );

            IceTablesetsQuerySortByDesignerRow sort1 = new IceTablesetsQuerySortByDesignerRow(
                company: this.DefaultCompany,
                queryID: queryName,
                subQueryID: subQueryGuid,
                tableID: "ZDataField",
                fieldName: "DataTableID"
            );

            IceTablesetsQuerySortByDesignerRow sort2 = new IceTablesetsQuerySortByDesignerRow(
                company: this.DefaultCompany,
                queryID: queryName,
                subQueryID: subQueryGuid,
                tableID: "ZDataField",
                fieldName: "Seq"
            );

            // Where rows are combined in seq order using AndOr and parentheses: the '(' here and
            // the ')' on the second row group the two DataTableID tests, giving (A Or B) And C And
            // D.
            IceTablesetsQueryWhereItemDesignerRow where1 = new IceTablesetsQueryWhereItemDesignerRow(
                company: this.DefaultCompany,
                queryID: queryName,
                subQueryID: subQueryGuid,
                criteriaID: Guid.NewGuid(),
                tableID: "ZDataField",
                fieldName: "DataTableID",
                seq: 1,
                dataType: "nvarchar",
                leftP: "(",
                compOp: "=",
                isConst: true,
                rValue: "@TableName"
            );

            IceTablesetsQueryWhereItemDesignerRow where2 = new IceTablesetsQueryWhereItemDesignerRow(
                company: this.DefaultCompany,
                queryID: queryName,
                subQueryID: subQueryGuid,
                criteriaID: Guid.NewGuid(),
                tableID: "ZDataField",
                fieldName: "DataTableID",
                seq: 2,
                dataType: "nvarchar",
                andOr: "Or",
                compOp: "=",
                isConst: true,
                rValue: "@UDTableName",
                rightP: ")"
            );

            IceTablesetsQueryWhereItemDesignerRow where3 = new IceTablesetsQueryWhereItemDesignerRow(
                company: this.DefaultCompany,
                queryID: queryName,
                subQueryID: subQueryGuid,
                criteriaID: Guid.NewGuid(),
                tableID: "ZDataField",
                fieldName: "DBFieldName",
                seq: 3,
                dataType: "sysname",
                toDataType: "sysname",
                andOr: "And",
                compOp: "<>",
                isConst: true,
                rValue: ""
            );

            IceTablesetsQueryWhereItemDesignerRow where4 = new IceTablesetsQueryWhereItemDesignerRow(
                company: this.DefaultCompany,
                queryID: queryName,
                subQueryID: subQueryGuid,
                criteriaID: Guid.NewGuid(),
                tableID: "ZDataField",
                fieldName: "SystemCode",
                seq: 4,
                dataType: "nvarchar",
                andOr: "And",
                compOp: "=",
                isConst: true,
                rValue: "@SystemCode"
            );

            // The single table reference shares the tableID ZDataField with every field, sort and
            // where row.
            IceTablesetsQueryTableDesignerRow reference = new IceTablesetsQueryTableDesignerRow(
                company: this.DefaultCompany,
                queryID: queryName,
                subQueryID: subQueryGuid,
                tableID: "ZDataField",
                seq: 1,
                dBSchemaName: "Ice",
                dBTableName: "ZDataField",
                tableType: "DB"
            );

            // Field aliases become the property names of each result row; ParseColumns reads
            // ZDataField_DBFieldName, ZDataField_DataType and ZDataField_DataTableID.
            IceTablesetsQueryFieldDesignerRow field1 = new IceTablesetsQueryFieldDesignerRow(
                company: this.DefaultCompany,
                queryID: queryName,
                subQueryID: subQueryGuid,
                tableID: "ZDataField",
                fieldName: "DataTableID",
                alias: "ZDataField_DataTableID",
                seq: 1,
                dBSchemaName: "Ice",
                dBTableName: "ZDataField",
                dBFieldName: "DataTableID",
                fieldLabel: "DataTable ID"
            );

            IceTablesetsQueryFieldDesignerRow field2 = new IceTablesetsQueryFieldDesignerRow(
                company: this.DefaultCompany,
                queryID: queryName,
                subQueryID: subQueryGuid,
                tableID: "ZDataField",
                fieldName: "DBFieldName",
                alias: "ZDataField_DBFieldName",
                seq: 2,
                dBSchemaName: "Ice",
                dBTableName: "ZDataField",
                dBFieldName: "DBFieldName",
                fieldLabel: "DB Field Name"
            );

            IceTablesetsQueryFieldDesignerRow field3 = new IceTablesetsQueryFieldDesignerRow(
                company: this.DefaultCompany,
                queryID: queryName,
                subQueryID: subQueryGuid,
                tableID: "ZDataField",
                fieldName: "DataType",
                alias: "ZDataField_DataType",
                seq: 3,
                dBSchemaName: "Ice",
                dBTableName: "ZDataField",
                dBFieldName: "DataType",
                fieldLabel: "Data Type"
            );

            IceTablesetsQueryFieldDesignerRow field4 = new IceTablesetsQueryFieldDesignerRow(
                company: this.DefaultCompany,
                queryID: queryName,
                subQueryID: subQueryGuid,
                tableID: "ZDataField",
                fieldName: "Seq",
                alias: "ZDataField_Seq",
                seq: 4,
                dBSchemaName: "Ice",
                dBTableName: "ZDataField",
                dBFieldName: "Seq",
                fieldLabel: "Seq"
            );

            IceTablesetsQueryFieldAttributeDesignerRow attribute1 = new IceTablesetsQueryFieldAttributeDesignerRow(
                company: this.DefaultCompany,
                queryID: queryName,
                subQueryID: subQueryGuid,
                tableID: "ZDataField",
                fieldName: "DataTableID",
                attributeName: "Caption",
                value: "Data Table ID"
            );

            IceTablesetsQueryFieldAttributeDesignerRow attribute2 = new IceTablesetsQueryFieldAttributeDesignerRow(
                company: this.DefaultCompany,
                queryID: queryName,
                subQueryID: subQueryGuid,
                tableID: "ZDataField",
                fieldName: "DataTableID",
                attributeName: "Format",
                value: "x(30)"
            );

            IceTablesetsQueryFieldAttributeDesignerRow attribute3 = new IceTablesetsQueryFieldAttributeDesignerRow(
                company: this.DefaultCompany,
                queryID: queryName,
                subQueryID: subQueryGuid,
                tableID: "ZDataField",
                fieldName: "DataTableID",
                attributeName: "Like",
                value: "ZDataTable.DataTableID"
            );

            IceTablesetsQueryFieldAttributeDesignerRow attribute4 = new IceTablesetsQueryFieldAttributeDesignerRow(
                company: this.DefaultCompany,
                queryID: queryName,
                subQueryID: subQueryGuid,
                tableID: "ZDataField",
                fieldName: "DataTableID",
                attributeName: "ReadOnly",
                value: "true"
            );

            IceTablesetsQueryFieldAttributeDesignerRow attribute5 = new IceTablesetsQueryFieldAttributeDesignerRow(
                company: this.DefaultCompany,
                queryID: queryName,
                subQueryID: subQueryGuid,
                tableID: "ZDataField",
                fieldName: "DataType",
                attributeName: "Caption",
                value: "Data Type"
            );

            IceTablesetsQueryFieldAttributeDesignerRow attribute6 = new IceTablesetsQueryFieldAttributeDesignerRow(
                company: this.DefaultCompany,
                queryID: queryName,
                subQueryID: subQueryGuid,
                tableID: "ZDataField",
                fieldName: "DataType",
                attributeName: "Format",
                value: "x(30)"
            );

            IceTablesetsQueryFieldAttributeDesignerRow attribute7 = new IceTablesetsQueryFieldAttributeDesignerRow(
                company: this.DefaultCompany,
                queryID: queryName,
                subQueryID: subQueryGuid,
                tableID: "ZDataField",
                fieldName: "DBFieldName",
                attributeName: "Caption",
                value: "DB Field"
            );

            IceTablesetsQueryFieldAttributeDesignerRow attribute8 = new IceTablesetsQueryFieldAttributeDesignerRow(
                company: this.DefaultCompany,
                queryID: queryName,
                subQueryID: subQueryGuid,
                tableID: "ZDataField",
                fieldName: "DBFieldName",
                attributeName: "Format",
                value: "x(30)"
            );

            IceTablesetsQueryFieldAttributeDesignerRow attribute9 = new IceTablesetsQueryFieldAttributeDesignerRow(
                company: this.DefaultCompany,
                queryID: queryName,
                subQueryID: subQueryGuid,
                tableID: "ZDataField",
                fieldName: "Seq",
                attributeName: "Caption",
                value: "Seq"
            );

            IceTablesetsQueryFieldAttributeDesignerRow attribute10 = new IceTablesetsQueryFieldAttributeDesignerRow(
                company: this.DefaultCompany,
                queryID: queryName,
                subQueryID: subQueryGuid,
                tableID: "ZDataField",
                fieldName: "Seq",
                attributeName: "Format",
                value: ">>>>9"
            );

            IceTablesetsQueryFieldAttributeDesignerRow attribute11 = new IceTablesetsQueryFieldAttributeDesignerRow(
                company: this.DefaultCompany,
                queryID: queryName,
                subQueryID: subQueryGuid,
                tableID: "ZDataField",
                fieldName: "Seq",
                attributeName: "Like",
                value: "ZDataTable.Seq"
            );

            // The control and parameter rows declare the three BAQ parameters that
            // GetTableColumnsBAQ supplies by name on the run URL.
            IceTablesetsQueryCtrlDesignerRow control1 = new IceTablesetsQueryCtrlDesignerRow(
                company: this.DefaultCompany,
                queryID: queryName,
                controlID: Guid.NewGuid().ToString(),
                dataSource: "TableName",
                dataType: "nvarchar",
                fieldFormat: "x(8)",
                isMandatory: true,
                controlType: "Standard",
                sourceType: 1,
                seq: 1
            );

            IceTablesetsQueryCtrlDesignerRow control2 = new IceTablesetsQueryCtrlDesignerRow(
                company: this.DefaultCompany,
                queryID: queryName,
                controlID: Guid.NewGuid().ToString(),
                dataSource: "UDTableName",
                dataType: "nvarchar",
                fieldFormat: "x(8)",
                isMandatory: true,
                controlType: "Standard",
                sourceType: 1,
                seq: 1
            );

            IceTablesetsQueryCtrlDesignerRow control3 = new IceTablesetsQueryCtrlDesignerRow(
                company: this.DefaultCompany,
                queryID: queryName,
                controlID: Guid.NewGuid().ToString(),
                dataSource: "SystemCode",
                dataType: "nvarchar",
                fieldFormat: "x(8)",
                isMandatory: true,
                controlType: "Standard",
                sourceType: 1,
                seq: 1
            );

            IceTablesetsQueryParameterDesignerRow param1 = new IceTablesetsQueryParameterDesignerRow
            (
                company: this.DefaultCompany,
                queryID: queryName,
                parameterID: "TableName",
                parameterType: "nvarchar"
            );

            IceTablesetsQueryParameterDesignerRow param2 = new IceTablesetsQueryParameterDesignerRow
            (
                company: this.DefaultCompany,
                queryID: queryName,
                parameterID: "UDTableName",
                parameterType: "nvarchar"
            );

            IceTablesetsQueryParameterDesignerRow param3 = new IceTablesetsQueryParameterDesignerRow
            (
                company: this.DefaultCompany,
                queryID: queryName,
                parameterID: "SystemCode",
                parameterType: "nvarchar"
            );

            // The anonymous object's property names become the JSON keys of the dataset that
            // CreateBAQ wraps under 'ds'.
            var dynamicBAQ = new
            {
                DynamicQueryDesignerRow = new IceTablesetsDynamicQueryDesignerRow[] { initialSetupRow },
                Ice_Tablesets_QueryCtrlDesigner_ = new IceTablesetsQueryCtrlDesignerRow[] { control1, control2, control3 },
                Ice_Tablesets_QueryParamDesigner_ = new IceTablesetsQueryParameterDesignerRow[] { param1, param2, param3 },
                Ice_Tablesets_QuerySubQueryDesigner_ = new IceTablesetsQuerySubQueryDesignerRow[] { subQuery },
                Ice_Tablesets_QuerySortByBuilder_ = new IceTablesetsQuerySortByDesignerRow[] { sort1, sort2 },
                Ice_Tablesets_QueryWhereBuilder_ = new IceTablesetsQueryWhereItemDesignerRow[] { where1, where2, where3, where4 },
                Ice_Tablesets_QueryTableReference_ = new IceTablesetsQueryTableDesignerRow[] { reference },
                Ice_Tablesets_QueryField_ = new IceTablesetsQueryFieldDesignerRow[] { field1, field2, field3, field4 },
                Ice_Tablesets_QueryFieldAttribute_ = new IceTablesetsQueryFieldAttributeDesignerRow[] { attribute1, attribute2, attribute3, attribute4, attribute5, attribute6, attribute7, attribute8, attribute9, attribute10, attribute11 }
            };
            return JsonConvert.SerializeObject(dynamicBAQ, Newtonsoft.Json.Formatting.Indented);
        }

        /// <summary>
        /// Turns the schema BAQ's JSON into columns keyed by name, with keys compared ignoring
        /// case.
        /// </summary>
        private Dictionary<string, EpicorColumn> ParseColumns(Entity entity, string jsonDataTable)
        {
            Dictionary<string, EpicorColumn> result = new Dictionary<string, EpicorColumn>(StringComparer.InvariantCultureIgnoreCase);
            // An empty body gives no columns; a warning is logged only when the entity expects
            // auto discovery.
            if (string.IsNullOrWhiteSpace(jsonDataTable))
            {
                if (entity.AutoDiscoverFields)
                {
                    logger.LogWarning("Could not retrieve the table columns for table: '{EntityName}'.", entity.Name);
                }
            }
            else
            {
                IJEnumerable<JToken> items = JObject.Parse(jsonDataTable)["value"].Children();
                if (items.Any())
                {
                    foreach (var item in items)
                    {
                        string columnName = item["ZDataField_DBFieldName"].ToString();
                        string baqDataType = item["ZDataField_DataType"].ToString();
                        try
                        {
                            // CSharpType returns null for varbinary, which skips the column. For
                            // unknown types it throws, and that exception is caught below, so one
                            // bad column does not stop the rest.
                            var systemType = CSharpType(baqDataType);
                            if (systemType != null)
                            {
                                // Override variant type to a date for these columns.
                                var columnVariantType = baqDataType == "date" ? VariantType.Date : systemType.ToVariantType();

                                // Each column gets its own clone of the entity, so changing a
                                // column's table does not touch the caller's entity.
                                EpicorColumn column = new EpicorColumn((Entity)entity.Clone(), columnName)
                                {
                                    DataSourceDataType = systemType,
                                    VariantType = columnVariantType
                                };
                                column.IsUserDefined = item["ZDataField_DataTableID"].ToString().EndsWith(userDefinedTableNameSuffix);
                                // A later row with the same name, compared ignoring case, replaces
                                // the earlier one.
                                result[column.ColumnName] = column;
                            }
                        }
                        catch (FeatureNotSupportedInDataSourceException error)
                        {
                            logger.LogWarning(error, "Can't use column: '{ColumnName} in {EntityName}'.", columnName, entity.Name);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Converts SQL into a BAQ through the sub-query builder, using table for data type
        /// lookups, and returns the new FC name through queryName. The BAQ is only built here;
        /// nothing is sent to the server.
        /// </summary>
        public EpicorSubQueryBuilder SQLToBAQ(string query, Entity table, out string queryName)
        {
            queryName = this.MakeBAQName("Sql");

            // Convert SQL to collection of query objects.
            string sql = query;
            EpicorSubQueryBuilder sub = new EpicorSubQueryBuilder(this) { ColumnDatatypeLookupEntity = table };
            sub.Baq = new EpicorBAQ(this.DefaultCompany, queryName, this.username, "FC System SQL", true);
            sub.Parse(sql);
            sub.ProcessRootSubQuery();

            return sub;
        }

        public string MakeBAQName(string nameInfo)
        {
            // Produces a 30-character name from FC, the UTC day, hour, minute and second, nameInfo
            // and a GUID, removing every dash before cutting. For day 05 at 14:03:09 with Schema,
            // that is FC05140309Schema followed by the first 14 GUID hex digits. The 32 GUID
            // digits keep the name long enough even when nameInfo is empty.
            return $"FC{DateTime.UtcNow.ToString("dd-HH-mm-ss")}{nameInfo}{Guid.NewGuid()}".Replace("-", "").Substring(0, 30);
        }

        /// <summary>
        /// Creates the BAQ, runs it, and always tries to delete it in finally. A create or run
        /// error takes priority over a delete error. The query name must be passed in the FCQ
        /// parameter. A create status other than OK is raised as an error built from the response.
        /// </summary>
        protected async override Task<string> ExecuteQueryAsync(string query, QueryParameterCollection queryParameters, CancellationToken cancellationToken)
        {
            string result = null;

            // Authenticate returns true or throws, so a login failure surfaces as an exception
            // before any BAQ is created.
            if (await this.Authenticate())
            {
                // The FCQ parameter has to be present, because its value names the BAQ that is
                // created, run and deleted.
                string queryName = queryParameters.Parameters.FirstOrDefault(p => p.ParameterName == QuasaRiaQueryNameParameterIdentifier).VariantValue.ToString();

                // AdjustQuery from the SQL Server properties is applied to the query text, using
                // the parameters, before that text is sent as the BAQ definition.
                query = this.DataSourceProperties.AdjustQuery(query, this, queryParameters);

                Exception apiError = null;
                try
                {
                    // CreateBAQ throws a DataSourceException for error bodies, and that exception
                    // is caught below in the same way as a run failure.
                    HttpResponseMessage response = await this.CreateBAQ(query);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        result = await this.RunBAQ(queryName, queryParameters, query);
                    }
                    else
                    {
                        apiError = await this.BuildError(response, query);
                    }
                }
                catch (DataSourceException error)
                {
                    apiError = error;
                }
                finally
                {
                    // Exceptions that are not DataSourceException still propagate, after the
                    // delete has been attempted.
                    Exception deleteError = await this.DeleteBAQ(queryName);
                    if (apiError == null)
                    {
                        apiError = deleteError;
                    }
                }
                if (apiError != null)
                {
                    throw apiError;
                }
            }
            return result;
        }

        /// <summary>
        /// Creates a BAQ.
        /// </summary>
        /// <param name="queryJson">The BAQ json query.</param>
        /// <returns>The HTTP result from Epicor.</returns>
        public async Task<HttpResponseMessage> CreateBAQ(string queryJson)
        {
            // The definition is embedded unchanged under 'ds', with continueProcessingOnError and
            // rollbackParentOnChildError both true, so it has to be valid JSON already.
            string json = $"{{ \"ds\": {queryJson}, \"continueProcessingOnError\": true, \"rollbackParentOnChildError\": true }}";

            HttpRequestMessage createQueryRequest = BuildRequest(CreateQueryRelativeUrl, HttpMethod.Post);

            createQueryRequest.Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
            var result = await httpClient.SendAsync(createQueryRequest);
            string content = await result.Content.ReadAsStringAsync();
            // The body is read even when the status is OK, because FindError can find an error
            // shape inside it.
            if (!string.IsNullOrEmpty(this.FindError(content)))
            {
                // Forcing NotAcceptable makes BuildError skip its status-only branches and report
                // the message that FindError finds in the body.
                result.StatusCode = HttpStatusCode.NotAcceptable;
                throw await BuildError(result, queryJson);
            }
            return result;
        }

        /// <summary>
        /// Runs a BAQ and get the response JSON.
        /// </summary>
        /// <param name="queryName">Name of the BAQ to run.</param>
        /// <param name="queryParameters">Parameters to pass into the BAQ.</param>
        /// <param name="queryJson">The BAQ definition (used only in error messages).</param>
        /// <returns>The value of the BAQ results as a parsed JSON string.</returns>
        public async Task<string> RunBAQ(string queryName, QueryParameterCollection queryParameters, string queryJson)
        {
            LogIfDebuggingEpicorApi($"Epicor API Diagnostics: Running query named '{queryName}'.");

            string result = null;

            // The GET fills {QueryName} with the BAQ name and sends every parameter in the query
            // string.
            HttpRequestMessage runQueryRequest = BuildRequest(ExecuteQueryRelativeUrl, HttpMethod.Get, queryName, queryParameters);

            using (HttpResponseMessage runQueryResponse = await httpClient.SendAsync(runQueryRequest))
            {
                // On success the body is returned unparsed; callers read the rows from its 'value'
                // array.
                if (runQueryResponse.StatusCode == HttpStatusCode.OK)
                {
                    result = await runQueryResponse.Content.ReadAsStringAsync();
                }
                else
                {
                    throw await BuildError(runQueryResponse, queryJson);
                }
            }
            return result;
        }

        /// <summary>
        /// Deletes a named BAQ.
        /// </summary>
        /// <param name="queryName">BAQ name.</param>
        /// <returns>A structured exception of the Epicor error is returned, otherwise null on success.</returns>
        /// <remarks>Delete BAQ process as described <a href=" https://community.epicor.com/t5/epicor-erp/how-to-delete-a-custom-baq-using-rest/td-p/14211/page/2">here</a></remarks>
        public async Task<Exception> DeleteBAQ(string queryName)
        {
            Exception apiError = null;

            // With diagnostics on, the BAQ is left on the server and null is returned.
            if (!LogIfDebuggingEpicorApi($"Epicor API Diagnostics: Not deleting query named '{queryName}'."))
            {
                // The delete URL has no {QueryName} placeholder, so the name is sent only in the
                // JSON body as queryID.
                HttpRequestMessage deleteQueryRequest = BuildRequest(DeleteQueryRelativeUrl, HttpMethod.Post, queryName);

                var request = new { queryID = queryName };
                deleteQueryRequest.Content = new StringContent(JsonConvert.SerializeObject(request), System.Text.Encoding.UTF8, "application/json");

                using (HttpResponseMessage deleteQueryResponse = await httpClient.SendAsync(deleteQueryRequest))
                {
                    // Errors are returned rather than thrown, so that ExecuteQueryAsync can rank
                    // them below a create or run error.
                    if (deleteQueryResponse.StatusCode != HttpStatusCode.OK)
                    {
                        apiError = await BuildError(deleteQueryResponse);
                    }
                }
            }
            return apiError;
        }

        /// <summary>
        /// Checks the appSettings.config of the QuasaRia client to determine if Epicor API diagnostics are required.
        /// </summary>
        /// <param name="message">Localised Message.</param>
        /// <returns>True when Epicor API diagnostics are enabled, otherwise false.</returns>
        private bool LogIfDebuggingEpicorApi(string message)
        {
            // The setting is read again on each call and defaults to false when it is absent.
            bool debugEpicorApiQueries = appSettings.Get<bool>("DebugEpicorApiQueries", false);

            if (debugEpicorApiQueries)
            {
                logger.LogInformation(message);
            }

            return debugEpicorApiQueries;
        }

        /// <summary>
        /// Returns true or throws. The login GET runs only when the stored expiry is less than a
        /// minute away or already past.
        /// </summary>
        private async Task<bool> Authenticate()
        {
            bool result = true;
            if (authenticationExpiry < DateTime.UtcNow.AddMinutes(1))
            {
                result = false;

                // The expiry is cleared first, so a failed attempt leaves the session marked as
                // expired.
                authenticationExpiry = DateTime.MinValue;

                HttpRequestMessage authenticationRequest = BuildRequest(LoginApiRelativeUrl, HttpMethod.Get);

                using (HttpResponseMessage authenticationResponse = await this.httpClient.SendAsync(authenticationRequest))
                {
                    // Any non-OK status is turned into an exception by BuildError; for example,
                    // NotFound gives the message asking to check the URL.
                    if (authenticationResponse.StatusCode != HttpStatusCode.OK)
                    {
                        result = false;
                        throw await this.BuildError(authenticationResponse);
                    }
                    else
                    {
                        result = true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Builds each outgoing request: the URL from EndpointUrl plus the filled relative path and
        /// an optional query string, together with Basic credentials, the x-api-key header and the
        /// cookie header. The password is decrypted again for every request.
        /// </summary>
        private HttpRequestMessage BuildRequest(string relativeUrl, HttpMethod method, string queryName = "", QueryParameterCollection queryParameters = null)
        {
            string fqRelativeUrl = relativeUrl.Replace("{Company}", this.DefaultCompany);
            // The default empty queryName leaves {QueryName} as it is, which only matters for the
            // execute URL.
            if (queryName.Length > 0)
            {
                fqRelativeUrl = fqRelativeUrl.Replace("{QueryName}", queryName);
            }
            Uri uri = UriUtilities.CreateUri(endpointUrl, fqRelativeUrl);

            // Parameter names lose any @, so @TableName is sent as TableName.
            if (queryParameters != null)
            {
                StringBuilder sb = new StringBuilder();
                foreach (QueryParameter p in queryParameters.Parameters)
                {
                    // Values are URL encoded before being added to the query string, and every
                    // parameter is sent, including FCQ. Example:
                    // TableName=Customer&UDTableName=Customer_UD&SystemCode=ERP.
                    sb.Append($"{p.ParameterName.Replace("@", "")}={Uri.EscapeDataString($"{p.VariantValue}")}&");
                }
                // Removes the trailing ampersand left by the loop.
                sb.Remove(sb.Length - 1, 1);

                // Setting Query on the UriBuilder replaces any query string already on the URI
                // with these parameters.
                uri = new UriBuilder(uri)
                {
                    Query = sb.ToString()
                }.Uri;
            }

            HttpRequestMessage result = new HttpRequestMessage
            {
                RequestUri = uri,
                Method = method
            };
            // Basic scheme: username:password is encoded as ASCII and then as Base64.
            string base64Credentials = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(this.username + ":" + this.DecryptPassword(this.encryptedPassword)));
            result.Headers.Add("Authorization", "Basic " + base64Credentials);
            result.Headers.Add("x-api-key", this.XApiKey);
            AddAuthenticationCookies(result);
            return result;
        }

        private void AddAuthenticationCookies(HttpRequestMessage request)
        {
            // Re-attach cookies to sub-seqent requests.
            request.Headers.Add("Cookie", authenticationCookies);
        }

        /// <summary>
        /// Returns a readable message for the two recognised error shapes: HttpStatus 400 with
        /// ErrorMessage, or the first BOUpdError entry under returnObj. Anything else gives null,
        /// as does any parse failure, including text that is not JSON.
        /// </summary>
        private string FindError(string errorsJson)
        {
            string result = null;
            try
            {
                JObject errors = JObject.Parse(errorsJson);
                // HttpStatus may arrive as a string, as in the example below; Value<long> converts
                // it before the comparison.
                if (errors["HttpStatus"] != null && errors["HttpStatus"].Value<long>() == 400)
                {
                    // i.e. {"HttpStatus":"400","ErrorMessage":"The specified data set is not valid: QueryDetermination.\r\nBAQ Service Not Valid (AppServer).\r\n","RawException":"The specified data set is not valid: QueryDetermination.\r\nBAQ Service Not Valid (AppServer).\r\n"}
                    var httpStatus = errors["HttpStatus"].Value<string>();
                    var errorMessage = errors["ErrorMessage"].Value<string>();
                    result = "Epicor API Code: " + httpStatus + ": Message: '" + errorMessage + "'";
                }
                else
                {
                    // i.e. {"returnObj":{"BOUpdError":[{"SysRowID":"00000000-0000-0000-0000-000000000000","BOName":"BAQDesignerSvc","TableName":"QueryDtl","RelatedToTable":"QueryHdr","SummaryLine":true,"ErrorType":"BPM","ErrorNumber":0,"Infobar":true,"ErrorLevel":"Error","Shortchar01":"","Shortchar02":"","Shortchar03":"","Shortchar04":"","Shortchar05":"","Shortchar06":"","Key1":"FC30-11-131-e7f27b88dde3448f9f835b17","Key2":"","Key3":"","Key4":"","Key5":"",
                    //    "ErrorText":"Undefined Field 'CompID' Is Not In Table QuasaRiaServer.QuasaRia.SalesOrderShipment.","SystemMessages":[]}],"TraceLines":[{"id":"BESessionStart","description":"BAQ SQLQuery Session has started","ms":0.011,"ticks":0.0}]}}}
                    var returnObj = errors["returnObj"];
                    if (returnObj != null)
                    {
                        var boUpdError = returnObj["BOUpdError"]?.FirstOrDefault();
                        if (boUpdError != null)
                        {
                            var tableName = boUpdError["TableName"].Value<string>();
                            var errorLevel = boUpdError["ErrorLevel"].Value<string>();
                            var errorText = boUpdError["ErrorText"].Value<string>();
                            // Only the first BOUpdError entry is reported, and only when it has
                            // ErrorText.
                            if (errorText != null)
                            {
                                result = "Epicor API " + errorLevel + ": Query element '" + tableName + "', Message: '" + errorText + "'";
                            }
                        }
                    }
                }
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Maps a failed response to a DataSourceException without throwing it. A few statuses get
        /// fixed messages; otherwise the body is tried with FindError, then read as generic JSON
        /// for ReasonPhrase and ErrorMessage, or else quoted whole.
        /// </summary>
        private async Task<DataSourceException> BuildError(HttpResponseMessage response, string query = null)
        {
            DataSourceException error;
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                error = new DataSourceException("The Epicor API has denied the request with status 'Not Found'. Please check the connection's API URL carefully.", this.Name);
            }
            else if (response.StatusCode == HttpStatusCode.BadGateway ||
                response.StatusCode == HttpStatusCode.GatewayTimeout)
            {
                error = new DataSourceException($"The Epicor API could not be reached or is not responding. There could be a problem with the network, or the connection's API URL is incorrect. Status: {response.StatusCode}", this.Name);
            }
            else if (response.StatusCode == HttpStatusCode.RequestTimeout)
            {
                error = new DataSourceException("The Epicor API did not return a result in a reasonable time. Perhaps too much data is being requested?", this.Name);
            }
            else
            {
                // Valid HTTP status code in the error result.
                string errorDescription = await response.Content.ReadAsStringAsync();

                // With an empty body, only the status code can be reported.
                if (string.IsNullOrWhiteSpace(errorDescription))
                {
                    error = new DataSourceException($"An unexpected error occurred, no additional information has been provided by the Epicor API. Http Status Code: {response.StatusCode}", this.Name);
                }
                else
                {
                    string epicorError = this.FindError(errorDescription);

                    if (!string.IsNullOrEmpty(epicorError))
                    {
                        error = new DataSourceException(epicorError, this.Name);
                    }
                    else if (errorDescription.SkipWhile(c => char.IsWhiteSpace(c)).FirstOrDefault() == '{')
                    {
                        // Is a JSON object.
                        try
                        {
                            JObject epicorErrorObject = JObject.Parse(errorDescription);
                            var epicorErrorType = epicorErrorObject["ReasonPhrase"]?.Value<string>();
                            var epicorErrorDetail = epicorErrorObject["ErrorMessage"]?.Value<string>();
                            // Occurrences of BAQ in the detail are reworded to Query in the
                            // message.
                            epicorErrorDetail = epicorErrorDetail?.Replace("BAQ", "Query");

                            error = new DataSourceException("Epicor API Error: '" + epicorErrorType + "', Message: '" + epicorErrorDetail + "'", this.Name);
                        }
                        catch (Exception error2)
                        {
                            // A body that starts with '{' but does not parse, or whose values have
                            // unexpected types, ends up here with the parse failure as the inner
                            // exception.
                            error = new DataSourceException($"Epicor API Error: Unable to parse the error information returned.", this.Name, error2);
                        }
                    }
                    else
                    {
                        // Output the full error detail.
                        error = new DataSourceException("Epicor API Error: " + errorDescription, this.Name);
                    }
                }
            }
            return error;
        }

        /// <summary>
        /// Returns the view's expression for the T-SQL dialect through the shared helpers.
        /// </summary>
        public override string ViewExpression(View view)
        {
            return new IHasSqlDialectHelpers().ViewExpression(view, SqlDialect);
        }

        /// <summary>
        /// Forces a fresh login by clearing the expiry and waits for it synchronously; the status
        /// stays OK unless the login throws.
        /// </summary>
        public override DataSourceTestResult TestDataSource()
        {
            var result = new DataSourceTestResult();
            result.Status = DataSourceStatus.OK;
            Task.Run(async () =>
            {
                // I.e. Could an end user login okay?
                try
                {
                    authenticationExpiry = DateTime.MinValue;
                    await Authenticate();
                }
                catch (DataSourceLoginFailedException) // i.e. Incorrect username and/or password.
                {
                    // The login-failure case is caught before the general one, so it is reported
                    // as CouldNotLogin.
                    result.Status = DataSourceStatus.CouldNotLogin;
                }
                catch (Exception error)
                {
                    // Any other exception, such as the DataSourceException that BuildError makes
                    // for a non-OK status, sets CouldNotConnect and is kept on the result.
                    result.Status = DataSourceStatus.CouldNotConnect;
                    result.Exception = error;
                }
                return;
            }).Wait();

            return result;
        }
    }
}

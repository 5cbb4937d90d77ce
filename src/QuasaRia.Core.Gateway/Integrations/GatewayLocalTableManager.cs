/*
 * Maintains a SQL Server working database that mirrors gateway data so that SQL can be run against
 * it. PrepareWorkingDatabase creates that database with a memory-optimised filegroup, or empties
 * it if it already exists. Reinitialise then reads the catalog, works out which tables are fact
 * tables, and copies each table's schema into the database, along with its rows where the caching
 * rules allow. ExecuteQuery later pulls fact data on demand through the API integration into
 * randomly named temporary tables, rewrites the query to use them, runs it and drops them again.
 * Reinitialise fills the catalog, entity and fact-name fields that table refreshing reads, and
 * Delete drops the whole database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using QuasaRia.Core.Catalog;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Entities;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Connections.DatabaseConnections.SqlServer;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway.Models;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Gateway.Models;
using QuasaRia.Core.IoC;
using Table = QuasaRia.Core.Catalog.SerializedObjects.DataSources.Entities.Table;
using View = QuasaRia.Core.Catalog.SerializedObjects.DataSources.Entities.View;
using Entity = QuasaRia.Core.Data.Entities.Entity;

namespace QuasaRia.Core.Gateway.Integrations
{
    /// <summary>
    /// Holds per-instance state across calls: the catalog, entity list and fact-table names are set
    /// by Reinitialise, and tempTables grows each time RegisterTempTable is called.
    /// </summary>
    public class GatewayLocalTableManager
    {
        /// <summary>
        /// Resolved from the IoC container when the instance is constructed, not passed in through
        /// the constructor.
        /// </summary>
        private readonly ILogger<GatewayLocalTableManager> logger = IocContainer.Instance.Get<ILogger<GatewayLocalTableManager>>();
        private CatalogProvider catalog;
        private IEnumerable<QuasaRia.Core.Catalog.SerializedObjects.DataSources.Entities.Entity> entities;
        /// <summary>
        /// Names of tables that belong to measure groups. RefreshTables uses it to choose between
        /// the fact and lookup caching rules in Cache.
        /// </summary>
        private UniqueList<string> factTableNames = new UniqueList<string>();
        private GatewayAPIIntegration apiIntegration;
        private GatewayDataSourceSQLServerModel sqlServerConfig;
        /// <summary>
        /// Every temporary table registered during RunReport. ClearUpTempFactTables walks this list
        /// to drop those tables.
        /// </summary>
        private List<Table> tempTables = new List<Table>();
        private Random randomNumberGenerator = new Random();


        /// <summary>
        /// Recomputed on every read from the integration's config. For example, a working database
        /// name of "Work" gives "FCGateway_Work". Every connection, CREATE and DROP in this class
        /// uses this name.
        /// </summary>
        public string WorkingDBNameWithPrefix
        {
            get { return "FCGateway_" + apiIntegration.DatasourceConfig.WorkingDatabaseName; }
        }

        public GatewayAPIIntegration ApiIntegration
        {
            get { return apiIntegration; }
        }

        public GatewayLocalTableManager(GatewayAPIIntegration apiIntegration, GatewayDataSourceSQLServerModel sqlServerConfig)
        {
            this.apiIntegration = apiIntegration;
            this.sqlServerConfig = sqlServerConfig;
        }

        /// <summary>
        /// Returns an empty DataTable without touching the API when the working database does not
        /// exist. Otherwise the model's parameters are copied into a QueryParameterCollection bound
        /// to a connection for the working database.
        /// </summary>
        public async Task<DataTable> ExecuteQuery(GatewayQueryCommandModel model)
        {
            logger.LogDebug($"ExecuteQuery called against {model.WorkingDatabaseName}");
            var results = new DataTable();
            if (WorkingDatabaseExists())
            {
                var sqlToExecute = model.Sql;
                var sqlConnection = SqlServerDatabaseConnection(model);
                var queryParams = new QueryParameterCollection(sqlConnection);
                foreach (var modelParameter in model.SqlParameters)
                {
                    queryParams.AddParameter(new QueryParameter(modelParameter.Name, modelParameter.Value.Value(), modelParameter.Value.DotNetType));
                }
                try
                {
                    // Non-schema queries always load fact data. Schema queries load it only when
                    // an ERP endpoint is DontCache, because only then is the table not already
                    // filled in the working database.
                    if (!model.IsSchemaQuery || model.ErpTables.Any(et => et.Endpoints.Any(ep => ep.Cache == CacheBehaviourEnum.DontCache)))
                        sqlToExecute = await RunReport(model, sqlConnection);

                    logger.LogDebug("Running query against SQL db");
                    // sqlToExecute is either the original SQL or, after RunReport, the SQL with
                    // fact table names replaced by their temporary copies.
                    results = sqlConnection.ExecuteQuery(sqlToExecute, queryParams);
                }
                finally
                {
                    logger.LogDebug("Cleaning up Temp space");
                    // Runs even when RunReport or the query throws, so the temporary fact tables
                    // created so far are dropped before the exception propagates.
                    ClearUpTempFactTables(sqlConnection);
                    logger.LogDebug("Done");
                }
            }
            return results;
        }

        /// <summary>
        /// If the database already exists, only its tables are dropped; the database, its settings
        /// and its filegroups are kept.
        /// </summary>
        public void PrepareWorkingDatabase()
        {
            if (WorkingDatabaseExists())
            {
                //Drop all tables from the working database
                ClearWorkingDatabase();
            }
            else
            {
                var connectionStringBuilder = BuildConnectionStringModel();
                // CREATE DATABASE and the file lookup are run from master, because the working
                // database may not exist yet.
                connectionStringBuilder.InitialCatalog = "master";
                using (var connection = new SqlConnection(connectionStringBuilder.ConnectionString))
                {
                    connection.Open();
                    //Determine where the data files are stored on the server
                    var masterMdfPath = RunScalarQueryOnConnection("SELECT mf.physical_name FROM sys.master_files mf INNER JOIN sys.databases db ON db.database_id = mf.database_id WHERE mf.type = 0 and db.name = 'master'", connection);
                    // ExecuteScalar gives null when the query returns no row. The "as string" cast
                    // in RunScalarQueryOnConnection also yields null for a non-string value, so
                    // both cases end here.
                    if (masterMdfPath == null)
                    {
                        throw new DataSourceException("Require at least SQL Server dbcreator rights to initialise Working database", apiIntegration.DatasourceConfig.GatewayIdentifier);
                    }
                    // Keeps only the directory. For example, "D:\SQL\DATA\master.mdf" becomes
                    // "d:\sql\data\". Only this path is lower-cased, so the file created below
                    // would be "d:\sql\data\FCGateway_WorkFile".
                    masterMdfPath = masterMdfPath.ToLower().Replace("master.mdf", "");

                    //Create the Gateway DB
                    RunSqlCommandOnConnection("CREATE DATABASE " + QuoteIdentifier(WorkingDBNameWithPrefix), connection);
                    // AUTO_CLOSE OFF keeps the database open between connections instead of
                    // shutting it down when the last one closes.
                    RunSqlCommandOnConnection("ALTER DATABASE " + QuoteIdentifier(WorkingDBNameWithPrefix) + " SET AUTO_CLOSE OFF", connection);
                    //Create a filegroup for memory-optimised tables
                    RunSqlCommandOnConnection("ALTER DATABASE " + QuoteIdentifier(WorkingDBNameWithPrefix) + " ADD FILEGROUP " + QuoteIdentifier(WorkingDBNameWithPrefix + "InMem") + " CONTAINS MEMORY_OPTIMIZED_DATA", connection);
                    //Add a file to this filegroup in a similar location as the sys_master files
                    RunSqlCommandOnConnection("ALTER DATABASE " + QuoteIdentifier(WorkingDBNameWithPrefix) + " ADD FILE(NAME = N'" + EscapeLiteral(WorkingDBNameWithPrefix + "File") + "',FILENAME = N'" + EscapeLiteral(masterMdfPath + WorkingDBNameWithPrefix + "File") + "') TO FILEGROUP " + QuoteIdentifier(WorkingDBNameWithPrefix + "InMem"), connection);
                }
            }
        }

        /// <summary>
        /// The steps depend on their order: the catalog must be read before its schema endpoint and
        /// tables are used, and the fact-table set must be complete before RefreshTables consults
        /// it. Any exception is caught and reported through jobState as Failed rather than
        /// rethrown, so callers see failure only through the job state.
        /// </summary>
        public async Task Reinitialise(GatewayInitialisationCommandModel model, ProcessingStateData jobState)
        {
            try
            {
                //Read Catalog
                jobState.UpdateMessage("Reading Catalog...");
                catalog = ReadCatalog(model);
                var endpoint = catalog.SchemaMetadataEndpoint();

                //Store Datasource Metadata
                jobState.UpdateMessage("Reading Datasource Metadata...");
                await apiIntegration.InitializeAsync(model, endpoint);
                entities = catalog.AllCatalogTables();

                //Analyse Catalog to find out which tables are fact tables.
                jobState.UpdateMessage("Analysing...");
                // Rebuilt from scratch so names from an earlier initialisation do not carry over.
                factTableNames = new UniqueList<string>();
                // Fact tables are collected from two sources, the catalog's named measure groups
                // and the measure groups of every cube in every module. A single-table group adds
                // its table; a multiple-table group adds its main table plus every related table.
                foreach (var meaName in catalog.GetMeasureGroupNames())
                {
                    var measureGroup = catalog.MeasureGroup(meaName);
                    switch (measureGroup)
                    {
                        case QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups.Relatable.SingleTableMeasureGroup stmg:
                            factTableNames.Add(stmg.TableName);
                            break;
                        case QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups.Relatable.MultipleTableMeasureGroup mtmg:
                            factTableNames.Add(mtmg.TableName);
                            foreach (var relatedTable in mtmg.RelatedTables)
                            {
                                factTableNames.Add(relatedTable.RelatedTableName);
                            }
                            break;
                    }
                }
                foreach (var module in catalog.GetCubesByModule().Values.SelectMany(c => c))
                {
                    foreach (var measureGroup in catalog.GetMeasureGroupsForCube(module.Name))
                    {
                        switch (measureGroup)
                        {
                            case QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups.Relatable.SingleTableMeasureGroup stmg:
                                factTableNames.Add(stmg.TableName);
                                break;
                            case QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups.Relatable.MultipleTableMeasureGroup mtmg:
                                factTableNames.Add(mtmg.TableName);
                                foreach (var relatedTable in mtmg.RelatedTables)
                                {
                                    factTableNames.Add(relatedTable.RelatedTableName);
                                }
                                break;
                        }
                    }
                }

                //For each Table found in the catalog, cache it into memory
                await RefreshTables(jobState);

                //Finished.
                jobState.Update(ProcessingState.Done, "Done.");
            }
            catch (Exception ex)
            {
                var feedbackMessage = "Initialisation Failed: " + ex.Message;
                jobState.Update(ProcessingState.Failed, feedbackMessage);
            }
        }

        /// <summary>
        /// Does nothing when the working database does not exist, so calling it twice does not
        /// fail.
        /// </summary>
        public void Delete()
        {
            if (WorkingDatabaseExists())
            {
                DeleteWorkingDatabase();
            }
        }

        /// <summary>
        /// The result lists the entities returned as keys by GetEntityMetaDataFromDataSource, each
        /// with its Columns replaced by the fetched column list minus any byte[] columns.
        /// </summary>
        public List<Entity> GetTableMetaDataFromSQLServer(GatewayEntityInfoCommandModel model)
        {
            var connection = SqlServerDatabaseConnection(model);
            var listOfEntities = new List<Entity>();
            foreach (var entityModel in model.Entities)
            {
                // Only an exactly empty Expression means a plain dbo table. Any other value, null
                // included, produces a view whose T-SQL text is that expression.
                if (entityModel.Expression == string.Empty)
                {
                    listOfEntities.Add(new QuasaRia.Core.Data.Entities.Table("dbo", entityModel.Name));
                }
                else
                {
                    var view = new QuasaRia.Core.Data.Entities.View
                    {
                        Name = entityModel.Name
                    };
                    view.Expressions[SqlDialect.TSql] = entityModel.Expression;
                    listOfEntities.Add(view);
                }
            }

            var metadata = connection.GetEntityMetaDataFromDataSource(listOfEntities);

            var entities = new List<Entity>();

            foreach (var key in metadata.Keys)
            {
                key.Columns = metadata[key].Where(c => c.DataSourceDataType != typeof(byte[]));
                entities.Add(key);
            }

            return entities;
        }

        /// <summary>
        /// Returns the model's SQL with each fact table reference redirected to a freshly filled
        /// temporary table. For example, "[dbo].[Sales]" becomes "[dbo].[Sales48213]". Only the
        /// exact "[dbo].[name]" form is replaced, so other spellings of the same table still point
        /// at the working copy.
        /// </summary>
        private async Task<string> RunReport(GatewayQueryCommandModel model, SqlServerDatabaseConnection sqlServerDatabaseConnection)
        {
            var result = model.Sql;

            var factTables = await ApiIntegration.RunReport(model, sqlServerDatabaseConnection);

            logger.LogDebug($"Storing fact data retrieved in temp tables");
            foreach (var table in factTables.Keys)
            {
                // Write the Fact-Table results into temporary created SQL-Tables (same TableName + random number suffix)
                logger.LogDebug($"Extracting and storing {table}");
                try
                {
                    var resultTableName = RegisterTempTable(table);
                    var resultTableNameExtended = $"[dbo].[{resultTableName.TableName}]";
                    // First throws if the API returned a table name that has no matching ERP table
                    // in the model.
                    GatewayErpTable erpTable = model.ErpTables.First(et => et.TableName == table);
                    // inMemory is true, so the temporary table is memory-optimised and keyed on an
                    // identity column, with no FC_KEY entry needed in the column types.
                    CacheTableData(resultTableName, factTables[table], erpTable.ColumnTypes, true);
                    // Replace in original SQL original table name with temporary table name
                    result = result.Replace($"[dbo].[{erpTable.TableName}]", resultTableNameExtended);
                }
                catch (QuasaRia.Core.Data.Connections.DataSources.Errors.DataSourceLoginFailedException dsex)
                {
                    // Only login failures are wrapped with the gateway identifier; other
                    // exceptions pass through unchanged to ExecuteQuery's cleanup.
                    throw new DataSourceException(dsex, apiIntegration.DatasourceConfig.GatewayIdentifier);
                }
            }
            return result;
        }

        /// <summary>
        /// Connects to the working database itself, the builder's default catalog. All names are
        /// read before any DROP is issued, because the connection cannot run another command while
        /// the reader is still open. Only objects listed in sys.tables are dropped.
        /// </summary>
        private void ClearWorkingDatabase()
        {
            var connectionStringBuilder = BuildConnectionStringModel();

            List<string> objectNames = new List<string>();
            using (var connection = new SqlConnection(connectionStringBuilder.ConnectionString))
            {
                connection.Open();
                // Delete existing objects (might need extension)
                SqlDataReader reader = new SqlCommand("SELECT name FROM sys.Tables", connection).ExecuteReader();
                while (reader.Read())
                {
                    objectNames.Add(reader["name"].ToString());

                }
                reader.Close();
                //Delete Table objects

                if (objectNames.Count > 0)
                {
                    foreach (var objectName in objectNames)
                    {
                        new SqlCommand("DROP TABLE " + QuoteIdentifier(objectName), connection).ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Connects to master because a database cannot be dropped from a session that is using it.
        /// </summary>
        private void DeleteWorkingDatabase()
        {
            var connectionStringBuilder = BuildConnectionStringModel();
            connectionStringBuilder.InitialCatalog = "master";
            using (var connection = new SqlConnection(connectionStringBuilder.ConnectionString))
            {
                connection.Open();
                //Force any current connections to close which use this DB
                RunSqlCommandOnConnection("ALTER DATABASE " + QuoteIdentifier(WorkingDBNameWithPrefix) + " SET SINGLE_USER WITH ROLLBACK IMMEDIATE", connection);
                //Delete the DB
                RunSqlCommandOnConnection("DROP DATABASE " + QuoteIdentifier(WorkingDBNameWithPrefix), connection);
            }
        }

        /// <summary>
        /// Plain tables are refreshed first. After that, every table a view references but that has
        /// no Table entity of its own is refreshed as a dbo table, using the endpoint and cache
        /// setting from the view's reference.
        /// </summary>
        private async Task RefreshTables(ProcessingStateData jobState)
        {
            // Handle raw tables
            foreach (var entity in entities.OfType<Table>())
            {
                jobState.UpdateMessage("Refreshing " + entity.Name + "...");
                await RefreshTable(entity, factTableNames.Contains(entity.Name));
            }
            // Handle tables given just by views
            foreach (var view in entities.OfType<View>())
            {
                var tablesInViews = view.ReferencedTableEndpoints;
                foreach (var tableInView in tablesInViews)
                {
                    if (!entities.OfType<Table>().Any(e => e.TableName == tableInView.TableName)) // not referenced by a table directly!
                    {
                        var table = new Table()
                        {
                            Schema = "dbo",
                            TableName = tableInView.TableName,
                            Endpoint = tableInView.Endpoint,
                            Cache = tableInView.Cache
                        };
                        jobState.UpdateMessage("Refreshing " + table.TableName + "...");
                        // For view-referenced tables, fact status is taken from the view's name,
                        // not from the referenced table's name.
                        await RefreshTable(table, factTableNames.Contains(view.Name));
                    }
                }
            }
        }

        /// <summary>
        /// When Cache says not to download, the working table is still created, but empty, with
        /// every schema column except "FC_KEY". Each column's type comes from the type name stored
        /// in the schema, resolved with Type.GetType.
        /// </summary>
        private async Task RefreshTable(Table table, bool isFact)
        {
            var schema = apiIntegration.ReadTableSchema(table);
            var data = new DataTable();
            if (!Cache(isFact, table.Cache))
            {
                foreach (var col in schema.Keys.Where(k => k != "FC_KEY"))
                {
                    data.Columns.Add(col, Type.GetType(schema[col]));
                }
            }
            else
            {
                data = await apiIntegration.DownloadTableData(table, schema);
            }
            CacheTableData(table, data, schema);
        }

        /// <summary>
        /// Truth table: a fact table with "OnStart" gives true and any other value gives false; a
        /// lookup table with "DontCache" gives false and anything else gives true. A null cache
        /// value therefore counts as not cached for facts and cached for lookups.
        /// </summary>
        private bool Cache(bool isFact, string cache)
        {
            var cacheTable = true;
            if (isFact)
            {
                // Fact tables are downloaded only when their cache is OnStart. Lookup tables are
                // downloaded unless their cache is DontCache. Cache values are compared as text.
                if (cache != (CacheBehaviourEnum.OnStart).GetValueAsText()) // FACTS when Table Cache is not OnStart
                    cacheTable = false;
            }
            else if (cache == (CacheBehaviourEnum.DontCache).GetValueAsText()) // Lookups when Table Cache is DontCache
                cacheTable = false;
            return cacheTable;
        }

        /// <summary>
        /// The first catalog XML is the main catalog. When there are two or more, the last one
        /// becomes the secondary catalog and any in between are ignored. An empty list makes First
        /// throw.
        /// </summary>
        private CatalogProvider ReadCatalog(GatewayInitialisationCommandModel model)
        {
            var mainCatalog = new CatalogXmlNavigator(model.CatalogXml.First(), false);
            CatalogXmlNavigator secondaryCatalog = null;
            if (model.CatalogXml.Count > 1)
            {
                secondaryCatalog = new CatalogXmlNavigator(model.CatalogXml.Last(), false);
            }
            return new CatalogProvider(new QuasaRia.Core.Data.Connections.DatabaseConnections.SqlServer.SqlServerDatabaseConnection(), mainCatalog, secondaryCatalog);
        }

        /// <summary>
        /// Drops and recreates the table, then bulk-copies the rows. columnTypes must hold a type
        /// name for every DataColumn, and for non-memory tables also an "FC_KEY" entry whose text
        /// is placed inside the primary key's parentheses; a missing key throws
        /// KeyNotFoundException.
        /// </summary>
        protected void CacheTableData(Table table, DataTable data, Dictionary<string, string> columnTypes, bool inMemory = false)
        {
            var connectionString = BuildConnectionStringModel().ConnectionString;
            var tableName = table.TableName;

            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                RunSqlCommandOnConnection("DROP TABLE IF EXISTS " + QuoteIdentifier(tableName), connection);
              
                var columns = data.Columns;
                
                // Make sure the column types are only of valid (supported) SQL-Server types
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("CREATE TABLE " + QuoteIdentifier(tableName) + " (");
                if (inMemory)
                {
                    // Fact tables are memory optimised
                    sb.Append("[FC_ID][int] IDENTITY(1, 1) NOT NULL,");
                }
                foreach (DataColumn column in columns)
                {
                    sb.Append(QuoteIdentifier(column.ColumnName) + " " + GatewayTypeMapper.MapCSharpTypeToSqlServer(columnTypes[column.ColumnName]));
                    // Calculate the maximum length for all the string columns (rounded up to multiples of 20, or MAX above 8000)
                    if (columnTypes[column.ColumnName] == "System.String")
                    {
                        var columnLength = 20;
                        if (data.Rows.Count > 0)
                            columnLength = data.AsEnumerable().Select(row => row.Field<string>(column.ColumnName)).Max(s => s?.Length ?? 0) + 1;
                        columnLength = (int)(Math.Ceiling(columnLength / 20.0)) * 20;  // Round up to nearest multiple of 20
                        // 8000 is the largest explicit length accepted for these types. A longest
                        // value of 7999 gives exactly 8000, while 8000 gives 8001, which rounds to
                        // 8020 and so becomes "(MAX)".
                        if (columnLength > 8000)
                        {
                            // For large sets of text data you want to use the MAX rather than (MAX*2)
                            sb.Append($"(MAX)");
                        }
                        else
                        {
                            sb.Append($"({columnLength})");
                        }
                    }
                    sb.Append(",");
                }
                if (inMemory)
                {
                    // SCHEMA_ONLY durability keeps the table definition but not its rows across a
                    // server restart. This relies on the memory-optimised filegroup created in
                    // PrepareWorkingDatabase.
                    sb.AppendLine("CONSTRAINT " + QuoteIdentifier("PK_" + tableName) + " PRIMARY KEY NONCLUSTERED ([FC_ID])) WITH (MEMORY_OPTIMIZED = ON, DURABILITY = SCHEMA_ONLY)");
                }
                else
                {
                    sb.AppendLine("CONSTRAINT " + QuoteIdentifier("PK_" + tableName) + " PRIMARY KEY CLUSTERED (");
                    sb.AppendLine(columnTypes["FC_KEY"]);
                    sb.AppendLine(")) ON [PRIMARY]");
                }
                RunSqlCommandOnConnection(sb.ToString(), connection);

                // Skipped for empty data, so empty tables are created with their columns but never
                // bulk-loaded. Columns are mapped by name, so their order in the DataTable does
                // not matter.
                if (data.Rows.Count > 0)
                {
                    using (var sqlBulk = new SqlBulkCopy(connection))
                    {
                        sqlBulk.DestinationTableName = QuoteIdentifier(tableName);
                        foreach (DataColumn column in columns)
                        {
                            sqlBulk.ColumnMappings.Add(column.ColumnName, column.ColumnName);
                        }

                        // Write from the source to the destination.
                        sqlBulk.WriteToServer(data);
                    }
                }
            }
        }

        /// <summary>
        /// Random.Next excludes its upper bound, so the suffix lies between 10000 and 99998. For
        /// example, "Sales" could become "Sales48213".
        /// </summary>
        protected Table RegisterTempTable(string tableNameStem)
        {
            // Append an arbitrary five-digit number
            var newTableName = $"{tableNameStem}{randomNumberGenerator.Next(10000,99999)}";
            var newTable = new Table()
            {
                TableName = newTableName
            };
            tempTables.Add(newTable);
            return newTable;
        }

        /// <summary>
        /// Opens its own connection from the query's connection object. The OBJECT_ID guard skips
        /// any listed table that no longer exists, such as one whose creation failed or that has
        /// already been dropped.
        /// </summary>
        private void ClearUpTempFactTables(SqlServerDatabaseConnection connection)
        {
            using (var conn = (SqlConnection)connection.GetConnection())
            {
                conn.Open();
                foreach (var tableName in tempTables)
                {
                    // The bracketed name is escaped for use inside the N'...' literal. For
                    // example, O'x becomes N'dbo.[O''x]'.
                    RunSqlCommandOnConnection("IF OBJECT_ID(N'dbo." + EscapeLiteral(QuoteIdentifier(tableName.TableName)) + "', 'U') IS NOT NULL " +
                                              "DROP TABLE dbo." + QuoteIdentifier(tableName.TableName), conn);
                }
            }
        }

        /// <summary>
        /// Takes the server and credentials from the command model's connection string, but always
        /// points the connection at the working database.
        /// </summary>
        protected SqlServerDatabaseConnection SqlServerDatabaseConnection(GatewayCommandModel model)
        {
            return new SqlServerDatabaseConnection(new System.Configuration.ConnectionStringSettings()
            {
                ConnectionString = model.GetConnectionString()
            })
            {
                DatabaseName = WorkingDBNameWithPrefix
            };
        }

        /// <summary>
        /// Defaults to the working database as the initial catalog; callers that need master
        /// override it on the returned builder. Integrated security is used for every
        /// authentication type except SpecificUsernameAndPassword, and only that type sets a user
        /// name and a decrypted password.
        /// </summary>
        protected SqlConnectionStringBuilder BuildConnectionStringModel()
        {
            var connectionStringBuilder = new SqlConnectionStringBuilder();
            connectionStringBuilder.DataSource = sqlServerConfig.DataSource;
            connectionStringBuilder.InitialCatalog = WorkingDBNameWithPrefix;
            connectionStringBuilder.IntegratedSecurity = sqlServerConfig.AuthenticationType != SecurityMode.SpecificUsernameAndPassword;
            if (!connectionStringBuilder.IntegratedSecurity)
            {
                connectionStringBuilder.UserID = sqlServerConfig.Username;
                connectionStringBuilder.Password = DecryptPassword(sqlServerConfig.EncryptedPassword);
            }
            connectionStringBuilder.ConnectTimeout = sqlServerConfig.ConnectTimeout;
            connectionStringBuilder.Encrypt = sqlServerConfig.SSLEncryptConnection;
            connectionStringBuilder.TrustServerCertificate = sqlServerConfig.TrustSSLServerCertificate;
            return connectionStringBuilder;
        }

        /// <summary>
        /// Checks from master with a parameterised name, so the check works whether or not the
        /// working database exists.
        /// </summary>
        private bool WorkingDatabaseExists()
        {
            var exists = false;
            var connectionStringBuilder = BuildConnectionStringModel();
            connectionStringBuilder.InitialCatalog = "master";

            using (var connection = new SqlConnection(connectionStringBuilder.ConnectionString))
            {
                connection.Open();
                using (var cmd = new SqlCommand("SELECT * FROM sys.databases WHERE name = @name", connection))
                {
                    cmd.Parameters.AddWithValue("@name", WorkingDBNameWithPrefix);
                    exists = cmd.ExecuteReader().HasRows;
                }
            }
            return exists;
        }

        /// <summary>
        /// Returns null when there is no row or the first column is not a string; the empty-string
        /// start value is always overwritten.
        /// </summary>
        private string RunScalarQueryOnConnection(string sql, SqlConnection connection)
        {
            var s = string.Empty;
            using (var command = new SqlCommand(sql, connection))
            {
                s = command.ExecuteScalar() as string;
            }
            return s;
        }

        /// <summary>
        /// Closing brackets are doubled so the name stays one identifier. For example, "a]b"
        /// becomes "[a]]b]". A null name throws NullReferenceException.
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        private static string EscapeLiteral(string value)
        {
            // Doubles single quotes for embedding in a T-SQL string literal. For example,
            // "O'Brien" becomes "O''Brien".
            return value.Replace("'", "''");
        }

        private void RunSqlCommandOnConnection(string sql, SqlConnection connection)
        {
            using (var command = new SqlCommand(sql, connection))
            {
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// A new GatewayDataSource is created for each call just to decrypt the password.
        /// </summary>
        private string DecryptPassword(string encryptedPassword)
        {
            return new GatewayDataSource().DecryptPassword(encryptedPassword);
        }
    }
}

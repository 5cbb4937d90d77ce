using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Connections.DatabaseConnections;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace QuasaRia.Core.Data.Connections.DataSources.DatabaseConnections.Planning
{
    /// <summary>
    /// Represent the planning database schema.
    /// </summary>
    public static class PlanningDatabaseSchema
    {
        /// <summary>
        /// The default schema name used if none is specified.
        /// </summary>
        public const string DefaultPlanningSchemaName = "dbo";
        
        /// <summary>
        /// The name of the column in all planning tables that represents the ID of the planning scenario.
        /// </summary>
        public const string ScenarioCodeColumnName = "FC_Scenario";
        
        /// <summary>
        /// The maximum allowed length of the scenario code column.
        /// </summary>
        private const int ScenarioCodeColumnMaxLength = 10;
        
        /// <summary>
        /// The name of the column in all planning fact tables that represents the dimension of a hierarchy node.
        /// </summary>
        public const string HierarchyDimensionColumnName = "FC_HierarchyDimension";
        
        /// <summary>
        /// The maximum allowed length of the hierarchy dimension column.
        /// </summary>
        private const int HierarchyDimensionColumnMaxLength = 64;
        
        /// <summary>
        /// The name of the column in all planning fact tables that represents the name of a hierarchy node.
        /// </summary>
        public const string HierarchyNameColumnName = "FC_HierarchyName";
        
        /// <summary>
        /// The maximum allowed length of the hierarchy name column.
        /// </summary>
        private const int HierarchyNameColumnMaxLength = 64;
        
        /// <summary>
        /// The name of the column in all planning fact tables that represents the ID of a hierarchy node.
        /// </summary>
        public const string HierarchyIdColumnName = "FC_HierarchyID";
        
        /// <summary>
        /// The maximum allowed length of the hierarchy ID column.
        /// </summary>
        private const int HierarchyIdColumnMaxLength = 36;
        
        /// <summary>
        /// The name of the column in all planning fact tables that represents the type of a hierarchy node.
        /// </summary>
        public const string HierarchyNodeTypeColumnName = "FC_HierarchyNodeType";
        
        /// <summary>
        /// The maximum allowed length of the hierarchy node type column.
        /// </summary>
        private const int HierarchyNodeTypeColumnMaxLength = 32;
        
        /// <summary>
        /// The name of the column in all planning fact tables that represents the code of a hierarchy node.
        /// </summary>
        public const string HierarchyCodeColumnName = "FC_HierarchyCode";

        /// <summary>
        /// The maximum allowed length of the hierarchy code column.
        /// </summary>
        private const int HierarchyCodeColumnMaxLength = 64;

        /// <summary>
        /// The ERP scenario code.
        /// </summary>
        public const string ERPScenarioCode = "ERP";
        
        /// <summary>
        /// The ERP scenario caption.
        /// </summary>
        public const string ERPScenarioCaption = "ERP";
        
        /// <summary>
        /// The ERP scenario cube name.
        /// </summary>
        public const string ERPScenarioCubeName = "ALL";
        
        /// <summary>
        /// The name of the table which holds the cube tables.
        /// </summary>
        private const string CubesTableName = "FCCubeTables";
        
        /// <summary>
        /// The name of the column in the cube tables table which holds the name of the cube.
        /// </summary>
        private const string CubesTableCubeColumnName = "Cube";
        
        /// <summary>
        /// The name of the column in the cube tables table which holds the name of the table.
        /// </summary>
        private const string CubesTableTableNameColumnName = "TableName";
        
        /// <summary>
        /// The name of the column in the cube tables table which holds the created date.
        /// </summary>
        private const string CubesTableCreatedColumnName = "Created";
        
        /// <summary>
        /// The name of the column in the cube tables table which holds the user who created the row.
        /// </summary>
        private const string CubesTableCreatedByColumnName = "CreatedBy";
        
        /// <summary>
        /// The name of the column in the cube tables table which holds the last modified date.
        /// </summary>
        private const string CubesTableLastModifiedColumnName = "LastModified";
        
        /// <summary>
        /// The name of the column in the cube tables table which holds the user who last modified the row.
        /// </summary>
        private const string CubesTableLastModifiedByColumnName = "LastModifiedBy";
        
        /// <summary>
        /// The name of the table which holds the scenarios.
        /// </summary>
        public const string ScenariosTableName = "FCScenarios";
        
        /// <summary>
        /// The name of the column in the scenario table which holds the code for the scenario.
        /// </summary>
        public const string ScenariosTableCodeColumnName = "Code";
        
        /// <summary>
        /// The name of the column in the ERP scenarios table which holds the caption for the scenario.
        /// </summary>
        public const string ScenariosTableCaptionColumnName = "Caption";
        
        /// <summary>
        /// The name of the column in the ERP scenarios table which holds the description of the scenario.
        /// </summary>
        private const string ScenariosTableDescriptionColumnName = "Description";
        
        /// <summary>
        /// The name of the column in the ERP scenarios table which holds the cube for the scenario.
        /// </summary>
        private const string ScenariosTableCubeColumnName = "Cube";
        
        /// <summary>
        /// The name of the table which holds the properties.
        /// </summary>
        private const string PropertiesTableName = "FCProperties";

        /// <summary>
        /// The name of the column in the properties table which holds the key for the property.
        /// </summary>
        private const string PropertiesTableKeyColumnName = "Key";

        /// <summary>
        /// The name of the column in the properties table which holds the value for the property.
        /// </summary>
        private const string PropertiesTableValueColumnName = "Value";
        
        /// <summary>
        /// The property table key which holds the planning schema version.
        /// </summary>
        private const string PropertiesTablePlanningSchemaVersionKey = "SchemaVersion";
        
        /// <summary>
        /// The property table key which holds the ERP data source ID associated with this planning schema.
        /// </summary>
        private const string PropertiesTablePlanningErpDataSourceIdKey = "ErpDataSourceId";
        
        /// <summary>
        /// The property table key which holds the ERP data source name associated with this planning schema.
        /// </summary>
        private const string PropertiesTablePlanningErpDataSourceNameKey = "ErpDataSourceName";
        
        /// <summary>
        /// The maximum allowed length of the properties table key column.
        /// </summary>
        private const int PropertiesTableKeyColumnMaxLength = 64;

        /// <summary>
        /// The maximum allowed length of a standard string column.
        /// </summary>
        public const int MaximumStringColumnLength = 200;

        /// <summary>
        /// The current version of the planning schema.
        /// </summary>
        public const int PlanningSchemaCurrentVersion = 3;

        /// <summary>
        /// The FC columns added to dimension tables.
        /// </summary>
        private static readonly IEnumerable<Column> dimensionTablePlanningColumns;

        /// <summary>
        /// Gets the FC columns added to dimension tables.
        /// </summary>
        public static IEnumerable<Column> DimensionTablePlanningColumns => dimensionTablePlanningColumns;

        /// <summary>
        /// The FC columns added to fact tables.
        /// </summary>
        private static readonly IEnumerable<Column> factTablePlanningColumns;

        /// <summary>
        /// Gets the FC columns added to fact tables.
        /// </summary>
        public static IEnumerable<Column> FactTablePlanningColumns => factTablePlanningColumns;
        
        /// <summary>
        /// Gets the non-key hierarchy column names.
        /// </summary>
        public static IEnumerable<string> NonKeyHierarchyColumnNames { get; private set; } =
            new[] { HierarchyIdColumnName, HierarchyNameColumnName, HierarchyNodeTypeColumnName };

        /// <summary>
        /// Initializes the <see cref="PlanningDatabaseSchema"/> class.
        /// </summary>
        static PlanningDatabaseSchema()
        {
            dimensionTablePlanningColumns = new[]
            {
                new Column
                {
                    ColumnName = ScenarioCodeColumnName,
                    MaxLength = ScenarioCodeColumnMaxLength,
                    DataSourceDataType = typeof(string),
                    VariantType = VariantType.String,
                    Nullable = true,
                }
            };

            factTablePlanningColumns = new[]
            {
                new Column
                {
                    ColumnName = ScenarioCodeColumnName,
                    MaxLength = ScenarioCodeColumnMaxLength,
                    DataSourceDataType = typeof(string),
                    VariantType = VariantType.String,
                },
                new Column
                {
                    ColumnName = HierarchyDimensionColumnName,
                    MaxLength = HierarchyDimensionColumnMaxLength,
                    DataSourceDataType = typeof(string),
                    VariantType = VariantType.String,
                    Nullable = true,
                },
                new Column
                {
                    ColumnName = HierarchyNameColumnName,
                    MaxLength = HierarchyNameColumnMaxLength,
                    DataSourceDataType = typeof(string),
                    VariantType = VariantType.String,
                    Nullable = true,
                },
                new Column
                {
                    ColumnName = HierarchyIdColumnName,
                    MaxLength = HierarchyIdColumnMaxLength,
                    DataSourceDataType = typeof(string),
                    VariantType = VariantType.String,
                    Nullable = true,
                },
                new Column
                {
                    ColumnName = HierarchyNodeTypeColumnName,
                    DataSourceDataType = typeof(int),
                    VariantType = VariantType.Integer,
                    Nullable = true,
                },
                new Column
                {
                    ColumnName = HierarchyCodeColumnName,
                    MaxLength = HierarchyCodeColumnMaxLength,
                    DataSourceDataType = typeof(string),
                    VariantType = VariantType.String,
                    Nullable = true,
                }
            };
        }

        /// <summary>
        /// Determines whether the planning table(s) exist already.
        /// </summary>
        public static bool PlanningTablesExist(DatabaseConnection databaseConnection)
        {
            // Parameter validation.
            Contract.RequiresNotNull(databaseConnection, nameof(databaseConnection));

            // Log the fact we are checking if the planning table exists.
            var logger = IocContainer.Instance.Get<ILoggerFactory>().CreateLogger(nameof(PlanningDatabaseSchema));
            logger.LogDebugOnly(() => "Checking if planning properties table exists using connection '" + databaseConnection.Name + "'.");

            // Set up the query to retrieve the planning properties table.
            string planningSchemaReference = PlanningSchemaReference(databaseConnection);
            string propertiesTableQuery = "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = " + planningSchemaReference + " AND TABLE_NAME = '" + PropertiesTableName + "'";
            var queryParameterCollection = new QueryParameterCollection(databaseConnection);
            var propertiesTable = databaseConnection.ExecuteQuery(propertiesTableQuery, queryParameterCollection);

            // Grab the value of the properties table.
            var propertiesTableCount = Convert.ToInt32(propertiesTable.Rows[0][0]);
            logger.LogDebugOnly(() => "Planning properties table " + (propertiesTableCount > 0 ? "exists" : "does not exist") + " using connection '" + databaseConnection.Name + "'.");
            return (propertiesTableCount > 0);
        }

        /// <summary>
        /// Retrieves the properties stored in the planning database.
        /// </summary>
        /// <param name="databaseConnection">The database connection to use.</param>
        /// <param name="transaction">An optional transaction to use.</param>
        /// <returns>The properties stored in the planning database.</returns>
        public static PlanningDatabaseProperties RetrieveProperties(DatabaseConnection databaseConnection, DbTransaction transaction = null)
        {
            // Log the fact we are retrieving the properties.
            var logger = IocContainer.Instance.Get<ILoggerFactory>().CreateLogger(nameof(PlanningDatabaseSchema));
            logger.LogDebugOnly(() => "Retrieving contents of properties table using connection '" + databaseConnection.Name + "'.");

            // Set up the query to retrieve the properties table.
            Table propertiesTableDefinition = PropertiesTableDefinition((PlanningDatabaseConnection)databaseConnection);
            string propertiesTable = databaseConnection.DataSourceProperties.FormatTableIdentifier(propertiesTableDefinition);
            string keyColumn = databaseConnection.DataSourceProperties.FormatIdentifier(PropertiesTableKeyColumnName);
            string valueColumn = databaseConnection.DataSourceProperties.FormatIdentifier(PropertiesTableValueColumnName);
            string propertiesTableQuery = "SELECT " + keyColumn + ", " + valueColumn + " FROM " + propertiesTable;
            var queryParameterCollection = new QueryParameterCollection(databaseConnection);
            var properties = databaseConnection.ExecuteQuery(propertiesTableQuery, queryParameterCollection, false, CancellationToken.None, transaction);

            // Retrieve the values from the properties table.
            var result = new PlanningDatabaseProperties();
            foreach (DataRow row in properties.Rows)
            {
                var key = row[0] as string;
                var value = row[1] as string;
                switch (key)
                {
                    case PropertiesTablePlanningSchemaVersionKey:
                        result.SchemaVersion = Convert.ToInt32(value);
                        break;
                    case PropertiesTablePlanningErpDataSourceIdKey:
                        result.ErpDataSourceId = Guid.Parse(value);
                        break;
                    case PropertiesTablePlanningErpDataSourceNameKey:
                        result.ErpDataSourceName = value;
                        break;
                }
            }
            
            // Log and return the properties.
            logger.LogDebugOnly(() => $"Retrieved contents of properties table using connection '{databaseConnection.Name}': {result}");
            return result;
        }

        /// <summary>
        /// Update the database properties in the planning database.
        /// </summary>
        /// <param name="databaseConnection">The database connection to use.</param>
        /// <param name="properties">The properties to save.</param>
        /// <param name="transaction">An optional transaction to use.</param>
        public static void UpdateProperties(PlanningDatabaseConnection databaseConnection, PlanningDatabaseProperties properties, DbTransaction transaction = null)
        {
            InsertIntoPropertiesTable(databaseConnection, PropertiesTablePlanningSchemaVersionKey, properties.SchemaVersion.ToString(), transaction);
            InsertIntoPropertiesTable(databaseConnection, PropertiesTablePlanningErpDataSourceIdKey, properties.ErpDataSourceId.ToString(), transaction);
            InsertIntoPropertiesTable(databaseConnection, PropertiesTablePlanningErpDataSourceNameKey, properties.ErpDataSourceName, transaction);
        }

        /// <summary>
        /// Initializes the planning data source.
        /// </summary>
        /// <param name="planningDataSource">The planning data source to initialize.</param>
        /// <param name="erpDataSource">The ERP data source to associate with the planning schema.</param>
        public static void Initialize(PlanningDatabaseConnection planningDataSource, DataSource erpDataSource)
        {
            // Ensure the schema exists.
            if (!String.IsNullOrEmpty(planningDataSource.PlanningSchemaName))
            {
                CreateSchema(planningDataSource, planningDataSource.PlanningSchemaName);
            }

            // Ensure the schema version table exists.
            CreatePlanningPropertiesTable(planningDataSource, erpDataSource);
            
            // Ensure the scenario table exists first.
            CreateScenariosTable(planningDataSource);

            // Ensure the planning cubes table exists, also.
            CreateCubesTable(planningDataSource);
        }        

        /// <summary>
        /// Adds a scenario to the ERP scenario table.
        /// </summary>
        /// <param name="databaseConnection">The database connection to use.</param>
        /// <param name="scenario">The scenario to add.</param>
        public static void AddPlanningScenarioToScenariosTable(DatabaseConnection databaseConnection, PlanningScenarioRecord scenario)
        {
            // Parameter validation.
            Contract.RequiresNotNull(databaseConnection, nameof(databaseConnection));
            Contract.RequiresNotNull(scenario, nameof(scenario));

            // Log the fact we are adding a scenario.
            var logger = IocContainer.Instance.Get<ILoggerFactory>().CreateLogger(nameof(PlanningDatabaseSchema));
            logger.LogDebugOnly(() => "Adding scenario '" + scenario.Code + "' using connection '" + databaseConnection.Name + "'.");

            var queryParameterCollection = new QueryParameterCollection(databaseConnection);
            Table scenariosTableDefinition = ScenariosTableDefinition((PlanningDatabaseConnection) databaseConnection);
            string scenariosTable = databaseConnection.DataSourceProperties.FormatTableIdentifier(scenariosTableDefinition);
            string codeColumn = databaseConnection.DataSourceProperties.FormatIdentifier(ScenariosTableCodeColumnName);

            // Set up the "Scenario" parameter as the ID of the scenario.
            // We set up each column with its appropriate parameter value.
            string codeParameter = null;
            string columns = StringExtensions.JoinNonNullOrWhitespace(scenariosTableDefinition.Columns.Select(c => databaseConnection.DataSourceProperties.FormatIdentifier(c.ColumnName)), ", ");
            var values = new List<string>();
            foreach (var column in scenariosTableDefinition.Columns)
            {
                switch (column.ColumnName)
                {
                    case ScenariosTableCodeColumnName:
                        codeParameter = queryParameterCollection.AddParameter(new Variant(scenario.Code), typeof(string));
                        values.Add(codeParameter);
                        break;
                    case ScenariosTableCaptionColumnName:
                        values.Add(queryParameterCollection.AddParameter(new Variant(scenario.Caption), typeof(string)));
                        break;
                    case ScenariosTableDescriptionColumnName:
                        values.Add(queryParameterCollection.AddParameter(new Variant(scenario.Description), typeof(string)));
                        break;
                    case ScenariosTableCubeColumnName:
                        values.Add(queryParameterCollection.AddParameter(new Variant(scenario.CubeName), typeof(string)));
                        break;
                    default:
                        throw new NotImplementedException("Planning: The Scenarios table '" + scenariosTableDefinition.Name + "' has a column '" + column.ColumnName + "' which method 'AddPlanningScenarioToScenariosTable' does not support.");
                }
            }

            // Insert the scenario only if the one does not already exist.
            var sql = new StringBuilder();
            sql.AppendLine("IF ((SELECT COUNT(" + codeColumn + ") FROM " + scenariosTable + " WHERE " + codeColumn + " = " + codeParameter + ") = 0)");
            sql.AppendLine("BEGIN");
            sql.AppendLine("  INSERT INTO " + scenariosTable + " (" + columns + ")");
            sql.AppendLine("  VALUES (" + StringExtensions.JoinNonNullOrWhitespace(values, ", ") + ")");
            sql.AppendLine("END");
            var query = sql.ToString();
            databaseConnection.ExecuteNonSelectQuery(query, queryParameterCollection, CancellationToken.None);

            // Log the fact we added the scenario.
            logger.LogDebugOnly(() => "Added scenario '" + scenario.Code + "' using connection '" + databaseConnection.Name + "'.");
        }

        /// <summary>
        /// Updates an existing scenario to the ERP scenario table.
        /// </summary>
        /// <param name="databaseConnection">The database connection to use.</param>
        /// <param name="scenario">The scenario to update.</param>
        public static void UpdatePlanningScenarioInScenariosTable(DatabaseConnection databaseConnection, PlanningScenarioRecord scenario)
        {
            // Parameter validation.
            Contract.RequiresNotNull(databaseConnection, nameof(databaseConnection));
            Contract.RequiresNotNull(scenario, nameof(scenario));

            // Log the fact we are updating a scenario.
            var logger = IocContainer.Instance.Get<ILoggerFactory>().CreateLogger(nameof(PlanningDatabaseSchema));
            logger.LogDebugOnly(() => "Updating scenario '" + scenario.Code + "' using connection '" + databaseConnection.Name + "'.");

            string schemaName = PlanningSchemaName(databaseConnection);
            var scenariosTable = new Table(schemaName, ScenariosTableName);
            string tableIdentifier = databaseConnection.DataSourceProperties.FormatTableIdentifier(scenariosTable);
            string codeColumn = databaseConnection.DataSourceProperties.FormatIdentifier(ScenariosTableCodeColumnName);
            var queryParameterCollection = new QueryParameterCollection(databaseConnection);
            string codeParameter = queryParameterCollection.AddParameter(new Variant(scenario.Code), typeof(string));

            var setStatementNameValuePairs = new List<string[]>();
            setStatementNameValuePairs.Add(new[] { ScenariosTableCaptionColumnName, queryParameterCollection.AddParameter(new Variant(scenario.Caption), typeof(string)) });
            setStatementNameValuePairs.Add(new[] { ScenariosTableDescriptionColumnName, queryParameterCollection.AddParameter(new Variant(scenario.Description), typeof(string)) });
            var setStatement = StringExtensions.JoinNonNullOrWhitespace(setStatementNameValuePairs.Select(s => databaseConnection.DataSourceProperties.FormatIdentifier(s[0]) + " = " + s[1]), ", ");

            var sql = "UPDATE " + tableIdentifier + " SET " + setStatement + " WHERE " + codeColumn + " = " + codeParameter;
            databaseConnection.ExecuteNonSelectQuery(sql, queryParameterCollection, CancellationToken.None);

            // Log the fact we updated the scenario.
            logger.LogDebugOnly(() => "Updated scenario '" + scenario.Code + "' using connection '" + databaseConnection.Name + "'.");
        }
        
        /// <summary>
        /// Delete a scenario from the planning scenarios table, and associated data.
        /// </summary>
        /// <param name="databaseConnection">The database connection to use.</param>
        /// <param name="scenario">The scenario to delete.</param>
        public static void DeletePlanningScenario(DatabaseConnection databaseConnection, PlanningScenarioRecord scenario)
        {
            // Log the fact we are deleting a scenario.
            var logger = IocContainer.Instance.Get<ILoggerFactory>().CreateLogger(nameof(PlanningDatabaseSchema));
            logger.LogDebugOnly(() => "Deleting planning scenario " + scenario.Code + " using connection '" + databaseConnection.Name + "'.");

            // Delete submissions for this scenario.
            DeleteSubmissionsForScenario(databaseConnection, scenario);

            // Delete the scenario from the scenarios table.
            DeletePlanningScenarioFromScenariosTable(databaseConnection, scenario);

            // Find and delete any tables that are no longer in use.
            foreach (var table in RetrieveUnusedTables(databaseConnection))
            {
                DeleteMergeProcedureForTable(databaseConnection, table);
                DeleteTypeForTable(databaseConnection, table);
                DeletePlanningTable(databaseConnection, table);
            }
            DeleteUnusedCubesFromCubesTable(databaseConnection);
            
            // Log the fact we deleted a scenario.
            logger.LogDebugOnly(() => "Deleted planning scenario " + scenario.Code + " using connection '" + databaseConnection.Name + "'.");
        }

        /// <summary>
        /// Deletes submissions for the given scenario.
        /// </summary>
        /// <param name="databaseConnection">The database connection to use.</param>
        /// <param name="scenario">The scenario for which to delete submissions.</param>
        public static void DeleteSubmissionsForScenario(DatabaseConnection databaseConnection, PlanningScenarioRecord scenario)
        {
            // Parameter validation.
            Contract.RequiresNotNull(databaseConnection, nameof(databaseConnection));
            Contract.RequiresNotNull(scenario, nameof(scenario));

            // Log the fact we are deleting submissions.
            var logger = IocContainer.Instance.Get<ILoggerFactory>().CreateLogger(nameof(PlanningDatabaseSchema));
            logger.LogDebugOnly(() => "Deleting planning submissions for scenario " + scenario.Code + " using connection '" + databaseConnection.Name + "'.");

            // Go through the planning tables that make up this cube.
            foreach (var table in RetrieveTablesForCube(databaseConnection, scenario.CubeName))
            {
                var queryParameterCollection = new QueryParameterCollection(databaseConnection);
                string scenarioIdParameter = queryParameterCollection.AddParameter(new Variant(scenario.Code), typeof(string));
                string tableName = databaseConnection.DataSourceProperties.FormatTableIdentifier(table);
                string scenarioIdColumn = databaseConnection.DataSourceProperties.FormatIdentifier(ScenarioCodeColumnName);
                string sql = "DELETE FROM " + tableName + " WHERE " + scenarioIdColumn + " = " + scenarioIdParameter;
                int rows = databaseConnection.ExecuteNonSelectQuery(sql, queryParameterCollection, CancellationToken.None);
                
                // Log the fact we deleted submissions for this scenario in this table.
                logger.LogDebugOnly(() => $"Deleted {rows} rows of planning submissions for scenario {scenario.Code} from table {table.Name} using connection '{databaseConnection.Name}'.");
            }
        }
        
        /// <summary>
        /// Retrieves the planning cube names out of the database.
        /// </summary>
        /// <param name="databaseConnection">The database connection to use.</param>
        /// <returns>The planning cube names out of the database.</returns>
        public static IEnumerable<string> RetrievePlanningCubeNames(DatabaseConnection databaseConnection)
        {
            // Parameter validation.
            Contract.RequiresNotNull(databaseConnection, nameof(databaseConnection));

            // Log the fact we are fetching the cube names.
            var logger = IocContainer.Instance.Get<ILoggerFactory>().CreateLogger(nameof(PlanningDatabaseSchema));
            logger.LogDebugOnly(() => "Retrieving planning cube names using connection '" + databaseConnection.Name + "'.");

            // Table will store the list of results.
            var result = new List<string>();
            
            // Database objects.
            var queryParameterCollection = new QueryParameterCollection(databaseConnection);
            var cubeTablesTable = new Table(PlanningSchemaName(databaseConnection), CubesTableName);
            string cubeTableIdentifier = databaseConnection.DataSourceProperties.FormatTableIdentifier(cubeTablesTable);
            string cubeColumn = databaseConnection.DataSourceProperties.FormatIdentifier("Cube");
            var sql = "SELECT DISTINCT " + cubeColumn + " FROM " + cubeTableIdentifier;
            var results = databaseConnection.ExecuteQuery(sql, queryParameterCollection);
            foreach (DataRow row in results.Rows)
            {
                // Add each "Cube" value.
                result.Add(row[0] as string);
            }

            // Log the fact we fetched the names.
            logger.LogDebugOnly(() => $"Retrieved {result.Count} planning cube names using connection '{databaseConnection.Name}'.");
            
            // Return the result.
            return result;
        }

        /// <summary>
        /// Runs the merge procedure query to add the dimension values contained in the given table.
        /// </summary>
        /// <param name="databaseConnection">The database connection to use.</param>
        /// <param name="table">The table to generate a merge query for.</param>
        /// <param name="dimensionRecords">The data to merge.</param>
        public static void RunMergeProcedureQuery(DatabaseConnection databaseConnection, Entity table, DataTable dimensionRecords)
        {
            Contract.RequiresNotNull(databaseConnection, nameof(databaseConnection));
            Contract.RequiresNotNull(table, nameof(table));
            Contract.RequiresNotNull(dimensionRecords, nameof(dimensionRecords));
            Contract.Requires<ArgumentException>(dimensionRecords.Rows.Count > 0, "dimensionRecords must have at least one row");
            
            // Log the fact that we are executing the merge procedure.
            var logger = IocContainer.Instance.Get<ILoggerFactory>().CreateLogger(nameof(PlanningDatabaseSchema));
            logger.LogDebugOnly(() => $"Running merge procedure query for {dimensionRecords.Rows.Count} rows on table {table.Name} using connection '{databaseConnection.Name}'.");

            // Create a query which calls the stored procedure.
            var queryParameterCollection = new QueryParameterCollection(databaseConnection);
            string schemaQualifier = PlanningSchemaQualifier(databaseConnection);
            var sourceQueryParameter = new QueryParameter("sourceTable", dimensionRecords, dimensionRecords.GetType(), schemaQualifier + TypeNameForTable(table));
            queryParameterCollection.AddParameter(sourceQueryParameter);

            // Build the stored procedure name.
            string mergeProcedureName = MergeProcedureNameForTable(table);
            string storedProcedureName = schemaQualifier + "[" + mergeProcedureName + "]";
            
            // Execute the stored procedure.
            // We ignore the results here. It's not needed.
            databaseConnection.ExecuteNonSelectQuery(storedProcedureName, queryParameterCollection, CancellationToken.None, isStoredProcedure: true);
        }

        /// <summary>
        /// Generates and executes a merge query to add the dimension values contained in the given table.
        /// </summary>
        /// <param name="databaseConnection">The database connection to use.</param>
        /// <param name="transaction">An optional transaction to use.</param>
        /// <param name="table">The table to generate a merge query for.</param>
        /// <param name="dataTable">The data table.</param>
        /// <returns>Results of the merge.</returns>
        public static DataTable GenerateAndRunMergeQuery(DatabaseConnection databaseConnection, DbTransaction transaction, Entity table, DataTable dataTable)
        {
            // Parameter validation.
            Contract.RequiresNotNull(databaseConnection, nameof(databaseConnection));
            Contract.RequiresNotNull(table, nameof(table));
            Contract.RequiresNotNull(dataTable, nameof(dataTable));

            // Log the fact that we are generating the merge query.
            var logger = IocContainer.Instance.Get<ILoggerFactory>().CreateLogger(nameof(PlanningDatabaseSchema));
            logger.LogDebugOnly(() => $"Generating and running merge query for {dataTable.Rows.Count} rows on table {table.Name} using connection '{databaseConnection.Name}'.");
            
            // Get a stopwatch so we can log the time taken.
            var timer = Stopwatch.StartNew();

            // Generate the query.
            var queryParameterCollection = new QueryParameterCollection(databaseConnection);
            string schemaQualifier = PlanningSchemaQualifier(databaseConnection);
            var sourceQueryParameter = new QueryParameter("sourceTable", dataTable, dataTable.GetType(), schemaQualifier + TypeNameForTable(table));
            queryParameterCollection.AddParameter(sourceQueryParameter);
            string mergeQuery = GenerateMergeQuery(databaseConnection, table, sourceQueryParameter);
            
            // Execute the merge query and return the results.
            var result = databaseConnection.ExecuteQuery(mergeQuery, queryParameterCollection, false, CancellationToken.None, transaction);

            // Log how long it took to insert a merge query.
            logger.LogDebugOnly(() => $"Generated and ran merge query on table {table.Name} using connection '{databaseConnection.Name}' in {timer.ElapsedMilliseconds} ms.");

            return result;
        }

        /// <summary>
        /// Create a new planning table for the given planning scenario and cube.
        /// </summary>
        /// <param name="databaseConnection">The database connection to use.</param>
        /// <param name="planningTable">The planning table to create.</param>
        /// <param name="isFactTable">Indicates whether the flagged table is a fact table.</param>
        /// <param name="cubeName">The cube for which to create a planning table.</param>
        /// <param name="dataTypeSpecification">A function which takes a column and returns the specification for the data type of the given column.</param>
        public static void CreatePlanningTableForCube(DatabaseConnection databaseConnection, Table planningTable, bool isFactTable, string cubeName, Func<Column, string> dataTypeSpecification)
        {
            // Parameter validation.
            Contract.RequiresNotNull(databaseConnection, nameof(databaseConnection));
            Contract.RequiresNotNull(planningTable, nameof(planningTable));
            Contract.RequiresNotNullOrEmpty(cubeName, nameof(cubeName));
            Contract.RequiresNotNull(dataTypeSpecification, nameof(dataTypeSpecification));

            // Log the fact we are creating a planning table.
            var logger = IocContainer.Instance.Get<ILoggerFactory>().CreateLogger(nameof(PlanningDatabaseSchema));
            logger.LogDebugOnly(() => $"Creating planning table {planningTable.Name} for cube {cubeName} using connection '{databaseConnection.Name}'.");
            
            // Create a query for the planning table.
            string sql = GenerateCreateTableQuery(databaseConnection, planningTable, dataTypeSpecification);
            databaseConnection.ExecuteNonSelectQuery(sql, new QueryParameterCollection(databaseConnection), CancellationToken.None);

            // Create the type.
            sql = GenerateCreateTypeForTableQuery(databaseConnection, planningTable, dataTypeSpecification);
            databaseConnection.ExecuteNonSelectQuery(sql, new QueryParameterCollection(databaseConnection), CancellationToken.None);
            
            // If the table is not a fact table, we need to create a merge procedure.
            if (!isFactTable)
            {
                sql = GenerateCreateMergeProcedureForTableQuery(databaseConnection, planningTable);
                databaseConnection.ExecuteNonSelectQuery(sql, new QueryParameterCollection(databaseConnection), CancellationToken.None);
            }
            
            // Add the entry to the planning cubes table.
            AddTableToPlanningCubesTable(databaseConnection, cubeName, planningTable.Name);

            // Log the fact we created a planning table.
            logger.LogDebugOnly(() => $"Created planning table {planningTable.Name} for cube {cubeName} using connection '{databaseConnection.Name}'.");
        }
        
        /// <summary>
        /// Removes all planning data from the database.
        /// </summary>
        /// <param name="databaseConnection">The database connection to use.</param>
        public static void ClearAllPlanningData(DatabaseConnection databaseConnection)
        {
            // Parameter validation.
            Contract.RequiresNotNull(databaseConnection, nameof(databaseConnection));
            
            // Log the fact we are clearing planning data.
            var logger = IocContainer.Instance.Get<ILoggerFactory>().CreateLogger(nameof(PlanningDatabaseSchema));
            logger.LogDebugOnly(() => "Clearing all planning data using connection '" + databaseConnection.Name + "'.");

            // Retrieve table names to clear out.
            var cubes = RetrievePlanningCubeNames(databaseConnection);
            var tables = new UniqueList<string>();
            foreach (var cube in cubes)
            {
                var cubeTables = RetrieveTablesForCube(databaseConnection, cube);
                tables.AddRange(cubeTables.Select(t => databaseConnection.DataSourceProperties.FormatTableIdentifier(t)));
            }
            
            // Delete all rows from all the tables in the cube.
            foreach (var tableName in tables)
            {
                // Delete every row from the table.
                string sql = "DELETE FROM " + tableName;
                var queryParameterCollection = new QueryParameterCollection(databaseConnection);
                int count = databaseConnection.ExecuteNonSelectQuery(sql, queryParameterCollection, CancellationToken.None);

                // Log the fact we deleted rows.
                logger.LogDebugOnly(()=>$"Deleted {count} rows from table {tableName} using connection '{databaseConnection.Name}'.");
            }
        }

        /// <summary>
        /// Updates the type and merge procedure for the given entity.
        /// </summary>
        /// <param name="databaseConnection">The database connection to use.</param>
        /// <param name="table">The table to update.</param>
        /// <param name="isFactTable">Indicates whether the flagged table is a fact table.</param>
        /// <param name="dataTypeSpecification">A function which takes a column and returns the specification for the data type of the given column.</param>
        /// <param name="transaction">An optional transaction to use.</param>
        public static void UpdateTypeAndMergeProcedureForTable(DatabaseConnection databaseConnection, Table table, bool isFactTable, Func<Column, string> dataTypeSpecification, DbTransaction transaction = null)
        {
            // Create the procedure and type parameter collection.
            var parameterCollection = new QueryParameterCollection(databaseConnection);
            DataSourceProperties dataSourceProperties = databaseConnection.DataSourceProperties;
            string schemaQualifier = PlanningSchemaQualifier(databaseConnection);

            // If the table is not a fact table, we need to drop the existing merge procedure to recreate it.
            if (!isFactTable)
            {
                // Drop procedure query.
                string mergeProcedureName = dataSourceProperties.FormatIdentifier(MergeProcedureNameForTable(table));
                var dropSql = "DROP PROCEDURE IF EXISTS " + schemaQualifier + mergeProcedureName;
                databaseConnection.ExecuteNonSelectQuery(dropSql, parameterCollection, CancellationToken.None, isStoredProcedure: false, transaction: transaction);
            }

            // Recreate the user defined type.
            string typeName = dataSourceProperties.FormatIdentifier(TypeNameForTable(table));
            var dropTypeSql = "DROP TYPE IF EXISTS " + schemaQualifier + typeName;
            databaseConnection.ExecuteNonSelectQuery(dropTypeSql, parameterCollection, CancellationToken.None, isStoredProcedure: false, transaction: transaction);
            
            // Create a query for the type.
            var sql = GenerateCreateTypeForTableQuery(databaseConnection, table, dataTypeSpecification);
            databaseConnection.ExecuteNonSelectQuery(sql, parameterCollection, CancellationToken.None, isStoredProcedure: false, transaction: transaction);
            
            if (!isFactTable)
            {
                // Create the merge procedure
                sql = GenerateCreateMergeProcedureForTableQuery(databaseConnection, table);
                databaseConnection.ExecuteNonSelectQuery(sql, parameterCollection, CancellationToken.None, isStoredProcedure: false, transaction: transaction);
            }
        }

        /// <summary>
        /// Applies schema changes by renaming the old planning table, creating a new one, copying table rows and
        /// updating the stored procs and user-defined-table-types.
        /// </summary>
        /// <param name="databaseConnection">The database connection to use.</param>
        /// <param name="currentPlanningTable">The current planning table.</param>
        /// <param name="desiredPlanningTable">The desired new planning table.</param>
        /// <param name="isFactTable">Indicates whether the flagged table is a fact table.</param>
        /// <param name="columnRenames">A list of column renames consisting of a tuple with old name and new name.</param>
        /// <param name="dataTypeSpecification">A function which takes a column and returns the specification for the data type of the given column.</param>
        /// <param name="transaction">The transaction to use.</param>
        public static void ApplySchemaChanges(DatabaseConnection databaseConnection, Table currentPlanningTable, Table desiredPlanningTable, bool isFactTable, IEnumerable<Tuple<string, string>> columnRenames, Func<Column, string> dataTypeSpecification, DbTransaction transaction)
        {
            var logger = IocContainer.Instance.Get<ILoggerFactory>().CreateLogger(nameof(PlanningDatabaseSchema));

            // Step 1: Rename the old planning table.
            string backupTableName = $"{currentPlanningTable.Name}_{DateTime.UtcNow:yyyyMMdd_HHmmss}";
            logger.LogDebugOnly(() => $"Renaming old planning table '{currentPlanningTable}' to '{backupTableName}'.");
            RenamePlanningTable(databaseConnection, currentPlanningTable, backupTableName, transaction);

            // The table has been renamed, so we must change our local reference to it.
            currentPlanningTable = (Table)currentPlanningTable.Clone();
            currentPlanningTable.Name = backupTableName;

            // Step 2: Create the new planning table.
            logger.LogDebugOnly(() => $"Creating new planning table '{desiredPlanningTable}'.");
            string createTableQuery = GenerateCreateTableQuery(databaseConnection, desiredPlanningTable, dataTypeSpecification);
            databaseConnection.ExecuteNonSelectQuery(createTableQuery, new QueryParameterCollection(databaseConnection), CancellationToken.None, isStoredProcedure: false, transaction: transaction);

            // Step 3: Copy the rows from the old planning table to the new planning table.
            logger.LogDebugOnly(() => $"Copying rows from old planning table '{currentPlanningTable}' to new table '{desiredPlanningTable}'.");
            CopyPlanningTableRows(databaseConnection, currentPlanningTable, desiredPlanningTable, columnRenames, transaction);

            // Step 4: Update the user defined table type and stored procedure.
            logger.LogDebugOnly(() => $"Updating user defined table type and stored procedure for new table '{desiredPlanningTable}'. Is fact table: {isFactTable}.");
            UpdateTypeAndMergeProcedureForTable(databaseConnection, desiredPlanningTable, isFactTable, dataTypeSpecification, transaction: transaction);
        }
        
        /// <summary>
        /// Gets the schema name to use in planning object names. Returns "<c>dbo</c>" if the schema name is not set.
        /// </summary>
        /// <param name="databaseConnection">The database connection to determine the schema name for.</param>
        /// <returns>The schema name to use in planning object names.</returns>
        public static string PlanningSchemaName(DatabaseConnection databaseConnection)
        {
            return PlanningSchemaNameInternal(databaseConnection) ?? DefaultPlanningSchemaName;
        }

        /// <summary>
        /// Gets the schema name for a SQL statement. Returns '<c>dbo</c>' if the schema name is not set.
        /// </summary>
        /// <param name="databaseConnection">The database connection to determine the schema name for.</param>
        /// <returns>The schema name for a SQL statement.</returns>
        public static string PlanningSchemaReference(DatabaseConnection databaseConnection)
        {
            var planningSchemaName = PlanningSchemaNameInternal(databaseConnection);
            if (planningSchemaName == null) return "'" + DefaultPlanningSchemaName + "'";
            return planningSchemaName == String.Empty ? "SCHEMA_NAME()" : "'" + planningSchemaName.Replace("'", "''") + "'";
        }

        /// <summary>
        /// Gets the schema name for a SQL object reference. Returns empty string if the planning schema is not set.
        /// </summary>
        /// <param name="databaseConnection">The database connection to determine the schema name for.</param>
        /// <returns>The schema name for a SQL object.</returns>
        public static string PlanningSchemaQualifier(DatabaseConnection databaseConnection)
        {
            var planningSchemaName = PlanningSchemaNameInternal(databaseConnection);
            if (planningSchemaName == null) return "[" + DefaultPlanningSchemaName + "].";
            return planningSchemaName == String.Empty ? String.Empty : "[" + planningSchemaName + "].";
        }
        
        /// <summary>
        /// Gets the schema name to use in planning object names. Returns <c>null</c> if the schema name is not set.
        /// </summary>
        /// <param name="databaseConnection">The database connection to determine the schema name for.</param>
        /// <returns>The schema name to use in planning object names.</returns>
        private static string PlanningSchemaNameInternal(DatabaseConnection databaseConnection)
        {
            if (databaseConnection is PlanningDatabaseConnection planning)
            {
                return planning.PlanningSchemaName;
            }

            if (databaseConnection is Connections.DataSources.ApiDatabaseConnections.ApiDatabaseConnection api &&
                api.RootDataSource is PlanningDatabaseConnection rootedPlanning)
            {
                return rootedPlanning.PlanningSchemaName;
            }

            throw new InvalidOperationException("Database connection is unsupported type " + databaseConnection.GetType().FullName + " instead of a PlanningDatabaseConnection or an ApiDatabaseConnection containing one.");
        }

        /// <summary>
        /// Creates a schema if it does not exist.
        /// </summary>
        /// <param name="databaseConnection">The database connection to use.</param>
        /// <param name="schema">The schema to create.</param>
        private static void CreateSchema(DatabaseConnection databaseConnection, string schema)
        {
            // Formulate the create schema query for the planning database.
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("IF NOT EXISTS (SELECT SCHEMA_NAME FROM INFORMATION_SCHEMA.SCHEMATA WHERE SCHEMA_NAME = '" + schema?.Replace("'", "''") + "')");
            stringBuilder.AppendLine("BEGIN");
            stringBuilder.AppendLine("EXEC ('CREATE SCHEMA [" + schema?.Replace("]", "]]").Replace("'", "''") + "]')");
            stringBuilder.AppendLine("END");

            // Create the schema on the planning database.
            var queryParameterCollection = new QueryParameterCollection(databaseConnection);
            databaseConnection.ExecuteNonSelectQuery(stringBuilder.ToString(), queryParameterCollection, CancellationToken.None);
        }

        /// <summary>
        /// Creates a planning properties table if it does not already exist, and increments the schema version.
        /// </summary>
        /// <param name="databaseConnection">The database connection to use.</param>
        /// <param name="erpDataSource">The ERP data source associated with this planning schema.</param>
        private static void CreatePlanningPropertiesTable(PlanningDatabaseConnection databaseConnection, DataSource erpDataSource)
        {
            Contract.RequiresNotNull(databaseConnection, nameof(databaseConnection));
            Contract.RequiresNotNull(erpDataSource, nameof(erpDataSource));
            
            // Create the properties table if it does not yet exist.
            var logger = IocContainer.Instance.Get<ILoggerFactory>().CreateLogger(nameof(PlanningDatabaseSchema));
            logger.LogDebugOnly(() => "Ensuring planning properties table exists using connection '" + databaseConnection.Name + "'.");
            Table propertiesTableDefinition = PropertiesTableDefinition(databaseConnection);
            string createPropertiesTableQuery = GenerateCreateTableQuery(databaseConnection, propertiesTableDefinition, databaseConnection.DataSourceProperties.DataTypeSpecification);
            var queryParameterCollection = new QueryParameterCollection(databaseConnection);
            databaseConnection.ExecuteNonSelectQuery(createPropertiesTableQuery, queryParameterCollection, CancellationToken.None);
            
            // Insert the properties.
            InsertIntoPropertiesTable(databaseConnection, PropertiesTablePlanningSchemaVersionKey, PlanningSchemaCurrentVersion.ToString());
            InsertIntoPropertiesTable(databaseConnection, PropertiesTablePlanningErpDataSourceIdKey, erpDataSource.Id.ToString());
            InsertIntoPropertiesTable(databaseConnection, PropertiesTablePlanningErpDataSourceNameKey, erpDataSource.Name);
        }

        /// <summary>
        /// Inserts a row into the properties table.
        /// </summary>
        /// <param name="databaseConnection">The database connection to use.</param>
        /// <param name="propertyKey">The key of the property to insert.</param>
        /// <param name="propertyValue">The value of the property to insert.</param>
        /// <param name="transaction">An optional transaction to use.</param>
        private static void InsertIntoPropertiesTable(DatabaseConnection databaseConnection, string propertyKey, string propertyValue, DbTransaction transaction = null)
        {
            Contract.RequiresNotNull(databaseConnection, nameof(databaseConnection));
            Contract.RequiresNotNull(propertyKey, nameof(propertyKey));
            Contract.RequiresNotNull(propertyValue, nameof(propertyValue));

            // Log the fact we are inserting a row.
            var logger = IocContainer.Instance.Get<ILoggerFactory>().CreateLogger(nameof(PlanningDatabaseSchema));
            logger.LogDebugOnly(() => "Adding/updating key '" + propertyKey + "' with value '" + propertyValue + "' in planning properties table using connection '" + databaseConnection.Name + "'.");

            Table propertiesTableDefinition = PropertiesTableDefinition((PlanningDatabaseConnection)databaseConnection);
            string keyColumn = databaseConnection.DataSourceProperties.FormatIdentifier(PropertiesTableKeyColumnName);
            string valueColumn = databaseConnection.DataSourceProperties.FormatIdentifier(PropertiesTableValueColumnName);
            string propertiesTable = databaseConnection.DataSourceProperties.FormatTableIdentifier(propertiesTableDefinition);

            var queryParameterCollection = new QueryParameterCollection(databaseConnection);
            string keyParameter = queryParameterCollection.AddParameter(propertyKey, typeof(string));
            string valueParameter = queryParameterCollection.AddParameter(propertyValue, typeof(string));

            // Delete first to get rid of any old rows.
            var deleteQuery = "DELETE FROM " + propertiesTable + " WHERE " + keyColumn + " = " + keyParameter;
            databaseConnection.ExecuteNonSelectQuery(deleteQuery, queryParameterCollection, CancellationToken.None, isStoredProcedure: false, transaction: transaction);

            // Insert the row into the properties table.
            var insertQuery = "INSERT INTO " + propertiesTable + " (" + keyColumn + ", " + valueColumn + ") VALUES (" + keyParameter + ", " + valueParameter + ")";
            databaseConnection.ExecuteNonSelectQuery(insertQuery, queryParameterCollection, CancellationToken.None, isStoredProcedure: false, transaction: transaction);
            
            // Log the fact we inserted a row
            logger.LogDebugOnly(() => "Added/updated key '" + propertyKey + "' with value '" + propertyValue + "' in planning properties table using connection '" + databaseConnection.Name + "'.");
        }
        
        /// <summary>
        /// Gets a <see cref="Table"/> definition representing the planning properties table.
        /// </summary>
        /// <param name="databaseConnection">The database connection to use.</param>
        /// <returns>A <see cref="Table"/> definition representing the planning properties table.</returns>
        private static Table PropertiesTableDefinition(PlanningDatabaseConnection databaseConnection)
        {
            // Build out the table definition if it's null.
            Table result = databaseConnection.PropertiesTableDefinition;
            if (result == null)
            {
                result = new Table(PlanningSchemaName(databaseConnection), PropertiesTableName);
                result.UniqueKeys = new[]
                {
                    new UniqueKey {KeyColumnNames = new[] {PropertiesTableKeyColumnName}, IsPrimaryKey = true}
                };
                result.Columns = new List<Column>
                {
                    new Column(result, PropertiesTableKeyColumnName) {DataSourceDataType = typeof(string), VariantType = VariantType.String, MaxLength = PropertiesTableKeyColumnMaxLength, Nullable = false},
                    new Column(result, PropertiesTableValueColumnName) {DataSourceDataType = typeof(string), VariantType = VariantType.String}
                };
                databaseConnection.PropertiesTableDefinition = result;
            }

            return result;
        }

        /// <summary>
        /// Creates the scenarios table if it does not exist.
        /// </summary>
        /// <param name="databaseConnection">The database connection to use.</param>
        private static bool CreateScenariosTable(DatabaseConnection databaseConnection)
        {
            // Parameter validation.
            Contract.RequiresNotNull(databaseConnection, nameof(databaseConnection));

            // Create the scenario table if it does not yet exist.
            var logger = IocContainer.Instance.Get<ILoggerFactory>().CreateLogger(nameof(PlanningDatabaseSchema));
            logger.LogDebugOnly(() => "Ensuring scenarios table exists using connection '" + databaseConnection.Name + "'.");
            Table scenariosTableDefinition = ScenariosTableDefinition((PlanningDatabaseConnection)databaseConnection);
            string createScenariosTableQuery = GenerateCreateTableQuery(databaseConnection, scenariosTableDefinition, databaseConnection.DataSourceProperties.DataTypeSpecification);
            var queryParameterCollection = new QueryParameterCollection(databaseConnection);
            databaseConnection.ExecuteNonSelectQuery(createScenariosTableQuery, queryParameterCollection, CancellationToken.None);

            // Insert the ERP scenario into the scenarios table if it is not already there.
            logger.LogDebugOnly(() => "Ensuring ERP scenario code exists using connection '" + databaseConnection.Name + "'.");
            string codeColumn = databaseConnection.DataSourceProperties.FormatIdentifier(ScenariosTableCodeColumnName);
            string scenariosTable = databaseConnection.DataSourceProperties.FormatTableIdentifier(scenariosTableDefinition);
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("IF ((SELECT COUNT(" + codeColumn + ") FROM " + scenariosTable + " WHERE " + codeColumn + " = 'ERP') = 0)");
            stringBuilder.AppendLine("BEGIN");
            stringBuilder.AppendLine("INSERT INTO " + scenariosTable);
            stringBuilder.AppendLine("VALUES ('ERP', 'ERP', NULL, 'ALL')");
            stringBuilder.AppendLine("END");
            var insertScenariosTableQuery = stringBuilder.ToString();
            queryParameterCollection = new QueryParameterCollection(databaseConnection);
            return ((databaseConnection.ExecuteNonSelectQuery(insertScenariosTableQuery, queryParameterCollection, CancellationToken.None)) > 0);
        }

        /// <summary>
        /// Gets a <see cref="Table"/> definition representing the scenarios table.
        /// </summary>
        /// <param name="databaseConnection">The database connection to use.</param>
        /// <returns>A <see cref="Table"/> definition representing the scenarios table.</returns>
        private static Table ScenariosTableDefinition(PlanningDatabaseConnection databaseConnection)
        {
            // Build out the table definition if it's null.
            Table result = databaseConnection.ScenariosTableDefinition;
            if (result == null)
            {
                result = new Table(PlanningSchemaName(databaseConnection), ScenariosTableName);
                result.UniqueKeys = new[]
                {
                    new UniqueKey {KeyColumnNames = new[] {ScenariosTableCodeColumnName}, IsPrimaryKey = true}
                };
                result.Columns = new List<Column>
                {
                    new Column(result, ScenariosTableCodeColumnName) {DataSourceDataType = typeof(string), VariantType = VariantType.String, MaxLength = ScenarioCodeColumnMaxLength, Nullable = false},
                    new Column(result, ScenariosTableCaptionColumnName) {DataSourceDataType = typeof(string), VariantType = VariantType.String, MaxLength = 50, Nullable = false},
                    new Column(result, ScenariosTableDescriptionColumnName) {DataSourceDataType = typeof(string), VariantType = VariantType.String, Nullable = true},
                    new Column(result, ScenariosTableCubeColumnName) {DataSourceDataType = typeof(string), VariantType = VariantType.String, MaxLength = 50, Nullable = false},
                };
                databaseConnection.ScenariosTableDefinition = result;
            }
            
            return result;
        }

        /// <summary>
        /// Deletes a scenario in the ERP scenarios table.
        /// </summary>
        /// <param name="databaseConnection">The database connection to use.</param>
        /// <param name="scenario">The scenario to delete.</param>
        private static void DeletePlanningScenarioFromScenariosTable(DatabaseConnection databaseConnection, PlanningScenarioRecord scenario)
        {
            // Parameter validation.
            Contract.RequiresNotNull(databaseConnection, nameof(databaseConnection));
            Contract.RequiresNotNull(scenario, nameof(scenario));

            // Log the fact we are deleting a scenario.
            var logger = IocContainer.Instance.Get<ILoggerFactory>().CreateLogger(nameof(PlanningDatabaseSchema));
            logger.LogDebugOnly(() => "Deleting scenario '" + scenario.Code + "' using connection '" + databaseConnection.Name + "'.");

            string schemaName = PlanningSchemaName(databaseConnection);
            var table = new Table(schemaName, ScenariosTableName);
            string tableIdentifier = databaseConnection.DataSourceProperties.FormatTableIdentifier(table);
            string codeColumn = databaseConnection.DataSourceProperties.FormatIdentifier(ScenariosTableCodeColumnName);
            var queryParameterCollection = new QueryParameterCollection(databaseConnection);
            string codeParameter = queryParameterCollection.AddParameter(new Variant(scenario.Code), typeof(string));
            var deleteQuery = "DELETE FROM " + tableIdentifier + " WHERE " + codeColumn + " = " + codeParameter;
            databaseConnection.ExecuteNonSelectQuery(deleteQuery, queryParameterCollection, CancellationToken.None);

            // Log the fact we deleted a planning scenario.
            logger.LogDebugOnly(() => "Deleted scenario '" + scenario.Code + "' using connection '" + databaseConnection.Name + "'.");
        }

        /// <summary>
        /// Creates the cubes table if it does not exist.
        /// </summary>
        /// <param name="databaseConnection">The database connection to use.</param>
        private static void CreateCubesTable(DatabaseConnection databaseConnection)
        {
            // Parameter validation.
            Contract.RequiresNotNull(databaseConnection, nameof(databaseConnection));

            // Create the cube tables table if it does not yet exist.
            var logger = IocContainer.Instance.Get<ILoggerFactory>().CreateLogger(nameof(PlanningDatabaseSchema));
            logger.LogDebugOnly(()=>"Ensuring cubes table exists using connection '" + databaseConnection.Name + "'.");
            Table cubeTablesTableDefinition = CubeTablesTableDefinition((PlanningDatabaseConnection)databaseConnection);
            string query = GenerateCreateTableQuery(databaseConnection, cubeTablesTableDefinition, databaseConnection.DataSourceProperties.DataTypeSpecification);
            var queryParameterCollection = new QueryParameterCollection(databaseConnection);
            databaseConnection.ExecuteNonSelectQuery(query, queryParameterCollection, CancellationToken.None);
        }

        /// <summary>
        /// Gets a <see cref="Table"/> definition representing the cube tables table.
        /// </summary>
        /// <param name="databaseConnection">The database connection to use.</param>
        /// <returns>A <see cref="Table"/> definition representing the cube tables table.</returns>
        private static Table CubeTablesTableDefinition(PlanningDatabaseConnection databaseConnection)
        {
            // Build out the table definition if it's null.
            Table result = databaseConnection.CubeTablesTableDefinition;
            if (result == null)
            {
                result = new Table(PlanningSchemaName(databaseConnection), CubesTableName);
                result.UniqueKeys = new[]
                {
                    new UniqueKey {KeyColumnNames = new[] {CubesTableCubeColumnName, CubesTableTableNameColumnName}, IsPrimaryKey = true}
                };
                result.Columns = new List<Column>
                {
                    new Column(result, CubesTableCubeColumnName) {DataSourceDataType = typeof(string), VariantType = VariantType.String, MaxLength = 50, Nullable = false},
                    new Column(result, CubesTableTableNameColumnName) {DataSourceDataType = typeof(string), VariantType = VariantType.String, MaxLength = 50, Nullable = false},
                    new Column(result, CubesTableCreatedColumnName) {DataSourceDataType = typeof(DateTime), VariantType = VariantType.Date, Nullable = false},
                    new Column(result, CubesTableCreatedByColumnName) {DataSourceDataType = typeof(string), VariantType = VariantType.String, MaxLength = 50, Nullable = false},
                    new Column(result, CubesTableLastModifiedColumnName) {DataSourceDataType = typeof(DateTime), VariantType = VariantType.Date, Nullable = false},
                    new Column(result, CubesTableLastModifiedByColumnName) {DataSourceDataType = typeof(string), VariantType = VariantType.String, MaxLength = 50, Nullable = false},
                };
                databaseConnection.CubeTablesTableDefinition = result;
            }
            
            return result;
        }
        
        /// <summary>
        /// Adds an entry into the planning cubes table mapping the given table to the given cube.
        /// </summary>
        /// <param name="databaseConnection">The database connection to use.</param>
        /// <param name="cubeName">The cube for which to add an entry to the planning cubes table.</param>
        /// <param name="tableName">The table for which to create a mapping.</param>
        private static void AddTableToPlanningCubesTable(DatabaseConnection databaseConnection, string cubeName, string tableName)
        {
            // Parameter validation.
            Contract.RequiresNotNull(databaseConnection, nameof(databaseConnection));
            Contract.RequiresNotNullOrEmpty(cubeName, nameof(cubeName));
            Contract.RequiresNotNullOrEmpty(tableName, nameof(tableName));

            // Log the fact we are adding a table for a cube to the cubes table.
            var logger = IocContainer.Instance.Get<ILoggerFactory>().CreateLogger(nameof(PlanningDatabaseSchema));
            logger.LogDebugOnly(() => "Adding table " + tableName + " for cube " + cubeName + " to cubes table using connection '" + databaseConnection.Name + "'.");

            var queryParameterCollection = new QueryParameterCollection(databaseConnection);
            Table cubeTablesTableDefinition = CubeTablesTableDefinition((PlanningDatabaseConnection)databaseConnection);
            string cubeTable = databaseConnection.DataSourceProperties.FormatTableIdentifier(cubeTablesTableDefinition);
            
            string cubeNameParameter = queryParameterCollection.AddParameter(new Variant(cubeName), typeof(string));
            string tableNameParameter = queryParameterCollection.AddParameter(new Variant(tableName), typeof(string));
            string createDateParameter = queryParameterCollection.AddParameter(new Variant(DateTime.UtcNow), typeof(DateTime));
            string createUserParameter = queryParameterCollection.AddParameter(new Variant("System"), typeof(string));

            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("IF (NOT EXISTS (SELECT 1 FROM " + cubeTable + " WHERE Cube = " + cubeNameParameter  + " AND TableName = " + tableNameParameter + "))");
            stringBuilder.AppendLine("BEGIN");
            stringBuilder.AppendLine("INSERT INTO " + cubeTable + " (");
            stringBuilder.AppendLine(StringExtensions.JoinNonNullOrWhitespace(cubeTablesTableDefinition.Columns.Select(c => databaseConnection.DataSourceProperties.FormatIdentifier(c.ColumnName)), ", "));
            stringBuilder.AppendLine(") VALUES (");
            stringBuilder.Append(cubeNameParameter + ", " + tableNameParameter + ", " + createDateParameter + ", " + createUserParameter + ", " + createDateParameter + ", " + createUserParameter);
            stringBuilder.AppendLine(") END");
            var insertQuery = stringBuilder.ToString();
            databaseConnection.ExecuteNonSelectQuery(insertQuery, queryParameterCollection, CancellationToken.None);
            
            // Log the fact we added a table for a cube to the cubes table.
            logger.LogDebugOnly(() => "Added table " + tableName + " for cube " + cubeName + " to cubes table using connection '" + databaseConnection.Name + "'.");
        }
        
        /// <summary>
        /// Retrieves a list of tables that make up the given cube.
        /// </summary>
        /// <param name="databaseConnection">The database connection to use.</param>
        /// <param name="cubeName">The name of the cube for which to find tables.</param>
        /// <returns>A list of tables that make up the given cube.</returns>
        private static IEnumerable<Table> RetrieveTablesForCube(DatabaseConnection databaseConnection, string cubeName)
        {
            // Parameter validation.
            Contract.RequiresNotNull(databaseConnection, nameof(databaseConnection));
            Contract.RequiresNotNullOrEmpty(cubeName, nameof(cubeName));

            // Log the fact we are retrieving the tables for a cube.
            var logger = IocContainer.Instance.Get<ILoggerFactory>().CreateLogger(nameof(PlanningDatabaseSchema));
            logger.LogDebugOnly(() => "Retrieving tables for cube " + cubeName + " from cubes table using connection '" + databaseConnection.Name + "'.");

            // Table will store the list of results.
            var result = new List<Table>();
            
            // Database objects.
            var queryParameterCollection = new QueryParameterCollection(databaseConnection);
            var cubeNameParameter = queryParameterCollection.AddParameter(new Variant(cubeName), typeof(string));
            var schemaName = PlanningSchemaName(databaseConnection);
            var cubeTablesTable = new Table(schemaName, CubesTableName);
            string cubeTableIdentifier = databaseConnection.DataSourceProperties.FormatTableIdentifier(cubeTablesTable);
            string tableNameColumn = databaseConnection.DataSourceProperties.FormatIdentifier(CubesTableTableNameColumnName);
            string cubeColumn = databaseConnection.DataSourceProperties.FormatIdentifier("Cube");
            var sql = "SELECT " + tableNameColumn + " FROM " + cubeTableIdentifier + " WHERE " + cubeColumn + " = " + cubeNameParameter;
            var results = databaseConnection.ExecuteQuery(sql, queryParameterCollection);
            foreach (DataRow row in results.Rows)
            {
                // Add each of the tables.
                string tableName = row[0] as string;
                result.Add(new Table(schemaName, tableName));
            }

            // Log the fact we fetched the tables.
            logger.LogDebugOnly(() => $"Retrieved {result.Count} tables for cube {cubeName} from cubes table using connection '{databaseConnection.Name}'.");
            
            // Return the result.
            return result;
        }
        
        /// <summary>
        /// Retrieves a list of tables that are no longer in use in an ERP scenario.
        /// </summary>
        /// <param name="databaseConnection">The database connection to use.</param>
        /// <returns>A list of tables that are no longer in use in an ERP scenario.</returns>
        private static IEnumerable<Table> RetrieveUnusedTables(DatabaseConnection databaseConnection)
        {
            // Parameter validation.
            Contract.RequiresNotNull(databaseConnection, nameof(databaseConnection));

            // Log the fact we are fetching unused tables.
            var logger = IocContainer.Instance.Get<ILoggerFactory>().CreateLogger(nameof(PlanningDatabaseSchema));
            logger.LogDebugOnly(() => "Retrieving unused tables using connection '" + databaseConnection.Name + "'.");

            // Table will store the list of results.
            var result = new List<Table>();
            
            // Tables which are used in ERP scenarios will have a table name specified by the cubes table.
            // Tables which are no longer used in ERP scenarios should have that mapping deleted.
            // Find tables in the cubes table whose mapping is no longer present in the ERP scenarios table.
            var schemaName = PlanningSchemaName(databaseConnection);
            var cubeTablesTable = new Table(schemaName, CubesTableName);
            string cubeTableIdentifier = databaseConnection.DataSourceProperties.FormatTableIdentifier(cubeTablesTable);
            string tableNameColumn = databaseConnection.DataSourceProperties.FormatIdentifier(CubesTableTableNameColumnName);
            string cubeColumnInCubesTable = databaseConnection.DataSourceProperties.FormatIdentifier("Cube");
            var scenarioTable = new Table(schemaName, ScenariosTableName);
            string scenarioTableIdentifier = databaseConnection.DataSourceProperties.FormatTableIdentifier(scenarioTable);
            string cubeColumnInScenariosTable = databaseConnection.DataSourceProperties.FormatIdentifier("Cube");
            var cubesFromScenariosTableSql = "SELECT DISTINCT " + cubeColumnInScenariosTable + " FROM " + scenarioTableIdentifier;
            var tableNamesFromCubesTableSql = "SELECT DISTINCT " + tableNameColumn + " FROM " + cubeTableIdentifier + " WHERE " + cubeColumnInCubesTable + " IN (" + cubesFromScenariosTableSql + ")";
            var sql = "SELECT DISTINCT " + tableNameColumn + " FROM " + cubeTableIdentifier + " WHERE " + tableNameColumn + " NOT IN (" + tableNamesFromCubesTableSql + ")";
            var queryParameterCollection = new QueryParameterCollection(databaseConnection);
            var results = databaseConnection.ExecuteQuery(sql, queryParameterCollection);
            foreach (DataRow row in results.Rows)
            {
                // Add each of the tables.
                string tableName = row[0] as string;
                result.Add(new Table(schemaName, tableName));
            }

            // Log the number of unused tables found.
            logger.LogDebugOnly(() => $"Found {result.Count} unused tables using connection '{databaseConnection.Name}'.");
            
            // Return the result.
            return result;
        }
        
        /// <summary>
        /// Deletes rows in the cubes table which are no longer in use in the planning scenarios table.
        /// </summary>
        /// <param name="databaseConnection">The database connection to use.</param>
        private static void DeleteUnusedCubesFromCubesTable(DatabaseConnection databaseConnection)
        {
            // Parameter validation.
            Contract.RequiresNotNull(databaseConnection, nameof(databaseConnection));

            // Log the fact we are deleting unused tables.
            var logger = IocContainer.Instance.Get<ILoggerFactory>().CreateLogger(nameof(PlanningDatabaseSchema));
            logger.LogDebugOnly(() => "Deleting unused tables using connection '" + databaseConnection.Name + "'.");

            // Delete unused cubes from the cubes table.
            var schemaName = PlanningSchemaName(databaseConnection);
            var cubeTablesTable = new Table(schemaName, CubesTableName);
            string cubeTableIdentifier = databaseConnection.DataSourceProperties.FormatTableIdentifier(cubeTablesTable);
            
            string cubeColumnInCubesTable = databaseConnection.DataSourceProperties.FormatIdentifier("Cube");
            var scenarioTable = new Table(schemaName, ScenariosTableName);
            string scenarioTableIdentifier = databaseConnection.DataSourceProperties.FormatTableIdentifier(scenarioTable);
            string cubeColumnInScenariosTable = databaseConnection.DataSourceProperties.FormatIdentifier("Cube");
            var cubesFromScenariosTableSql = "SELECT DISTINCT " + cubeColumnInScenariosTable + " FROM " + scenarioTableIdentifier;
            var sql = "DELETE FROM " + cubeTableIdentifier + " WHERE " + cubeColumnInCubesTable + " NOT IN (" + cubesFromScenariosTableSql + ")";
            var queryParameterCollection = new QueryParameterCollection(databaseConnection);
            int count = databaseConnection.ExecuteNonSelectQuery(sql, queryParameterCollection, CancellationToken.None);

            // Log the fact we deleted unused tables.
            logger.LogDebugOnly(() => $"Deleted {count} unused tables using connection '{databaseConnection.Name}'.");
        }

        /// <summary>
        /// Generates an SQL create table query to add to the planning database for the given entity.
        /// </summary>
        /// <param name="databaseConnection">The database connection to use.</param>
        /// <param name="table">The table to generate a query for.</param>
        /// <param name="dataTypeSpecification">A function which takes a column and returns the specification for the data type of the given column.</param>
        /// <returns>An SQL create table query to add to the planning database for the given entity.</returns>
        private static string GenerateCreateTableQuery(DatabaseConnection databaseConnection, Table table, Func<Column, string> dataTypeSpecification)
        {
            var sql = new StringBuilder();
            DataSourceProperties dataSourceProperties = databaseConnection.DataSourceProperties;
            string tableIdentifier = dataSourceProperties.FormatTableIdentifier(table);
            string schemaReference = PlanningSchemaReference(databaseConnection);
            
            sql.AppendLine("IF (NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = " + schemaReference + " AND TABLE_NAME = '" + table.Name?.Replace("'", "''") + "'))");
            sql.AppendLine("BEGIN");
            sql.AppendLine("CREATE TABLE " + tableIdentifier + " (");

            string columnSeparator = "," + Environment.NewLine;

            var formattedNamesAndDataTypeSpecifications = StringExtensions.JoinNonNullOrWhitespace(
                table.Columns.Select(c => dataSourceProperties.FormatIdentifier(c.ColumnName) + " " + dataTypeSpecification(c)), columnSeparator);

            sql.AppendLine(formattedNamesAndDataTypeSpecifications);
            
            sql.AppendLine(") END");
            return sql.ToString();
        }

        /// <summary>
        /// Generates an SQL create type query to add to the planning database for the given entity.
        /// </summary>
        /// <param name="databaseConnection">The database connection to use.</param>
        /// <param name="table">The table to generate a query for.</param>
        /// <param name="dataTypeSpecification">A function which takes a column and returns the specification for the data type of the given column.</param>
        /// <returns>An SQL create table query to add to the planning database for the given entity.</returns>
        private static string GenerateCreateTypeForTableQuery(DatabaseConnection databaseConnection, Table table, Func<Column, string> dataTypeSpecification)
        {
            var sql = new StringBuilder();
            DataSourceProperties dataSourceProperties = databaseConnection.DataSourceProperties;
            string typeName = TypeNameForTable(table);
            string schemaName = PlanningSchemaName(databaseConnection);
            string schemaQualifier = PlanningSchemaQualifier(databaseConnection);
            string schemaQualifiedType = schemaName.Length == 0 ? typeName : schemaName + "." + typeName;
            
            sql.AppendLine("IF TYPE_ID('" + schemaQualifiedType + "') IS NULL");
            sql.AppendLine("BEGIN");
            sql.AppendLine("CREATE TYPE " + schemaQualifier + "[" + typeName + "] AS TABLE (");

            string columnSeparator = "," + Environment.NewLine;

            var formattedNamesAndDataTypeSpecifications =
                StringExtensions.JoinNonNullOrWhitespace(table.Columns.Select(c => dataSourceProperties.FormatIdentifier(c.ColumnName) + " " + dataTypeSpecification(c)), columnSeparator);

            sql.AppendLine(formattedNamesAndDataTypeSpecifications);

            sql.AppendLine(") END");
            return sql.ToString();
        }
        
        /// <summary>
        /// Retrieves the name of the type the merge store procedure uses for the given entity/table.
        /// </summary>
        /// <param name="entity">The entity/table for which to retrieve the type name.</param>
        /// <returns>The name of the table type for the given table or entity.</returns>
        private static string TypeNameForTable(Entity entity)
        {
            return "FCType" + entity.Name;
        }

        /// <summary>
        /// Generates an SQL create merge procedure query to add to the planning database for the given entity.
        /// </summary>
        /// <param name="databaseConnection">The database connection to use.</param>
        /// <param name="entity">The entity to generate a query for.</param>
        /// <returns>An SQL create merge procedure query to add to the planning database for the given entity.</returns>
        private static string GenerateCreateMergeProcedureForTableQuery(DatabaseConnection databaseConnection, Entity entity)
        {
            // Parameter validation.
            Contract.RequiresNotNullOrEmpty(entity.UniqueKeys, nameof(entity.UniqueKeys));
            
            string schemaName = PlanningSchemaName(databaseConnection);
            var table = new Table(schemaName, entity.Name);
            string mergeProcedureName = MergeProcedureNameForTable(table);
            string typeColumn = TypeNameForTable(table);
            DataSourceProperties dataSourceProperties = databaseConnection.DataSourceProperties;
            string tableIdentifier = dataSourceProperties.FormatTableIdentifier(table);
            var columnNames = entity.Columns.Select(c => c.ColumnName);
            var formattedColumnNames = columnNames.Select(c => dataSourceProperties.FormatIdentifier(c));
            string schemaQualifier = PlanningSchemaQualifier(databaseConnection);
            string schemaQualifiedMergeProcedure = (schemaName.Length == 0 ? mergeProcedureName : schemaName + "." + mergeProcedureName);
            
            var sql = new StringBuilder();
            sql.AppendLine("IF NOT EXISTS (SELECT * FROM sys.objects WHERE type = 'P' AND OBJECT_ID = OBJECT_ID('" + schemaQualifiedMergeProcedure + "'))");
            sql.AppendLine("BEGIN");
            sql.AppendLine("EXEC('");
            sql.AppendLine("  CREATE PROCEDURE " + schemaQualifier + "[" + mergeProcedureName + "]");
            sql.AppendLine("    @sourceTable " + schemaQualifier + "[" + typeColumn + "] READONLY");
            sql.AppendLine("  AS");
            
            sql.AppendLine("  BEGIN");
            sql.AppendLine("    SET NOCOUNT ON;");

            sql.AppendLine("    MERGE INTO " + tableIdentifier + " WITH (HOLDLOCK) AS t");
            sql.AppendLine("    USING @sourceTable AS s");

            sql.Append("    ON ");
            var primaryKeySeparator = String.Empty;
            var primaryKeyColumns = entity.UniqueKeys.First().KeyColumnNames;
            foreach (var primaryKeyColumn in primaryKeyColumns)
            {
                string formattedPrimaryKeyColumn = dataSourceProperties.FormatIdentifier(primaryKeyColumn);
                sql.Append(primaryKeySeparator + "t." + formattedPrimaryKeyColumn + " = s." + formattedPrimaryKeyColumn);
                primaryKeySeparator = " AND ";
            }

            sql.AppendLine();

            var columnNamesExceptPrimaryKeys = columnNames.Except(primaryKeyColumns).Select(c => dataSourceProperties.FormatIdentifier(c)).ToList();
            if ((columnNamesExceptPrimaryKeys).Any())
            {
                sql.AppendLine("    WHEN MATCHED THEN");
                sql.AppendLine("      UPDATE SET");
                sql.Append("      " + string.Join(", ", columnNamesExceptPrimaryKeys.Select(name => name + " = s." + name)));
                sql.AppendLine();
            }

            sql.AppendLine("    WHEN NOT MATCHED THEN");
            sql.AppendLine("      INSERT (");

            sql.AppendLine("      " + string.Join(", ", formattedColumnNames));

            sql.AppendLine("      ) VALUES (");

            sql.AppendLine("      " + string.Join(", ", formattedColumnNames.Select(name => "s." + name)));

            sql.AppendLine("      );");

            sql.AppendLine("    SET NOCOUNT OFF;");

            sql.AppendLine("  END");

            sql.AppendLine("')");
            sql.AppendLine("END");

            return sql.ToString();
        }
        
        /// <summary>
        /// Gets the name of the merge procedure for the given entity.
        /// </summary>
        /// <param name="entity">The entity for which to retrieve the merge procedure name.</param>
        /// <returns>The name of the merge procedure for the given entity.</returns>
        private static string MergeProcedureNameForTable(Entity entity)
        {
            return "FCMerge" + entity.Name;
        }

        /// <summary>
        /// Generates an SQL merge query for the given table.
        /// 
        /// Inserts rows into the nominated table where the all columns in
        /// any of the nominated unique keys don't match any pre-existing rows. 
        /// In addition to the action verb (INSERT), the merge query outputs all columns 
        /// in the target table including both key and non-key columns.
        /// </summary>
        /// <param name="databaseConnection">The database connection to use.</param>
        /// <param name="entity">The table for which to create a merge query.</param>
        /// <param name="dataTableParameter">The data table parameter which holds the data to merge.</param>
        /// <returns>An SQL merge query for the given table.</returns>
        private static string GenerateMergeQuery(DatabaseConnection databaseConnection, Entity entity, QueryParameter dataTableParameter)
        {
            DataSourceProperties dataSourceProperties = databaseConnection.DataSourceProperties;
            string tableName = dataSourceProperties.FormatTableIdentifier(entity);
            string dataTableParameterName = dataSourceProperties.FormatCommandParameterName(dataTableParameter.ParameterName); 
            var columnNames = entity.Columns.Select(c => c.ColumnName);
            var formattedColumnNames = columnNames.Select(c => dataSourceProperties.FormatIdentifier(c));

            var sql = new StringBuilder();
            sql.AppendLine("MERGE INTO " + tableName + " WITH (HOLDLOCK) AS t");
            sql.AppendLine("USING " + dataTableParameterName + " AS s");
            sql.Append("ON ");

            var primaryKeySeparator = String.Empty;
            var primaryKeyColumns = entity.UniqueKeys.First().KeyColumnNames;
            foreach (var primaryKeyColumn in primaryKeyColumns)
            {
                string formattedPrimaryKeyColumn = dataSourceProperties.FormatIdentifier(primaryKeyColumn);
                sql.AppendLine("  " + primaryKeySeparator + "(t." + formattedPrimaryKeyColumn + " = s." + formattedPrimaryKeyColumn + " OR (t." + formattedPrimaryKeyColumn + " IS NULL AND s." + formattedPrimaryKeyColumn + " IS NULL))");
                primaryKeySeparator = " AND ";
            }
            
            var columnNamesExceptPrimaryKeys = columnNames.Except(primaryKeyColumns).Select(c => dataSourceProperties.FormatIdentifier(c)).ToList();
            if ((columnNamesExceptPrimaryKeys).Any())
            {
                sql.AppendLine("WHEN MATCHED THEN");
                sql.AppendLine("  UPDATE SET");
                sql.Append("    ");
                sql.AppendLine(string.Join(", ", columnNamesExceptPrimaryKeys.Select(name => name + " = s." + name)));
            }

            sql.AppendLine("WHEN NOT MATCHED THEN");
            sql.AppendLine("  INSERT (");

            sql.Append("    ");
            sql.AppendLine(string.Join(", ", formattedColumnNames));

            sql.AppendLine("  ) VALUES (");
            
            sql.Append("    ");
            sql.AppendLine(string.Join(", ", formattedColumnNames.Select(name => "s." + name)));
            
            sql.AppendLine(")");

            sql.Append("OUTPUT $action, ");
            sql.Append(string.Join(", ", formattedColumnNames.Select(name => "inserted." + name)));
            sql.AppendLine(" ;");

            return sql.ToString();
        }
        
        /// <summary>
        /// Deletes the type for the given entity.
        /// </summary>
        /// <param name="databaseConnection">The database connection to use.</param>
        /// <param name="entity">The entity for which to delete the type.</param>
        private static void DeleteTypeForTable(DatabaseConnection databaseConnection, Entity entity)
        {
            // Build the name of the type to drop.
            string typeName = TypeNameForTable(entity);
            string schemaName = PlanningSchemaName(databaseConnection);
            string schemaQualifier = PlanningSchemaQualifier(databaseConnection);
            string schemaQualifiedType = (schemaName.Length == 0 ? typeName : schemaName + "." + typeName);

            // Generate a query to drop the type.
            var sql = new StringBuilder();
            sql.AppendLine("IF TYPE_ID('" + schemaQualifiedType + "') IS NOT NULL");
            sql.AppendLine("BEGIN");
            sql.AppendLine("  DROP TYPE " + schemaQualifier + "[" + typeName + "];");
            sql.AppendLine("END");
            
            // Execute the drop.
            var queryParameterCollection = new QueryParameterCollection(databaseConnection);
            databaseConnection.ExecuteNonSelectQuery(sql.ToString(), queryParameterCollection, CancellationToken.None);
        }

        /// <summary>
        /// Deletes the merge procedure for the given entity.
        /// </summary>
        /// <param name="databaseConnection">The database connection to use.</param>
        /// <param name="entity">The entity for which to delete the merge procedure.</param>
        private static void DeleteMergeProcedureForTable(DatabaseConnection databaseConnection, Entity entity)
        {
            // Build the name of the procedure to drop.
            string procedureName = MergeProcedureNameForTable(entity);
            string schemaQualifier = PlanningSchemaQualifier(databaseConnection);
            string schemaName = PlanningSchemaName(databaseConnection);
            string schemaQualifiedType = (schemaName.Length == 0 ? procedureName : schemaName + "." + procedureName);

            // Generate a query to drop the procedure.
            var sql = new StringBuilder();
            sql.AppendLine("IF EXISTS (SELECT * FROM sys.objects WHERE type = 'P' AND OBJECT_ID = OBJECT_ID('" + schemaQualifiedType + "'))");
            sql.AppendLine("BEGIN");
            sql.AppendLine("  DROP PROCEDURE " + schemaQualifier + "[" + procedureName + "];");
            sql.AppendLine("END");
            
            // Execute the drop.
            var queryParameterCollection = new QueryParameterCollection(databaseConnection);
            databaseConnection.ExecuteNonSelectQuery(sql.ToString(), queryParameterCollection, CancellationToken.None);
        }

        /// <summary>
        /// Deletes the given planning table from the planning schema.
        /// </summary>
        /// <param name="databaseConnection">The database connection to use.</param>
        /// <param name="table">The planning table to delete.</param>
        private static void DeletePlanningTable(DatabaseConnection databaseConnection, Table table)
        {
            // Build the name of the table to drop.
            string tableName = databaseConnection.DataSourceProperties.FormatTableIdentifier(table);

            // Generate a query to drop the table.
            var sql = new StringBuilder();
            string planningSchemaReference = PlanningSchemaReference(databaseConnection);
            sql.AppendLine("IF (EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = " + planningSchemaReference + " AND TABLE_NAME = '" + table.Name?.Replace("'", "''") + "'))");
            sql.AppendLine("BEGIN");
            sql.AppendLine("  DROP TABLE " + tableName + ";");
            sql.AppendLine("END");
            
            // Execute the drop.
            var queryParameterCollection = new QueryParameterCollection(databaseConnection);
            databaseConnection.ExecuteNonSelectQuery(sql.ToString(), queryParameterCollection, CancellationToken.None);
        }

        /// <summary>
        /// Rename the planning table to a new name.
        /// </summary>
        /// <param name="databaseConnection">The database connection to use.</param>
        /// <param name="table">The table to rename.</param>
        /// <param name="newTableName">The new name for the table.</param>
        /// <param name="transaction">The transaction to use.</param>
        private static void RenamePlanningTable(DatabaseConnection databaseConnection, Entity table, string newTableName, DbTransaction transaction)
        {
            var queryParameterCollection = new QueryParameterCollection(databaseConnection);
            string schemaName = PlanningSchemaName(databaseConnection);
            string fullyQualifiedObjectName = schemaName.Length == 0 ? table.Name : schemaName + "." + table.Name;
            queryParameterCollection.AddParameter("objname", fullyQualifiedObjectName, typeof(string));
            queryParameterCollection.AddParameter("newname", newTableName, typeof(string));
            databaseConnection.ExecuteNonSelectQuery("sp_rename", queryParameterCollection, CancellationToken.None, isStoredProcedure: true, transaction: transaction);
        }
        
        /// <summary>
        /// Copies all the rows the planning table from the old planning table to the new planning table.
        /// </summary>
        /// <param name="databaseConnection">The database connection to use.</param>
        /// <param name="fromPlanningTable">The old planning table.</param>
        /// <param name="toPlanningTable">The new planning table.</param>
        /// <param name="columnRenames">A list of column renames consisting of a tuple with old name and new name.</param>
        /// <param name="transaction">The transaction to use.</param>
        private static void CopyPlanningTableRows(DatabaseConnection databaseConnection, Table fromPlanningTable, Table toPlanningTable, IEnumerable<Tuple<string, string>> columnRenames, DbTransaction transaction)
        {
            DataSourceProperties dataSourceProperties = databaseConnection.DataSourceProperties;
            string fromTable = dataSourceProperties.FormatTableIdentifier(fromPlanningTable);
            string toTable = dataSourceProperties.FormatTableIdentifier(toPlanningTable);
            var toColumns = toPlanningTable.Columns.Select(c => dataSourceProperties.FormatIdentifier(c.ColumnName));

            // We need to determine the value of each column in the select statement that is not a new column.
            // If the column was renamed, use the old column name. Otherwise, use NULL for any new columns.
            var selectValues = new List<string>();
            foreach (string toColumnName in toPlanningTable.Columns.Select(c => c.ColumnName))
            {
                string fromColumnName = columnRenames.FirstOrDefault(t => t.Item2 == toColumnName)?.Item1; // Check if the column was renamed.
                if (fromColumnName != null)
                {
                    selectValues.Add(dataSourceProperties.FormatIdentifier(fromColumnName)); // Use the old column name.
                } 
                else if (fromPlanningTable.Columns.Any(c => c.ColumnName == toColumnName)) 
                {
                    selectValues.Add(dataSourceProperties.FormatIdentifier(toColumnName)); // If the column exists in both tables, it's not a new column.
                } 
                else 
                {
                    selectValues.Add("NULL"); // Otherwise, it's a new column.
                }
            }

            var sql = new StringBuilder();
            sql.AppendLine("INSERT INTO " + toTable + " (");
            sql.AppendLine(StringExtensions.JoinNonNullOrWhitespace(toColumns, ", "));
            sql.AppendLine(") SELECT ");
            sql.AppendLine(StringExtensions.JoinNonNullOrWhitespace(selectValues, ", "));
            sql.AppendLine("FROM " + fromTable);

            var queryParameterCollection = new QueryParameterCollection(databaseConnection);
            databaseConnection.ExecuteNonSelectQuery(sql.ToString(), queryParameterCollection, CancellationToken.None, isStoredProcedure: false, transaction: transaction);
        }
    }
}

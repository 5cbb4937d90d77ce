/*
 * Builds the per-dimension metadata and data tables used to copy ERP dimension data into the
 * planning twin tables. PlanningTableInfoForDimension resolves the catalog dimension and may swap
 * in a substitute dimension. It then checks the planning database table's columns against the ERP
 * attribute columns and records the entity, columns and unique key to use.
 * CreateDataTableToPopulatePlanningTwinTableForDimension turns an OLAP query result into DataRows
 * for that entity and fills the info's per-code attribute map as it goes. A substitution registers
 * the substitute with the catalog providers, and RemoveSubstituteDimensionFromDataProvider undoes
 * that. PlanningScenarioHelper reads a report's scenario selection to decide whether ERP or
 * planning data is requested, and IsPlanningDataProviderActive builds on it.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Columns.Calculated;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Catalog;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Reports.Results.Grid;
using DataCell = QuasaRia.Core.Reports.Olap.Results.DataCell;
using QuasaRia.Core.Olap.Elements.Members.Data.Values;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Catalog.SerializedObjects.Planning;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using DataTable = System.Data.DataTable;
using DataDimension = QuasaRia.Core.Olap.Elements.Dimensions.DataDimension;
using CatalogDataDimension = QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DataDimension;
using Cube = QuasaRia.Core.Catalog.SerializedObjects.Cube;
using Variant = QuasaRia.Core.Data.Variant;
using QuasaRia.Core.Data.Connections.DataSources.DatabaseConnections.Planning;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.Core.Data.Entities.Api;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Engine.Schema;
using QuasaRia.Core.Exceptions;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Elements.Dimensions.Planning;
using PlanningScenarioDimension = QuasaRia.Core.Olap.Elements.Dimensions.Planning.PlanningScenarioDimension;
using QuasaRia.Core.Olap.Elements.Members.Variables;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.Planning
{
    /// <summary>
    /// Helper methods for planning.
    /// </summary>
    public static class PlanningHelper
    {
        /// <summary>
        /// Returns a <see cref="DataTable"/> with the given <paramref name="tableName"/> and <paramref name="columns"/>,
        /// using the data types mapped by the planning catalog.
        /// </summary>
        public static DataTable CreateDataTable(PlanningCatalogProvider planningCatalogProvider, string tableName, IEnumerable<Column> columns)
        {
            // The name must be non-null and non-empty; columns is enumerated as given.
            Contract.RequiresNotNullOrEmpty(tableName, "tableName");

            var dataTable = new DataTable(tableName);

            foreach (var column in columns)
            {
                // The planning catalog's type mapping takes precedence; the column's own
                // DataSourceDataType is used only when no mapping exists.
                var dataType = DataSourceDataType(planningCatalogProvider, column);
                // DataTable rejects a second column with the same name, so columns must have
                // distinct names.
                dataTable.Columns.Add(column.ColumnName, dataType);
            }

            return dataTable;
        }

        /// <summary>
        /// Returns a <see cref="DataTable"/>, filled from the given <paramref name="queryResult"/>, that can be used to populate the 
        /// planning twin table for the dimension of the given <paramref name="tableInfo"/>.
        /// </summary>
        public static DataTable CreateDataTableToPopulatePlanningTwinTableForDimension(PlanningCatalogProvider planningCatalogProvider, PlanningTableInfo tableInfo, Reports.Olap.Results.OlapQueryResult queryResult)
        {
            // Expects tableInfo from PlanningTableInfoForDimension for a dimension that is not
            // ignored, since Entity is only set on that path.
            DataTable dataTable = CreateDataTable(planningCatalogProvider, tableInfo.Entity.Name, tableInfo.Entity.Columns);

            // Each raw grid row becomes one DataRow, interpreted against the shared column
            // headers.
            foreach (ResultsRow resultsRow in queryResult.RawDataGrid)
            {
                DataRow dataTableRow = CreateDataTableRowForDimensionPopulate(tableInfo, queryResult.ColumnHeaders, dataTable, resultsRow);
                dataTable.Rows.Add(dataTableRow);
            }

            return dataTable;
        }

        /// <summary>
        /// Resolves the catalog dimension, applies the cube's ignore and substitute settings,
        /// verifies the planning table columns, and returns the entity, attributes and unique key
        /// used to populate that dimension's planning table.
        /// </summary>
        public static PlanningTableInfo PlanningTableInfoForDimension(
            PlanningDataProvider planningDataProvider,
            IDataProvider erpDataProvider,
            Cube cube,
            DataDimension dataDimension,
            ParentChildHierarchy hierarchy
            )
        {
            // OriginalName is used when set, otherwise Name, and this same name is matched against
            // the cube's ignore and substitute lists.
            var catalogDimName = dataDimension.OriginalName ?? dataDimension.Name;
            // The as-cast makes a catalog dimension of another kind null, so both a missing and a
            // non-data dimension reach the exception below.
            var catalogDim = erpDataProvider.Schema.CatalogProvider.Dimension(catalogDimName) as CatalogDataDimension;
            if (catalogDim == null)
            {
                throw new PlanningException("Planning could not find a data dimension in the catalog for dimension '" + dataDimension.UniqueName + "'.");
            }

            // The attribute map starts empty and is filled later, row by row, during populate. The
            // hierarchy is kept only when it belongs to this dimension.
            var tableInfo = new PlanningTableInfo
                {
                    Dimension = dataDimension,
                    AttributeValueByCodeAndColumnName = new Dictionary<Variant, Dictionary<string, Variant>>(),
                    IgnoreDimensionForPlanning = cube.PlanningProperties.DimensionsToIgnore.Any(d => d.DimensionName == catalogDimName),
                    ParentChildHierarchy = hierarchy?.Dimension == dataDimension? hierarchy : null
                };


            // An ignored dimension returns with Entity and AttributesToQuery left null.
            if (!tableInfo.IgnoreDimensionForPlanning)
            {
                var dimToSub = cube.PlanningProperties.DimensionsToSubstitute.FirstOrDefault(d => d.DimensionName == catalogDimName);
                if (dimToSub != null)
                {
                    // After substitution, catalogDim and tableInfo.Dimension both refer to the
                    // substitute, so the table and attributes below come from it.
                    catalogDim = HandlePlanningSubstituteDimension(erpDataProvider, dimToSub, catalogDim, tableInfo);
                }

                var tableOrView = erpDataProvider.DataSource.GetEntityMetaData(catalogDim.Table);
                // Only a Table or an ApiEntity can back a planning table; any other entity kind
                // throws.
                if (tableOrView is not Table && tableOrView is not ApiEntity)
                    throw new PlanningException("Dimension '" + tableInfo.Dimension.UniqueName + "' is based on a '" +
                                                tableOrView.GetType().FullName + "' named '" + tableOrView.Name +
                                                "', which is not a Table or APIEntity, but no planning substitute dimension link has been defined in the catalog.");

                // These columns are handled by planning itself, so attributes sourced from them
                // are excluded from the ERP set below.
                var planningColumns = PlanningDatabaseSchema.DimensionTablePlanningColumns; // columns found in every planning dimension table
                var planningColumnNames = planningColumns.Select(c => c.ColumnName);
                // An attribute is dropped if any of its sources is a calculated column or has a
                // planning column's name.
                var erpAttributeGroupColumnAttributes =
                    tableInfo.Dimension.Attributes.OfType<ColumnAttributeDimension>()
                             .Where(ad => !ad.Sources.Any(cs => cs.Column is CalculatedColumn || planningColumnNames.Contains(cs.ColumnName)))
                             .ToList();

                // Columns the planning catalog lists as non-existent are removed before they are
                // queried or compared.
                erpAttributeGroupColumnAttributes = RemoveAttributesToExclude(planningDataProvider.PlanningCatalogProvider, erpAttributeGroupColumnAttributes).ToList(); // don't ask a depliyment db for columns that don't exist...

                var erpAttributeGroupColumnNames = erpAttributeGroupColumnAttributes.Select(ad => ad.ColumnName).ToList();
                // Union removes duplicate names, so a name in both lists appears once.
                var columnNames = erpAttributeGroupColumnNames.Union(planningColumnNames);

                // Throws if the deployed planning table has missing or extra columns compared with
                // these lists.
                CheckPlanningTableColumnsMatchErp(planningDataProvider, tableOrView.Name, erpAttributeGroupColumnNames, planningColumnNames);

                tableInfo.AttributesToQuery = erpAttributeGroupColumnAttributes;
                
                // The clone keeps the dimension's real table name while its column list and keys
                // are replaced on the copy.
                tableInfo.Entity = (Entity)tableOrView.Clone(); // it uses the dimension's real table name
                // Example: ERP columns {Code, Name, Calc} with attributes Code and Name, plus
                // planning column P, gives the columns {Code, Name, P}.
                tableInfo.Entity.Columns = tableOrView.Columns.Union(planningColumns).Where(c => columnNames.Contains(c.ColumnName)).ToList();
                // A single unique key is used, chosen by UniqueKey below.
                tableInfo.Entity.UniqueKeys = new[] { UniqueKey(planningDataProvider.PlanningCatalogProvider, tableOrView) };
            }

            return tableInfo;
        }

        private static void CheckPlanningTableColumnsMatchErp(PlanningDataProvider planningDataProvider, string tableName, IEnumerable<string> erpColumnNames, IEnumerable<string> specialPlanningColumnNames)
        {
            // The table with the same name in the planning schema of the planning connection is
            // read from the planning database.
            var specialCasePlanningTable = new Table(PlanningDatabaseSchema.PlanningSchemaName(planningDataProvider.DatabaseConnection), tableName);
            var columnNamesUsedForSpecialCase = planningDataProvider.DataSource.GetEntityMetaData(specialCasePlanningTable).Columns.Select(c => c.ColumnName).ToList(); // obtain the columns of the planning table from the planning db
            
            // Any ERP attribute column absent from the planning table is an error.
            var missingErpColumns = erpColumnNames.Except(columnNamesUsedForSpecialCase);
            if (missingErpColumns.Any())
            {
                throw new PlanningException("Planning tables are out of sync with the ERP: a QuasaRia Administrator needs to re-sync them using the Administration app. " +
                                            String.Format("Specifically, in data source '{0}', the planning table '{1}' is missing these columns: {2}.",
                                                          planningDataProvider.DataSource.Name,
                                                          specialCasePlanningTable,
                                                          missingErpColumns.JoinNonNullOrWhitespace(", ")));
            }
            // Planning table columns that are neither planning columns nor ERP attribute columns
            // are also an error. Example: table {A, B, P, Z}, ERP {A, B}, planning {P} gives {Z}.
            var additionalColumns = (columnNamesUsedForSpecialCase.Except(specialPlanningColumnNames)).Except(erpColumnNames);
            if (additionalColumns.Any())
            {
                throw new PlanningException("Planning tables are out of sync with the ERP: a QuasaRia Administrator needs to re-sync them using the Administration app. " +
                                            String.Format("Specifically, in data source '{0}', the planning table '{1}' has these additional columns: {2}.",
                                                          planningDataProvider.DataSource.Name,
                                                          specialCasePlanningTable,
                                                          additionalColumns.JoinNonNullOrWhitespace(", ")));
            }
        }

        /// <summary>
        /// Returns all the planning descriptors for the given <paramref name="cubeNames"/>.
        /// </summary>
        public static IEnumerable<CubePlanningDescriptor> PlanningDescriptors(PlanningCatalogProvider planningCatalogProvider, IEnumerable<string> cubeNames)
        {
            // cubeNames must not be null or empty. Cubes without a descriptor are skipped, so the
            // result can still be empty.
            Contract.RequiresNotNullOrEmpty(cubeNames, "cubeNames");

            var descriptors = new List<CubePlanningDescriptor>();

            foreach (var cubeName in cubeNames)
            {
                var descriptor = planningCatalogProvider.PlanningDescriptor(cubeName);
                if (descriptor != null)
                    descriptors.Add(descriptor);
            }

            return descriptors;
        }

        /// <summary>
        /// Returns a unique key for the given <paramref name="entity"/>, if defined in catalog, 
        /// otherwise if entity has a unique key, just pick the first one.
        /// </summary>
        public static UniqueKey UniqueKey(PlanningCatalogProvider planningCatalogProvider, Entity entity)
        {
            // A catalog-wide universal key wins even when the entity has keys of its own;
            // otherwise the entity's first key is used.
            var uniqueKey = planningCatalogProvider.UniversalUniqueKey() ?? entity.UniqueKeys.FirstOrDefault();
            if (uniqueKey == null)
            {
                throw new PlanningException(String.Format("Planning could not identify a unique key for {0} '{1}'.", entity.GetType().Name, entity));
            }
            return uniqueKey;
        }

        public static string KeyForMembersBasedOnCodes(IEnumerable<Member> members)
        {
            // Builds a key from each member's dimension name and code, joined with plus signs in
            // member order. Example: Region code 10 and Product code A give "Region.10+Product.A".
            return members.Select(m => m.Dimension.Name + "." + m.CodeValue.GetValueAsString()).JoinNonNullOrWhitespace("+");
        }

        private static CatalogDataDimension HandlePlanningSubstituteDimension(IDataProvider erpDataProvider, PlanningSubstituteDimensionLink subLink, CatalogDataDimension catalogDim, PlanningTableInfo planningTableInfo)
        {
            // A missing substitute dimension leads to a PlanningException.
            var substituteCatalogDim = (CatalogDataDimension)erpDataProvider.Schema.CatalogProvider.Dimension(subLink.SubstituteDimensionName);
            if (substituteCatalogDim == null)
            {
                throw new PlanningException("Could not find dimension '" + subLink.SubstituteDimensionName + "' in catalog, named as planning substitute dimension link for catalog dimension '" + catalogDim.Name + "'.");
            }
            // The original dimension is saved before Dimension is overwritten with the substitute.
            planningTableInfo.SubstitutedDimension = planningTableInfo.Dimension;
            planningTableInfo.IsSubstituteDimension = true;

            // The substitute's data dimension is looked up in the ERP schema by the unique name
            // derived from its catalog name.
            planningTableInfo.Dimension = (DataDimension)erpDataProvider.Schema.GetDimension(NameUtils.ToUniqueName(substituteCatalogDim.Name));
            // This sets the alias on the substitute catalog dimension's own table object.
            substituteCatalogDim.Table.Alias = subLink.SubstituteDimensionName;
            if (planningTableInfo.Dimension == null)
            {
                throw new PlanningException("Could not build data dimension from catalog dimension '" + substituteCatalogDim.Name + "', named by planning dimension link of catalog dimension '" + catalogDim.Name + "'.");
            }

            // Registers the substitution with the ERP catalog and, when present, the planning
            // provider's catalog; RemoveSubstituteDimensionFromDataProvider reverses it.
            AddSubstituteDimensionToDataProvider(erpDataProvider, catalogDim, substituteCatalogDim);

            return substituteCatalogDim;
        }

        /// <summary>
        /// Determines if the planning data provider is active or not for the given report spec.
        /// Returns true if the cube specified in the given <paramref name="reportSpec"/>
        /// is described in the deployed planning schema and if the given <paramref name="reportSpec"/>
        /// selects the QuasaRia planning scenario.
        /// </summary>
        public static bool IsPlanningDataProviderActive(OlapReportSpec reportSpec, PlanningSchemaProvider planningSchemaProvider)
        {
            Contract.RequiresNotNull(reportSpec, "reportSpec");
            Contract.RequiresNotNull(planningSchemaProvider, "planningSchemaProvider");

            // All three checks must pass; a null cube name returns false before the schema
            // provider is consulted.
            return reportSpec.CubeUniqueName != null &&
                   planningSchemaProvider.IsActive(reportSpec.CubeUniqueName) &&
                   PlanningScenarioHelper.ScenarioSelectionIncludesPlanning(reportSpec);
        }

        private static void AddSubstituteDimensionToDataProvider(IDataProvider erpDataProvider, CatalogDataDimension catalogDim, CatalogDataDimension substituteCatalogDim)
        {
            erpDataProvider.Schema.CatalogProvider.AddSubstituteDimension(substituteCatalogDim, catalogDim);
            // Skipped when the ERP provider has no planning data provider.
            erpDataProvider.PlanningDataProvider?.Schema.CatalogProvider.AddSubstituteDimension(substituteCatalogDim, catalogDim);
        }

        public static void RemoveSubstituteDimensionFromDataProvider(IDataProvider erpDataProvider, PlanningTableInfo tableInfo)
        {
            // After substitution, tableInfo.Dimension is the substitute, so removal is keyed by
            // the substitute's name.
            erpDataProvider.Schema.CatalogProvider.RemoveSubstituteDimension(tableInfo.Dimension.Name);
            erpDataProvider.PlanningDataProvider?.Schema.CatalogProvider.RemoveSubstituteDimension(tableInfo.Dimension.Name);
        }

        private static IEnumerable<ColumnAttributeDimension> RemoveAttributesToExclude(PlanningCatalogProvider planningCatalogProvider, IEnumerable<ColumnAttributeDimension> attributesToQuery)
        {
            return attributesToQuery.Where(d => !planningCatalogProvider.NonExistentColumns.Contains(d.ColumnName));
        }

        private static DataRow CreateDataTableRowForDimensionPopulate(PlanningTableInfo tableInfo, List<ColumnHeader> columnHeaders, DataTable dataTable, ResultsRow resultsRow)
        {
            // Column 0 holds the dimension member. Its code keys the attribute map, and a repeated
            // code replaces the earlier entry.
            var dimensionMember = ((Member) resultsRow[0].Tuple.First());
            var attributeByColumnName = new Dictionary<string, Variant>();
            tableInfo.AttributeValueByCodeAndColumnName[dimensionMember.CodeValue] = attributeByColumnName;

            DataRow dataTableRow = dataTable.NewRow();
            // Starts at 1 to skip the member column.
            for (int i = 1, cellsCount = columnHeaders.Count; i < cellsCount; i++)
            {
                // Columns without an attribute dimension, or whose attribute belongs to another
                // dimension, are skipped and keep the row's default value.
                var ad = columnHeaders[i].Tuple.OfType<AttributeDimension>().FirstOrDefault();

                if (ad == null)
                    continue;

                if (ad.ParentDimension != tableInfo.Dimension)
                    continue;

                var cell = resultsRow[i];
                var member = ((Member) cell.Tuple.First());
                // A NullMember is written as DBNull to the table and as Variant.Null to the map.
                var isNull = member is NullMember;
                object memberValue = isNull? DBNull.Value : cell.Value.Value();
                // Strings longer than the planning column limit are cut to that limit in the table
                // only.
                if(memberValue is string s && s.Length > PlanningDatabaseSchema.MaximumStringColumnLength)
                    memberValue = s.Substring(0, PlanningDatabaseSchema.MaximumStringColumnLength);
                dataTableRow[ad.ColumnName] = memberValue;
                // The map stores the member's QueryValue, not the possibly truncated cell value.
                attributeByColumnName[ad.ColumnName] = isNull? Variant.Null : member.QueryValue;
            }
            return dataTableRow;
        }

        private static Type DataSourceDataType(PlanningCatalogProvider planningCatalogProvider, Column column)
        {
            // The catalog mapping wins; the column's own type is the fallback.
            return planningCatalogProvider.MappedDataSourceDataType(column) ?? column.DataSourceDataType;
        }
    }

    /// <summary>
    /// Both methods look only at the first single-dimension selection on a planning scenario
    /// dimension.
    /// </summary>
    public class PlanningScenarioHelper
    {
        public static bool ScenarioSelectionIncludesErp(
            OlapReportSpec reportSpec
            )
        {
            Contract.RequiresNotNull(reportSpec, "reportSpec");

            var scenarioSelection = reportSpec.Selections.OfType<SingleDimensionSelection>().FirstOrDefault(s => s.Dimension is PlanningScenarioDimension);
            // ERP data is included when there is no scenario selection, the selection is empty, or
            // it contains the ERP scenario member by exact comparison.
            return scenarioSelection == null ||
                   scenarioSelection.IsEmpty ||
                   scenarioSelection.Contains(((PlanningScenarioDimension) scenarioSelection.Dimension).ErpScenarioMember, RelatedMemberVariableComparison.Exact);
        }

        public static bool ScenarioSelectionIncludesPlanning(
            OlapReportSpec reportSpec
            )
        {
            Contract.RequiresNotNull(reportSpec, "reportSpec");

            var scenarioSelection = reportSpec.Selections.OfType<SingleDimensionSelection>().FirstOrDefault(s => s.Dimension is PlanningScenarioDimension);
            var unspecified = scenarioSelection == null || scenarioSelection.IsEmpty;
            // True only when exactly one member is selected and that member passes
            // IsERPPlanningScenarioMember.
            var singleMemberSelectionExcludingThePlanningMember = !unspecified
                                                               && scenarioSelection.SelectedMembers.Count() == 1
                                                               && PlanningScenarioDimension.IsERPPlanningScenarioMember(scenarioSelection.SelectedMembers.First());
            // Example: selecting only that member without negation returns false; with Negate set,
            // or with two members selected, it returns true.
            return unspecified
                   || !singleMemberSelectionExcludingThePlanningMember
                   || scenarioSelection.Negate;
        }
    }

    /// <summary>
    /// Planning info for a dimension table.
    /// </summary>
    public class PlanningTableInfo
    {
        /// <summary>
        /// After substitution, this holds the substitute dimension, and the replaced one is in
        /// SubstitutedDimension.
        /// </summary>
        public DataDimension Dimension { get; set; }

        public bool IsSubstituteDimension { get; set; }

        /// <summary>
        /// Set if <see cref="IsSubstituteDimension"/>.
        /// </summary>
        public DataDimension SubstitutedDimension { get; set; }

        /// <summary>
        /// The ERP attribute columns to query. It stays null when the dimension is ignored.
        /// </summary>
        public IEnumerable<ColumnAttributeDimension> AttributesToQuery { get; set; }

        /// <summary>
        /// A copy of the dimension's table holding ERP attribute columns plus planning columns and
        /// one unique key. It stays null when the dimension is ignored.
        /// </summary>
        public Entity Entity { get; set; }

        /// <summary>
        /// Maps a member code to column name and QueryValue. It is filled as rows are built for
        /// populating.
        /// </summary>
        public Dictionary<Variant, Dictionary<string, Variant>> AttributeValueByCodeAndColumnName { get; set; }

        public bool IgnoreDimensionForPlanning { get; set; }

        public ParentChildHierarchy ParentChildHierarchy { get; set; }

        /// <summary>
        /// Tolerates a null Entity, attribute list, map or hierarchy, but needs Dimension, and also
        /// SubstitutedDimension when IsSubstituteDimension is true.
        /// </summary>
        public string Summary()
        {
            return Dimension.UniqueName + ": " +
                   (IsSubstituteDimension ? "(Substitute for " + SubstitutedDimension.UniqueName + ")" : String.Empty) + " " +
                   (IgnoreDimensionForPlanning ? "(Ignored)" : String.Empty) + " Table: '" + Entity?.Name + "' " +
                   String.Format("Attributes: {0} Hierarchy: {1} Members: {2}", AttributesToQuery?.Count() ?? 0, ParentChildHierarchy?.Name ?? "None", AttributeValueByCodeAndColumnName?.Count ?? 0);
        }
    }
}

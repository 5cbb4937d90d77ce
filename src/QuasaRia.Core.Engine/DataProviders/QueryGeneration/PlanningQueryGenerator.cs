/*
 * Extends the base query generation for planning data sources so that fact rows carrying a
 * hierarchy code are handled. Before generation, Generate takes one of two paths. If the active
 * hierarchy is parent-child, it registers a calculated column that stands in for the hierarchy's
 * code column and coalesces it with the fact table's FC_HierarchyCode. Otherwise, for non-schema
 * queries, it adds a selection limiting FC_HierarchyCode to its null member. The substitute-column
 * dictionary is handed to each query spec and query-properties object built through the overrides.
 * A finally block then removes the added selection and dictionary entry, even if generation
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Catalog.SerializedObjects.Measures;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Columns.Calculated;
using QuasaRia.Core.Data.Connections.DatabaseConnections;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Connections.DataSources.DatabaseConnections.Planning;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration.QuerySpecs.MeasureGroups;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Data.Values;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap;

namespace QuasaRia.Core.Engine.DataProviders.QueryGeneration
{
    public class PlanningQueryGenerator : QueryGenerator
    {
        /// <summary>
        /// Used as the fact table alias inside substitute-column expressions, so the generated SQL
        /// text contains this token wherever the fact table is referenced.
        /// </summary>
        public const string FactTableAliasPlaceholder = "%%FactTableAlias%%";

        /// <summary>
        /// Maps a hierarchy's original code column to its calculated substitute. It stays null
        /// until the first parent-child generation, and its entry is removed after each Generate
        /// call while the instance itself is kept.
        /// </summary>
        private Dictionary<Column, CalculatedColumn> hierarchySubstituteColumns;

        public PlanningQueryGenerator(OlapReportSpec spec, SchemaProvider schema, DataSource dataSource)
            : base(spec, schema, dataSource)
        {
        }

        public override void Generate()
        {
            // The returned column is the dictionary key to remove afterwards. It is null when no
            // substitute was added.
            var addedHierarchyColumn = AddHierarchySupport(ReportSpec);
            try
            {
                base.Generate();
            }
            finally
            {
                // Runs in finally so the temporary selection and substitute entry never outlive
                // this call, even when base generation throws.
                RemoveHierarchySupport(ReportSpec, addedHierarchyColumn);
            }
        }

        public override MeasureGroupQuerySpec CreateQuerySpec(MeasureGroup measureGroup, IEnumerable<Catalog.SerializedObjects.Measures.Measure> measures, MeasuresDimension measuresDimension, OlapReportSpec reportSpec, SchemaProvider schema, QuerySyntaxFactory querySyntaxFactory)
        {
            var querySpec = base.CreateQuerySpec(measureGroup, measures, measuresDimension, reportSpec, schema, querySyntaxFactory);
            // The same dictionary reference is assigned, not a copy, so later removals in
            // RemoveHierarchySupport are visible through the spec too.
            querySpec.PlanningHierarchySubstituteColumns = hierarchySubstituteColumns;
            return querySpec;
        }

        protected override DatabaseDataProviders.QueryGeneration.QueryProperties CreateQueryProperties()
        {
            var queryProperties = base.CreateQueryProperties();
            queryProperties.PlanningHierarchySubstituteColumns = hierarchySubstituteColumns;
            return queryProperties;
        }

        /// <summary>
        /// If the report queries a hierarchy dimension, and the fact table
        /// has HierarchyCode column populated, will coalesce the HierarchyCode
        /// with the hierarchy's code column.
        /// </summary>
        private Column AddHierarchySupport(OlapReportSpec reportSpec)
        {
            Column addedHierarchyColumn = null;

            var parentChildHierarchy = reportSpec.ActiveHierarchy as ParentChildHierarchy;
            if (parentChildHierarchy != null)
            {
                addedHierarchyColumn = AddSubstituteColumnForHierarchy(parentChildHierarchy);
            }
            else if (!reportSpec.IsSchemaQuery)
            {
                AddFilterToExcludeFactTableHierarchyRows(reportSpec);
            }

            return addedHierarchyColumn;
        }

        private void RemoveHierarchySupport(OlapReportSpec reportSpec, Column hierarchyColumn)
        {
            if (!reportSpec.IsSchemaQuery)
            {
                RemoveFilterToExcludeFactTableHierarchyRows(reportSpec);
            }

            if (hierarchyColumn != null)
            {
                RemoveSubstituteColumnForHierarchy(hierarchyColumn);
            }
        }

        private Column AddSubstituteColumnForHierarchy(ParentChildHierarchy hierarchy)
        {
            // Takes the first source column of the dimension's code attribute. This throws if the
            // dimension is not a DataDimension or the attribute has no sources.
            var hierarchyColumn = ((DataDimension) hierarchy.Dimension).CodeAttributeDimension.Sources.First().Column;
            // A hierarchy code column that is not a string stops generation with
            // NotSupportedException before anything is registered.
            Contract.Requires<NotSupportedException>(hierarchyColumn.DataSourceDataType == typeof (string), "Hierarchy code column '" + hierarchyColumn.ColumnName + "' of table '" + hierarchyColumn.Table.Name + "' is of type " + hierarchyColumn.DataSourceDataType.FullName + " not string.");

            var factTableAlias = FactTableAliasPlaceholder;

            // In order to coalesce the planning hierarchy code and the
            // hierarchy dimension code column (which may be numeric),
            // we have to make a new code column which is a string
            // containing both columns.

            // Add the HierarchyCode column of the fact table
            var factTable = new Table(PlanningDatabaseSchema.PlanningSchemaName((DatabaseConnection) (object) DataSource), factTableAlias);
            // This column is only a reference to FC_HierarchyCode on the placeholder-aliased fact
            // table; no table is created.
            var factHierarchyCodeColumn = new Column(factTable, "FC_HierarchyCode");

            // Make a calculated column that is a combination of the hierarchy and the fact table
            var substituteCodeColumn = new CalculatedColumn(hierarchyColumn.Table, hierarchyColumn.ColumnName, new[]{hierarchyColumn, factHierarchyCodeColumn}, true)
                {
                    // The substitute reuses the original column's table and name, and copies its
                    // caption and types, so it can take that column's place in generated queries.
                    Caption = hierarchyColumn.Caption,
                    DataSourceDataType = hierarchyColumn.DataSourceDataType,
                    VariantType = hierarchyColumn.VariantType
                };
            // This is the only matching mode the shown code selects; the other two enum values are
            // reachable only through CoalesceExpressionForHierarchy.
            var matchingBehavior = PlanningHierarchyMatchingBehavior.MatchHierarchyDimension;
            var expression = CoalesceExpressionForHierarchy(hierarchy, hierarchyColumn, factTableAlias, matchingBehavior);
            // Only a TSql expression is registered for the substitute column.
            substituteCodeColumn.Expressions.Add(SqlDialect.TSql, expression);

            // Associate the new calculated column with the hierarchy's code column
            if (hierarchySubstituteColumns == null)
            {
                hierarchySubstituteColumns = new Dictionary<Column, CalculatedColumn>();
            }
            // The indexer overwrites any earlier substitute for the same column instead of
            // throwing on a duplicate key.
            hierarchySubstituteColumns[hierarchyColumn] = substituteCodeColumn;

            // The original column, not the substitute, is returned because it is the dictionary
            // key.
            return hierarchyColumn;
        }

        private static string CoalesceExpressionForHierarchy(ParentChildHierarchy hierarchy, Column hierarchyColumn, string factTableAlias, PlanningHierarchyMatchingBehavior matchingBehavior)
        {
            string expression;
            switch (matchingBehavior)
            {
                case PlanningHierarchyMatchingBehavior.MatchHierarchyDimension:
                    // Example with dimension unique name [Org] and column OrgCode: CASE WHEN
                    // %%FactTableAlias%%.FC_HierarchyDimension = '[Org]' THEN
                    // COALESCE(%%FactTableAlias%%.FC_HierarchyCode, [OrgCode]) ELSE [OrgCode] END.
                    // Rows tagged with this dimension use their own hierarchy code when it is
                    // non-null.
                    expression = "CASE " + "WHEN " + factTableAlias + ".FC_HierarchyDimension = '" + EscapeSqlLiteral(hierarchy.Dimension.UniqueName) + "' " + "THEN COALESCE(" + factTableAlias + ".FC_HierarchyCode, [" + hierarchyColumn.ColumnName + "]) " + "ELSE [" + hierarchyColumn.ColumnName + "] " + "END";
                    break;
                case PlanningHierarchyMatchingBehavior.MatchHierarchyName:
                    // Same as the dimension case, but the fact row must also carry this
                    // hierarchy's name in FC_HierarchyName.
                    expression = "CASE " + "WHEN " + factTableAlias + ".FC_HierarchyDimension = '" + EscapeSqlLiteral(hierarchy.Dimension.UniqueName) + "' " + "AND " + factTableAlias + ".FC_HierarchyName = '" + EscapeSqlLiteral(hierarchy.Name) + "' " + "THEN COALESCE(" + factTableAlias + ".FC_HierarchyCode, [" + hierarchyColumn.ColumnName + "]) " + "ELSE [" + hierarchyColumn.ColumnName + "] " + "END";
                    break;
                case PlanningHierarchyMatchingBehavior.MatchHierarchyId:
                    // Matches on FC_HierarchyID compared as a quoted literal against the
                    // hierarchy's Id.
                    expression = string.Format("CASE WHEN {0}.{1} = '{2}' ", factTableAlias, "FC_HierarchyID", hierarchy.Id) + "THEN COALESCE(" + factTableAlias + ".FC_HierarchyCode, [" + hierarchyColumn.ColumnName + "]) " + "ELSE [" + hierarchyColumn.ColumnName + "] " + "END";
                    break;
                default:
                    // Reached only by an enum value outside the three declared ones.
                    throw new NotSupportedException(string.Format("Planning hierarchy matching behavior {0} is not supported.", matchingBehavior));
            }
            return expression;
        }

        private static string EscapeSqlLiteral(string value)
        {
            // Doubles each single quote so a name like O'Brien becomes O''Brien inside a SQL
            // string literal. A null input stays null, and concatenating null yields empty text.
            return value == null ? null : value.Replace("'", "''");
        }

        private void RemoveSubstituteColumnForHierarchy(Column hierarchyColumn)
        {
            // Guards the lazily created dictionary, which is still null if no parent-child
            // hierarchy has been seen.
            if (hierarchySubstituteColumns != null)
            {
                hierarchySubstituteColumns.Remove(hierarchyColumn);
            }
        }

        private void AddFilterToExcludeFactTableHierarchyRows(OlapReportSpec reportSpec)
        {
            // Looks up the schema copy of the measures dimension, whose attributes carry column
            // names. The cast throws if that dimension is not a MeasuresDimension.
            var schemaMeasuresDimension = (MeasuresDimension) Schema.GetDimension(reportSpec.CubeUniqueName, reportSpec.MeasuresDimension.UniqueName);

            foreach (var attributeDimension in schemaMeasuresDimension.Attributes.Cast<MeasuresAttributeDimension>().Where(a => a.ColumnName == "FC_HierarchyCode"))
            {
                // Any existing selection on this attribute is dropped first, so the report ends
                // with exactly one selection on it. With no FC_HierarchyCode attribute, the loop
                // does nothing.
                reportSpec.Selections.RemoveAll(s => s.ContainsDimension(attributeDimension));
                var selection = new SingleDimensionSelection(attributeDimension);
                var member = NullMember.Get(attributeDimension);
                // Selecting only the null member keeps the rows that have no hierarchy code, so
                // non-hierarchy reports do not count planning rows that belong to a hierarchy.
                selection.Add(member, RelatedMemberVariableComparison.Exact);
                reportSpec.Selections.Add(selection);
            }
        }

        private void RemoveFilterToExcludeFactTableHierarchyRows(OlapReportSpec reportSpec)
        {
            var schemaMeasuresDimension = (MeasuresDimension) Schema.GetDimension(reportSpec.CubeUniqueName, reportSpec.MeasuresDimension.UniqueName);

            foreach (var attributeDimension in schemaMeasuresDimension.Attributes.Cast<MeasuresAttributeDimension>().Where(a => a.ColumnName == "FC_HierarchyCode"))
            {
                // Removes every selection on these attributes, not only the one
                // AddFilterToExcludeFactTableHierarchyRows added.
                reportSpec.Selections.RemoveAll(s => s.ContainsDimension(attributeDimension));
            }
        }

        /// <summary>
        /// Chooses which fact table columns must match the hierarchy before FC_HierarchyCode
        /// replaces the dimension code: the dimension only, the dimension plus the hierarchy name,
        /// or the hierarchy Id.
        /// </summary>
        private enum PlanningHierarchyMatchingBehavior
        {
            MatchHierarchyDimension,
            MatchHierarchyName,
            MatchHierarchyId
        };
    }
}

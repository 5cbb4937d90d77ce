/*
 * Builds the query parts for a measure group that reads from a single catalog table. The
 * MeasureGroup setter, run by the constructor, clones the group's table entity, gives it an alias
 * and records CatalogTableName, and every later method depends on those two values. Measures,
 * dimensions and pushed-down filters are kept only when their source table name matches
 * CatalogTableName, ignoring case. Select columns and where clauses are built against the aliased
 * Table. InjectCountMeasureIfRequired must run before AddSelectColumns for a schema query's fake
 * count measure to be included.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using QuasaRia.Core.Catalog.SerializedObjects.Measures;
using QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups.Relatable;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration.QuerySpecs.Helpers;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration.QuerySpecs.MeasureGroups.Relatable
{
    [DebuggerDisplay("MeasureGroup: {MeasureGroup.Name}")]
    internal class SingleTableMeasureGroupQuerySpec : RelatableMeasureGroupQuerySpec
    {
        private SingleTableMeasureGroup singleTableMeasureGroup;

        public override MeasureGroup MeasureGroup
        {
            get => singleTableMeasureGroup;
            protected set
            {
                base.MeasureGroup = value;
                // The cast throws InvalidCastException if the group is not a
                // SingleTableMeasureGroup.
                singleTableMeasureGroup = (SingleTableMeasureGroup) value;

                Table = (Entity) singleTableMeasureGroup.Table.Clone();
                // If no alias is configured, the name with its spaces removed is used, so a group
                // named "Sales Facts" is aliased "SalesFacts".
                Table.Alias = singleTableMeasureGroup.Alias ?? singleTableMeasureGroup.Name.Replace(" ", string.Empty);
                CatalogTableName = singleTableMeasureGroup.TableName;
            }
        }

        public SingleTableMeasureGroupQuerySpec(SingleTableMeasureGroup measureGroup, IEnumerable<Measure> measures, MeasuresDimension dimension, OlapReportSpec reportSpec, SchemaProvider schema, 
            QuerySyntaxFactory querySyntaxFactory)
            : base(measureGroup,measures, dimension, reportSpec, schema, querySyntaxFactory)
        {
            // Assigning through this override runs the setter above, so Table and CatalogTableName
            // are set before any other member is called.
            MeasureGroup = measureGroup;
        }

        internal override IEnumerable<Measure> RelevantMeasures()
        {
            var l = new List<Measure>();
            foreach (var measure in measures)
            {
                // A measure is added once for every matching source, so a measure with two sources
                // on this table appears twice in the result.
                foreach (var columnSource in measure.Sources) 
                {
                    if (columnSource.CatalogTableName.Equals(CatalogTableName,StringComparison.OrdinalIgnoreCase))
                    {
                        l.Add(measure); 
                    }
                }
            }
            return l;
        }

        public override bool IsDimensionRelevant(Dimension dimension)
        {
            var relevant = false;
            // Only MeasuresAttributeDimension instances can be relevant; any other dimension type
            // returns false.
            if (dimension is MeasuresAttributeDimension)
            {
                relevant = ((MeasuresAttributeDimension) dimension).Sources.Any(s =>s.CatalogTableName.Equals(CatalogTableName,StringComparison.OrdinalIgnoreCase) );
            }
            return relevant;
        }

        public override void AddSelectColumns(SelectQuery query, QueryProperties properties)
        {
            QuerySpecHelper.AddSelectColumns(query, properties,selectClauseAttributes, Table, CatalogTableName, IsSchemaQuery, Table);

            // if we have a fake measure, add it to the query
            QuerySpecHelper.AddFakeMeasureToQuery(fakeMeasureInjectionDimension, Table, query);
        }

        public override bool PushWhereClause(string tableName, string columnName,
            SingleDimensionSelection selection)
        {
            var success = false;
            // Returns false and adds nothing when the table name differs, no attribute matches the
            // column, or the helper returns no clause.
            if (CatalogTableName.Equals(tableName,StringComparison.OrdinalIgnoreCase))
            {
                var attributeDimension = AttributeForColumnName(columnName);
                if (attributeDimension != null)
                {
                    var whereClause = QuerySpecHelper.PushWhereClause(attributeDimension, selection, Table, CatalogTableName, querySyntaxFactory);
                    if (whereClause != null)
                    {
                        whereClauses.Add(whereClause);
                        success = true;
                    }
                }
            }
            return success;
        }

        public override AttributeDimension AttributeDimension(string tableName, string parentDimensionAttributeName)
        {
            AttributeDimension dimension = null;
            if (CatalogTableName.Equals(tableName,StringComparison.OrdinalIgnoreCase))
            {
                // The parent attribute name is looked up as a column name of this table, and the
                // result is null when the table name does not match.
                dimension = AttributeForColumnName(parentDimensionAttributeName);
            }
            return dimension;
        }
        
        public override void InjectCountMeasureIfRequired(IHasAttributes dimension, bool isSchemaQuery)
        {
            // Non-schema queries leave any earlier fakeMeasureInjectionDimension unchanged.
            if (isSchemaQuery)
            {
                fakeMeasureInjectionDimension = querySyntaxFactory.FakeCountMeasureDimension(dimension, singleTableMeasureGroup.Name);
            }
        }
    }
}

/*
 * Builds the query for a unioned measure group by handing the work to one or two
 * RelatableMeasureGroupQuerySpec instances made by the query generator. The primary spec covers
 * the union query's measure group. When the union query names a relationship, a foreign spec is
 * also built and registered as a child of the primary spec. Requirement extraction, select columns
 * and relevance checks go to both specs. AddToQuery lets the primary spec add itself and the
 * foreign spec add its join, then applies the union query's filter criteria rewritten against the
 * last spec. Count-measure injection is decided here and pushed into both specs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Catalog.SerializedObjects;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Queries.Unions;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks;
using QuasaRia.Core.Catalog.SerializedObjects.Measures;
using QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups.Relatable;
using QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups.Standalone;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration.QuerySpecs.Helpers;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where;
using QuasaRia.Core.Olap.Elements.Dimensions;
using Dimension = QuasaRia.Core.Olap.Elements.Dimensions.Dimension;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Dimensions.Bucketing;
using QuasaRia.Core.Olap.Reports.Calculations;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration.QuerySpecs.MeasureGroups.Relatable;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration.QuerySpecs.MeasureGroups.Standalone
{
    class UnionedMeasureGroupQuerySpec : StandaloneMeasureGroupQuerySpec
    {
        protected UnionedMeasureGroup unionedMeasureGroup;
        protected UnionedQueryGroup queryGroup;
        protected UnionQuery unionQuery;

        protected MeasureGroup primaryMeasureGroup;
        protected MeasureGroup foreignMeasureGroup;
        /// <summary>
        /// Always set by the constructor; foreignQuerySpec stays null when the union query has no
        /// relationship name, which is why every call on it uses the null-conditional operator.
        /// </summary>
        RelatableMeasureGroupQuerySpec primaryQuerySpec;
        RelatableMeasureGroupQuerySpec foreignQuerySpec;

        public override bool ShouldRunQuery => true;
        public override string QueryIdentifier => unionedMeasureGroup.Name;

        /// <summary>
        /// The setter passes the value on to the primary spec only.
        /// </summary>
        public override bool IsTopLevelQuerySpec
        {
            get { return base.IsTopLevelQuerySpec; }
            set
            {
                base.IsTopLevelQuerySpec = value;
                primaryQuerySpec.IsTopLevelQuerySpec = value;
            }
        }

        public UnionedMeasureGroupQuerySpec(DataProviders.QueryGeneration.QueryGenerator queryGenerator , UnionQuery query, UnionedQueryGroup queryGroup, UnionedMeasureGroup measureGroup, IEnumerable<Measure> measures, MeasuresDimension dimension, OlapReportSpec reportSpec, SchemaProvider schema, QuerySyntaxFactory querySyntaxFactory) 
            : base(measureGroup, measures, dimension, reportSpec, schema, querySyntaxFactory)
        {
            unionQuery = query;
            this.queryGroup = queryGroup;
            unionedMeasureGroup = measureGroup;
            primaryMeasureGroup = unionedMeasureGroup.MeasureGroup(query.MeasureGroup);

            // The generator must return a RelatableMeasureGroupQuerySpec for this group; any other
            // type makes the cast throw InvalidCastException.
            primaryQuerySpec = (RelatableMeasureGroupQuerySpec)queryGenerator.CreateQuerySpec(primaryMeasureGroup, measures, dimension, reportSpec, schema, querySyntaxFactory);

            // A null, empty or whitespace relationship name leaves a single-spec union.
            if (!string.IsNullOrWhiteSpace(query.RelationshipName))
            {
                var relationship = schema.CatalogProvider.Relationship(query.RelationshipName);
                if (relationship == null)
                {
                    // An unknown relationship name fails here, before the foreign measure group is
                    // looked up.
                    throw new InvalidOperationException("Relationship '" + query.RelationshipName + "' does not exist in the catalog.");
                }
               
                foreignMeasureGroup = unionedMeasureGroup.MeasureGroup(query.ForeignMeasureGroup);
                foreignQuerySpec = (RelatableMeasureGroupQuerySpec)queryGenerator.CreateQuerySpec(foreignMeasureGroup, measures, dimension, reportSpec, schema, querySyntaxFactory);

                // Links the foreign spec to the primary spec through the relationship, so the
                // primary spec can take it into account when it builds the query.
                primaryQuerySpec.RegisterChildQuerySpec(foreignQuerySpec, relationship, schema.CatalogProvider);
            }
        }
        public override void AddToQuery(SelectQuery query, QueryProperties properties)
        {
            primaryQuerySpec.AddToQuery(query, properties, true, true);

            foreignQuerySpec?.AddJoin(query, properties);
            // Filter columns are resolved against the foreign spec when there is one, and against
            // the primary spec otherwise.
            var lastQuerySpec = (foreignQuerySpec ?? primaryQuerySpec);
            foreach (var c in unionQuery.FilterCriteria)
            {
                // A criterion whose columns cannot be found throws
                // RequiredColumnNotFoundException; that criterion adds no where clause, and the
                // loop goes on with the rest.
                try
                {
                    // The column update runs on a clone returned by Clone, not on the criterion
                    // object held by unionQuery.
                    var criteria = (LinkCriteria) c.Clone();
                    QuerySpecHelper.UpdateLinkCriteriaColumns(criteria, lastQuerySpec, schema.CatalogProvider);

                    var w = querySyntaxFactory.Where.WhereClauseFromLinkCriteria(criteria);
                    query.Where(w);
                }
                catch (RequiredColumnNotFoundException)
                {
                }
            }
        }

        /// <summary>
        /// Both specs see the same cube, dependencies and bucketing dimensions.
        /// </summary>
        public override void ExtractRequirementsFromSpec(Cube catalogCube, CalculationDependencies calcDependencies, IEnumerable<BucketingDimension> bucketingDimensions)
        {
            primaryQuerySpec.ExtractRequirementsFromSpec(catalogCube, calcDependencies, bucketingDimensions);
            foreignQuerySpec?.ExtractRequirementsFromSpec(catalogCube, calcDependencies, bucketingDimensions);
        }
        public override void AddRelevantDimensionsToSelectColumns(IEnumerable<Dimension> dimensions)
        {
            primaryQuerySpec.AddRelevantDimensionsToSelectColumns(dimensions);
            foreignQuerySpec?.AddRelevantDimensionsToSelectColumns(dimensions);
        }
        public override void AddSelectColumns(SelectQuery query, QueryProperties properties)
        {
            primaryQuerySpec.AddSelectColumns(query, properties);
            foreignQuerySpec?.AddSelectColumns(query, properties);
        }
        public override bool IsDimensionRelevant(Dimension dimension)
        {
            // Relevant when either spec reports it; with no foreign spec only the primary spec
            // decides.
            return primaryQuerySpec.IsDimensionRelevant(dimension) || (foreignQuerySpec?.IsDimensionRelevant(dimension) ?? false);
        }

        internal override IEnumerable<Measure> RelevantMeasures()
        {
            // Returns every measure given to the constructor, without filtering, in a new list;
            // HasMeasures is therefore true whenever any measure was passed in.
            return new List<Measure>(measures);
        }

        /// <summary>
        /// For schema queries the count dimension is always built. Otherwise it is built only when
        /// a measure has a source whose CatalogTableName equals the primary group's table. For
        /// example, with table "Sales", measure sources on "Sales" and "Budget" trigger it, while
        /// sources only on "Budget" leave the field unchanged.
        /// </summary>
        public override void InjectCountMeasureIfRequired(IHasAttributes dimension, bool isSchemaQuery)
        {
            if (isSchemaQuery)
                fakeMeasureInjectionDimension = querySyntaxFactory.FakeCountMeasureDimension(dimension, primaryMeasureGroup.Name);
            else
            {
                // This cast requires the primary measure group to be a RelatableMeasureGroup.
                var tableName = ((RelatableMeasureGroup)primaryMeasureGroup).TableName;

                if (measures.Where(m => m.Sources.Where(s => s.CatalogTableName == tableName).Any()).Any())
                {
                    fakeMeasureInjectionDimension = querySyntaxFactory.FakeCountMeasureDimension(dimension, primaryMeasureGroup.Name);
                }
            }

            // Both child specs receive the same value, null included, so all parts of the union
            // agree on the count dimension.
            primaryQuerySpec.FakeMeasureInjectionDimension = fakeMeasureInjectionDimension;

            if (foreignQuerySpec != null)
            {
                foreignQuerySpec.FakeMeasureInjectionDimension = fakeMeasureInjectionDimension;
            }
        }
    }
}

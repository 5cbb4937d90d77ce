/*
 * Turns an OLAP report spec into SQL select queries for one data source. Generate takes one of two
 * paths. For a schema query with no cube and a down-axis dimension, it builds a single dimension
 * query spec. Otherwise it loads the catalog cube, and ConvertSpecToStructures builds either
 * measure-group query specs (when measures or measure attributes are needed) or data-dimension
 * query specs. The specs collect in querySpecs, then GenerateQuery renders each runnable spec into
 * GeneratedQuery entries, splitting a query into batches when it needs more parameters than the
 * data source allows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using QuasaRia.Core.Catalog.SerializedObjects;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Queries;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Queries.Measures;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Queries.Unions;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks;
using QuasaRia.Core.Catalog.SerializedObjects.Measures;
using QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups.Relatable;
using QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups.Standalone;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration.QuerySpecs.Dimensions;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration.QuerySpecs.Helpers;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration.QuerySpecs.MeasureGroups;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration.QuerySpecs.MeasureGroups.Relatable;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration.QuerySpecs.MeasureGroups.Standalone;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySpecs.Dimensions;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where.Conjunctions;
using QuasaRia.Core.Engine.Schema;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Dimensions.Bucketing;
using QuasaRia.Core.Olap.Elements.Dimensions.Connections;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Elements.Members.Connections;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Calculations;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap;
using Microsoft.Extensions.Logging;
using CatalogDataDimension = QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DataDimension;

namespace QuasaRia.Core.Engine.DataProviders.QueryGeneration
{
    public class QueryGenerator
    {
        public const string NameAliasSuffix = "_Name";
        public const string CaptionAliasSuffix = "_Caption";
        public const string LabelColumnAliasPrefix = "c";
        public const string ValueColumnAliasPrefix = "v";

        private readonly OlapReportSpec spec;
        /// <summary>
        /// Output of GenerateQuery: one entry per runnable spec, or one per batch when a spec's
        /// query is split.
        /// </summary>
        private readonly List<GeneratedQuery> queries = new List<GeneratedQuery>();
        /// <summary>
        /// Every spec built by Generate, including relatable child specs, which stay here even
        /// though only top-level specs get their requirements extracted in ConvertSpecToStructures.
        /// </summary>
        private readonly List<QuerySpec> querySpecs = new List<QuerySpec>();
        /// <summary>
        /// Cleared at the start of each GenerateQuery and then filled only with specs whose
        /// rendered query text was not blank.
        /// </summary>
        private readonly List<QuerySpec> usedQuerySpecs = new List<QuerySpec>();
        /// <summary>
        /// Set only on the cube path of Generate. On the schema-query path it stays null, and none
        /// of the members that read it (ConvertSpecToStructures, CreateMeasureGroupQuerySpecs,
        /// RequiredMeasures) are reached.
        /// </summary>
        private Cube catalogCube;
        private readonly DataSource dataSource;

        /// <summary>
        /// Collects the row connection dimension and bucketing dimensions in
        /// ConvertSpecToStructures, plus the dimensions each successfully rendered query reports
        /// through its QueryProperties.
        /// </summary>
        public UniqueList<Dimension> SelectedDimensions { get; } = new UniqueList<Dimension>();

        public OlapReportSpec ReportSpec => spec;

        public IEnumerable<QuerySpec> UsedQuerySpecs => usedQuerySpecs;

        /// <summary>
        /// Rebuilt on every read. Measure-group specs come before dimension specs, each group keeps
        /// its order in querySpecs, and specs that are neither kind or whose ShouldRunQuery is
        /// false are left out.
        /// </summary>
        private IEnumerable<QuerySpec> QueryableSpecs
        {
            get
            {
                var list = new List<QuerySpec>();
                var myList = new List<QuerySpec>();
                myList.AddRange(querySpecs.OfType<MeasureGroupQuerySpec>());
                myList.AddRange(querySpecs.OfType<DimensionQuerySpec>());
                foreach (var querySpec in myList)
                {
                    if (querySpec.ShouldRunQuery)
                    {
                        list.Add(querySpec);
                    }
                }

                return list;
            }
        }

        /// <summary>
        /// True once GenerateQuery has added at least one query, including batch queries.
        /// </summary>
        public bool HasQuery => Queries.Any();
        public IEnumerable<GeneratedQuery> Queries => queries;
        public SchemaProvider Schema { get; private set; }

        protected DataSource DataSource => dataSource;

        public QueryGenerator(OlapReportSpec spec, SchemaProvider schema, DataSource dataSource)
        {
            Contract.RequiresNotNull(spec, nameof(spec));
            Contract.RequiresNotNull(schema, nameof(schema));
            Contract.RequiresNotNull(dataSource, nameof(dataSource));

            this.spec = spec;
            Schema = schema;
            this.dataSource = dataSource;
        }

        /// <summary>
        /// Builds the specs for one of the two paths and renders them into Queries. When nothing
        /// applies (unknown cube, or a schema dimension missing from the catalog), no exception is
        /// raised and only the debug log below records it.
        /// </summary>
        public virtual void Generate()
        {
            var dataDimension = spec.DownAxisDimensions.OfType<Dimension>().FirstOrDefault();
            // Schema-query path: it applies only when no cube is named and the down axis starts
            // with a Dimension, whose catalog dimension is found by name.
            if (spec.IsSchemaQuery && string.IsNullOrEmpty(spec.CubeUniqueName) && dataDimension != null)
            {
                var catalogDim = Schema.CatalogProvider.Dimension(dataDimension.UniqueName.ToName());
                if (catalogDim != null)
                {
                    var dimQuerySpec = (QuerySpec)QuerySpecHelper.CreateDimensionQuerySpec(catalogDim, dataDimension, spec, Schema, dataSource.QuerySyntax(), true, null, null, spec.IsSchemaQuery, null);
                    const string mockCube = "MockCube";
                    // With no cube involved, the dependencies get a fixed cube name and an empty
                    // selection list.
                    var calcDependencies = new CalculationDependencies(Schema, Enumerable.Empty<ISelection>(), mockCube, true);
                    // A null cube is passed because this spec is built straight from the catalog
                    // dimension rather than from a cube.
                    dimQuerySpec.ExtractRequirementsFromSpec(null, calcDependencies, spec.BucketingDimensions);
                    querySpecs.Add(dimQuerySpec);

                    // A count measure can be injected only when the down-axis dimension is a data
                    // dimension. Other dimension kinds get the spec without it.
                    if (dataDimension is DataDimension d)
                        InjectCountMeasureForSchemaQuery(d, dimQuerySpec);

                    GenerateQuery();
                }
            }
            else
            {
                // Cube path: an unknown cube name yields a null cube, and nothing is generated.
                catalogCube = Schema.CatalogProvider.GetCube(spec.CubeUniqueName);
                if (catalogCube != null)
                {
                    ConvertSpecToStructures();
                    GenerateQuery();
                }
            }

            // An empty result is not an error. It is logged at debug level with the cube, the
            // schema flag and the data source name.
            if (queries.Count == 0)
            {
                var logger = IocContainer.Instance.Get<ILogger<QueryGenerator>>();
                logger.LogDebug("Query generator generated no queries. Cube: {cube}, IsSchemaQuery: {isSchemaQuery}, Data Source: {dataSource}", spec.CubeUniqueName, spec.IsSchemaQuery, dataSource.Name);
            }
        }

        /// <summary>
        /// Virtual factory that maps a catalog measure group to its query spec: single-table and
        /// multiple-table groups have their own specs, and any other group type throws
        /// NotImplementedException.
        /// </summary>
        public virtual MeasureGroupQuerySpec CreateQuerySpec(MeasureGroup measureGroup, IEnumerable<Measure> measures, MeasuresDimension measuresDimension, OlapReportSpec reportSpec, SchemaProvider schema, QuerySyntaxFactory querySyntaxFactory)
        {
            MeasureGroupQuerySpec querySpec;
            if (measureGroup is SingleTableMeasureGroup singleTableMeasureGroup)
            {
                querySpec = new SingleTableMeasureGroupQuerySpec(singleTableMeasureGroup, measures, measuresDimension, reportSpec, schema, querySyntaxFactory);
            }
            else if (measureGroup is MultipleTableMeasureGroup multipleTableMeasureGroup)
            {
                querySpec = new MultipleTableMeasureGroupQuerySpec(multipleTableMeasureGroup, measures, measuresDimension, reportSpec, schema, querySyntaxFactory);
            }
            else
            {
                throw new NotImplementedException("Unknown type: " + measureGroup.GetType().Name + ".");
            }

            return querySpec;
        }

        /// <summary>
        /// Fills querySpecs for a cube. The calculation dependencies are resolved once and shared
        /// by every spec. Measure-group specs are built when any measure or measure attribute is
        /// needed; otherwise data-dimension specs are built for the top-level required dimensions.
        /// </summary>
        private void ConvertSpecToStructures()
        {
            var calcDependencies = new CalculationDependencies(Schema, spec.Selections, catalogCube.Name, true);
            calcDependencies.DetermineDependencies(spec.CalculationOrder, spec.CalculatedDimensionOrder);
            // At most one connection dimension is added. It is looked for first in the calculation
            // dependencies, then among the dimension elements of the column tuples, then as the
            // dimension of the first connection member in those tuples.
            if (!SelectedDimensions.OfType<ConnectionDimension>().Any())
            {
                var rowConnection = calcDependencies.RequiredDimensions.OfType<ConnectionDimension>().FirstOrDefault();
                if (rowConnection == null)
                {
                    var requiredTuples = spec.ColumnDefinitions.Select(c => c.Tuple);
                    rowConnection = requiredTuples.ElementsOfType<ConnectionDimension>().FirstOrDefault();
                    if (rowConnection == null)
                    {
                        rowConnection = (ConnectionDimension)requiredTuples.ElementsOfType<ConnectionMember>().FirstOrDefault()?.Dimension;
                    }
                }

                if (rowConnection != null)
                {
                    SelectedDimensions.Add(rowConnection);
                }
            }

            SelectedDimensions.AddRange(spec.BucketingDimensions);

            var querySyntaxFactory = dataSource.QuerySyntax();

            // Both lists are only tested for emptiness here; the measure list also narrows what
            // each measure-group spec selects.
            var requiredMeasures = RequiredMeasures(calcDependencies);
            var requiredAttributes = RequiredMeasureAttributes(calcDependencies);

            if (requiredMeasures.Any() || requiredAttributes.Any())
            {
                var measureDimension = Schema.GetDimensions(spec.CubeUniqueName).OfType<MeasuresDimension>().FirstOrDefault();
                // Throws InvalidOperationException when the cube has no measures dimension.
                Contract.RequiresNotNull<InvalidOperationException>(measureDimension, $"Measures dimension cannot be found in cube '{spec.CubeUniqueName}'.");

                foreach (var queryGroup in catalogCube.QueryGroups)
                {
                    var myQuerySpecs = CreateMeasureGroupQuerySpecs(queryGroup, requiredMeasures, measureDimension, querySyntaxFactory);

                    var topLevelQuerySpecs = new List<MeasureGroupQuerySpec>();

                    // A spec is top level when it is not relatable or has no parent spec. Only
                    // these get the top-level flag, requirement extraction and count injection,
                    // but all specs of the group go into querySpecs.
                    foreach (var qs in myQuerySpecs)
                    {
                        if (!(qs is RelatableMeasureGroupQuerySpec relatableQuerySpec) || (relatableQuerySpec.ParentQuerySpec == null))
                        {
                            topLevelQuerySpecs.Add(qs);
                        }
                    }

                    foreach (var querySpec in topLevelQuerySpecs)
                    {
                        querySpec.IsTopLevelQuerySpec = true;
                        querySpec.ExtractRequirementsFromSpec(catalogCube, calcDependencies, spec.BucketingDimensions);
                        InjectCountMeasureForSchemaQuery(measureDimension, querySpec);
                    }

                    querySpecs.AddRange(myQuerySpecs);
                }
            }
            else
            {
                var requiredDimensions = RequiredDataDimensions(calcDependencies);
                var schemaDimensions = Schema.CatalogProvider.AllDimensions(catalogCube);

                // Keys are catalog dimensions matched by case-insensitive name. Required
                // dimensions missing from the catalog are dropped, and a later match for the same
                // catalog dimension replaces the earlier one.
                var dimensions = new Dictionary<CatalogDataDimension, Olap.Elements.Dimensions.DataDimension>();
                foreach (var dim in requiredDimensions)
                {
                    var catalogDim = schemaDimensions.FirstOrDefault(d => d.Name.Equals(dim.UniqueName.ToName(), StringComparison.OrdinalIgnoreCase));
                    if (catalogDim != null)
                    {
                        dimensions[(CatalogDataDimension)catalogDim] = dim;
                    }
                }

                var keys = dimensions.Keys;

                // Instead of work with all dimensions, filter only top level dimensions.
                var topLevelDims = new UniqueList<CatalogDataDimension>();
                // A dimension counts as a child when any required dimension, itself included,
                // lists it in its dimension links. For example, if A links to B, only A gets its
                // own spec, and B is reached through A's links.
                foreach (var dim in keys)
                {
                    var isChild = false;
                    foreach (var innerDim in keys)
                    {
                        isChild |= innerDim.DimensionLinks.Select(dl => dl.DimensionName).Contains(dim.Name);
                    }
                    if (!isChild)
                    {
                        topLevelDims.Add(dim);
                    }
                }

                var allDimensions = new UniqueList<Dimension>();
                // Name lookup of every cube dimension, ignoring case, handed to the recursive link
                // loader.
                var dimensionDictionary = Schema.CatalogProvider.AllDimensions(catalogCube).ToUniqueDictionary(c => c.Name, StringComparer.InvariantCultureIgnoreCase);

                foreach (var dimension in topLevelDims)
                {
                    var genericDimension = dimensions[dimension];
#pragma warning disable IDE0017 // Simplify object initialization
                    var querySpec = new DataDimensionQuerySpec(dimension, genericDimension, spec, Schema, querySyntaxFactory, true);
#pragma warning restore IDE0017 // Simplify object initialization
                    querySpec.IsSchemaQuery = spec.IsSchemaQuery;
                    // allDimensions is shared across all top-level dimensions, so each recursive
                    // load sees what earlier loads already gathered.
                    QuerySpecHelper.LoadDimensionLinksRecursive(querySpec, dimension, allDimensions, null, calcDependencies, Schema, spec, catalogCube, spec.IsSchemaQuery, querySyntaxFactory, dimensionDictionary);
                    querySpec.ExtractRequirementsFromSpec(catalogCube, calcDependencies, spec.BucketingDimensions);
                    querySpecs.Add(querySpec);

                    InjectCountMeasureForSchemaQuery(genericDimension, querySpec);
                }
            }
        }

        /// <summary>
        /// Renders every runnable spec in order. Each spec gets its own properties, select query
        /// and parameter collection, so nothing leaks between specs. A spec whose text renders
        /// blank is skipped entirely: no query, no used-spec entry and none of its selected
        /// dimensions.
        /// </summary>
        protected void GenerateQuery()
        {
            usedQuerySpecs.Clear();
            foreach (var querySpec in QueryableSpecs)
            {
                var queryProperties = CreateQueryProperties();
                var query = dataSource.CreateSelectQuery();
                // Schema queries are made DISTINCT and flagged so the rendered SQL returns unique
                // values.
                if (spec.IsSchemaQuery)
                {
                    query.Distinct();
                    query.IsSchemaQuery = true;
                }

                var queryParameters = new QueryParameterCollection(dataSource);
                // Report variables are added before rendering, so the parameter collection already
                // holds them when ToQuery adds its own.
                AddReportVariables(queryParameters);

                querySpec.AddToQuery(query, queryProperties);

                var queryText = query.ToQuery(dataSource, queryParameters);
                if (!string.IsNullOrWhiteSpace(queryText))
                {
                    SelectedDimensions.AddRange(queryProperties.SelectedDimensions);
                    // The FROM table is copied only after AddToQuery and ToQuery have set up the
                    // query.
                    queryProperties.FromTable = query.FromTable;
                    var maxParameters = dataSource.DataSourceProperties.MaxQueryParameters;
                    var paramsCount = queryParameters.Parameters.Count();
                    // A limit of zero or less turns batching off. When over the limit, only the
                    // longest multi-value clause inside a conjunction is split (the first one wins
                    // on a tie), and Contract requires at least one such clause.
                    if (maxParameters > 0 && paramsCount > maxParameters)
                    {
                        var whereOnClauses = query.WhereClauses.OfType<Conjunction>().SelectMany(c => c.Clauses).OfType<OnMultipleValues>().ToList();
                        Contract.RequiresNotNullOrEmpty(whereOnClauses, nameof(whereOnClauses));
                        var maxValuesCount = whereOnClauses.Max(w => w.Values.Count);
                        var whereOnClause = whereOnClauses.First(w => w.Values.Count == maxValuesCount);
                        var members = new List<Member>(whereOnClause.Values);
                        // The batch size keeps every other parameter and fills the rest with
                        // values. Example: limit 2100, 2500 parameters, longest list 1000 values,
                        // so the batch size is 2100 - (2500 - 1000) = 600, giving batches of 600
                        // and 400 named "<id>_Batch1" and "<id>_Batch2".
                        var batchSize = maxParameters - (paramsCount - maxValuesCount);
                        var ix = 1;
                        foreach (var batch in members.Batch(batchSize))
                        {
                            whereOnClause.Values.Clear();
                            whereOnClause.Values.AddRange(batch);

                            // A fresh collection is needed for each batch, because ToQuery adds
                            // the batch's value parameters to the collection it is given. All
                            // batches share one QueryProperties.
                            queryParameters = new QueryParameterCollection(dataSource);
                            AddReportVariables(queryParameters);
                            queryText = query.ToQuery(dataSource, queryParameters);
                            var generatedQuery = new GeneratedQuery(string.Format("{0}_Batch{1}", querySpec.QueryIdentifier, ix), queryText, queryParameters, queryProperties);
                            queries.Add(generatedQuery);
                            ix++;
                        }
                    }
                    else
                    {
                        var generatedQuery = new GeneratedQuery(querySpec.QueryIdentifier, queryText, queryParameters, queryProperties);
                        queries.Add(generatedQuery);
                    }

                    usedQuerySpecs.Add(querySpec);
                }
            }
        }

        /// <summary>
        /// Virtual hook called once per spec, so each generated query gets its own properties
        /// object.
        /// </summary>
        protected virtual QueryProperties CreateQueryProperties()
        {
            return new QueryProperties();
        }

        /// <summary>
        /// Builds specs for one query group. Measure groups get one spec each, plus the group's
        /// filter criteria, and are then linked parent to child. A unioned group gets one spec per
        /// member query. Any other group type throws NotImplementedException.
        /// </summary>
        private List<MeasureGroupQuerySpec> CreateMeasureGroupQuerySpecs(QueryGroup queryGroup, IEnumerable<Measure> requiredMeasures, MeasuresDimension measuresDimension, QuerySyntaxFactory querySyntaxFactory)
        {
            var measureGroupQuerySpecs = new List<MeasureGroupQuerySpec>();
            if (queryGroup is MeasuresQueryGroup measureQueryGroup)
            {
                foreach (var measureGroup in queryGroup.MeasureGroups)
                {
                    var querySpec = CreateQuerySpec(measureGroup, requiredMeasures, measuresDimension, spec, Schema, querySyntaxFactory);
                    querySpec.IsSchemaQuery = spec.IsSchemaQuery;
                    measureGroupQuerySpecs.Add(querySpec);
                    querySpec.AddFilterCriteria(measureQueryGroup.FilterCriteria);
                }

                var relatableMeasureGroupQuerySpecs = measureGroupQuerySpecs.OfType<RelatableMeasureGroupQuerySpec>();

                foreach (var dimensionLink in measureQueryGroup.MeasureGroupLinks)
                {
                    var relationship = Schema.CatalogProvider.Relationship(dimensionLink.RelationshipName);
                    var comparison = StringComparison.OrdinalIgnoreCase;
                    // Parent and child are matched by measure group name, ignoring case, among the
                    // relatable specs of this group only.
                    var parentMeasureGroupQuerySpec = relatableMeasureGroupQuerySpecs.FirstOrDefault(mg => dimensionLink.MeasureGroupName.Equals(mg.MeasureGroup.Name, comparison));
                    var childMeasureGroupQuerySpec = relatableMeasureGroupQuerySpecs.FirstOrDefault(mg => dimensionLink.ForeignMeasureGroupName.Equals(mg.MeasureGroup.Name, comparison));
                    parentMeasureGroupQuerySpec.RegisterChildQuerySpec(childMeasureGroupQuerySpec, relationship, Schema.CatalogProvider);
                }
            }
            else if (queryGroup is UnionedQueryGroup unionedQueryGroup)
            {
                // The unioned measure group is found by exact, case-sensitive name, unlike the
                // link matching above.
                var unionedMeasureGroup = (UnionedMeasureGroup)catalogCube.MeasureGroups.FirstOrDefault(mg => mg.Name == unionedQueryGroup.UnionedMeasureGroupName);

                foreach (var query in unionedQueryGroup.Queries)
                {
                    // The generator passes itself to each unioned spec.
                    var querySpec = new UnionedMeasureGroupQuerySpec(this, query, unionedQueryGroup, unionedMeasureGroup, requiredMeasures, measuresDimension, spec, Schema, querySyntaxFactory);
                    querySpec.IsSchemaQuery = spec.IsSchemaQuery;
                    measureGroupQuerySpecs.Add(querySpec);
                }
            }
            else
            {
                throw new NotImplementedException("Unknown type: " + queryGroup.GetType().Name + ".");
            }

            return measureGroupQuerySpecs;
        }

        /// <summary>
        /// Gathers measure attribute dimensions from non-empty selections, column tuples,
        /// calculation dependencies and the related dimensions of bucketing dimensions. The
        /// UniqueList drops duplicates.
        /// </summary>
        private IEnumerable<MeasuresAttributeDimension> RequiredMeasureAttributes(CalculationDependencies calcDependencies)
        {
            var attributes = new UniqueList<MeasuresAttributeDimension>();
            foreach (var selection in spec.Selections.Where(s => !s.IsEmpty))
            {
                attributes.AddRange(selection.Dimensions.OfType<MeasuresAttributeDimension>());
            }

            attributes.AddRange(spec.ColumnDefinitions.Select(c => c.Tuple).ElementsOfType<MeasuresAttributeDimension>());
            attributes.AddRange(calcDependencies.RequiredDimensions.OfType<MeasuresAttributeDimension>());
            var bdimensions = spec.BucketingDimensions;
            foreach (var bdimension in bdimensions)
            {
                attributes.AddRange(bdimension.RelatedDimensions.OfType<MeasuresAttributeDimension>());
            }

            return attributes;
        }

        /// <summary>
        /// Gathers the data dimensions the dimension-only path needs. They come from column tuples,
        /// from the parent data dimensions of column attribute dimensions (from dependencies and
        /// tuples), from bucketing related dimensions, and from the dependencies of calculated
        /// dimensions. Selections alone do not add a dimension.
        /// </summary>
        private IEnumerable<DataDimension> RequiredDataDimensions(CalculationDependencies calcDependencies)
        {
            var requiredDimensions = new UniqueList<DataDimension>();

            // Only attributes whose parent is a data dimension are kept, so the cast below cannot
            // fail.
            var attributes = calcDependencies.RequiredDimensions.OfType<ColumnAttributeDimension>().Where(a => a.ParentDimension is DataDimension).ToList();
            foreach (var tuple in spec.ColumnDefinitions.Select(c => c.Tuple))
            {
                attributes.AddRange(tuple.OfType<ColumnAttributeDimension>().Where(a => a.ParentDimension is DataDimension));
                requiredDimensions.AddRange(tuple.OfType<DataDimension>());
            }

            requiredDimensions.AddRange(attributes.Select(a => (DataDimension)a.ParentDimension));

            var bdimensions = spec.BucketingDimensions;
            foreach (var bdimension in bdimensions)
            {
                requiredDimensions.AddRange(bdimension.RelatedDimensions.OfType<DataDimension>());
            }

            var calculatedDimensionOrder = spec.CalculatedDimensionOrder;
            foreach (var calcdimension in calculatedDimensionOrder)
            {
                requiredDimensions.AddRange(calcdimension.DimensionDependencies.OfType<DataDimension>());
            }

            return requiredDimensions;
        }

        /// <summary>
        /// Collects catalog measures, unique by name. They come from column tuples, from a
        /// single-measure selection when measures are not in the grid, and from the measure members
        /// that calculations depend on.
        /// </summary>
        private IEnumerable<Measure> RequiredMeasures(CalculationDependencies calcDependencies)
        {
            var measures = new UniqueList<Measure>(m => m.Name);

            foreach (var column in spec.ColumnDefinitions)
            {
                foreach (var element in column.Tuple)
                {
                    // Calculated members add nothing here. The measures they use arrive later
                    // through the calculation dependencies.
                    if (element is CalculatedMember)
                    {

                    }
                    else if (element is Member measureMember)
                    {
                        if (measureMember.Dimension is MeasuresDimension)
                        {
                            var measure = Schema.CatalogProvider.GetCatalogMeasure(catalogCube.Name, measureMember);
                            measures.Add(measure);
                        }
                    }
                    else if (element is MeasuresDimension measureDimension)
                    {
                        var args = new GetMembersArgs(catalogCube.Name, measureDimension, spec.Selections);
                        var selectedMeasures = Schema.GetMembers(args);
                        // A whole measures dimension in a tuple adds the catalog measures whose
                        // names equal the string code values of the members that the selections
                        // resolve to.
                        measures.AddRange(catalogCube.MeasuresDimension.Members.Where(m => selectedMeasures.Any(s => s.CodeValue.GetValueAsString() == m.Name)));
                    }
                }
            }

            var dim = Schema.GetDimensions(spec.CubeUniqueName).OfType<MeasuresDimension>();
            // First throws InvalidOperationException when the cube has no measures dimension, and
            // this runs before the Contract check in ConvertSpecToStructures.
            var measureDim = dim.First();

            if (!spec.IsSchemaQuery)
            {

                // When measures are off the grid but columns exist, the measures selection must
                // resolve to exactly one member, otherwise CannotDetermineMeasureException is
                // thrown. With no measures selection, nothing is added.
                if (!spec.DimensionsInGrid.Contains(measureDim) && spec.AcrossAxisDimensions.Any())
                {
                    var selection = spec.Selections.MeasuresSelection();
                    if (selection != null)
                    {
                        var args = new GetMembersArgs(spec.CubeUniqueName, selection.Dimension, new[] { selection });
                        var selectedMembers = Schema.GetMembers(args);
                        if (selectedMembers.Count() == 1)
                        {
                            var member = selectedMembers.First();
                            var measure = Schema.CatalogProvider.GetCatalogMeasure(catalogCube.Name, member);
                            measures.Add(measure);
                        }
                        else
                        {
                            throw new CannotDetermineMeasureException();
                        }
                    }
                }
            }

            var dependentMembers = calcDependencies.DependentMembers(measureDim);
            foreach (var measureMember in dependentMembers)
            {
                var measure = Schema.CatalogProvider.GetCatalogMeasure(catalogCube.Name, measureMember);
                // With measures in the grid, every dependent measure is added. Otherwise a measure
                // is added only when it shares the measure group of the first measure collected.
                // If none has been collected yet, the comparison is against null.
                if (spec.DimensionsInGrid.Contains(measureDim))
                {
                    measures.Add(measure);
                }
                else
                {
                    if (measure.MeasureGroupName == measures.FirstOrDefault()?.MeasureGroupName)
                    {
                        measures.Add(measure);
                    }
                }
            }

            return measures;
        }

        /// <summary>
        /// Adds one parameter per SQL variable dimension. Its value comes from the selected member,
        /// else the default member, else the first member (with a debug log). A dimension with no
        /// member at all gets no parameter, and a selection of more than one member throws
        /// NotImplementedException.
        /// </summary>
        private void AddReportVariables(QueryParameterCollection queryParameters)
        {
            var selections = spec.Selections.OfType<SingleDimensionSelection>().ToUniqueDictionary(s => s.Dimension);
            foreach (SqlVariableDimension variableDimension in spec.Variables.OfType<SqlVariableDimension>())
            {
                Member member = null;
                if (selections.TryGetValue(variableDimension, out var sel))
                {
                    if(sel.SelectedMembers.Count() > 1)
                    {
                        throw new NotImplementedException("Cannot have more than one member selected for a SQL Parameter.");
                    }

                    member = sel.SelectedMembers.FirstOrDefault();
                }

                if (member == null)
                {
                    var sqlVariableMembers = variableDimension.Members.Cast<SqlParameterVariableMember>();
                    member = sqlVariableMembers.FirstOrDefault(m => m.IsDefault);

                    if (member == null)
                    {
                        member = sqlVariableMembers.FirstOrDefault();
                        var logger = IocContainer.Instance.Get<ILogger<QueryGenerator>>();
                        logger.LogDebug("Cannot find default member for dimension {dimension}, using the first member instead. Member: '{member}'", variableDimension.UniqueName, member?.UniqueName.RemoveSquareBrackets());
                    }
                }

                if (member != null)
                {
                    // The parameter name is the dimension name formatted by the data source's own
                    // parameter naming.
                    var parameterName = dataSource.DataSourceProperties.FormatCommandParameterName(variableDimension.UniqueName.ToName());
                    queryParameters.AddParameter(parameterName, member.CodeValue, variableDimension.DataSourceDataType);
                }
            }

            // Only the first as-of-date variable is used. Its first member supplies a DateTime
            // value under the name "AsOfDate", and First throws when that dimension has no
            // members.
            var asOfDateDimension = spec.Variables.OfType<AsOfDateVariableDimension>().FirstOrDefault();
            if (asOfDateDimension != null)
            {
                var member = (AsOfDateVariableMember)asOfDateDimension.Members.First();
                var asOfDateValue = new Variant(member.AsOfDate);
                queryParameters.AsOfDateParameter = new QueryParameter("AsOfDate", asOfDateValue, typeof(DateTime), null);
            }
        }

        /// <summary>
        /// The flag passed on is true for schema queries and whenever the measures dimension is not
        /// in the grid.
        /// </summary>
        private void InjectCountMeasureForSchemaQuery(IHasAttributes dimension, QuerySpec querySpec)
        {
            querySpec.InjectCountMeasureIfRequired(dimension, spec.IsSchemaQuery || !spec.DimensionsInGrid.Contains(spec.MeasuresDimension));
        }
    }
}

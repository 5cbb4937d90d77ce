/*
 * Defines the abstract base for a query spec. A query spec describes what one dimension adds to a
 * generated SELECT query. The constructor stores the report spec, schema and syntax factory, and
 * looks up the catalog cube when the report spec names one. Filter criteria become where clauses
 * through AddFilterCriteria, and AddWhereClauses later writes them onto a query, so criteria must
 * be added before that call. Subclasses supply requirement extraction, select columns and their
 * own AddToQuery logic.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories;
using QuasaRia.Core.Olap.Reports.Calculations;
using System.Diagnostics.CodeAnalysis;
using QuasaRia.Core.Catalog.SerializedObjects;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Dimensions.Bucketing;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration
{
    [DebuggerDisplay("Dimension: {dimension.UniqueName}")]
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global")]
    [SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
    public abstract class QuerySpec
    {
        /// <summary>
        /// The getter is public but the setter is private, so callers can edit the list but cannot
        /// replace it.
        /// </summary>
        public UniqueList<Dimension> SelectedDimensions { get; private set; } = new UniqueList<Dimension>();
        /// <summary>
        /// Null when the dimension does not implement IHasAttributes; AttributeExistsInDatabase
        /// then treats every attribute as existing.
        /// </summary>
        protected IHasAttributes dimensionWithAttributes;
        protected UniqueList<ColumnAttributeDimension> selectClauseAttributes = new UniqueList<ColumnAttributeDimension>();
        /// <summary>
        /// Filled by AddFilterCriteria, applied by AddWhereClauses, and read by HasWhereClause and
        /// WhereClauses.
        /// </summary>
        protected List<IWhereClause> whereClauses = new List<IWhereClause>();
        protected OlapReportSpec reportSpec;
        protected Dimension dimension;
        protected SchemaProvider schema;
        protected QuerySyntaxFactory querySyntaxFactory;
        /// <summary>
        /// Stays null when the report spec's CubeUniqueName is null, empty or whitespace.
        /// </summary>
        protected Cube catalogCube;
        /// <summary>
        /// Set by InjectCountMeasureIfRequired or through FakeMeasureInjectionDimension, and null
        /// until then.
        /// </summary>
        protected ColumnAttributeDimension fakeMeasureInjectionDimension;
        public abstract bool ShouldRunQuery { get; }
        public abstract string QueryIdentifier { get; }
        public abstract void ExtractRequirementsFromSpec(Cube catalogCube, CalculationDependencies calcDependencies, IEnumerable<BucketingDimension> bucketingDimensions);
        public abstract void AddSelectColumns(SelectQuery query, QueryProperties properties);
        public abstract void AddToQuery(SelectQuery query, QueryProperties properties);
        public abstract bool IsDimensionRelevant(Dimension dimension);
        public abstract void AddRelevantDimensionsToSelectColumns(IEnumerable<Dimension> dimensions);

        public virtual bool HasWhereClause => whereClauses.Any();
        public virtual bool HasSelectColumns => selectClauseAttributes.Any();
        public IEnumerable<IWhereClause> WhereClauses => whereClauses;
        public Dictionary<OlapElement, string> ElementColumnAliases { get; set; }
        public bool IsSchemaQuery { get; set; }
        public virtual bool IsTopLevelQuerySpec { get; set; }
        /// <summary>
        /// False here; subclasses that hold child specs can override it.
        /// </summary>
        public virtual bool ChildrenHaveWhereClause => false;

        public virtual ColumnAttributeDimension FakeMeasureInjectionDimension
        {
            get { return fakeMeasureInjectionDimension; }
            set { fakeMeasureInjectionDimension = value; }
        }

        /// <summary>
        /// Throws through Contract if any of the four arguments is null.
        /// </summary>
        public QuerySpec(Dimension dimension, OlapReportSpec reportSpec, SchemaProvider schema, QuerySyntaxFactory querySyntaxFactory)
        {
            Contract.RequiresNotNull(dimension, nameof(dimension));
            Contract.RequiresNotNull(reportSpec, nameof(reportSpec));
            Contract.RequiresNotNull(schema, nameof(schema));
            Contract.RequiresNotNull(querySyntaxFactory, nameof(querySyntaxFactory));

            this.reportSpec = reportSpec;
            this.dimension = dimension;
            this.schema = schema;
            this.querySyntaxFactory = querySyntaxFactory;

            dimensionWithAttributes = dimension as IHasAttributes;
            if (!string.IsNullOrWhiteSpace(reportSpec.CubeUniqueName))
            { catalogCube = this.schema.CatalogProvider.GetCube(reportSpec.CubeUniqueName); }
        }

        /// <summary>
        /// Each criterion becomes exactly one where clause, appended in input order with no removal
        /// of duplicates; an empty sequence adds nothing.
        /// </summary>
        internal void AddFilterCriteria(IEnumerable<LinkCriteria> filterCriteria)
        {
            foreach (var c in filterCriteria)
            {
                var w = querySyntaxFactory.Where.WhereClauseFromLinkCriteria(c);
                whereClauses.Add(w);
            }
        }

        /// <summary>
        /// Does nothing by default, so specs that need no join can skip it.
        /// </summary>
        public virtual void AddJoin(SelectQuery result, QueryProperties properties) { }

        /// <summary>
        /// Builds the count dimension only for schema queries; otherwise the field keeps whatever
        /// value it already had.
        /// </summary>
        public virtual void InjectCountMeasureIfRequired(IHasAttributes dimension, bool isSchemaQuery)
        {
            if (isSchemaQuery)
                fakeMeasureInjectionDimension = querySyntaxFactory.FakeCountMeasureDimension(dimension);
        }

        protected void AddWhereClauses(SelectQuery query)
        {
            // Clauses go onto the query in the order they were added.
            whereClauses.ForEach(w => query.Where(w));
        }

        /// <summary>
        /// A null argument throws; otherwise the result is true unless the dimension has attributes
        /// and none matches the unique name.
        /// </summary>
        protected bool AttributeExistsInDatabase(ColumnAttributeDimension attributeDimension)
        {
            Contract.RequiresNotNull(attributeDimension, nameof(attributeDimension));
            var exists = true;

            if (dimensionWithAttributes != null)
                exists = dimensionWithAttributes.AttributeByUniqueName(attributeDimension.UniqueName) != null;

            return exists;
        }

        /// <summary>
        /// Returns true, or throws FilterDimensionDoesNotExistException for an attribute dimension
        /// that AttributeExistsInDatabase rejects; it never returns false.
        /// </summary>
        protected bool VerifyDimensionExists(Dimension dimension)
        {
            var exists = true;
            var attribute = dimension as ColumnAttributeDimension;
            if (attribute != null && !AttributeExistsInDatabase(attribute))
            { throw new FilterDimensionDoesNotExistException(attribute); }

            return exists;
        }
    }
}

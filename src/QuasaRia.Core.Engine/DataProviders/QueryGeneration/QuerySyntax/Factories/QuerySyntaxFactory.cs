/*
 * Abstract base that each query dialect extends. It holds the column, join and where-clause
 * sub-factories, a flag for wildcards on numeric columns, and the operations for creating select
 * queries and naming dimension table aliases. The sub-factory properties have protected setters,
 * so they stay null until a derived factory assigns them.
 */
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Relationships;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories.Columns;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories.Joins;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories.Where;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration.QuerySpecs;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySpecs.Dimensions;

namespace QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories
{
    public abstract class QuerySyntaxFactory
    {
        /// <summary>
        /// Being a public const, this text is copied into every assembly that references it at
        /// compile time.
        /// </summary>
        public const string OffsetPlaceholder = "||offset||";

        public ColumnQuerySyntaxFactory Columns { get; protected set; }
        public JoinQuerySyntaxFactory Joins { get; protected set; }
        public WhereClauseQuerySyntaxFactory Where { get; protected set; }

        // Used to tell the engine to never generate wild card members for certain dialects where the ansi code to string with pad cannot be applied to an int
        public virtual bool AllowWildcardWithNumericType { get; protected set; } = true;

        public abstract SelectQuery SelectQuery();

        /// <summary>
        /// The default returns null, so callers must handle null for dialects that do not override
        /// it.
        /// </summary>
        public virtual ColumnAttributeDimension FakeCountMeasureDimension(IHasAttributes dimension, string measureGroupName = null) => null;

        /// <summary>
        /// Because this abstract member is internal, only types in this assembly can derive from
        /// QuerySyntaxFactory.
        /// </summary>
        internal abstract string GenerateDimensionTableAlias(IRelatableQuerySpec parentQuerySpec,
            DataDimensionQuerySpec dimQuerySpec,
            DimensionLink dimensionLink,
            Relationship relationship);
    }
}

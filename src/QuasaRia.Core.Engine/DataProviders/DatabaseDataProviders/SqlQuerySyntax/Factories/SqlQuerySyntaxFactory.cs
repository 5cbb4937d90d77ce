/*
 * Supplies the SQL versions of the query syntax pieces. The constructor installs the SQL column,
 * join and where-clause sub-factories, and SelectQuery hands out a fresh SqlSelectQuery. Dimension
 * table aliases come straight from the dimension spec's table. SqlSelectQuery in turn returns a
 * new instance of this factory from its QuerySyntaxFactory property, so the two types point at
 * each other.
 */
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Relationships;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Factories.Columns;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Factories.Joins;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Factories.Where;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration.QuerySpecs;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySpecs.Dimensions;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Factories
{
    /// <summary>
    /// An SQL specific Query Syntax Factory.
    /// </summary>
    public class SqlQuerySyntaxFactory : QuerySyntaxFactory
    {
        /// <summary>
        /// Create a new instance
        /// </summary>
        public SqlQuerySyntaxFactory()
        {
            this.Columns = new SqlColumnQuerySyntaxFactory();
            this.Joins = new SqlJoinQuerySyntaxFactory();
            this.Where = new SqlWhereClauseQuerySyntaxFactory();
        }

        public override SelectQuery SelectQuery()
        {
            return new SqlSelectQuery();
        }

        /// <summary>
        /// Only dimQuerySpec is read; the query spec, dimension link and relationship do not change
        /// the alias returned.
        /// </summary>
        internal override string GenerateDimensionTableAlias(IRelatableQuerySpec querySpec, DataDimensionQuerySpec dimQuerySpec, DimensionLink dimensionLink, Relationship relationship)
        {
            return dimQuerySpec.Table.Alias;
        }
    }
}

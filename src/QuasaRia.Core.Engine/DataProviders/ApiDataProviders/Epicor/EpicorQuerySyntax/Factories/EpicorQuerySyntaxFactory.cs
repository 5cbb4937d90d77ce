/*
 * Supplies the query-syntax building blocks for this API source. It plugs in the SQL column, join
 * and where factories, returns its own select-query type, and builds dimension table aliases that
 * are prefixed by the data table's alias.
 */
namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Epicor.EpicorQuerySyntax.Factories
{
    using QuasaRia.Core.Contracts;
    using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Epicor.EpicorQuerySyntax;
    using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration.QuerySpecs;
    using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Factories.Columns;
    using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Factories.Joins;
    using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Factories.Where;
    using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySpecs.Dimensions;
    using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax;
    using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories;

    public class EpicorQuerySyntaxFactory : QuerySyntaxFactory
    {
        public EpicorQuerySyntaxFactory()
        {
            Columns = new SqlColumnQuerySyntaxFactory();
            Joins = new SqlJoinQuerySyntaxFactory();
            Where = new SqlWhereClauseQuerySyntaxFactory();
        }

        public override SelectQuery SelectQuery()
        {
            return new EpicorSelectQuery();
        }

        internal override string GenerateDimensionTableAlias(IRelatableQuerySpec querySpec, DataDimensionQuerySpec dimQuerySpec, Catalog.SerializedObjects.Dimensions.DimensionLinks.DimensionLink dimensionLink, Catalog.SerializedObjects.DataSources.Relationships.Relationship relationship)
        {
            // The alias is prefixed only when querySpec is itself a DataDimensionQuerySpec. Any
            // other spec gets the dimension table's own alias unchanged.
            var dataQuerySpec = querySpec as QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySpecs.Dimensions.DataDimensionQuerySpec;
            if (dataQuerySpec == null)
            {
                return dimQuerySpec.Table.Alias;
            }

            string tableAlias = dimQuerySpec.Table.Alias;
            // A hint on the dimension link replaces the dimension table alias. Example: data alias
            // "D", dimension alias "Cust" and hint "Bill" give "D_Bill"; without the hint the
            // result is "D_Cust".
            if (dimensionLink.HasHint)
            {
                tableAlias = dimensionLink.Hint;
            }

            return dataQuerySpec.Table.Alias + "_" + tableAlias;
        }
    }
}

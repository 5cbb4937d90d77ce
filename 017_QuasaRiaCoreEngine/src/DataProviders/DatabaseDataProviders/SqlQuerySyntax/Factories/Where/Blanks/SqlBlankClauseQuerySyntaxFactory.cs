using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Where.Blanks;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories.Where.Blanks;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where.Blanks;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Factories.Where.Blanks
{
    public class SqlBlankClauseQuerySyntaxFactory : BlankClauseQuerySyntaxFactory
    {
        public override IsBlank IsBlank(Column column)
        {
            return new SqlIsBlank(column);
        }

        /// <summary>
        /// Returns SqlIsNotBlank, which negates the IsBlank text with NOT rather than using
        /// SqlNotBlank.
        /// </summary>
        public override IsBlank IsNotBlank(Column column)
        {
            return new SqlIsNotBlank(column);
        }
    }
}

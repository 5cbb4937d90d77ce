/*
 * Creates SQL blank checks for a column. IsBlank and IsNotBlank take the column up front, while
 * NotBlank returns an instance whose Column must be assigned before it is rendered.
 */
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Where;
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
        /// The SqlIsNotBlank result derives from SqlIsBlank and wraps its text in NOT, so it is
        /// typed as IsBlank here.
        /// </summary>
        public override IsBlank IsNotBlank(Column column)
        {
            return new SqlIsNotBlank(column);
        }

        public override QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where.NotBlank NotBlank()
        {
            return new SqlNotBlank();
        }
    }
}

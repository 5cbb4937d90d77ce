/*
 * Creates SQL null checks for a column: IsNull and IsNotNull both yield SqlNull subclasses that
 * differ only in the negate flag, which picks the IsNull or IsNotNull function template when
 * rendered.
 */
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Where.Nulls;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories.Where.Nulls;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where.Nulls;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Factories.Where.Nulls
{
    public class SqlNullClauseQuerySyntaxFactory : NullClauseQuerySyntaxFactory
    {
        public override Null IsNull(Column column)
        {
            return new SqlIsNull(column);
        }

        public override Null IsNotNull(Column column)
        {
            return new SqlIsNotNull(column);
        }
    }
}

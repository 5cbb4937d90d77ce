using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Where.Between;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories.Where.Between;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where.Between;
using QuasaRia.Core.Olap.Elements.Members;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Factories.Where.Between
{
    /// <summary>
    /// Supplies the SQL forms of the range filters, comparing either two columns or two members.
    /// </summary>
    public class SqlBetweenClauseQuerySyntaxFactory : BetweenClauseQuerySyntaxFactory
    {
        public override BetweenColumns BetweenColumns()
        {
            return new SqlBetweenColumns();
        }

        /// <summary>
        /// The from and to members are passed on in that order to the code column's range.
        /// </summary>
        public override BetweenMembers BetweenMembers(Column codeColumn, Member @from, Member to)
        {
            return new SqlBetweenMembers(codeColumn, @from, to);
        }
    }
}

/*
 * Creates SqlOnWildcardValue clauses. These match a code column against a wildcard member's value
 * using the data source's LIKE template, after swapping * and ? for the data source's own wildcard
 * characters.
 */
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Where.Wildcards;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories.Where.Wildcards;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where;
using QuasaRia.Core.Olap.Elements.Members.Scoped.WildCards;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Factories.Where.Wildcards
{
    public class SqlWildcardClauseQuerySyntaxFactory : WildcardClauseQuerySyntaxFactory
    {
        public override OnWildcardValue OnWildcardValue(Column codeColumn, WildCardMember wildCardMember)
        {
            return new SqlOnWildcardValue(codeColumn, wildCardMember);
        }
    }
}

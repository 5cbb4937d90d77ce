using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Where.Wildcards;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories.Where.Wildcards;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where;
using QuasaRia.Core.Olap.Elements.Members.Scoped.WildCards;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Factories.Where.Wildcards
{
    /// <summary>
    /// Builds wildcard clauses in Pritenex form from the code column and the wildcard member.
    /// </summary>
    public class PritenexWildcardClauseQuerySyntaxFactory : WildcardClauseQuerySyntaxFactory
    {
        #region Overrides of WildcardClauseQuerySyntaxFactory

        /// <inheritdoc />
        public override OnWildcardValue OnWildcardValue(Column codeColumn, WildCardMember wildCardMember) => new PritenexOnWildcardValue(codeColumn, wildCardMember);
        #endregion
    }
}

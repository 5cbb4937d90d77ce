using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Where.Between;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories.Where.Between;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where.Between;
using QuasaRia.Core.Olap.Elements.Members;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Factories.Where.Between
{
    /// <summary>
    /// Builds range clauses in Pritenex form, either between two columns or between two members on
    /// a code column.
    /// </summary>
    public class PritenexBetweenClauseQuerySyntaxFactory : BetweenClauseQuerySyntaxFactory
    {
        #region Overrides of BetweenClauseQuerySyntaxFactory

        /// <inheritdoc />
        public override BetweenColumns BetweenColumns() => new PritenexBetweenColumns();

        /// <inheritdoc />
        public override BetweenMembers BetweenMembers(Column codeColumn, Member from, Member to) =>
            new PritenexBetweenMembers(codeColumn, from, to);
        #endregion
    }
}

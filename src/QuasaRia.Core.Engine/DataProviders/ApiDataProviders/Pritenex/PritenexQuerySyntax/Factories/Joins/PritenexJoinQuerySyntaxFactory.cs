using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Joins;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories.Joins;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Joins;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Factories.Joins
{
    /// <summary>
    /// Provides the Pritenex join and sub-query join pieces.
    /// </summary>
    public class PritenexJoinQuerySyntaxFactory : JoinQuerySyntaxFactory
    {
        #region Overrides of JoinQuerySyntaxFactory

        /// <inheritdoc />
        public override Join Join() => new PritenexJoin();
        /// <inheritdoc />
        public override SubQueryJoin SubQueryJoin() => new PritenexSubQueryJoin();
        #endregion
    }
}

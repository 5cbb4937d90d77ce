using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Where.Conjunctions;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories.Where.Conjunctions;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where.Conjunctions;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Factories.Where.Conjunctions
{
    /// <summary>
    /// Provides the Pritenex versions of the And and Or joiners between clauses.
    /// </summary>
    public class PritenexConjunctionQuerySyntaxFactory : ConjunctionQuerySyntaxFactory
    {
        #region Overrides of ConjunctionQuerySyntaxFactory

        /// <inheritdoc />
        public override Conjunction And() => new PritenexAnd();
        /// <inheritdoc />
        public override Conjunction Or() => new PritenexOr();
        #endregion
    }
}

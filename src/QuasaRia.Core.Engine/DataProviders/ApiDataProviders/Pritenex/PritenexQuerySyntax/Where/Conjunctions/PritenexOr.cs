/*
 * Conjunction whose inherited renderer groups two or more clauses under a "$or" key.
 */
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Parameters;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Where.Conjunctions
{
    public class PritenexOr : PritenexConjunction
    {
        public PritenexOr()
        {
            this.Operator = "or";
        }
    }
}

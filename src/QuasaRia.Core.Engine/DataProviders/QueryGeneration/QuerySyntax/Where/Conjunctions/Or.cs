/*
 * A Conjunction whose Operator is set to "OR" at construction.
 */
namespace QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where.Conjunctions
{
    public abstract class Or : Conjunction
    {
        public Or()
        {
            Operator = "OR";
        }
    }
}

/*
 * A Conjunction whose Operator is set to "AND" at construction.
 */
namespace QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where.Conjunctions
{
    public abstract class And : Conjunction
    {
        public And()
        {
            Operator = "AND";
        }
    }
}

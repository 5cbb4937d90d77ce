/*
 * A join whose target is a nested SelectQuery held in SubQuery.
 */
namespace QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Joins
{
    public abstract class SubQueryJoin : Join
    {
        public SelectQuery SubQuery { get; set; }
    }
}

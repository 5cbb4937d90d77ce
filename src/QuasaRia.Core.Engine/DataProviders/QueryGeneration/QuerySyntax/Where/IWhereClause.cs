using QuasaRia.Core.Data;

namespace QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where
{
    /// <summary>
    /// One condition of a WHERE or join ON list; each dialect writes its own query text.
    /// </summary>
    public interface IWhereClause : IQueryableObject
    {
    }
}

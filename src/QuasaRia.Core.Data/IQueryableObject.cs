/*
 * Declares the one query-rendering method that columns implement.
 */
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Parameters;

namespace QuasaRia.Core.Data
{
    public interface IQueryableObject
    {
        /// <summary>
        /// Returns the SQL text for this object, formatted by the given data source.
        /// </summary>
        string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection);
    }
}

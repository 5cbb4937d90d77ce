/*
 * Rendering a filter that compares a column between two other columns always throws
 * FeatureNotSupportedInPritenexException, so such filters cannot be sent to Pritenex.
 */
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where.Between;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Where.Between
{
    class PritenexBetweenColumns : BetweenColumns
    {
        public override string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection)
        {
            throw new FeatureNotSupportedInPritenexException("Between Columns");
        }
    }
}

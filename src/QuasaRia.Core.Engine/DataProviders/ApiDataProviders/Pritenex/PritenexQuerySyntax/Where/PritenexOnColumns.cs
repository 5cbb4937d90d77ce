/*
 * Rendering a filter that compares columns with each other always throws
 * FeatureNotSupportedInPritenexException, so such criteria cannot be sent to Pritenex.
 */
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Where
{
    public class PritenexOnColumns : OnColumns
    {
        public override string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection)
        {
            throw new FeatureNotSupportedInPritenexException("'On Columns' filter criteria");
        }
    }
}

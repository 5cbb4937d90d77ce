/*
 * Rendering a sub-query join for Pritenex always throws FeatureNotSupportedInPritenexException, so
 * no query that contains one can be turned into request text.
 */
using System;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Joins;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Joins
{
    public class PritenexSubQueryJoin : SubQueryJoin
    {
        public override String ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection)
        {
            throw new FeatureNotSupportedInPritenexException("Sub Query Joins");
        }
    }
}

/*
 * Rendering a plain join for Pritenex always throws FeatureNotSupportedInPritenexException, so any
 * query that reaches this ToQuery fails and produces no text.
 */
using System;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Joins;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Joins
{
    public class PritenexJoin : Join
    {
        public override String ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection)
        {
            throw new FeatureNotSupportedInPritenexException("Joins");
        }
    }
}

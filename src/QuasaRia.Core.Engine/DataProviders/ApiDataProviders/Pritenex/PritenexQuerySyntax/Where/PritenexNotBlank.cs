/*
 * Rendering a 'Not Blank' filter of this type always throws
 * FeatureNotSupportedInPritenexException; the not-blank test that does render is
 * PritenexIsNotBlank.
 */
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Where
{
    public class PritenexNotBlank : NotBlank
    {
        public override string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection)
        {
            throw new FeatureNotSupportedInPritenexException("'Not Blank' filter criteria");
        }
    }
}

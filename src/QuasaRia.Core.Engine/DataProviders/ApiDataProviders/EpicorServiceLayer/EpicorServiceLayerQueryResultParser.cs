/*
 * Adapts the generic API result parser to replies whose rows sit in a JSON array under "value" and
 * that carry no paging information.
 */
namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.EpicorServiceLayer
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Newtonsoft.Json.Serialization;

    using QuasaRia.Core.Contracts;
    using QuasaRia.Core.Data.Columns;
    using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources;
    using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySpecs.Dimensions;
    using QuasaRia.Core.Extensions;

    public class EpicorServiceLayerQueryResultParser : ApiQueryResultParser
    {
        protected override JArray ExtractResultsArray(JObject jsonQueryResult)
        {
            // A null reply or a missing "value" key gives null. A "value" that is not an array
            // throws InvalidCastException.
            return (JArray)jsonQueryResult?["value"];
        }

        protected override ApiPagingInfo ExtractPagingInfo(JObject jsonQueryResult)
        {
            // Always null, because no paging data is read from the reply.
            return null;
        }
    }
}

/*
 * Reads the records from the root "value" array and reports no paging info, so each query step is
 * fetched in one request.
 */
using Newtonsoft.Json.Linq;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.SapBusinessOneServiceLayer
{
    public class SapB1ServiceLayerQueryResultParser : ApiQueryResultParser
    {
        protected override JArray ExtractResultsArray(JObject jsonQueryResult)
        {
            // A missing "value" gives null and an empty table; a "value" that is not an array
            // throws InvalidCastException.
            return (JArray) jsonQueryResult?["value"];
        }

        protected override ApiPagingInfo ExtractPagingInfo(JObject jsonQueryResult)
        {
            return null;
        }
    }
}

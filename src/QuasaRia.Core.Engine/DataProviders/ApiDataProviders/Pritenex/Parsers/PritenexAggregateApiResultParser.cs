/*
 * Reads aggregate responses in which both the records and the paging details sit under a data
 * token found through the ApiResultParser helpers.
 */
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex.ResultParsers;
using QuasaRia.Core.Exceptions;
using Newtonsoft.Json.Linq;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.Parsers
{
    public class PritenexAggregateApiResultParser : ApiQueryResultParser
    {
        /// <summary>
        /// With no data token there is no results array, so ParseResult returns an empty table and
        /// no paging info.
        /// </summary>
        protected override JArray ExtractResultsArray(JObject jsonQueryResult)
        {
            var dataToken = ApiResultParser.Data(jsonQueryResult);

            return dataToken == null ? null : ApiResultParser.Records(dataToken);
        }

        /// <summary>
        /// A missing limit, offset or total becomes 0. Count is still 0 here because ParseResult
        /// sets it afterwards, so the check throws whenever the limit is 0, since an empty page
        /// would otherwise count as full.
        /// </summary>
        protected override ApiPagingInfo ExtractPagingInfo(JObject jsonQueryResult)
        {
            ApiPagingInfo result = null;
            var pageData = ApiResultParser.Data(jsonQueryResult)?.PageData();

            if (pageData != null)
            {
                int? limit = ApiResultParser.Limit(pageData);
                int? offset = ApiResultParser.Offset(pageData);
                int? total = ApiResultParser.Total(pageData);

                result = new ApiPagingInfo()
                {
                    Limit = limit ?? 0,
                    Offset = offset ?? 0,
                    Total = total ?? 0
                };

                if (result.Limit == 0 && result.Count == 0)
                {
                    throw new QuasaRiaException("Limit and Count cannot both be 0.");
                }
            }

            return result;
        }
    }
}

/*
 * Holds one response's paging values; another page is requested only when that page came back
 * full, that is, when Count equals Limit.
 */
namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders
{
    public class ApiPagingInfo
    {
        public int Limit { get; set; }
        public int Offset { get; set; }
        public int Total { get; set; }
        public int Count { get; set; }

        public bool FurtherQueriesRequired => Count == Limit;
    }
}

/*
 * One parsed API response: its rows as a DataTable, and paging info that stays null when none was
 * read, which means no further requests.
 */
using System.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Logging;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders
{
    public class ApiQueryResult
    {
        public DataTable Table { get; set; }

        public ApiPagingInfo PagingInfo { get; set; }
        public bool FurtherQueriesRequired => PagingInfo?.FurtherQueriesRequired ?? false;
    }
}

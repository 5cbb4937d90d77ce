/*
 * Sends a user's report activity to the server with async calls: recording an opened report,
 * setting or clearing a favourite, reading the popular-reports summary, and clearing the recent
 * list. Each method targets a fixed relative URI through the base class's helpers. Only
 * GetPopularReportsAsync uses GET and returns data.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using QuasaRia.Core.ApiClient.Models.PopularUserReports;
using QuasaRia.Core.QuasaRiaServerApi;

namespace QuasaRia.Core.ApiClient.PopularUserReports
{
    public class PopularUserReportsApi : QuasaRiaServerControllerApi
    {
        private const string BaseUri = "Api/PopularUserReports/";
        private const string AddRecentlyOpenedReportUri = "Api/PopularUserReports/AddRecentlyOpenedReport";
        private const string UpdateFavouriteReportUri = "Api/PopularUserReports/UpdateFavouriteReport";
        private const string PopularReportsUri = "Api/PopularUserReports/PopularReports";
        private const string ClearRecentlyOpenedReportsUri = "Api/PopularUserReports/ClearRecentlyOpenedReports";
        
        public PopularUserReportsApi(QuasaRiaServerApiConnection apiConnection) : base(apiConnection)
        {
        }

        public async Task<QuasaRiaServerApiResult<NullApiResult>> AddRecentlyOpenedReportAsync(Guid reportId)
        {
            // The bare Guid is the whole request body, with no wrapping object around it.
            return await ApiPostAsync<NullApiResult>(AddRecentlyOpenedReportUri, reportId);
        }
        
        public async Task<QuasaRiaServerApiResult<NullApiResult>> UpdateFavouriteReportAsync(Guid reportId, bool isFavourite)
        {
            // Report id and favourite flag travel together as one DTO because a POST carries a
            // single body.
            var dto = new FavouriteReportDto
            {
                ReportId = reportId,
                IsFavourite = isFavourite,
            };
            
            return await ApiPostAsync<NullApiResult>(UpdateFavouriteReportUri, dto);
        }
        
        public async Task<QuasaRiaServerApiResult<PopularUserReportsDto>> GetPopularReportsAsync()
        {
            return await ApiGetAsync<PopularUserReportsDto>(PopularReportsUri);
        }
        
        public async Task<QuasaRiaServerApiResult<NullApiResult>> ClearRecentlyOpenedReportsAsync()
        {
            // Posts with no body, so only the endpoint decides what is cleared.
            return await ApiPostAsync<NullApiResult>(ClearRecentlyOpenedReportsUri);
        }
    }
}

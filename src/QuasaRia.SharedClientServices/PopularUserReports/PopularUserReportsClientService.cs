/*
 * Wraps the popular-reports API client. Each method awaits one API call and then calls
 * EnsureSuccess on the result, so a failed call surfaces there, before any result is used.
 */
using System;
using System.Threading.Tasks;
using QuasaRia.Core.ApiClient.PopularUserReports;

namespace QuasaRia.SharedClientServices.PopularUserReports
{
    public class PopularUserReportsClientService : IPopularUserReportsClientService
    {
        private readonly PopularUserReportsApi apiClient;

        public PopularUserReportsClientService(PopularUserReportsApi apiClient)
        {
            this.apiClient = apiClient;
        }

        public async Task<PopularUserReportsModel> GetPopularReports()
        {
            var serverApiResult = await apiClient.GetPopularReportsAsync();
            serverApiResult.EnsureSuccess();
            var result = serverApiResult.Result;

            // Only the two identifier lists from the API result are passed into the client model.
            return new PopularUserReportsModel(result.FavouriteReports, result.RecentlyOpenedReports);
        }

        public async Task UpdateFavouriteReport(Guid reportId, bool isFavourite)
        {
            var result = await apiClient.UpdateFavouriteReportAsync(reportId, isFavourite);
            result.EnsureSuccess();
        }

        public async Task AddRecentlyOpenedReport(Guid reportId)
        {
            var result = await apiClient.AddRecentlyOpenedReportAsync(reportId);
            result.EnsureSuccess();
        }

        public async Task ClearRecentlyOpenedReports()
        {
            var result = await apiClient.ClearRecentlyOpenedReportsAsync();
            result.EnsureSuccess();
        }
    }
}

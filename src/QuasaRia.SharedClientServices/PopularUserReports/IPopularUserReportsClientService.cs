using System;
using System.Threading.Tasks;

namespace QuasaRia.SharedClientServices.PopularUserReports
{
    /// <summary>
    /// The user's favourite and recently opened reports, kept on the QuasaRia server.
    /// </summary>
    public interface IPopularUserReportsClientService
    {
        Task<PopularUserReportsModel> GetPopularReports();

        Task UpdateFavouriteReport(Guid reportId, bool isFavourite);

        Task AddRecentlyOpenedReport(Guid reportId);

        Task ClearRecentlyOpenedReports();
    }
}

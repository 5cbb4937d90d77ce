/*
 * Holds the identifiers of favourite and recently opened reports as two read-only sequences,
 * stored exactly as they were passed in.
 */
using System;
using System.Collections.Generic;

namespace QuasaRia.SharedClientServices.PopularUserReports
{
    public class PopularUserReportsModel
    {
        public IEnumerable<Guid> FavouriteReports { get; }

        public IEnumerable<Guid> RecentlyOpenedReports { get; }

        public PopularUserReportsModel(IEnumerable<Guid> favouriteReports, IEnumerable<Guid> recentlyOpenedReports)
        {
            FavouriteReports = favouriteReports;
            RecentlyOpenedReports = recentlyOpenedReports;
        }
    }
}

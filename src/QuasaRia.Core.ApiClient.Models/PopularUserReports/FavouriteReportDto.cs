/*
 * Carries one report's favourite flag, a user's favourite report ids as a set, and recently opened
 * report ids as an ordered list.
 */
using System;
using System.Collections.Generic;

namespace QuasaRia.Core.ApiClient.Models.PopularUserReports
{
    public class FavouriteReportDto
    {
        public Guid ReportId { get; set; }
        public bool IsFavourite { get; set; }
    }

    public class PopularUserReportsDto
    {
        public HashSet<Guid> FavouriteReports { get; set; }
        public List<Guid> RecentlyOpenedReports { get; set; } 
    }
}

/*
 * Holds what the report selector shows for a user: the pruned folders and reports, the up to five
 * recently opened reports, and the favourite reports.
 */
using System.Collections.Generic;

namespace QuasaRia.SharedClientServices.ReportSelector
{
    public class FoldersAndReportsResult
    {
        public ICollection<ReportSelectorItemViewModel> Folders { get; set; }
        public ICollection<ReportSelectorItemViewModel> Reports { get; set; }
        public ICollection<ReportSelectorItemViewModel> RecentlyOpenedReports { get; set; }
        public ICollection<ReportSelectorItemViewModel> FavouriteReports { get; set; }
    }
}

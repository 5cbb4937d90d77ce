using Microsoft.AspNetCore.Components;
using QuasaRia.SharedClientServices.ReportSelector;
using QuasaRia.WebReader.Components.Reports.ReportSelector.ViewModels;
using Microsoft.AspNetCore.Components.Web;

namespace QuasaRia.WebReader.Components.Reports.ReportSelector.Components
{
    /// <summary>
    ///     Shows the search results for the report selector.
    /// 
    ///     This component emphasises the item(s) in current folder
    ///     that match the search term and then shows all items from
    ///     other folders that also match the search term.
    /// </summary>
    public partial class ReportSelectorSearchResults
    {
        /// <summary>
        ///     The state of the report selector whose search results are shown.
        /// </summary>
        [Parameter, EditorRequired]
        public ReportSelectorViewModel ViewModel { get; set; } = null!;

        /// <summary>
        ///     Items to show for the most recently selected folder (current folder)
        ///     This will represent the results of the search in the folder that has
        ///     been selected by the user.
        /// </summary>
        private IEnumerable<ReportSelectorItemViewModel>? itemsToShowCurrentFolder;

        /// <summary>
        ///     Items to show for all other folders. These are
        ///     the search result items that are not in the current
        ///     folder selected by the user.
        /// </summary>
        private IEnumerable<ReportSelectorItemViewModel>? itemsToShowAllFolders;

        protected override void OnParametersSet()
        {
            // All Folders gets the whole result list, so current-folder matches appear in both
            // sections.
            itemsToShowAllFolders = this.ViewModel.SearchResults;


            // Ids are materialised once so the per-child Contains check does not re-run the Select
            // on every child.
            var searchResultIds = this.ViewModel.SearchResults.Select(x => x.Id).ToList();


            // This filter is deferred and is evaluated at render time against whatever children
            // the current folder holds then; it keeps the folder's child order, not the search
            // order.
            itemsToShowCurrentFolder = this.ViewModel.CurrentFolder.Children.Where(x => searchResultIds.Contains(x.Id));


        }
    }
}

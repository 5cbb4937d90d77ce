using QuasaRia.Core.Contracts;
using QuasaRia.SharedClientServices.ReportSelector;

namespace QuasaRia.WebReader.Components.Reports.ReportSelector.ViewModels
{
    /// <summary>
    /// Models the state of the report selector component
    /// </summary>
    public class ReportSelectorViewModel
    {
        /// <summary>
        ///     Report selector search text entered by the user
        /// </summary>
        private string? searchText;

        /// <summary>
        /// All items
        /// </summary>
        public IEnumerable<ReportSelectorItemViewModel> AllItems { get; }

        /// <summary>
        /// All folders
        /// </summary>
        public IEnumerable<ReportSelectorItemViewModel> AllFolders { get; }

        /// <summary>
        /// The root folders
        /// </summary>
        public IEnumerable<ReportSelectorItemViewModel> RootLevelFolders { get; }

        /// <summary>
        /// The folder that the user has currently browsed to?
        /// </summary>
        public ReportSelectorItemViewModel CurrentFolder { get; private set; }

        /// <summary>
        ///     How should reports be displayed to the user?
        /// Card or list view?
        /// </summary>
        public ReportSelectorItemDisplayMode ItemDisplayMode { get; private set; }

        /// <summary>
        /// Search result items.
        /// </summary>
        public ICollection<ReportSelectorItemViewModel>? SearchResults { get; private set; }

        /// <summary>
        /// Entered search text
        /// </summary>
        public string? SearchText
        {
            get => searchText;
            set
            {
                // Only a real change refreshes, so re-assigning the same text does not re-run the
                // search or raise the event.
                if (searchText != value)
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        // Empty text is stored as null so the rest of the view model can test
                        // SearchText for null alone to mean "no search".
                        searchText = null;
                    }
                    else
                    {
                        searchText = value;
                    }

                    this.RefreshSearchResults();
                }
            }
        }

        /// <summary>
        ///     Shoud we show the clear all recently opened reports button?
        /// 
        ///     This is really a test of:
        ///     
        ///     1) User is browing the special Recently Opened reports folder
        ///
        ///     2) There must be at least one item to clear
        /// </summary>
        public bool ShowClearRecentsButton => this.CurrentFolder == this.RecentlyOpenedFolderItemViewModel && this.RecentlyOpenedFolderItemViewModel.Children.Any();

        /// <summary>
        /// State has changed request event.
        /// </summary>

        public event Action StateHasChangedRequest;

        /// <summary>
        /// The special Favourites folder.
        /// </summary>
        public readonly ReportSelectorItemViewModel FavouritesFolderItemViewModel = new()
        {
            ItemType = ReportSelectorItemType.Folder,
            Name = "Favorites",
            SearchText = string.Empty
        };

        /// <summary>
        /// The special Recently Opened folder.
        /// </summary>
        public readonly ReportSelectorItemViewModel RecentlyOpenedFolderItemViewModel = new()
        {
            ItemType = ReportSelectorItemType.Folder,
            Name = "Recents",
            SearchText = string.Empty
        };

        /// <summary>
        /// CTOR
        /// </summary>
        public ReportSelectorViewModel(ReportSelectorOptions userOptions)
        {
            var foldersAndReports = userOptions.FoldersAndReports;

            // FoldersAndReports is dereferenced without a check, so a null value throws here.
            this.AllItems = foldersAndReports.Folders.Concat(foldersAndReports.Reports);
            this.AllFolders = foldersAndReports.Folders;
            // Kept as a deferred query; it re-enumerates Folders each time it is read.
            this.RootLevelFolders = foldersAndReports.Folders.Where(x => x.ParentId is null);
            this.ItemDisplayMode = userOptions.ItemDisplayMode;

            this.FavouritesFolderItemViewModel.Children = foldersAndReports.FavouriteReports;
            this.RecentlyOpenedFolderItemViewModel.Children = foldersAndReports.RecentlyOpenedReports;

            // choose the default state programatically
            if (foldersAndReports.FavouriteReports.Any())
            {
                // Start-up preference is Favourites, then Recents, then the first root folder, and
                // finally Favourites again so CurrentFolder is never left null.
                this.CurrentFolder = this.FavouritesFolderItemViewModel;
            }
            else if (foldersAndReports.RecentlyOpenedReports.Any())
            {
                // recents folder
                this.CurrentFolder = this.RecentlyOpenedFolderItemViewModel;
            }
            else
            {
                // use the first root folder

                this.CurrentFolder = this.RootLevelFolders.FirstOrDefault()!;

                // the user may not have access to anything with the
                // provided credentials.
                if (this.CurrentFolder == null)
                {
                    this.CurrentFolder = this.FavouritesFolderItemViewModel;
                }
            }
        }

        /// <summary>
        /// Gets all items in the current folder or those matching search if there is a current search.
        /// </summary>
        public IEnumerable<ReportSelectorItemViewModel> GetCurrentFolderSearchItems()
        {
            // When searching, SearchResults is non-null because RefreshSearchResults sets it
            // whenever SearchText is non-empty.
            if (this.SearchText is not null) return this.SearchResults!;

            return this.CurrentFolder.Children;
        }

        /// <summary>
        /// Add or remove the given item to the favourites list.
        /// </summary>
        /// <param name="reportItem">The item to favourite or unfavourite.</param>
        public void ToggleFavourite(ReportSelectorItemViewModel reportItem)
        {
            reportItem.IsUserFavouriteReport = !reportItem.IsUserFavouriteReport;

            // override children
            this.FavouritesFolderItemViewModel.Children = this.AllItems
                .Where(x => x.ItemType == ReportSelectorItemType.Report && x.IsUserFavouriteReport).ToList();

            // request update to UI
            this.RequestStateChanged();
        }

        /// <summary>
        /// Sets the currently focused folder for browsing
        /// </summary>
        public void FolderSelected(ReportSelectorItemViewModel folder)
        {
            // Only folders may become current; a report here throws InvalidOperationException.
            Contract.Requires<InvalidOperationException>(folder.ItemType == ReportSelectorItemType.Folder,
                "Expected Folder type.");

            this.CurrentFolder = folder;
            // Selecting a folder clears the search, which also raises a state change through
            // RefreshSearchResults before the one below.
            this.SearchText = null;
            this.RequestStateChanged();
        }

        /// <summary>
        /// Toggles the ListView or CardView for the reports shown
        /// </summary>
        public void ToggleCardListView()
        {
            switch (this.ItemDisplayMode)
            {
                case ReportSelectorItemDisplayMode.CardView:
                    this.ItemDisplayMode = ReportSelectorItemDisplayMode.ListView;
                    break;
                case ReportSelectorItemDisplayMode.ListView:
                    this.ItemDisplayMode = ReportSelectorItemDisplayMode.CardView;
                    break;
                default:
                    // Any display mode other than card or list throws rather than being left
                    // unchanged.
                    throw new NotImplementedException(this.ItemDisplayMode.ToString());
            }

            this.RequestStateChanged();
        }

        /// <summary>
        ///     Clear up all the recent reports that the user has opened so
        /// that they no longer appear in the recents folder.
        /// </summary>
        public Task ClearRecentlyOpenedReports()
        {
            // Only asks for a re-render; nothing is removed from the recents list here.
            this.RequestStateChanged();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Refreshes what items show for the search page.
        /// </summary>
        private void RefreshSearchResults()
        {
            if (string.IsNullOrEmpty(this.SearchText))
            {
                this.SearchResults = null;
            }
            else
            {
                // clean up the search text
                var searchTextClean = this.SearchText!.ToLower().Trim();

                // guid
                Func<ReportSelectorItemViewModel, bool> function;
                // Queries of 8 or more characters also match against text that includes the id, so
                // short queries never match on id fragments, e.g. "sales" checks names only.
                if (searchTextClean.Length >= 8)
                {
                    function = itemViewModel => itemViewModel.SearchTextWithId.Contains(searchTextClean);
                }
                else
                {
                    function = itemViewModel => itemViewModel.SearchText.Contains(searchTextClean);
                }

                // Sorting by ItemType descending groups types by their enum value before ordering
                // by SearchText within each group.
                this.SearchResults = this.AllItems
                    .Where(function)
                    .OrderByDescending(x => x.ItemType)
                    .ThenBy(x => x.SearchText).ToList();
            }

            this.RequestStateChanged();
        }

        /// <summary>
        ///     Tell anyone who cares that the state has changed
        /// </summary>
        private void RequestStateChanged()
        {
            // A null check covers the case where nothing is subscribed yet.
            this.StateHasChangedRequest?.Invoke();
        }
    }
}

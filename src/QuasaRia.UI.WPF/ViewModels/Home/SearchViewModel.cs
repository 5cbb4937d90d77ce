/*
 * Provides client-side search over the reports the user can see in the repository. When the search
 * tab gains focus, reports and folders are fetched, folder entries are dropped, and each report
 * becomes a result carrying its folder path, its search strings and a licence flag worked out from
 * its module and planning properties. Typing into SearchText runs a filter over that cached list
 * on a worker thread and posts the matches back to the UI thread. The selected result then decides
 * whether the view may close and which folder it lives in.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Helpers.Licencing;
using QuasaRia.Core.Licencing;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Schema.Modules;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Repository.Folders;
using QuasaRia.SharedClientServices.Licencing;
using QuasaRia.SharedClientServices.Modules;
using QuasaRia.SharedClientServices.ReportSelector;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.ViewModels.Messages;
using Microsoft.Extensions.Logging;

namespace QuasaRia.UI.WPF.ViewModels.Home
{
    public class SearchViewModel : QuasaRiaViewModel
    {
        /// <summary>
        /// Set on the first load attempt and cleared only on failure, so after a successful load
        /// the reports are not fetched again.
        /// </summary>
        private bool isLoadingReportsForSearch;

        private readonly ReportAndFolderService reportAndFolderService;

        private readonly ILogger<SearchViewModel> logger;

        private readonly ModuleHelper moduleHelper;

        private readonly LicenceChecker licenceChecker;

        /// <summary>
        /// Report list cached by LoadReportsForSearch and filtered by DoSearch.
        /// </summary>
        private ICollection<RepositoryReportSearchResultViewModel> reports;

        /// <summary>
        /// Folders from the same load, used by GetSelectedFolder to resolve a result's folder.
        /// </summary>
        private ICollection<ReportSelectorItemViewModel> folders;

        private string searchText;

        private bool searchInProgress;

        private bool searchEnabled;

        public MessagePanelViewModel MessagePanelViewModel { get; }

        /// <summary>
        /// Bound list of shown results, cleared and refilled by each load and each search.
        /// </summary>
        public ObservableCollection<RepositoryReportSearchResultViewModel> SearchResults { get; } =
            new ObservableCollection<RepositoryReportSearchResultViewModel>();

        public string SearchText
        {
            get => searchText;
            set
            {
                if (searchText != value)
                {
                    searchText = value;
                    // Each change queues a separate background search and raises no change
                    // notification for SearchText itself.
                    Task.Run(() => DoSearch());
                }
            }
        }

        public bool SearchInProgress
        {
            get => searchInProgress;
            set
            {
                if (searchInProgress != value)
                {
                    searchInProgress = value;
                    this.RaisePropertyChanged(() => SearchInProgress);
                }
            }
        }

        public bool SearchEnabled
        {
            get => searchEnabled;
            set
            {
                if (searchEnabled != value)
                {
                    searchEnabled = value;
                    this.RaisePropertyChanged(() => SearchEnabled);
                }
            }
        }

        public RepositoryReportSearchResultViewModel SelectedItem { get; set; }
        
        public RepositoryFolder GetSelectedFolder()
        {
            Contract.Requires(SelectedItem != null, "Cannot GetSelectedFolder without a SelectedItem");
            // Matches the result's descriptor FolderId against the folders cached at load time.
            return folders.SingleOrDefault(x => x.Id == SelectedItem.Descriptor.FolderId).RepositoryFolder;
        }
        
        public class RepositoryReportSearchResultViewModel
        {
            public string Name { get; set; }

            public string FolderPath { get; set; }

            public DateTime DateModified { get; set; }

            public DateTime DateLastAccessed { get; set; }
            
            public string SearchText { get; set; }
            
            /// <summary>
            /// Matched instead of SearchText for queries of eight characters or more.
            /// </summary>
            public string SearchTextWithId { get; set; }

            public RepositoryObjectDescriptor Descriptor { get; set; }
            
            public bool IsLicenced { get; set; }
        }

        public SearchViewModel(ReportAndFolderService reportAndFolderService,
            MessagePanelViewModel messagePanelViewModel,
            ILogger<SearchViewModel> logger,
            IDataProviderCollection dataProviderCollection,
            LicenceCheckerProvider licenceCheckerProvider)
        {
            this.reportAndFolderService = reportAndFolderService;
            MessagePanelViewModel = messagePanelViewModel;
            this.logger = logger;
            moduleHelper = new ModuleHelper(dataProviderCollection);
            // The licence checker is taken once here, so the licence flags reflect its state at
            // construction.
            licenceChecker = licenceCheckerProvider.GetLicenceCheckerRefreshResult().LicenceChecker;
        }

        public async Task TabHasFocus()
        {
            await LoadReportsForSearch();
        }

        public bool CanCloseSearchView()
        {
            // Without a selection the view stays open and no message is shown.
            var canClose = false;
            if (SelectedItem != null)
            {
                if (SelectedItem.IsLicenced)
                {
                    canClose = true;
                }
                else
                {
                    var uiFactory = QuasaRia.Core.IoC.IocContainer.Instance.Get<UIFactory>();
                    var messageBoxText = "The selected report cannot be opened because it is not licensed.";
                    uiFactory.ShowMessageBox(
                        messageBoxText,
                        "Open Report",
                        MessageBoxButton.OK,
                        MessageBoxImage.Hand);
                }
            }

            return canClose;
        }

        private void DoSearch()
        {
            // Only the query is trimmed and lower-cased; the stored search strings are matched
            // with Contains as they are.
            var searchTextClean = SearchText?.Trim().ToLower();
            // A blank query leaves the previous results in place.
            if (string.IsNullOrEmpty(searchTextClean))
            {
                SearchInProgress = false;
                return;
            }

            SearchInProgress = true;
            List<RepositoryReportSearchResultViewModel> searchResults;
            
            // Short queries match SearchText and longer ones SearchTextWithId: 'sales' (5
            // characters) uses the first, 'abcd1234' (8) the second.
            if (searchTextClean.Length < 8)
            {
                searchResults = reports.Where(itemViewModel => itemViewModel.SearchText.Contains(searchTextClean)).ToList();
            }
            else
            {
                searchResults = reports.Where(itemViewModel => itemViewModel.SearchTextWithId.Contains(searchTextClean)).ToList();
            }
            
            // SearchResults is bound to the UI, so it is changed on the dispatcher thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                SearchInProgress = false;
                SearchResults.Clear();
                SearchResults.AddRange(searchResults);
            });
        }

        private async Task LoadReportsForSearch()
        {
            // The lock makes checking and setting the loading flag one step, so overlapping focus
            // events start only one fetch.
            lock (this)
            {
                if (isLoadingReportsForSearch)
                {
                    return;
                }

                isLoadingReportsForSearch = true;
            }

            try
            {
                var userModel = await reportAndFolderService.GetFoldersAndReportsForUser(CancellationToken.None);
                // Folder entries are dropped and the remaining reports sorted by name.
                reports = userModel.Reports.Where(x => x.ItemType != ReportSelectorItemType.Folder)
                    .Select(CreateRepositoryReportSearchResult).OrderBy(x => x.Name).ToList();
                folders = userModel.Folders;
                SearchResults.Clear();
                SearchResults.AddRange(reports);
                SearchEnabled = true;
            }
            catch (Exception e)
            {
                logger.LogError(e, "Failed to load reports for search.");
                MessagePanelViewModel.SetError(e, "Failed to load reports for search.");
                // Clearing the flag lets the next tab focus retry the load.
                isLoadingReportsForSearch = false;
            }
        }

        private RepositoryReportSearchResultViewModel CreateRepositoryReportSearchResult(ReportSelectorItemViewModel model)
        {
            var folderPath = model.GetFolderPath();
            // Joins the folder names in the order GetFolderPath returns them with backslashes,
            // e.g. Finance then Monthly gives Finance\Monthly.
            var folderPathText = string.Join(@"\", folderPath.Select(x => x.Name));

            // The licence is worked out once per report, at load time.
            var isLicenced = IsLicenced(model);

            var result = new RepositoryReportSearchResultViewModel
            {
                Name = model.Name,
                FolderPath = folderPathText,
                DateModified = model.DateModified,
                DateLastAccessed = model.DateLastAccessed,
                SearchText = model.SearchText,
                SearchTextWithId = model.SearchTextWithId,
                Descriptor = model.RepositoryObjectDescriptor,
                IsLicenced = isLicenced
            };

            return result;
        }

        private bool IsLicenced(ReportSelectorItemViewModel model)
        {
            // Get the licencing details for the report planning and run reports
            var isLicenced = false;
            // A report without a module property counts as unlicensed.
            if (model.RepositoryObjectDescriptor.Properties
                .TryGetValue("OlapReport.Module", out var moduleShortCodeOrName))
            {
                // Only the first value is used; it is passed through UpgradeModuleName to get the
                // short code that is looked up.
                var shortCode = Module.UpgradeModuleName(moduleShortCodeOrName.FirstOrDefault());
                var module = moduleHelper.Module(shortCode);
                // The report module determines report run licence
                isLicenced = licenceChecker.IsLicenced(module.ShortCode);

                // Planning is checked only when the module is licensed: a licensed module with
                // IsPlanningEnabled 'TRUE' but no planning licence ends up false.
                if (isLicenced && model.RepositoryObjectDescriptor.Properties
                    .TryGetValue("OlapReport.IsPlanningEnabled", out var planningEnabled))
                {
                    // The [IsPlanningEnabled] property determines report planning licence
                    if (string.Equals(planningEnabled.FirstOrDefault(), "true", StringComparison.OrdinalIgnoreCase))
                    {
                        isLicenced = licenceChecker.IsLicenced(LicencedFeature.AccessPlanning.ToDescription());
                    }
                }
            }

            return isLicenced;
        }
    }
}

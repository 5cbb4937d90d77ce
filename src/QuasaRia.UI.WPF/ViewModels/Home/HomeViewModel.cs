/*
 * Coordinates the home screen's four tabs (templates, reports, solutions, search), each backed by
 * a child view model resolved from the IoC container. The selected tab decides which child answers
 * questions about the current selection and folder, whether the view may close, and which location
 * is saved. Changing tabs starts per-tab loading: the solutions view loads, and the search view
 * fetches its report list. SaveState persists the chosen tab as its enum name in user settings,
 * and the constructor restores it through LastSelectedHomeTabHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using QuasaRia.Core.ApiClient.Models.Folders;
using QuasaRia.Core.ApiClient.Models.RepositoryObjects;
using QuasaRia.Core.ClassMappings;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Licencing;
using QuasaRia.Core.Reports;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.ViewModels.NewReport;
using QuasaRia.UI.WPF.ViewModels.Repository;
using QuasaRia.UI.WPF.ViewModels.Repository.Objects;
using QuasaRia.UI.WPF.ViewModels.Repository.Objects.Reports;
using QuasaRia.UI.WPF.ViewModels.Solutions;

namespace QuasaRia.UI.WPF.ViewModels.Home
{
    public class HomeViewModel : QuasaRiaViewModel
    {
        /// <summary>
        /// SelectedTabIndex casts these values to and from int, so each member's number is its
        /// tab's index.
        /// </summary>
        public enum Tabs
        {
            Templates = 0,

            Reports = 1,

            Solutions = 2,

            Search = 3
        }

        /// <summary>
        /// Starts as Templates (value 0), the enum default.
        /// </summary>
        private Tabs selectedTab;

        /// <summary>
        /// Both flags start true; turning one off while its tab is shown moves the selection to
        /// Reports.
        /// </summary>
        private bool canViewTemplates = true;
        private bool canViewSolutions = true;

        public NewReportViewModel NewReportViewModel { get; } = IocContainer.Instance.Get<NewReportViewModel>();

        public RepositoryViewModel RepositoryViewModel { get; } = IocContainer.Instance.Get<RepositoryViewModel>();

        public SolutionsViewModel SolutionsViewModel { get; } = IocContainer.Instance.Get<SolutionsViewModel>();

        public SearchViewModel SearchViewModel { get; } = IocContainer.Instance.Get<SearchViewModel>();

        public Tabs SelectedTab
        {
            get => selectedTab;
            set
            {
                if (value != selectedTab)
                {
                    selectedTab = value;
                    // SelectedTabIndex reads back from selectedTab, which already equals value, so
                    // this assignment finds no change and does nothing further.
                    SelectedTabIndex = (int)selectedTab;
                    // Runs before the change notifications, so the solutions load or search fetch
                    // has started before bound views react.
                    OnTabChanged();
                    this.RaisePropertyChanged(() => SelectedTabIndex);
                    this.RaisePropertyChanged(() => SelectedTab);
                }
            }
        }

        public int SelectedTabIndex
        {
            get => (int)selectedTab;
            set
            {
                if (SelectedTabIndex != value)
                {
                    // Goes through SelectedTab so the tab-change loading runs; that setter already
                    // raises both notifications, and they are raised again here.
                    SelectedTab = (Tabs)value;
                    this.RaisePropertyChanged(() => SelectedTabIndex);
                    this.RaisePropertyChanged(() => SelectedTab);
                }
            }
        }

        public bool CanViewTemplates
        {
            get => canViewTemplates;
            set
            {
                if (canViewTemplates != value)
                {
                    canViewTemplates = value;
                    // Keeps the selection off a tab the user may no longer view.
                    if (!canViewTemplates && selectedTab == Tabs.Templates)
                    {
                        SelectedTab = Tabs.Reports;
                    }

                    this.RaisePropertyChanged(() => CanViewTemplates);
                }
            }
        }

        public bool CanViewSolutions
        {
            get => canViewSolutions;
            set
            {
                if (canViewSolutions != value)
                {
                    canViewSolutions = value;
                    if (!canViewSolutions && selectedTab == Tabs.Solutions)
                    {
                        SelectedTab = Tabs.Reports;
                    }

                    this.RaisePropertyChanged(() => CanViewSolutions);
                }
            }
        }

        /// <summary>
        /// Builds a new list on each read from whichever child owns the current tab; it is empty
        /// when nothing is selected there.
        /// </summary>
        public IEnumerable<RepositoryObjectDescriptorModel> SelectedItems
        {
            get
            {
                var selectedItems = new List<RepositoryObjectDescriptorModel>();
                if (SelectedTab == Tabs.Templates)
                {
                    // Only a template that is a report view model counts; any other selection
                    // leaves the list empty.
                    if (NewReportViewModel.SelectedReportTemplate is ReportRepositoryObjectViewModel selectedReport)
                    {
                        selectedItems.Add(selectedReport.Descriptor);
                    }
                }
                else if (SelectedTab == Tabs.Reports)
                {
                    selectedItems.AddRange(
                        RepositoryViewModel.SelectedItems.OfType<RepositoryObjectViewModel>()
                            .Select(x => x.Descriptor));
                }
                else if (SelectedTab == Tabs.Solutions)
                {
                    selectedItems.AddRange(SolutionsViewModel.SelectedItems.OfType<RepositoryObjectViewModel>()
                        .Select(x => x.Descriptor));
                }
                else if (SelectedTab == Tabs.Search && SearchViewModel.SelectedItem != null)
                {
                    // Search results carry a core descriptor, so it is mapped to the API
                    // descriptor model the other tabs return.
                    var descriptorModel = Mappings.Map<RepositoryObjectDescriptorModel>(SearchViewModel.SelectedItem.Descriptor);
                    selectedItems.Add(descriptorModel);
                }

                return selectedItems;
            }
        }

        public RepositoryFolderModel SelectedFolder
        {
            get
            {
                // Stays null for a tab with no case below, or when the solutions or repository
                // view has no folder selected.
                RepositoryFolderModel folder = null;
                switch (selectedTab)
                {
                    case Tabs.Templates:
                        folder = NewReportViewModel.TemplateFolder;
                        break;

                    case Tabs.Solutions:
                        folder = SolutionsViewModel.SelectedFolder?.Folder;
                        break;


                    case Tabs.Reports:
                        folder = RepositoryViewModel.SelectedFolder?.Folder;
                        break;
                            
                    case Tabs.Search:
                        // GetSelectedFolder requires a selected search item; the repository folder
                        // it returns is mapped to the API folder model.
                        folder = Mappings.Map<RepositoryFolderModel>(SearchViewModel.GetSelectedFolder());
                        break;
                }
                    
                return folder;
            }
        }

        public RelayCommand SelectSolutionsTabCommand { get; private set; }
        
        public HomeViewModel()
        {
            // Restores the persisted tab; if that is Templates it equals the field's default, so
            // the setter skips OnTabChanged and raises nothing.
            SelectedTab = LastSelectedHomeTabHelper.LastSelectedTab;

            // The command uses the Unsecured claim types and is given no can-execute predicate.
            SelectSolutionsTabCommand = new RelayCommand("Select Solutions Tab", new ClaimTypes().Unsecured,
                p => { SelectSolutionsTab(); }, null);
        }

        /// <summary>
        /// Asks the child behind the current tab whether its selection allows the view to close;
        /// openReports is passed on only for the Reports tab.
        /// </summary>
        public bool CanClose(IEnumerable<Report> openReports)
        {
            var canClose = true;
            switch (selectedTab)
            {
                case Tabs.Templates:
                    canClose = NewReportViewModel.CanCloseTemplatesView();
                    break;

                case Tabs.Reports:
                    canClose = CanCloseReportsView(openReports);
                    break;

                case Tabs.Solutions:
                    canClose = SolutionsViewModel.CanCloseSolutionsView();
                    break;

                 case Tabs.Search:
                     canClose = SearchViewModel.CanCloseSearchView();
                     break;
            }

            return canClose;
        }

        /// <summary>
        /// Saves the active tab's current location (the search tab has none), then persists the tab
        /// so the next HomeViewModel starts on it.
        /// </summary>
        public void SaveState()
        {
            switch (selectedTab)
            {
                case Tabs.Templates:
                    NewReportViewModel.SaveCurrentModule();
                    break;

                case Tabs.Reports:
                    RepositoryViewModel.SaveCurrentFolder();
                    break;

                case Tabs.Solutions:
                    SolutionsViewModel.SaveCurrentFolder();
                    break;
            }

            LastSelectedHomeTabHelper.LastSelectedTab = selectedTab;
        }

        /// <summary>
        /// Refuses to close when no report is selected, after notifying the repository view, or
        /// when any selected report is unlicensed.
        /// </summary>
        private bool CanCloseReportsView(IEnumerable<Report> openReports)
        {
            var canClose = true;

            var selectedReports = RepositoryViewModel.SelectedItems.OfType<ReportRepositoryObjectViewModel>();
            if (selectedReports.Any())
            {
                if (selectedReports.Any(r => r.Licenced == false))
                {
                    var uiFactory = IocContainer.Instance.Get<UIFactory>();
                    // The wording depends on how many reports are selected, not how many are
                    // unlicensed: three selected with one unlicensed gives the plural message.
                    var messageBoxText = selectedReports.Count() == 1
                        ? "The selected report cannot be opened because it is not licensed."
                        : "One or more of the selected reports cannot be opened because they are not licensed.";

                    uiFactory.ShowMessageBox(
                        messageBoxText,
                        "Open Report",
                        MessageBoxButton.OK,
                        MessageBoxImage.Hand);

                    canClose = false;
                }
            }
            else
            {
                RepositoryViewModel.CloseRequestedWithNoReportsSelected();
                canClose = false;
            }

            return canClose;
        }

        /// <summary>
        /// Used while already on Solutions, it returns the solutions view to its root folder;
        /// otherwise it switches tabs, and OnTabChanged loads the solutions.
        /// </summary>
        private void SelectSolutionsTab()
        {
            if (selectedTab == Tabs.Solutions)
            {
                SolutionsViewModel.SelectRootFolder();
            }
            else
            {
                SelectedTabIndex = (int)Tabs.Solutions;
            }
        }

        /// <summary>
        /// Being async void, the tab setter that calls it returns before the search load finishes.
        /// </summary>
        private async void OnTabChanged()
        {
            switch (SelectedTab)
            {
                case Tabs.Solutions:
                    SolutionsViewModel.Load();
                    break;

                 case Tabs.Search:
                     await SearchViewModel.TabHasFocus();
                     break;
            }
        }
    }

    /// <summary>
    /// Persists the last home tab in application user settings as the enum member's name.
    /// </summary>
    public static class LastSelectedHomeTabHelper
    {
        private const HomeViewModel.Tabs DefaultSelectedTab = HomeViewModel.Tabs.Templates;

        public static HomeViewModel.Tabs LastSelectedTab
        {
            get
            {
                var result = DefaultSelectedTab;
                var savedValue = Properties.Settings.Default.LastSelectedHomeTab;
                // An empty or unparsable setting falls back to Templates.
                if (!string.IsNullOrEmpty(savedValue) && Enum.TryParse(savedValue, out HomeViewModel.Tabs tab))
                {
                    result = tab;
                }

                return result;
            }

            set
            {
                Properties.Settings.Default.LastSelectedHomeTab = Enum.GetName(typeof(HomeViewModel.Tabs), value);
                // Every assignment writes the settings store at once.
                Properties.Settings.Default.Save();
            }
        }
    }
}

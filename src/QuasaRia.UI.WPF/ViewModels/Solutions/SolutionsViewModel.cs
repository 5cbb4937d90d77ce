/*
 * Drives a folder browser rooted at the repository's queries content folder. Load restores the
 * last saved folder, or the root if none was saved, rebuilds the folder chain from the root down
 * to it and selects it. Setting SelectedFolder refills the shared SelectedFolderContents,
 * recomputes the root-to-folder path and raises notifications. The navigate, parent and refresh
 * commands all go through that setter or through the current folder's Refresh. Errors from Load
 * and SaveCurrentFolder are logged and shown in MessagePanelViewModel rather than thrown.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;

using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Repository.Folders;
using QuasaRia.Core.ApiClient.Models.Folders;
using QuasaRia.UI.WPF.Helpers.Preferences;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.ViewModels.Messages;
using QuasaRia.SharedClientServices.SpecialFolders;
using QuasaRia.UI.WPF.ViewModels.Repository;
using QuasaRia.UI.WPF.ViewModels.Repository.Objects.Reports;

using System.Linq.Expressions;
using System.Windows;
using System.Windows.Data;


namespace QuasaRia.UI.WPF.ViewModels.Solutions
{
    public class SolutionsViewModel : QuasaRiaViewModel, IDisplayRepositoryFolderViewModels
    {
        #region Data Members

        private readonly ILogger<SolutionsViewModel> logger;
        private readonly SpecialRepositoryFolders specialRepositoryFolders;
        private readonly ICurrentRepositoryFolderPreference currentRepositoryFolderPreference;
        private readonly UIFactory uiFactory;

        private RepositoryFolderViewModel selectedFolder;
        /// <summary>
        /// Root view model for the queries content folder. ExpandFolders replaces it each time it
        /// reaches the root, and it serves as the fallback selection and as the target of
        /// SelectRootFolder.
        /// </summary>
        private RepositoryFolderViewModel solutionsFolderViewModel;

        /// <summary>
        /// Lets Load run its body until it succeeds once; after an exception it stays false, so a
        /// later Load call retries.
        /// </summary>
        private bool initialized;
        private bool initializeInProgress;

        #endregion

        #region Public Properties

        public RepositoryFolderViewModel SelectedFolder
        {
            get => selectedFolder;
            set
            {
                // Assigning the folder that is already selected does nothing, so contents are not
                // re-read and no notification is raised.
                if (value != selectedFolder)
                {
                    using (new QuasaRiaWaitCursor())
                    {
                        selectedFolder = value;
                        // The contents are cleared before the null check, so assigning null leaves
                        // them empty; FlattenedFolderHierarchy is not recomputed then and keeps
                        // its previous path.
                        SelectedFolderContents.Clear();

                        if (selectedFolder != null)
                        {
                            // The path is rebuilt only after the field is assigned, because
                            // GenerateFlattenedFolderHierarchy reads SelectedFolder.
                            selectedFolder.DiscoverChildren(null, null, SelectedFolderContents);
                            GenerateFlattenedFolderHierarchy();
                            selectedFolder.IsExpanded = true;

                            RaisePropertyChanged(() => SelectedFolder);
                            RaisePropertyChanged(() => SelectedItems);
                        }
                        else
                        {
                            // Both branches raise the change notification for SelectedFolder.
                            RaisePropertyChanged(() => SelectedFolder);
                            RaisePropertyChanged(() => SelectedItems);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This is evaluated on each enumeration, so it reflects the current IsSelected flags, and
        /// enumerating it twice filters twice.
        /// </summary>
        public IEnumerable<RepositoryAttributesViewModel> SelectedItems => SelectedFolderContents.Where(s => s.IsSelected);

        /// <summary>
        /// Runs from the root to the selected folder, and stays null until the first non-null
        /// folder is selected.
        /// </summary>
        public IEnumerable<RepositoryFolderViewModel> FlattenedFolderHierarchy { get; private set; }

        public RelayCommand NavigateToFolderCommand { get; private set; }
        public RelayCommand NavigateToParentFolderCommand { get; private set; }
        public RelayCommand RefreshCurrentFolderCommand { get; private set; }

        #region IDockableViewModel

        public MessagePanelViewModel MessagePanelViewModel { get; } = new MessagePanelViewModel();

        #region IDisplayRepositoryFolderViewModel

        public ObservableCollection<RepositoryAttributesViewModel> SelectedFolderContents { get; } = new ObservableCollection<RepositoryAttributesViewModel>();

        public Action CloseAction { get; set; }

        #endregion IDisplayRepositoryFolderViewModel

        #endregion IDockableViewModel

        #region IUIPanel

        public bool InitializeInProgress
        {
            get => initializeInProgress;
            set
            {
                if (initializeInProgress != value)
                {
                    initializeInProgress = value;
                    RaisePropertyChanged(() => InitializeInProgress);
                }
            }
        }

        #endregion IUIPanel

        #region Sychronization

        private readonly object syncRoot = new object();

        #endregion Synchronization

        #endregion Public Properties

        #region Constructors

        public SolutionsViewModel(
            ILogger<SolutionsViewModel> logger,
            SpecialRepositoryFolders specialRepositoryFolders,
            ICurrentRepositoryFolderPreference currentRepositoryFolderPreference,
            UIFactory uiFactory)
        {
            this.logger = logger;
            this.specialRepositoryFolders = specialRepositoryFolders;
            this.currentRepositoryFolderPreference = currentRepositoryFolderPreference;
            this.uiFactory = uiFactory;

            // Lets WPF bindings observe changes to SelectedFolderContents made off the UI thread,
            // using syncRoot as the lock; any such change must take the same lock.
            BindingOperations.EnableCollectionSynchronization(SelectedFolderContents, syncRoot);

            var claim = new ClaimTypes().Unsecured;

            // All three commands use the Unsecured claim. NavigateToFolder is enabled for any
            // non-null parameter, and a parameter that is not a RepositoryFolderViewModel throws
            // InvalidCastException when the command runs.
            NavigateToFolderCommand = new RelayCommand("Navigate to Folder", claim, p => NavigateToFolder(p), p => CanNavigateToFolder(p));
            NavigateToParentFolderCommand = new RelayCommand("Navigate to Parent Folder", claim, p => NavigateToParentFolder(), p => CanNavigateToParentFolder());
            RefreshCurrentFolderCommand = new RelayCommand("Refresh Current Folder", claim, p => RefreshCurrentFolder(), p => SelectedFolder != null);
        }

        #endregion Constructors

        #region Public Methods

        public void Load()
        {
            if (!initialized)
            {
                try
                {
                    InitializeInProgress = true;

                    // The saved folder takes precedence; if none was saved under the Solutions
                    // key, the root queries content folder is used.
                    var currentFolder = currentRepositoryFolderPreference.GetCurrentFolder(CurrentFolderKey.Solutions)
                            ?? specialRepositoryFolders.SpecialFolder(FolderType.QueriesContentFolder);

                    // As a side effect, ExpandFolders sets solutionsFolderViewModel whenever the
                    // chain reaches the queries content folder. If it does not, the root is still
                    // null and is built separately below.
                    var solutionsFolder = ExpandFolders(currentFolder);

                    if (solutionsFolderViewModel == null)
                    {
                        var defaultFolder = specialRepositoryFolders.SpecialFolder(FolderType.QueriesContentFolder);
                        solutionsFolderViewModel = ExpandFolders(defaultFolder);
                    }

                    // If the saved folder was not found among its parent's children, ExpandFolders
                    // returned null and the root is selected instead.
                    SelectedFolder = solutionsFolder ?? solutionsFolderViewModel;

                    // This is set only after the selection succeeds, since an exception skips it
                    // and leaves Load retryable.
                    initialized = true;
                }
                catch (Exception ex)
                {
                    const string message = "An error occurred while loading the Solutions panel.";
                    logger.LogError(ex, message);
                    MessagePanelViewModel.SetError(new[] { ex }, message);
                }
                finally
                {
                    // Runs in finally, so the progress flag drops on both success and failure.
                    InitializeInProgress = false;
                }
            }
        }

        public void SaveCurrentFolder()
        {
            ExecuteSafely(() =>
            {
                // A null selection stores null for the key.
                currentRepositoryFolderPreference.SetCurrentFolder(CurrentFolderKey.Solutions, SelectedFolder?.Folder);
            });
        }

        /// <summary>
        /// Returns true only when at least one report is selected and every selected report is
        /// licensed. For example, with two reports selected and one unlicensed, it shows the plural
        /// message and returns false.
        /// </summary>
        public bool CanCloseSolutionsView()
        {
            var isOk = false;
            var reports = SelectedItems.OfType<ReportRepositoryObjectViewModel>();
            if (reports.Any())
            {
                if (reports.All(s => s.Licenced))
                {
                    isOk = true;
                }
                else
                {
                    string errorMessage = reports.Count() == 1
                        ? "The selected solution cannot be opened because it is not licensed."
                        : "One or more of the selected solutions cannot be opened because they are not licensed.";

                    uiFactory.ShowMessageBox(errorMessage, "Open Solution", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            else
            {
                // Allow the user to double-click to navigate into folders.
                var folders = SelectedItems.OfType<RepositoryFolderViewModel>();
                // When no report is selected, a single selected folder becomes the new
                // SelectedFolder and the method still returns false, so the view stays open. Zero
                // or several selected folders change nothing.
                if (folders.Count() == 1)
                {
                    SelectedFolder = folders.First();
                }
            }

            return isOk;
        }

        public void RefreshClipboardCommands()
        {
        }

        public void SelectRootFolder()
        {
            // Before any root has been built this is null, which clears the contents.
            SelectedFolder = solutionsFolderViewModel;
        }

        /// <summary>
        /// Recurses up through ParentFolder to the queries content folder, then resolves each level
        /// on the way back down by Id among its parent's ChildFolders, expanding each parent. For
        /// root &gt; A &gt; B, the call for B recurses to A and then to the root; the root is
        /// created, A is found in the root's children, then B in A's children. Returns null if the
        /// chain ends before the root or an Id is not found.
        /// </summary>
        public RepositoryFolderViewModel ExpandFolders(RepositoryFolderModel currentFolder)
        {
            Contract.RequiresNotNull(currentFolder, nameof(currentFolder));

            RepositoryFolderViewModel selectedFolder = null;

            if (currentFolder.FolderType == FolderType.QueriesContentFolder)
            {
                // A fresh root view model is created on every call that reaches the root,
                // replacing any earlier one.
                solutionsFolderViewModel = new RepositoryFolderViewModel(currentFolder, this, null);
                solutionsFolderViewModel.Refresh(null, null, SelectedFolderContents);
                solutionsFolderViewModel.IsExpanded = true;
                selectedFolder = solutionsFolderViewModel;
            }
            else if (currentFolder.ParentFolder != null)
            {
                var parentViewModel = ExpandFolders(currentFolder.ParentFolder);

                if (parentViewModel != null)
                {
                    // A parent is refreshed only if its children have not been discovered yet,
                    // while the root branch above always refreshes.
                    if (!parentViewModel.ChildrenDiscovered)
                    {
                        parentViewModel.Refresh(null, null, SelectedFolderContents);
                    }

                    parentViewModel.IsExpanded = true;
                    selectedFolder = parentViewModel.ChildFolders
                        .FirstOrDefault(f => f.Id == currentFolder.Id);
                }
            }

            return selectedFolder;
        }

        #endregion Public Methods

        #region Private Methods

        private void NavigateToFolder(object p)
        {
            SelectedFolder = (RepositoryFolderViewModel)p;
        }

        private bool CanNavigateToFolder(object p) => p != null;

        private void NavigateToParentFolder()
        {
            // The command enables this only when a parent exists, so SelectedFolder is non-null
            // here.
            SelectedFolder = SelectedFolder.ParentFolder;
        }

        private bool CanNavigateToParentFolder() => SelectedFolder?.ParentFolder != null;

        private void RefreshCurrentFolder()
        {
            // Clears old errors first. It uses the backing field, which the command's can-execute
            // check guarantees is non-null, and unlike the setter it does not rebuild
            // FlattenedFolderHierarchy.
            MessagePanelViewModel.Clear();
            selectedFolder.Refresh(null, null, SelectedFolderContents);
        }

        /// <summary>
        /// Inserts each ancestor at the front, so the list runs root first; for example, selecting
        /// B under root &gt; A gives root, A, B. The walk stops at the first queries content folder
        /// or when ParentFolder is null. The selected folder itself is not checked against the root
        /// type.
        /// </summary>
        private void GenerateFlattenedFolderHierarchy()
        {
            if (SelectedFolder == null)
            {
                FlattenedFolderHierarchy = Enumerable.Empty<RepositoryFolderViewModel>();
            }
            else
            {
                var folderList = new List<RepositoryFolderViewModel>();
                folderList.Add(SelectedFolder);

                var currentFolder = SelectedFolder.ParentFolder;
                while (currentFolder != null)
                {
                    folderList.Insert(0, currentFolder);
                    if (currentFolder.Folder.FolderType == FolderType.QueriesContentFolder)
                    {
                        // Stop when the root folder has been reached.
                        currentFolder = null;
                    }
                    else
                    {
                        currentFolder = currentFolder.ParentFolder;
                    }
                }

                FlattenedFolderHierarchy = folderList.AsEnumerable();
            }

            RaisePropertyChanged(() => FlattenedFolderHierarchy);
        }

        #region Private Helpers

        /// <summary>
        /// Exceptions are logged, shown in MessagePanelViewModel and then swallowed, so callers
        /// cannot tell whether the action completed.
        /// </summary>
        private void ExecuteSafely(Action action)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "An unexpected error has occurred in the Solutions View.");
                MessagePanelViewModel.SetError(new Exception[] { exception }, "An unexpected error has occurred.");
            }
        }

        #endregion Private Helpers

        #endregion Private Methods
    }
}

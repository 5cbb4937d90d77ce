using GongSolutions.Wpf.DragDrop;
using QuasaRia.Core.ApiClient;
using QuasaRia.Core.ApiClient.Models.Folders;
using QuasaRia.Core.ApiClient.Models.RepositoryObjects;
using QuasaRia.Core.ApplicationPaths;
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.Exceptions;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.GenericModels;
using QuasaRia.Core.IO;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Repository.Folders;
using QuasaRia.Core.Security;
using QuasaRia.Core.Security.ClaimTypes.Repository.Objects;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Settings;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Helpers.Clipboard;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.Helpers.DragDrop;
using QuasaRia.UI.WPF.Helpers.ImportExport;
using QuasaRia.UI.WPF.Helpers.MessagePanel;
using QuasaRia.UI.WPF.Helpers.Preferences;
using QuasaRia.UI.WPF.ViewModels.Messages;
using QuasaRia.UI.WPF.ViewModels.Permissions;
using QuasaRia.UI.WPF.ViewModels.Repository.Objects;
using QuasaRia.UI.WPF.Views.Permissions;
using QuasaRia.Core.Contracts;
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace QuasaRia.UI.WPF.ViewModels.Repository
{
    /// <summary>
    /// View model for Repository views
    /// </summary>
    public class RepositoryViewModel : QuasaRiaViewModel, IDropTarget, IDisplayRepositoryFolderViewModels
    {
        private readonly ILogger<RepositoryViewModel> logger = IocContainer.Instance.Get<ILogger<RepositoryViewModel>>();
        private const string fcClipboardIdentifier = "FCRepositoryItem";
        private bool canImportExport = true;
        private bool folderTreeVisible = true;
        private RepositoryFolderViewModel selectedFolder;
        private IEnumerable<RepositoryFolderViewModel> topFolders;
        private object synchRoot = new object();
        private bool canCopyPaste = true;
        private bool canRenameObjects = true;
        private bool loaded;
        private bool initializeInProgress;
        private bool isAdminAndAdvanced;
        private List<RepositoryAttributesViewModel> cutItems;
        // The RepositoryFolderViewModel that contains the items that are currently being cut.
        private RepositoryFolderViewModel cutItemsFolder;

        /// <summary>
        /// Initializes a new instance of the <see cref="RepositoryViewModel"/> class.
        /// </summary>
        public RepositoryViewModel()
        {
            // SelectedFolderContents is filled under synchRoot in SetSelectedFolder, so the view
            // must lock the same object when it reads the collection; the two must stay paired.
            BindingOperations.EnableCollectionSynchronization(this.SelectedFolderContents, this.synchRoot);

            var claimTypes = new RepositoryObjectsClaimTypes();
            var unsecured = claimTypes.Unsecured;

            this.CreateFolderCommand = new RelayCommand("Create Folder", claimTypes.CreateFolder, p => this.CreateFolder(p), p => this.CanCreateFolder(p));
            this.NavigateToFolderCommand = new RelayCommand("Navigate to Folder", unsecured, p => this.NavigateToFolder(p), p => this.CanNavigateToFolder(p));
            this.RefreshCurrentFolderCommand = new RelayCommand("Refresh Current Folder", unsecured, p => this.RefreshCurrentFolder(), p => this.SelectedFolder != null);
            this.DeleteFolderCommand = new RelayCommand("Delete Folder", unsecured, p => this.DeleteFolder(p), p => this.CanDeleteFolder(p));
            this.DeleteItemsFromSelectedFolderCommand = new RelayCommand(
                "Delete Items",
                unsecured,
                p => this.SelectedFolder.DeleteSelectedItems(this.SelectedItems, this.SelectedFolderContents),
                p => this.SelectedFolder?.CanDeleteSelectedItems(this.SelectedItems) ?? false);
            this.RenameFolderCommand = new RelayCommand("Rename Folder", unsecured, p => this.RenameFolder(p), p => this.CanRenameFolder(p));
            this.RenameItemInSelectedFolderCommand = new RelayCommand("Rename Item", unsecured, p => this.RenameItem(), p => this.CanRenameItem);
            this.ChangeFolderPermissionsCommand = new RelayCommand("Change Permissions", claimTypes.ChangePermissions, p => this.ChangeFolderPermissions(p), p => this.CanChangeFolderPermissions(p));
            this.ChangePermissionsOfSelectedItemsCommand = new RelayCommand("Change Permissions", claimTypes.ChangePermissions, p => this.ChangeSelectedItemsPermissions(), p => this.CanChangeSelectedItemsPermissions());
            this.ImportItemsCommand = new RelayCommand("Import Items", unsecured, p => this.ImportItems(p), p => p != null);
            this.ExportFolderCommand = new RelayCommand("Export Folder", claimTypes.ExportItems, p => this.ExportFolder(p), p => p != null);
            this.ExportSelectedItemsCommand = new RelayCommand("Export Selected Items", unsecured, p => this.ExportSelectedItems(), p => this.SelectedItems.Any());
            this.ExportInternalJsonCommand = new RelayCommand(
                "Export Internal JSON",
                unsecured,
                p => this.ExportInternalJson(),
                p => this.SelectedItems.Any() && !this.SelectedItems.OfType<RepositoryFolderViewModel>().Any());
            this.ViewHistoryCommand = new RelayCommand("View History...", claimTypes.Unsecured, p => this.ShowHistory(), p => this.CanShowHistory());
            this.CutCommand = new RelayCommand("Cut", unsecured, p => this.Cut(), p => this.CanCut());
            this.CopyCommand = new RelayCommand("Copy", unsecured, p => this.Copy(), p => this.CanCopy());
            this.PasteCommand = new RelayCommand("Paste", unsecured, p => this.Paste(), p => this.CanPaste());

            ClipboardHelper.RegisterCommandBindings(this, this.CutCommand, this.CopyCommand, this.PasteCommand);

            this.IsReader = ApplicationInfo.Instance.IsReader;

            var securityInfo = IocContainer.Instance.Get<ISecurityInfo>();
            var advancedFeaturesEnabled = IocContainer.Instance.Get<IAppSettings>().Get<bool>("AdvancedFeaturesEnabled", false);
            this.IsAdminAndAdvanced = AuthenticationHelper.IsQuasaRiaAdmin(securityInfo.ClaimsPrincipal) && advancedFeaturesEnabled;
        }

        /// <summary>
        /// Action used to close view
        /// </summary>
        public Action CloseAction { get; set; }
        
        /// <summary>
        /// Preference key for current selected folder
        /// </summary>
        public CurrentFolderKey CurrentFolderPreferenceKey { get; set; }

        /// <summary>
        /// Option for displaying the repository as a Save dialog.
        /// </summary>
        public bool IsSaveDialogMode { get; set; }

        /// <summary>
        /// Indicates whether or not the Folder Tree should be visible.
        /// </summary>
        public bool FolderTreeVisible
        {
            get => this.folderTreeVisible;
            set
            {
                if (this.folderTreeVisible != value)
                {
                    this.folderTreeVisible = value;
                    this.RaisePropertyChanged(() => this.FolderTreeVisible);
                }
            }
        }

        /// <summary>
        /// Repository attributes (folders and objects) list
        /// </summary>
        public ObservableCollection<RepositoryAttributesViewModel> SelectedFolderContents { get; } = new ObservableCollection<RepositoryAttributesViewModel>();

        /// <summary>
        /// The currently selected repository folder
        /// </summary>
        public RepositoryFolderViewModel SelectedFolder
        {
            get => this.selectedFolder;
            set
            {
                if (value != this.selectedFolder)
                {
                    this.SetSelectedFolder(value);
                }
            }
        }

        /// <summary>
        /// Indicates that initialization is in progress
        /// </summary>
        public bool InitializeInProgress
        {
            get => this.initializeInProgress;
            set
            {
                if (this.initializeInProgress != value)
                {
                    this.initializeInProgress = value;
                    this.RaisePropertyChanged(() => this.InitializeInProgress);
                }
            }
        }

        /// <summary>
        /// Gets the user selection MessagePanel
        /// </summary>
        public MessagePanelViewModel MessagePanelViewModel { get; } = new MessagePanelViewModel();


        /// <summary>
        /// Determines whether the history context menu can be displayed.
        /// </summary>
        public bool AllowShowHistory { get; set; } = true;

        /// <summary>
        /// Gets an enumeration of the selected items in the Selected Folder View.
        /// </summary>
        public IEnumerable<RepositoryAttributesViewModel> SelectedItems
        {
            get => this.SelectedFolderContents.Where(s => s.IsSelected);
        }

        /// <summary>
        /// Top-level folders to begin the hierarchy.
        /// </summary>
        public IEnumerable<RepositoryFolderViewModel> TopFolders
        {
            get => this.topFolders;
            set
            {
                // Replaces the folders only when exactly one side is null, or when both are set
                // and their sequences differ. Assigning an equal list leaves the clipboard and
                // selection untouched.
                if (value == null ^ this.topFolders == null || value != null && this.topFolders != null && !value.SequenceEqual(this.topFolders))
                {
                    // The stored value is the readable subset, never the raw input; a null input
                    // becomes an empty list, so topFolders is non-null after any assignment.
                    this.topFolders = this.CheckTopFolderPermissions(value);

                    // The clipboard contents are invalid when we change folders.  Clear it out.
                    if (ClipboardHelper.CanPaste(fcClipboardIdentifier))
                    {
                        ClipboardHelper.ClearClipboard();
                    }

                    this.RaisePropertyChanged(() => this.TopFolders);
                }
            }
        }

        /// <summary>
        /// Gets the folder hierarchy from the top level folder down to the Selected Folder.
        /// </summary>
        public IEnumerable<RepositoryFolderViewModel> FlattenedFolderHierarchy { get; private set; }

        /// <summary>
        /// Gets whether the current user is a reader.
        /// </summary>
        public bool IsReader { get; private set; }

        /// <summary>
        /// Create folder Command
        /// </summary>
        public RelayCommand CreateFolderCommand { get; private set; }

        /// <summary>
        /// Navigate to folder Command
        /// </summary>
        public RelayCommand NavigateToFolderCommand { get; private set; }

        /// <summary>
        /// Refresh the currently selected folder.
        /// </summary>
        public RelayCommand RefreshCurrentFolderCommand { get; private set; }

        /// <summary>
        /// Delete folder Command
        /// </summary>
        public RelayCommand DeleteFolderCommand { get; private set; }

        /// <summary>
        /// Rename folder Command
        /// </summary>
        public RelayCommand RenameFolderCommand { get; private set; }

        /// <summary>
        /// Rename item in selected folder Command, e.g., reports, etc...
        /// </summary>
        public RelayCommand RenameItemInSelectedFolderCommand { get; private set; }

        /// <summary>
        /// Change folder permissions Command
        /// </summary>
        public RelayCommand ChangeFolderPermissionsCommand { get; private set; }

        /// <summary>
        /// Change the permissions on the selected items in the folder contents.
        /// </summary>
        public RelayCommand ChangePermissionsOfSelectedItemsCommand { get; private set; }

        /// <summary>
        /// Import items into folder
        /// </summary>
        public RelayCommand ImportItemsCommand { get; private set; }

        /// <summary>
        /// Export folder Command
        /// </summary>
        public RelayCommand ExportFolderCommand { get; private set; }

        /// <summary>
        /// Export selected items Command
        /// </summary>
        public RelayCommand ExportSelectedItemsCommand { get; private set; }

        /// <summary>
        /// Export the selected items as internal JSON
        /// </summary>
        public RelayCommand ExportInternalJsonCommand { get; private set; }

        /// <summary>
        /// Deletes the items from a folder.
        /// </summary>
        public RelayCommand DeleteItemsFromSelectedFolderCommand { get; private set; }

        /// <summary>
        /// Shows the history of a repository object.
        /// </summary>
        public RelayCommand ViewHistoryCommand { get; private set; }

        /// <summary>
        /// Command for cutting a folder or selected items.
        /// </summary>
        public RelayCommand CutCommand { get; private set; }

        /// <summary>
        /// Command for copying a folder or selected items.
        /// </summary>
        public RelayCommand CopyCommand { get; private set; }

        /// <summary>
        /// Command for pasting a folder or selected items.
        /// </summary>
        public RelayCommand PasteCommand { get; private set; }

        /// <summary>
        /// Gets a textual representation of the currently selected folder's hierarchy.
        /// </summary>
        public string SelectedFolderPath
        {
            get => this.FlattenedFolderHierarchy.Select(f => f.Name).JoinNonNullOrWhitespace(@"\");
        }

        /// <summary>
        /// Determines if the main import/export toolbar is enabled.
        /// </summary>
        public bool CanImportExport
        {
            get => this.canImportExport;
            set
            {
                if (this.canImportExport != value)
                {
                    this.canImportExport = value;
                    this.RaisePropertyChanged(() => this.CanImportExport);
                }
            }
        }

        /// <summary>
        /// Determines if the user is Admin and Advanced is enabled.
        /// </summary>
        public bool IsAdminAndAdvanced
        {
            get => this.isAdminAndAdvanced;
            set
            {
                if (this.isAdminAndAdvanced != value)
                {
                    this.isAdminAndAdvanced = value;
                    this.RaisePropertyChanged(() => this.IsAdminAndAdvanced);
                }
            }
        }

        /// <summary>
        /// Determines if cut, copy, paste is available
        /// </summary>
        public bool CanCopyPaste
        {
            get => this.canCopyPaste;
            set
            {
                if (this.canCopyPaste != value)
                {
                    this.canCopyPaste = value;
                    this.RaisePropertyChanged(() => this.CanCopyPaste);
                }
            }
        }

        /// <summary>
        /// Determines if objects and items can be renamed
        /// </summary>
        public bool CanRenameObjects
        {
            get => this.canRenameObjects;
            set
            {
                if (this.canRenameObjects != value)
                {
                    this.canRenameObjects = value;
                    this.RaisePropertyChanged(() => this.CanRenameObjects);
                }
            }
        }

        /// <summary>
        /// True if Rename Item command can execute.
        /// </summary>
        public bool CanRenameItem => this.SelectedFolder !=  null && this.SelectedItems.Count() == 1 && this.SelectedItems.First().CanModify &&
                                         (this.canRenameObjects || this.SelectedItems.First() is RepositoryFolderViewModel);

        /// <summary>
        /// Filter for available items
        /// </summary>
        public Func<RepositoryObjectDescriptorModel, bool> Filter { get; set; }

        /// <summary>
        /// Filter for enabled items
        /// </summary>
        public Func<RepositoryObjectDescriptorModel, bool> EnableCheck { get; set; }

        /// <summary>
        /// Saves the currently selected folder to the preferences.
        /// </summary>
        public void SaveCurrentFolder()
        {
            this.ExecuteSafely(() =>
            {
                IocContainer.Instance.Get<ICurrentRepositoryFolderPreference>().SetCurrentFolder(this.CurrentFolderPreferenceKey, this.SelectedFolder?.Folder);
            });
        }

        /// <summary>
        /// Hook into view ready for presentation
        /// </summary>
        public void Load()
        {
            // Load runs once per instance, and only after TopFolders has been assigned; a failed
            // attempt leaves loaded false, so a later call tries again.
            if (this.loaded || this.topFolders == null)
            {
                return;
            }

            try
            {
                this.InitializeInProgress = true;
                // The folder from preferences must be selected before the hierarchy is built,
                // because GenerateFlattenedFolderHierarchy walks up from SelectedFolder.
                this.SetCurrentFolderFromPreference();
                this.GenerateFlattenedFolderHierarchy();
                this.topFolders.ForEach(f => f.IsExpanded = true);
                this.loaded = true;
            }
            catch (Exception ex)
            {
                var message = "An unexpected error occurred while initializing the repository view.";
                this.logger.LogError(ex, message);
                this.MessagePanelViewModel.SetError(new[] { ex }, message);
            }
            finally
            {
                // Reset in finally so a failed load never leaves the busy indicator stuck on.
                this.InitializeInProgress = false;
            }
        }

        /// <summary>
        /// Clear the selected items in the "folder" view.
        /// </summary>
        public void ClearSelectedItems()
        {
            this.SelectedFolderContents.ForEach(item =>
            {
                item.IsSelected = false;
            });

            this.OnSelectedItemsChanged();
        }

        /// <summary>
        /// Whenever the SelectedItems changes, the CommandManager needs to be invalidated
        /// so that the ribbon will update the toolbar item state.  Also the RenameItem
        /// can change state.
        /// </summary>
        public void OnSelectedItemsChanged()
        {
            this.RaisePropertyChanged(() => this.SelectedItems);
            this.RaisePropertyChanged(() => this.CanRenameItem);
        }

        /// <summary>
        /// Handles the drag over event of the repository
        /// </summary>
        /// <param name="dropInfo">Details about what is being dragged and dropped into repository treeview</param>
        public void DragOver(IDropInfo dropInfo) 
        {
            // Effects start as None and are only raised at the end, so any rule that fails below
            // rejects the drop.
            DragDropHelper.DragOver<RepositoryViewModel>(() => {
                var destinationFolder = dropInfo.TargetItem as RepositoryFolderViewModel;
                // Without a folder under the pointer, or when the user cannot modify that folder,
                // evaluation stops here and the drop is refused.
                var canContinueEvaluation = destinationFolder?.CanModify ?? false;
                dropInfo.Effects = DragDropEffects.None;

                // 'Copy' operation is indicated by a control key
                var isCopyOperation = this.IsCopyOperation(dropInfo);
                if (canContinueEvaluation)
                {
                    // All dragged items must pass; one failing item rejects the whole multi-item
                    // drop.
                    foreach (var sourceItem in this.DropItems(dropInfo))
                    {
                        if (!canContinueEvaluation)
                        {
                            break;
                        }

                        // You cannot drop onto items that you do not have permissions to modify
                        canContinueEvaluation = canContinueEvaluation && sourceItem.CanModify;

                        // For same-item dropping ...
                        canContinueEvaluation = canContinueEvaluation && sourceItem.Id != destinationFolder.Id;

                        if (!isCopyOperation)
                        {
                            // Root folders report Guid.Empty from ParentId, which is what blocks
                            // moving a root folder.
                            var sourceItemParentId = this.ParentId(sourceItem);

                            // .. can't drag/move into itself ...
                            // .. can't drag/move an item when the destination folder is the same ...
                            // .. can't drag/move into the root folder(s) (folders without parents) ...
                            canContinueEvaluation = canContinueEvaluation && destinationFolder.Id != sourceItemParentId && sourceItemParentId != Guid.Empty;

                            // For folder-to-folder dropping ...
                            if (canContinueEvaluation && sourceItem is RepositoryFolderViewModel)
                            {
                                var containsDestinationFolder = false;

                                // ... can't drag/move into subfolders ...
                                for (var parentFolder = destinationFolder; parentFolder != null && !containsDestinationFolder; parentFolder = parentFolder.ParentFolder)
                                {
                                    containsDestinationFolder = sourceItem.Id == parentFolder.Id;
                                }

                                if (containsDestinationFolder)
                                {
                                    canContinueEvaluation = false;
                                    // Leaves the foreach early because the result is already
                                    // final.
                                    break;
                                }
                            }
                        }
                    }
                }
                
                // OK, good to go!
                if (canContinueEvaluation)
                {
                    dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
                    if (isCopyOperation)
                    {
                        dropInfo.Effects = DragDropEffects.Copy;
                    }
                    else
                    {
                        dropInfo.Effects = DragDropEffects.Move;
                    }
                }
            });
        }

        /// <summary>
        /// Handles the Drop of something into the repository. This could be a move or a copy, and is
        /// indicated by whether or not the control key is held down.
        /// </summary>
        /// <param name="dropInfo">Details about what is being dragged and dropped into repository treeview</param>
        public void Drop(IDropInfo dropInfo) 
        {
            this.ExecuteSafely(() =>
            {
                // Drop trusts that DragOver accepted a folder target; a null target would throw at
                // the first Copy or Move and ExecuteSafely would report it.
                RepositoryFolderViewModel dragDestinationFolder = dropInfo.TargetItem as RepositoryFolderViewModel;
                QuasaRiaServerApi api = IocContainer.Instance.Get<QuasaRiaServerApi>();
                var errors = new List<string>();

                Boolean isCopy = this.IsCopyOperation(dropInfo);
                // Each item is sent to the server on its own. A failure is recorded and the loop
                // goes on, so a partial move or copy can happen.
                var dropSourceItems = this.DropItems(dropInfo);
                foreach (var dropSourceItem in dropSourceItems)
                {
                    QuasaRiaServerApiResult<NullApiResult> result = null;
                    if (isCopy)
                    {
                        result = this.Copy(dragDestinationFolder.Id, dropSourceItem, api);
                    }
                    else
                    {
                        result = this.Move(dragDestinationFolder.Id, dropSourceItem, api);
                    }
                    if (!result.ResultOk)
                    {
                        var operation = isCopy ? "copy" : "move";
                        var baseMessage = $"Could not {operation} {dropSourceItem.Name}.";
                        var errorMessage = result.GetErrorMessage(baseMessage);
                        errors.Add(errorMessage);
                    }
                }

                if (errors.Any())
                {
                    var errorMessage = (string)null;
                    var lastMessage = (string)null;
                    // Only neighbouring duplicates are collapsed. For example, errors A, A, B, A
                    // give the message "A, B, A", while all four entries are still logged.
                    foreach (var error in errors)
                    {
                        if (lastMessage != error)
                        {
                            errorMessage += error + Environment.NewLine;
                        }
                        this.logger.LogError(error);
                        lastMessage = error;
                    }
                    this.MessagePanelViewModel.SetWarning(errorMessage.TrimEnd());
                }

                // A move changes the source folder, so it is refreshed. When folders were moved,
                // the tree parent of the selected folder is refreshed instead, because the moved
                // folders hang under it. A copy leaves the source unchanged.
                if (!isCopy)
                {
                    if (dropSourceItems.Any(s => s is RepositoryFolderViewModel))
                    {
                        this.SelectedFolder.ParentFolder?.Refresh(this.Filter, this.EnableCheck, this.SelectedFolderContents);
                    }
                    else
                    {
                        this.SelectedFolder.Refresh(this.Filter, this.EnableCheck, this.SelectedFolderContents);
                    }
                }
                // The destination is refreshed into a throwaway collection so the visible contents
                // of the selected folder are not replaced by the destination's children.
                dragDestinationFolder.Refresh(this.Filter, this.EnableCheck, new ObservableCollection<RepositoryAttributesViewModel>());
            });
        }

        /// <summary>
        /// Called right before the QueryStudioWindow closes
        /// </summary>
        public void CloseRequestedWithNoReportsSelected()
        {
            // Despite the name, this picks out selected folders. Navigation happens only when
            // exactly one folder is selected.
            var selectedReports = this.SelectedItems.OfType<RepositoryFolderViewModel>();
            if (selectedReports.Count() == 1)
            {
                this.SelectedFolder = selectedReports.First();
            }
        }

        /// <summary>
        /// Sets the currently selected repository folder.  This method expands children, and collapses parent folders and sibling folders within the hierarchy.
        /// </summary>
        /// <param name="newSelectedFolder">The new selected folder to be set.</param>
        private void SetSelectedFolder(RepositoryFolderViewModel newSelectedFolder)
        {
            // The wait cursor covers the synchronous DiscoverChildren call, which can block the UI
            // thread.
            using (new QuasaRiaWaitCursor())
            {
                lock (this.synchRoot)
                {
                    // The old contents are cleared before the new folder's children are discovered
                    // into the same collection, so no items from the previous folder remain.
                    this.SelectedFolderContents.Clear();

                    if (this.selectedFolder != null)
                    {
                        this.selectedFolder.IsFolderSelectedInTree = false;
                    }
                    // The new field value is stored before the hierarchy is built, because
                    // GenerateFlattenedFolderHierarchy reads SelectedFolder.
                    this.selectedFolder = newSelectedFolder;
                    if (newSelectedFolder != null)
                    {
                        // A discovery failure is reported but still leaves the new folder
                        // selected, with whatever contents were loaded before the failure.
                        try
                        {
                            newSelectedFolder.DiscoverChildren(this.Filter, this.EnableCheck, this.SelectedFolderContents);
                            this.GenerateFlattenedFolderHierarchy();

                            newSelectedFolder.IsFolderSelectedInTree = true;
                            newSelectedFolder.IsExpanded = true;
                        }
                        catch (Exception ex)
                        {
                            var message = "An unexpected error occurred while changing the selected folder.";
                            this.logger.LogError(ex, message);
                            this.MessagePanelViewModel.SetError(new[] { ex }, message);
                        }
                    }
                }

                // The change notifications are raised outside the lock so that bound handlers
                // cannot re-enter while synchRoot is held.
                this.RaisePropertyChanged(() => this.SelectedFolder);
                this.RaisePropertyChanged(() => this.SelectedItems);
            }
        }

        /// <summary>
        /// Check to see if the user can see the root (topleve) folders.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private IEnumerable<RepositoryFolderViewModel> CheckTopFolderPermissions(IEnumerable<RepositoryFolderViewModel> value)
        {
            var viewableRepositoryFolders = new List<RepositoryFolderViewModel>();
            if (value != null)
            {
                ISecurityInfo securityInfo = IocContainer.Instance.Get<ISecurityInfo>();
                foreach (var folder in value)
                {
                    // Top folders the user cannot read are dropped from the tree; the skip is only
                    // logged at debug level.
                    if (folder.CanRead)
                    {
                        viewableRepositoryFolders.Add(folder);
                    }
                    else
                    {
                        this.logger.LogDebug($"{securityInfo.Username} does not have permissions to read folder {folder.Name}.  Folder type: {folder.Type}.");
                    }
                }
            }
            return viewableRepositoryFolders.AsEnumerable();
        }

        /// <summary>
        /// Checks if the current folder exists in the hierarchy.
        /// </summary>
        /// <remarks>
        /// The preferences are set when the repository is shown.  It is possible that the current folder no longer exists
        /// in the hierarchy.  For example, an admin might change permissions.
        ///
        /// This method checks the hierarchy and sets the current FolderTreeItem in the UI.
        /// </remarks>
        /// <param name="currentFolder"></param>
        private RepositoryFolderViewModel ExpandFolders(RepositoryFolderModel currentFolder)
        {
            // Recursion climbs ParentFolder until an id matches a top folder; returning null means
            // the preference folder is no longer reachable.
            Contract.RequiresNotNull(currentFolder, nameof(currentFolder));
            RepositoryFolderViewModel foundFolder = null;
            // Is this currentFolder in the TopFolder list?
            var topFolder = this.topFolders.FirstOrDefault(f => f.Id == currentFolder.Id);
            if (topFolder != null)
            {
                foundFolder = topFolder; // folder found.
                // refresh the folder.
                topFolder.Refresh(this.Filter, this.EnableCheck, this.SelectedFolderContents);
                topFolder.IsExpanded = true;
            }
            else if (currentFolder.ParentFolder != null)
            {
                // Recursively check parent folders.
                var parentFolder = this.ExpandFolders(currentFolder.ParentFolder);
                if (parentFolder != null) // parent found
                {
                    // Children are loaded only when missing, so a parent that was already
                    // discovered keeps its existing child view models. The lookup by id below then
                    // returns the same instances the tree already shows.
                    if (!parentFolder.ChildrenDiscovered)
                    {
                        parentFolder.Refresh(this.Filter, this.EnableCheck, this.SelectedFolderContents);
                    }
                    parentFolder.IsExpanded = true;
                    // get the original folder from the child list of the parent folder.
                    foundFolder = parentFolder.ChildFolders.FirstOrDefault(f => f.Id == currentFolder.Id);
                }
            }
            return foundFolder;
        }

        /// <summary>
        /// Determines whether the ShowHistory command can execute.
        /// </summary>
        /// <returns></returns>
        private bool CanShowHistory()
        {
            bool result = false;
            this.ExecuteSafely(() =>
            {
                // Wrapped in ExecuteSafely because CanExecute is polled often, and an exception
                // here would otherwise escape into the command manager.
                result = this.AllowShowHistory && this.SelectedItems.Count() == 1 && !(this.SelectedItems.First() is RepositoryFolderViewModel);
            });
            return result;
        }

        /// <summary>
        /// Method handles showing the history of a repository object.
        /// </summary>
        private void ShowHistory()
        {
            // ShowHistory will return a RepositoryObjectHistoryViewModel that needs to be selected and added to the folder content.
            var vm = this.SelectedFolder.ShowHistory(this.SelectedItems.First());
            if (vm != null)
            {
                // We are going to remove the selected item and add back the RepositoryObjectHistoryViewModel.  Currently QuasaRia supports
                // a single item selected for history.  If this changes in the future, this code would need to be updated.
                this.ClearSelectedItems();
                this.SelectedFolderContents.Add(vm);
                vm.IsSelected = true;
                this.OnSelectedItemsChanged();
            }
        }

        /// <summary>
        /// Refreshes all objects of the selected folder from API.
        /// </summary>
        private void RefreshCurrentFolder()
        {
            this.MessagePanelViewModel.Clear();

            this.ExecuteSafely(() =>
            {
                using (new QuasaRiaWaitCursor())
                {
                    // Refresh fills SelectedFolderContents, which is then cleared and rebuilt from
                    // Children so the list matches the folder's child collection exactly.
                    this.selectedFolder.Refresh(this.Filter, this.EnableCheck, this.SelectedFolderContents);

                    this.SelectedFolderContents.Clear();
                    this.selectedFolder.Children.ForEach(this.SelectedFolderContents.Add);
                }
            });
        }

        /// <summary>
        /// Checks navigate to folder is available
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private bool CanNavigateToFolder(object parameter)
        {
            return parameter is RepositoryFolderViewModel;
        }

        /// <summary>
        /// Method handles navigating to folder
        /// </summary>
        /// <param name="parameter">Folder viewmodel to navigate into</param>
        private void NavigateToFolder(object parameter)
        {
            this.SelectedFolder = (RepositoryFolderViewModel)parameter;
        }

        /// <summary>
        /// Generates the <see cref="FlattenedFolderHierarchy"/> collection.
        /// </summary>
        private void GenerateFlattenedFolderHierarchy()
        {
            if ((this.SelectedFolder == null) || (this.TopFolders == null))
            {
                this.FlattenedFolderHierarchy = Enumerable.Empty<RepositoryFolderViewModel>();
            }
            else
            {
                var generatedFolders = new List<RepositoryFolderViewModel>();
                generatedFolders.Add(this.SelectedFolder);

                // Move upwards through the parental folders.
                //  Done in a queue-style manner, always inserting at the front.
                var parentFolder = this.SelectedFolder.ParentFolder;
                // Builds the path from the root to the selection. For example, with Root, then A,
                // then B selected, the result is [Root, A, B]. The walk stops at the first top
                // folder, even if that folder has a parent of its own.
                while (parentFolder != null)
                {
                    generatedFolders.Insert(0, parentFolder);
                    if (this.topFolders.Any(f => f == parentFolder))  // Have we hit a top folder?
                    {
                        parentFolder = null;  // Manually stop the loop.
                    }
                    else
                    {
                        parentFolder = parentFolder.ParentFolder;  // Move to the next set of parental folders.
                    }
                }

                this.FlattenedFolderHierarchy = generatedFolders.AsEnumerable();
            }

            this.RaisePropertyChanged(() => this.FlattenedFolderHierarchy);
        }

        private void SetCurrentFolderFromPreference()
        {
            bool currentPreferenceFolderFound = false;
            var currentPreferenceFolder = IocContainer.Instance.Get<ICurrentRepositoryFolderPreference>().GetCurrentFolder(this.CurrentFolderPreferenceKey);
            if (currentPreferenceFolder != null)
            {
                // Check the hierarchy and set the current FolderTreeItem.
                var foundFolder = this.ExpandFolders(currentPreferenceFolder);

                // If found, automatically select it.
                if (foundFolder != null)
                {
                    this.SelectedFolder = foundFolder;
                    currentPreferenceFolderFound = true;
                }
            }

            IEnumerable<RepositoryFolderViewModel> currentTopFolders = this.TopFolders;

            // Falls back to the first top folder when no preference exists or it no longer
            // resolves; with no top folders this leaves the selection null.
            if (!currentPreferenceFolderFound && (currentTopFolders != null))
            {
                this.SelectedFolder = currentTopFolders.FirstOrDefault();
            }
        }

        #region Create Folder Command Methods
        /// <summary>
        /// Create folder Command execute method
        /// </summary>
        /// <param name="parameter"></param>
        private void CreateFolder(object parameter)
        {
            this.ExecuteSafely(() =>
            {
                var folder = (RepositoryFolderViewModel)parameter;

                var newFolderActualForBindingPurposes = folder;
                // Both branches resolve to the parent folder, so the parent is reselected whether
                // or not creation succeeded; reselecting it reloads its contents.
                if (folder.CreateFolder(this.SelectedFolderContents) != null)
                {
                    newFolderActualForBindingPurposes = folder;
                }

                // Select the current folder on which we are creating the new folder
                this.SelectedFolder = newFolderActualForBindingPurposes;
            });
        }

        /// <summary>
        /// Determines whether the CreateFolder command can be executed.
        /// </summary>
        /// <param name="parameter">Parameter for the command</param>
        /// <returns>True if the command can execute, otherwise false</returns>
        private bool CanCreateFolder(object parameter)
        {
            return (parameter as RepositoryFolderViewModel)?.CanModify ?? false;
        }
        #endregion

        #region RenameItem Command Methods

        /// <summary>
        /// RenameItem command
        /// </summary>
        private void RenameItem()
        {
            this.ExecuteSafely(() =>
            {
                this.SelectedFolder.RenameItem(this.SelectedItems.First());
            });
        }

        #endregion

        #region Change Folder Permissions Command Methods
        /// <summary>
        /// Determines if the user can change folder permissions
        /// </summary>
        /// <param name="parameter">Folder to change</param>
        /// <returns></returns>
        private bool CanChangeFolderPermissions(object parameter)
        {
            bool result = false;
            this.ExecuteSafely(() =>
            {
                result = (parameter as RepositoryFolderViewModel)?.CanModify ?? false;
            });
            return result;
        }

        /// <summary>
        /// Change folder permissions
        /// </summary>
        /// <param name="parameter">Folder to change permissions</param>
        private void ChangeFolderPermissions(object parameter)
        {
            this.ExecuteSafely(() =>
            {
                RepositoryFolderViewModel folder = (RepositoryFolderViewModel)parameter;
                // Selecting the folder first means the contents view shows the folder whose
                // permissions are being edited.
                this.SelectedFolder = folder;

                var permissionsView = IocContainer.Instance.Get<PermissionsView>();
                QuasaRiaServerApi api = IocContainer.Instance.Get<QuasaRiaServerApi>();
                var uiFactory = IocContainer.Instance.Get<UIFactory>();

                var vm = new PermissionsViewModel(folder.Id, folder.Name, api.Permissions, true);
                permissionsView.DataContext = vm;

                using (new QuasaRiaWaitCursor())
                {
                    vm.Initialize();
                }

                // Save runs only when the modal dialog returns true; a cancelled dialog discards
                // every edit held in vm.
                var saveChanges = uiFactory.ShowModalView(permissionsView, "Change Permissions", vm.Validate, null, System.Windows.ResizeMode.NoResize, false);
                if (saveChanges)
                {
                    using (new QuasaRiaWaitCursor())
                    {
                        vm.Save();
                    }
                }
            });
        }
        #endregion

        #region CopyMove Methods
        /// <summary>
        /// Determine if the drag and drop should move or copy objects.
        /// </summary>
        /// <param name="dropInfo"></param>
        /// <returns></returns>
        private bool IsCopyOperation(IDropInfo dropInfo) => (dropInfo.KeyStates & DragDropKeyStates.ControlKey) == DragDropKeyStates.ControlKey;

        /// <summary>
        /// Convert the drag and drop data into a list of attributes.
        /// </summary>
        /// <param name="dropInfo"></param>
        /// <returns></returns>
        private IEnumerable<RepositoryAttributesViewModel> DropItems(IDropInfo dropInfo) 
        {
            var returnItems = new List<RepositoryAttributesViewModel>();
            // The drag payload is either one item or a list. Entries in the list that are not
            // repository items are dropped silently, and any other payload gives an empty list.
            if (dropInfo.Data is RepositoryAttributesViewModel attrib)
            {
                returnItems.Add(attrib);
            }
            else if (dropInfo.Data is IList list) {
                foreach (var item in list)
                {
                    if (item is RepositoryAttributesViewModel itemAttrib)
                    {
                        returnItems.Add(itemAttrib);
                    }
                }
            }
            return returnItems.AsEnumerable();
        }

        private Guid ParentId(RepositoryAttributesViewModel sourceItem)
        {
            if (sourceItem is RepositoryFolderViewModel folder)
            {
                if (folder.ParentFolder == null)
                {
                    return Guid.Empty;
                }
                else
                {
                    return folder.ParentFolder.Id;
                }
            }
            else if (sourceItem is RepositoryObjectViewModel obj)
            {
                return obj.Descriptor.FolderId;
            }
            else
            {
                // Only folders and repository objects are expected; any other attribute type fails
                // loudly rather than yielding an empty id.
                throw new NotImplementedException($"Unknown type: {sourceItem.GetType().Name}");
            }
        }
        #endregion

        #region Cut/Copy/Paste
        /// <summary>
        /// Refresh the status of the Cut, Copy, Paste commands.
        /// </summary>
        public void RefreshClipboardCommands()
        {
            // Force Reevaluation of commands.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Determines if the Cut command can execute.
        /// </summary>
        /// <returns></returns>
        private bool CanCut()
        {
            if (this.SelectedFolderContents.Any(s => s.IsSelected))
            {
                // Copy the selected detail objects into a new list.
                var selectedItems = this.SelectedItems.ToList();

                // Verify that ALL of the selected objects can be modified.
                return selectedItems.All(i => i.CanModify);
            }
            return false;
        }

        /// <summary>
        /// Handles the Cut Command.
        /// </summary>
        private void Cut()
        {
            this.ExecuteSafely(() =>
            {
                if (this.CanCut())
                {
                    // Clear the previous Cut Items (if any).
                    this.ClearCutItems();

                    // Copy the selected detail objects into a class-level list.
                    this.cutItems = new List<RepositoryAttributesViewModel>(this.SelectedItems);

                    // Set the value of IsCut for all the selected items (this will gray out the cells in the data grid).
                    this.cutItems.ForEach(c => c.IsCut = true);

                    // Save the current selected folder (convenient for reseting data grid when nothing is pasted).
                    this.cutItemsFolder = this.SelectedFolder;

                    // The clipboard holds the same items as cutItems, and Paste compares their ids
                    // in order to tell a cut from a copy.
                    ClipboardHelper.CopyToClipboard(this.SelectedItems, fcClipboardIdentifier);
                }
            });
        }

        private void ClearCutItems()
        {
            // Removes the greyed-out cut state from the items before forgetting them; this must
            // run before cutItems is replaced.
            this.cutItems?.ForEach(c => c.IsCut = false);
            this.cutItems = null;
            this.cutItemsFolder = null;
        }

        /// <summary>
        /// Determines if the Copy command can execute.
        /// </summary>
        /// <returns></returns>
        private bool CanCopy()
        {
            return this.canCopyPaste && this.SelectedItems.Any();
        }

        /// <summary>
        /// Handles the Copy command.
        /// </summary>
        private void Copy()
        {
            this.ExecuteSafely(() =>
            {
                if (this.CanCopy())
                {
                    // A copy cancels any pending cut, so the next paste copies instead of moving.
                    this.ClearCutItems();

                    ClipboardHelper.CopyToClipboard(this.SelectedItems, fcClipboardIdentifier);
                }
            });
        }

        /// <summary>
        /// Determines if the Paste command can execute.
        /// </summary>
        /// <returns></returns>
        private bool CanPaste()
        {
            var returnValue = this.SelectedFolder != null && ClipboardHelper.CanPaste(fcClipboardIdentifier);
            if (returnValue)
            {
                // If the objects are marked as being cut, you cannot paste them in the same folder that they were cut from.
                if (this.cutItems?.Any() ?? false)
                {
                    // Pasting a cut folder into itself or any of its descendants is refused, using
                    // the same walk up the ancestors as DragOver.
                    foreach (var folder in this.cutItems.OfType<RepositoryFolderViewModel>())
                    {
                        var inFoldersHierarchy = false;
                        for (var parentFolder = this.SelectedFolder; parentFolder != null && !inFoldersHierarchy; parentFolder = parentFolder.ParentFolder)
                        {
                            inFoldersHierarchy = folder.Id == parentFolder.Id;
                        }

                        if (inFoldersHierarchy)
                        {
                            returnValue = false;
                            break;
                        }
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Handles the Paste command.
        /// </summary>
        private void Paste()
        {
            this.ExecuteSafely(() =>
            {
                if (this.CanPaste())
                {
                    using (new QuasaRiaWaitCursor())
                    {
                        // Get the items from the clipboard.
                        var items = ClipboardHelper.GetFromClipboard<RepositoryAttributesViewModel>(fcClipboardIdentifier);

                        QuasaRiaServerApi api = IocContainer.Instance.Get<QuasaRiaServerApi>();

                        // Move or copy the items.
                        if (this.cutItems != null)
                        {
                            // Moves only when the clipboard ids match the cut ids in the same
                            // order. If the clipboard was overwritten elsewhere, nothing is moved,
                            // and the cut state is cleared either way.
                            if (items.Select(s => s.Id).SequenceEqual(this.cutItems.Select(c => c.Id)))
                            {
                                foreach (var item in items)
                                {
                                    // Move results are not checked, so the item is removed locally
                                    // even when the server move failed; the refresh below shows
                                    // the real state of the target folder.
                                    this.Move(this.SelectedFolder.Id, item, api);
                                    // The removal uses a throwaway collection so that the visible
                                    // contents, which belong to the paste target, are left alone.
                                    this.cutItemsFolder.RemoveChild(item, new ObservableCollection<RepositoryAttributesViewModel>());
                                }
                            }
                            else
                            {
                                this.MessagePanelViewModel.SetWarning("The previously cut items don't match what is in the clipboard.  Please re-cut the items to be moved.");
                            }

                            this.ClearCutItems();
                        }
                        else
                        {
                            foreach (var item in items)
                            {
                                this.Copy(this.SelectedFolder.Id, item, api);
                            }
                        }

                        // Refresh the selected folder
                        this.SelectedFolder.Refresh(this.Filter, this.EnableCheck, this.SelectedFolderContents);
                    }
                }
            });
        }

        private QuasaRiaServerApiResult<NullApiResult> Copy(Guid parentFolderId, RepositoryAttributesViewModel item, QuasaRiaServerApi api)
        {
            if (item is RepositoryFolderViewModel)
            {
                // Copying folders is run on a background task and awaited here.
                var task = Task.Run(async () => {
                    var result = api.Folders.Copy(item.Id.ToString(), parentFolderId.ToString());
                    return await QuasaRiaServerApiResult<NullApiResult>.CreateFromApiResult(null, result.ResponseMessage);
                });
                task.Wait();
                return task.Result;
            }
            else
            {
                return api.RepositoryObjects.Copy(item.Id.ToString(), parentFolderId.ToString());
            }
        }

        private QuasaRiaServerApiResult<NullApiResult> Move(Guid parentFolderId, RepositoryAttributesViewModel item, QuasaRiaServerApi api)
        {
            if (item is RepositoryFolderViewModel)
            {
                return api.Folders.Move(item.Id.ToString(), parentFolderId.ToString());
            }
            else
            {
                return api.RepositoryObjects.Move(item.Id.ToString(), parentFolderId.ToString());
            }
        }
        #endregion

        #region RenameFolder
        /// <summary>
        /// Determines whether the RenameFolder command can be executed.
        /// </summary>
        /// <param name="parameter">Parameter for the command</param>
        /// <returns>True if the command can execute, otherwise false</returns>
        private bool CanRenameFolder(object parameter)
        {
            var returnValue = false;
            this.ExecuteSafely(() =>
            {
                var folder = (parameter as RepositoryFolderViewModel)?.Folder;
                // Root folders, which have no parent, and folders that are not Standard cannot be
                // renamed.
                returnValue = (folder?.ParentFolder != null) && (folder.FolderType == FolderType.NormalFolder) && folder.CanModify;
            });
            return returnValue;
        }

        /// <summary>
        /// Handles the RenameFolder Command.
        /// </summary>
        /// <param name="parameter">The Parameter of the command, which is the folder type.</param>
        private void RenameFolder(object parameter)
        {
            this.ExecuteSafely(() =>
            {
                var folder = (RepositoryFolderViewModel)parameter;
                // Renaming goes through the parent, because the parent owns the child list where
                // the name is shown.
                folder.ParentFolder.RenameItem(folder);
            });
        }
        #endregion

        #region ChangeSelectedItemsPermissions
        private bool CanChangeSelectedItemsPermissions()
        {
            var returnValue = false;
            if (this.SelectedItems.Any())
            {
                returnValue = this.SelectedItems.All<RepositoryAttributesViewModel>(x => x.CanChangePermissions);
            }

            return returnValue;
        }

        /// <summary>
        /// Handles the ChangeSelectedItemsPermissions Command.
        /// </summary>
        private void ChangeSelectedItemsPermissions()
        {
            try
            {
                var permissionsView = IocContainer.Instance.Get<PermissionsView>();
                QuasaRiaServerApi api = IocContainer.Instance.Get<QuasaRiaServerApi>();
                var uiFactory = IocContainer.Instance.Get<UIFactory>();

                var vm = new PermissionsViewModel(
                    SelectedItems.Select(x => new NameAndId { Name = x.Name, Id = x.Id }),
                    api.Permissions,
                    (this.SelectedItems.Count(si => si.Type == "Folder") > 1));

                using (new QuasaRiaWaitCursor())
                {
                    // When several items are selected there is no single inherited set of
                    // permissions to show, so that column is hidden.
                    if (this.SelectedItems.Count() > 1)
                    {
                        permissionsView.HideInheritedPermissionsColumn();
                    }

                    // Load the permission user and group data.
                    vm.Initialize();
                }
                permissionsView.DataContext = vm;

                var saveChanges = uiFactory.ShowModalView(permissionsView, "Change Permissions", vm.Validate, null, System.Windows.ResizeMode.CanResize, false);
                if (saveChanges)
                {
                    using (new QuasaRiaWaitCursor())
                    {
                        vm.Save();
                    }
                }
            }
            catch (Exception ex)
            {
                var message = "An unexpected error occurred while changing permissions.";
                this.logger.LogError(ex, message);
                this.MessagePanelViewModel.SetError(new[] { ex }, message);
            }
        }
        #endregion

        #region Import/Export Methods
        /// <summary>
        /// Handles the ImportItems command.
        /// </summary>
        /// <param name="parameter"></param>
        private void ImportItems(object parameter)
        {
            this.ExecuteSafely(() =>
            {
                RepositoryFolderViewModel folder = (RepositoryFolderViewModel)parameter;
                this.SelectedFolder = folder;
                if (ImportExportHelper.Import(folder.Folder, this.MessagePanelViewModel) > 0)
                {
                    folder.Refresh(this.Filter, this.EnableCheck, this.SelectedFolderContents);
                }
            });
        }

        /// <summary>
        /// Handles the ExportFolder command.
        /// </summary>
        /// <param name="parameter">The folder to export</param>
        private void ExportFolder(object parameter)
        {
            this.ExecuteSafely(() =>
            {
                var folder = (RepositoryFolderViewModel)parameter;
                folder.ExportFolder();
            });
        }

        /// <summary>
        /// Handles the ExportSelectedItems command.
        /// </summary>
        private void ExportSelectedItems()
        {
            try
            {
                var ids = this.SelectedItems.Select(s => s.Id);
                var api = IocContainer.Instance.Get<QuasaRiaServerApi>();

                string singleItemViewModelName = null;
                if (this.SelectedItems.Count() == 1)
                {
                    singleItemViewModelName = this.SelectedItems.First().Name;
                }

                // The single item's name is passed only when exactly one item is selected;
                // otherwise it stays null.
                ImportExportHelper.Export(ids, singleItemViewModelName, this.SelectedFolder.Folder, this.MessagePanelViewModel);
            }
            catch (Exception ex)
            {
                var message = "An unexpected error occurred while exporting.";
                this.logger.LogError(ex, message);
                this.MessagePanelViewModel.SetError(new[] { ex }, message);
            }
        }
        #endregion

        #region ExportInternalJson
        /// <summary>
        /// Handles the ExportInternalJson command.
        /// </summary>
        private void ExportInternalJson()
        {
            this.ExecuteSafely(() =>
            {
                // invalid file characters.
                var invalidFileChars = System.IO.Path.GetInvalidFileNameChars();

                // Descriptors are requested with the second argument set to true, and each one
                // gets its own save dialog. Cancelling a dialog skips only that item.
                var ids = this.SelectedItems.Select(s => s.Id.ToString());
                var descriptors = IocContainer.Instance.Get<QuasaRiaServerApi>().RepositoryObjects.GetRepositoryObjectDescriptors(ids, true);
                if (descriptors.ResultOk)
                {
                    var initialDirectory = Paths.ApplicationDataFolder;

                    foreach (var descriptor in descriptors.Result)
                    {
                        // Characters that are not valid in file names are removed. For example,
                        // "Q1/Q2" becomes "Q1Q2.json".
                        var fileName = string.Concat(descriptor.Name.Split(invalidFileChars)) + ".json";

                        var dialog = new Microsoft.Win32.SaveFileDialog()
                        {
                            Title = "Export Internal JSON",
                            Filter = "JSON (*.json)|*.json",
                            InitialDirectory = initialDirectory,
                            FileName = fileName
                        };

                        if (dialog.ShowDialog() == true)
                        {
                            // Write the serialized object.
                            IocContainer.Instance.Get<IFile>().WriteAllText(dialog.FileName, descriptor.SerializedObject);

                            // change the starting folder.
                            initialDirectory = System.IO.Path.GetDirectoryName(dialog.FileName);
                        }
                    }
                }
            });
        }
        #endregion

        #region DeleteFolder
        /// <summary>
        /// Determines whether the DeleteFolder command can be executed.
        /// </summary>
        /// <param name="parameter">Parameter for the command</param>
        /// <returns>True if the command can execute, otherwise false</returns>
        private bool CanDeleteFolder(object parameter)
        {
            var folder = parameter as RepositoryFolderViewModel;
            // Root folders and folders that are not Standard cannot be deleted. CanModify is not
            // checked here.
            return folder?.ParentFolder != null && (folder.Folder.FolderType == FolderType.NormalFolder);
        }

        /// <summary>
        /// Handles the DeleteFolder Command.
        /// </summary>
        /// <param name="parameter">The Parameter of the command, which is the folder type.</param>
        private void DeleteFolder(object parameter)
        {
            this.ExecuteSafely(() =>
            {
                var folder = (RepositoryFolderViewModel)parameter;
                var parentFolder = folder.ParentFolder;
                // The parent is captured before deleting, because the deleted folder's link to its
                // parent may not be usable afterwards.
                if (folder.Delete(true))
                {
                    // Remove the folder from its parent.
                    parentFolder.RemoveChild(folder, this.SelectedFolderContents);

                    // After a delete, the first remaining sibling folder is selected, or the
                    // parent when no siblings are left.
                    var previousParentsFolders = parentFolder.Children.OfType<RepositoryFolderViewModel>();
                    if (previousParentsFolders.Any())
                    {
                        this.SelectedFolder = previousParentsFolders.First();
                    }
                    else
                    {
                        // select the parent folder of the deleted folder
                        this.SelectedFolder = parentFolder;
                    }
                }
            });
        }
        #endregion

        private void ExecuteSafely(System.Action action)
        {
            try
            {
                action();
            }
            catch (Exception quasaRiaException) when (quasaRiaException.IsExceptionOfType<QuasaRiaException>())
            {
                MessagePanelWriter.HandleQuasaRiaException(
                    quasaRiaException,
                    this.MessagePanelViewModel,
                    this.logger);
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, ex.Message);
                this.MessagePanelViewModel.SetError(new[] { ex }, null);
            }
        }
    }
}

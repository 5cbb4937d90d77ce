/*
 * Holds one repository folder for a WPF view and runs the actions that act on its contents: load,
 * create subfolder, rename, delete, view history and export. Refresh asks the server API for the
 * folder's contents. It caches them in Children and copies them into an ObservableCollection that
 * the caller passes in and binds. Later DiscoverChildren calls copy from that cache instead of
 * calling the server again. Each action uses the server API and UIFactory taken from the IoC
 * container. On success it updates Children and the caller's collection. Errors go to the message
 * panel owned by the parent view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Windows;
using QuasaRia.Core.ApiClient;
using QuasaRia.Core.ApiClient.Models.Folders;
using QuasaRia.Core.ApiClient.Models.RepositoryObjects;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Exceptions;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Repository.Folders;
using QuasaRia.UI.WPF.Dialogs;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Helpers.MessagePanel;
using QuasaRia.UI.WPF.Views.Prompt;
using QuasaRia.UI.WPF.Views.Repository;
using QuasaRia.UI.WPF.ViewModels.Messages;
using QuasaRia.UI.WPF.ViewModels.Repository.Objects;
using Newtonsoft.Json;
using QuasaRia.Core.Validation;
using System.Windows.Controls;
using Microsoft.Extensions.Logging;
using QuasaRia.UI.WPF.Helpers.ImportExport;

namespace QuasaRia.UI.WPF.ViewModels.Repository
{
    /// <summary>
    /// With opt-in serialization, Folder and Children are the only members of this class marked
    /// JsonProperty, so they are the members of this class written to JSON.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [System.Diagnostics.DebuggerDisplay("Folder: {Name}")]
    public class RepositoryFolderViewModel : RepositoryAttributesViewModel
    {
        /// <summary>
        /// Resolved from the container each time an instance is built, so every folder view model
        /// holds its own logger reference.
        /// </summary>
        private readonly ILogger<RepositoryFolderViewModel> logger = IocContainer.Instance.Get<ILogger<RepositoryFolderViewModel>>();
        /// <summary>
        /// Used as the prompt's MaxLength in both RenameItem and CreateFolder. CreateFolder also
        /// checks it again after trimming.
        /// </summary>
        private const int MaxFolderNameLength = 250;

        /// <summary>
        /// Set to true at the end of Refresh whether or not the API call succeeded. After that,
        /// DiscoverChildren reuses Children, even when it was left empty, instead of querying
        /// again.
        /// </summary>
        private bool childrenDiscovered;

        /// <summary>
        /// Provides the message panel and CloseAction. It is handed on unchanged to every child
        /// folder view model that Refresh and CreateFolder build.
        /// </summary>
        private IDisplayRepositoryFolderViewModels parentViewModel;
        private bool isFolderSelectedInTree;
        private bool isExpanded;

        [JsonProperty]
        public RepositoryFolderModel Folder { get; private set; }

        /// <summary>
        /// After Refresh this holds the subfolders sorted by name, followed by the objects that
        /// passed the filter, also sorted by name. It is the cache that DiscoverChildren copies
        /// into the bound collection.
        /// </summary>
        [JsonProperty]
        public List<RepositoryAttributesViewModel> Children { get; } = new List<RepositoryAttributesViewModel>();

        /// <summary>
        /// Computed again from Children on each read, so code that changes Children raises a change
        /// notification for this property by hand.
        /// </summary>
        public IEnumerable<RepositoryFolderViewModel> ChildFolders => Children.OfType<RepositoryFolderViewModel>();

        /// <summary>
        /// Refresh and CreateFolder set this through an object initializer rather than the
        /// constructor argument.
        /// </summary>
        public RepositoryFolderViewModel ParentFolder { get; private set; }

        /// <summary>
        /// Gets the user permission to view the folder and its contents
        /// </summary>
        public bool CanRead { get; set; } = true;
        /// <summary>
        /// The displayed type comes from the folder type's Description extension, not from a stored
        /// string.
        /// </summary>
        public override string Type => Folder.FolderType.Description();

        /// <summary>
        /// Gets the description attribute of the folder
        /// </summary>
        /// <remarks>Strips out any bracketed text such as [CUBE] or [WORKBOOK]</remarks>
        public string Description => System.Text.RegularExpressions.Regex.Replace($"{Folder.Description}", @"\[.*?\]", string.Empty);

        /// <summary>
        /// Raises PropertyChanged only on a real change, so setting the same value again does not
        /// notify bindings.
        /// </summary>
        public bool IsFolderSelectedInTree
        {
            get => isFolderSelectedInTree;
            set
            {
                if (value != isFolderSelectedInTree)
                {
                    isFolderSelectedInTree = value;
                    RaisePropertyChanged(() => IsFolderSelectedInTree);
                }
            }
        }

        public bool ChildrenDiscovered => childrenDiscovered;

        public bool IsExpanded
        {
            get => isExpanded;
            set
            {
                if (isExpanded != value)
                {
                    isExpanded = value;
                    RaisePropertyChanged(() => IsExpanded);
                }
            }
        }

        /// <summary>
        /// Matches only the ReportTemplates folder type.
        /// </summary>
        public bool IsTemplatesFolder => Folder.FolderType == FolderType.ReportTemplates;


        public override bool CanChangePermissions => Folder.CanChangePermissions;

        public override bool CanModify => Folder.CanModify;

        /// <summary>
        /// Read through the parent view model on every access. The error paths throughout this
        /// class therefore depend on parentViewModel.
        /// </summary>
        protected MessagePanelViewModel MessagePanelViewModel => parentViewModel.MessagePanelViewModel;

        /// <summary>
        /// parentFolderViewModel is optional. Children built inside this class are given their
        /// ParentFolder afterwards through an initializer.
        /// </summary>
        public RepositoryFolderViewModel(RepositoryFolderModel folder, IDisplayRepositoryFolderViewModels parentViewModel, RepositoryFolderViewModel parentFolderViewModel = null)
            : base(folder)
        {
            // The base constructor has already received folder by the time this check runs.
            Contract.RequiresNotNull(folder, nameof(folder));
            Folder = folder;
            this.parentViewModel = parentViewModel;
            ParentFolder = parentFolderViewModel;
        }

        /// <summary>
        /// The first call loads from the server through Refresh. Later calls only rebuild
        /// boundCollection from the cached Children, so filter and enableCheck have no effect on
        /// them.
        /// </summary>
        public void DiscoverChildren(Func<RepositoryObjectDescriptorModel, bool> filter, Func<RepositoryObjectDescriptorModel, bool> enableCheck, ObservableCollection<RepositoryAttributesViewModel> boundCollection)
        {
            ExecuteSafely(() =>
            {
                if (childrenDiscovered)
                {
                    // The collection is cleared first so that copying the cache does not add
                    // duplicates to what is already bound.
                    boundCollection.Clear();
                    this.Children.ForEach(boundCollection.Add);
                }
                else
                {
                    this.Refresh(filter, enableCheck, boundCollection);
                }
            });
        }

        /// <summary>
        /// The cached child is found by Id. The bound collection is changed by Remove on the given
        /// instance. If no child has that Id, FirstOrDefault yields null, Remove returns false and
        /// neither collection changes.
        /// </summary>
        public void RemoveChild(RepositoryAttributesViewModel item, ObservableCollection<RepositoryAttributesViewModel> selectedFolderContents)
        {
            if (this.Children.Remove(this.Children.FirstOrDefault(child => child.Id == item.Id)))
            {
                selectedFolderContents.Remove(item);
                // Removing a non-folder leaves ChildFolders unchanged, so only folder removals
                // send the notification.
                if (item is RepositoryFolderViewModel)
                {
                    RaisePropertyChanged(() => ChildFolders);
                }
            }
        }

        /// <summary>
        /// Returns true only when the user confirmed, or confirmation was skipped, and the server
        /// reported success. An exception caught by ExecuteSafely leaves the result false.
        /// </summary>
        public override bool Delete(bool showConfirmationMessage = true)
        {
            bool deleted = false;
            ExecuteSafely(() =>
            {
                UIFactory uiFactory = IocContainer.Instance.Get<UIFactory>();
                if (showConfirmationMessage == false || uiFactory.ShowMessageBox($"Are you sure you want to delete the folder \"{Name}\"?", "Confirm Delete",
                    MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                {
                    // The folder is deleted on the server by its Id. This method does not remove
                    // it from any parent's Children; DeleteSelectedItems does that through
                    // RemoveChild when this returns true.
                    QuasaRiaServerApiResult<bool> result = IocContainer.Instance.Get<QuasaRiaServerApi>().Folders.DeleteFolder(Id.ToString());
                    deleted = result.Result;
                    // Only a Forbidden status gets its own message. Other failures just return the
                    // server's Result without a message here.
                    if (result.HttpStatusCode == System.Net.HttpStatusCode.Forbidden)
                    {
                        uiFactory.ShowMessageBox("You do not have permission to delete the folder or some of the objects inside it.", "Delete Failed",
                            MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
            });
            return deleted;
        }

        /// <summary>
        /// Name changes locally only after the server accepts the rename, so the UI never shows a
        /// name the server rejected.
        /// </summary>
        protected override void DoRename(string newName)
        {
            QuasaRiaServerApiResult<NullApiResult> result = IocContainer.Instance.Get<QuasaRiaServerApi>().Folders.Rename(Id.ToString(), newName);
            if (result.ResultOk)
            {
                Name = newName;
            }
            else
            {
                // Thrown so that Rename does not go on to show the new name; RenameItem reports it.
                throw result.GetCommunicationException("An unexpected error occurred while renaming a folder.");
            }
        }

        /// <summary>
        /// renameItem can be any child, folder or object. This folder's Children are used only for
        /// the duplicate-name check. Returns true only when the dialog was confirmed and Rename did
        /// not throw.
        /// </summary>
        public bool RenameItem(RepositoryAttributesViewModel renameItem)
        {
            bool renamed = false;
            try
            {
                // The text box starts with the current name, and its length is capped at
                // MaxFolderNameLength for objects as well as folders.
                PromptView promptView = new PromptView();
                promptView.ViewModel.LabelText = "New name: ";
                promptView.ViewModel.TextValue = renameItem.Name;
                promptView.ViewModel.MaxLength = RepositoryFolderViewModel.MaxFolderNameLength;

                UIFactory uiFactory = IocContainer.Instance.Get<UIFactory>();

                bool ok = uiFactory.ShowModalView(promptView, $"Rename {renameItem.Name}",
                    (s, a) =>
                    {
                        // The name is checked in order: blank, then leading or trailing spaces,
                        // then duplicates. For example, " Q3" passes the first check but fails the
                        // second, because Trim gives "Q3".
                        string proposedName = promptView.ViewModel.TextValue;
                        if (string.IsNullOrWhiteSpace(proposedName) == true)
                        {
                            a.CanContinue = false;
                            a.ValidationMessages = new[]
                            {
                                new ValidationMessage
                                {
                                    Level = ValidationLevel.Error,
                                    Message = "The new name cannot be blank."
                                }
                            };
                        }
                        else if (proposedName.Trim() != proposedName)
                        {
                            a.CanContinue = false;
                            a.ValidationMessages = new[]
                            {
                                new ValidationMessage
                                {
                                    Level = ValidationLevel.Error,
                                    Message = "The new name cannot start or end with spaces."
                                }
                            };
                        }
                        else if (Children.Any(c => c.Id != renameItem.Id && c.GetType() == renameItem.GetType() && c.Name.Equals(proposedName, System.StringComparison.OrdinalIgnoreCase)))
                        {
                            // Reached when a different child of the same runtime type already has
                            // the name, ignoring case. A folder and an object may therefore share
                            // a name, and renaming "Sales" to "SALES" on the same item is allowed
                            // because its own Id is excluded.
                            a.CanContinue = false;
                            a.ValidationMessages = new[]
                            {
                                new ValidationMessage
                                {
                                    Level = ValidationLevel.Error,
                                    Message = $"'{proposedName}' is already in use by another item in this folder.  Please choose a different name."
                                }
                            };
                        }
                        // Every rejected case selects the whole text, so the user can type over it
                        // straight away.
                        if (a.CanContinue == false)
                        {
                            promptView.SelectAllInTextBox();
                        }
                    });
                // The blank check is repeated here on the final text before the rename is
                // attempted.
                if (ok == true && string.IsNullOrWhiteSpace(promptView.ViewModel.TextValue) == false)
                {
                    // An exception thrown by DoRename on a server failure lands in the catch
                    // below, so renamed stays false.
                    renameItem.Rename(promptView.ViewModel.TextValue);
                    renamed = true;
                }
            }
            catch (Exception ex)
            {
                string message = "An unexpected error occurred while renaming an item.";
                logger.LogError(ex, message);
                MessagePanelViewModel.SetError(new[] { ex }, message);
            }
            return renamed;
        }

        /// <summary>
        /// Returns the new folder's view model. It returns null when the dialog is cancelled, the
        /// server call fails or an exception is caught.
        /// </summary>
        public RepositoryFolderViewModel CreateFolder(ObservableCollection<RepositoryAttributesViewModel> selectedFolderContents)
        {
            RepositoryFolderViewModel newFolder = null;
            try
            {
                PromptView promptView = IocContainer.Instance.Get<PromptView>();

                promptView.ViewModel.LabelText = "Name:";
                promptView.ViewModel.MaxLength = MaxFolderNameLength;

                UIFactory uiFactory = IocContainer.Instance.Get<UIFactory>();

                bool ok = uiFactory.ShowModalView(promptView, "New Folder", (sender, args) =>
                {
                    bool valid = true;
                    // The text is trimmed before every check, so "  Budget  " is validated and
                    // later created as "Budget". The duplicate check compares only against
                    // subfolders, ignoring case.
                    string newValue = promptView.ViewModel.TextValue.Trim();
                    if (string.IsNullOrWhiteSpace(newValue))
                    {
                        uiFactory.ShowMessageBox("Please enter a name for the folder.", "Name is Required",
                            MessageBoxButton.OK, MessageBoxImage.Hand);
                        valid = false;
                    }
                    else if (newValue.Length > MaxFolderNameLength)
                    {
                        uiFactory.ShowMessageBox($"The name is too long, only names up to {MaxFolderNameLength} characters are allowed.", "Name too long",
                            MessageBoxButton.OK, MessageBoxImage.Hand);
                        valid = false;
                    }
                    else if (this.ChildFolders.Any(c => c.Name.Equals(newValue, StringComparison.OrdinalIgnoreCase)))
                    {
                        uiFactory.ShowMessageBox("A folder already exists with that name.", "Name Already Exists",
                            MessageBoxButton.OK, MessageBoxImage.Hand);
                        valid = false;
                    }

                    // A single flag collects the result of all three checks, and CanContinue is
                    // set from it once.
                    args.CanContinue = valid;
                    if (!valid)
                    {
                        promptView.SelectAllInTextBox();
                    }
                });
                if (ok == true)
                {
                    // The server receives the same trimmed name that was validated, with this
                    // folder's Id as the parent.
                    QuasaRiaServerApiResult<RepositoryFolderModel> apiResult = IocContainer.Instance.Get<QuasaRiaServerApi>()
                        .Folders.Create(this.Id.ToString(), promptView.ViewModel.TextValue.Trim());
                    if (apiResult.ResultOk == true)
                    {
                        newFolder = new RepositoryFolderViewModel(apiResult.Result, this.parentViewModel)
                        {
                            ParentFolder = this
                        };
                        // The new folder is added to the end of the cache, not in sorted order.
                        // Only the bound collection below is placed by name.
                        this.Children.Add(newFolder);
                        bool inserted = false;
                        if (this.ChildFolders.Any())
                        {
                            // Picks the first folder in the bound list whose name sorts after the
                            // new name using the culture-aware CompareTo. For example, with
                            // [Alpha, Delta, report], the name "Beta" goes before Delta at index
                            // 1.
                            RepositoryAttributesViewModel folderBelow = selectedFolderContents
                                .FirstOrDefault(f => f is RepositoryFolderViewModel && f.Name.CompareTo(newFolder.Name) > 0);
                            if (folderBelow != null)
                            {
                                int index = selectedFolderContents.IndexOf(folderBelow);
                                selectedFolderContents.Insert(index, newFolder);
                                inserted = true;
                            }
                        }
                        if (inserted == false)
                        {
                            // When no existing folder sorts after it, for example "Zeta" in the
                            // list above, the new folder goes to index 0 rather than after the
                            // last folder.
                            selectedFolderContents.Insert(0, newFolder);
                        }

                        RaisePropertyChanged(() => ChildFolders);
                    }
                    else
                    {
                        MessagePanelWriter.SetMessageAndLog("An unexpected error occurred while creating a new folder.", MessagePanelViewModel, apiResult);
                    }
                }
            }
            catch (Exception ex)
            {
                string message = "An unexpected error occurred while creating a folder.";
                logger.LogError(ex, message);
                MessagePanelViewModel.SetError(new[] { ex }, message);
            }
            return newFolder;
        }

        /// <summary>
        /// False for a null or empty selection. Also false if any selected folder is not a
        /// NormalFolder, or if any selected item has CanModify false. Otherwise true.
        /// </summary>
        public bool CanDeleteSelectedItems(IEnumerable<RepositoryAttributesViewModel> selectedItems)
        {
            bool canDelete = selectedItems != null && selectedItems.Any();
            if (canDelete == true)
            {
                IEnumerable<RepositoryFolderViewModel> folders = selectedItems.OfType<RepositoryFolderViewModel>();
                if (folders.Any())
                {
                    canDelete = folders.All(f => f.Folder.FolderType == FolderType.NormalFolder);
                }
                if (canDelete == true)
                {
                    canDelete = selectedItems.All(item => item.CanModify);
                }
            }
            return canDelete;
        }

        /// <summary>
        /// Asks for one confirmation for the whole selection, then deletes each item without a
        /// further prompt. Items whose Delete returns false stay in place, and the loop carries on
        /// with the rest.
        /// </summary>
        public void DeleteSelectedItems(IEnumerable<RepositoryAttributesViewModel> selectedItems, ObservableCollection<RepositoryAttributesViewModel> selectedFolderContents)
        {
            try
            {
                using (new QuasaRiaWaitCursor())
                {
                    // The selection is enumerated several times here, for Count, First and the
                    // copy below.
                    int count = selectedItems.Count();
                    string confirmationMessage = string.Empty;
                    if (count == 1)
                    {
                        RepositoryAttributesViewModel item = selectedItems.First();
                        // The singular message uses the item's Type, lowercased, together with its
                        // name in quotes.
                        confirmationMessage = $"Are you sure you want to delete the {item.Type.ToLower()} \"{item.Name}\"?";
                    }
                    else
                    {
                        confirmationMessage = $"Are you sure you want to delete these {count} items?";
                    }

                    if (IocContainer.Instance.Get<UIFactory>().ShowMessageBox(confirmationMessage, "Confirm Delete",
                        MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                    {
                        // Looping over a copy means the loop does not enumerate a collection that
                        // RemoveChild may change while the loop runs.
                        foreach (RepositoryAttributesViewModel childItem in new List<RepositoryAttributesViewModel>(selectedItems))
                        {
                            // Passing false skips the per-item prompt because the whole batch was
                            // already confirmed above. For folders, Delete handles its own errors.
                            if (childItem.Delete(false))
                            {
                                this.RemoveChild(childItem, selectedFolderContents);
                            }
                        }
                        RaisePropertyChanged(() => ChildFolders);
                    }
                }
            }
            catch (Exception ex)
            {
                string message = $"An unexpected error occurred while deleting items in folder '{this.Name}' (Id: {this.Id}).";
                logger.LogError(ex, message);
                MessagePanelViewModel.SetError(new[] { ex }, message);
            }
        }

        /// <summary>
        /// Opens the history dialog. If the user confirms and asks for a specific version, it loads
        /// that version's content, gives it a versioned name, adds it to Children and returns it.
        /// Otherwise it returns null.
        /// </summary>
        public RepositoryObjectViewModel ShowHistory(RepositoryAttributesViewModel historyItem)
        {
            RepositoryObjectViewModel selectedNewItem = null;
            try
            {
                RepositoryObjectHistoryView view = IocContainer.Instance.Get<RepositoryObjectHistoryView>();
                UIFactory uiFactory = IocContainer.Instance.Get<UIFactory>();
                RepositoryObjectHistoryViewModel viewModel = new RepositoryObjectHistoryViewModel(historyItem);
                view.DataContext = viewModel;

                // All three conditions must hold: the dialog returned true, a specific version was
                // requested and at least one item was selected. Only the first selected version is
                // used.
                if (uiFactory.ShowModalView(view, $"View / Open History - {historyItem.Name}", null, null, null, false) == true &&
                    viewModel.RequestToOpenSpecificVersion == true && viewModel.SelectedItems.Count() > 0)
                {
                    RepositoryObjectViewModel selectedVersion = viewModel.SelectedItems.First();

                    // Errors in this call are reported inside it and do not stop the steps below,
                    // so the version can still be added without its content.
                    this.RetrieveSerializedObject(selectedVersion);
                    selectedVersion.GenerateNewId();
                    // A version named "Budget" with Version 3 becomes "Budget (Ver 3 : " followed
                    // by DateModified's string form and a closing bracket.
                    selectedVersion.Name = $"{selectedVersion.Name} (Ver {selectedVersion.Version} : {selectedVersion.DateModified})";
                    // The descriptor's name is kept equal to the view model's new name.
                    selectedVersion.Descriptor.Name = selectedVersion.Name;

                    // The version is added to Children only, not to any bound collection. The
                    // caller receives it through the return value.
                    this.Children.Add(selectedVersion);
                    selectedNewItem = selectedVersion;
                    // The parent's CloseAction is optional and runs only when the parent has set
                    // it.
                    parentViewModel.CloseAction?.Invoke();

                }
            }
            catch (Exception ex)
            {
                string message = "An unexpected error occurred while retrieving historic versions.";
                logger.LogError(ex, message);
                MessagePanelViewModel.SetError(new[] { ex }, message);
            }
            return selectedNewItem;
        }

        /// <summary>
        /// Asks the history endpoint for this Id at the exact version and copies that entry's
        /// serialized content onto the descriptor. If the result is not OK, nothing is changed and
        /// nothing is reported.
        /// </summary>
        private void RetrieveSerializedObject(RepositoryObjectViewModel selectedVersion)
        {
            try
            {
                QuasaRiaServerApiResult<IEnumerable<RepositoryObjectDescriptorModel>> apiResult = IocContainer.Instance.Get<QuasaRiaServerApi>()
                            .RepositoryObjects.History(selectedVersion.Id.ToString(), true, selectedVersion.Version);
                if (apiResult.ResultOk == true)
                {
                    // Single throws unless exactly one history entry comes back. The catch below
                    // reports that.
                    selectedVersion.Descriptor.SerializedObject = apiResult.Result.Single().SerializedObject;
                }
            }
            catch (Exception ex)
            {
                string message = "An unexpected error occurred while retrieving the selected historic version.";
                logger.LogError(ex, message);
                MessagePanelViewModel.SetError(new[] { ex }, message);
            }
        }
        /// <summary>
        /// Exports the Ids of the cached Children, so the result reflects whatever Refresh last
        /// loaded. The folder's name becomes the zip file name.
        /// </summary>
        public void ExportFolder()
        {
            try
            {
                // The Select is lazy and is only evaluated when Export enumerates it.
                IEnumerable<Guid> childrenIds = Children.Select(c => c.Id);
                QuasaRiaServerApi quasaRiaServerApi = IocContainer.Instance.Get<QuasaRiaServerApi>();
                string zipFilename = Folder?.Name;
                ImportExportHelper.Export(childrenIds, zipFilename, Folder, MessagePanelViewModel);
            }
            catch (Exception ex)
            {
                string message = "An unexpected error occurred while exporting.";
                logger.LogError(ex, message);
                MessagePanelViewModel.SetError(new[] { ex }, message);
            }
        }

        /// <summary>
        /// Clears the cache and the bound collection, then reloads them from the server. Subfolders
        /// are never filtered. Objects are kept only if they pass filter, when one is given, and
        /// get IsEnabled from enableCheck, when one is given.
        /// </summary>
        internal void Refresh(Func<RepositoryObjectDescriptorModel, bool> filter, Func<RepositoryObjectDescriptorModel, bool> enableCheck, ObservableCollection<RepositoryAttributesViewModel> boundCollection)
        {
            try
            {
                using (new QuasaRiaWaitCursor())
                {
                    // Both collections are emptied before the call, so a failed call leaves them
                    // empty rather than stale.
                    this.Children.Clear();
                    boundCollection.Clear();
                    QuasaRiaServerApiResult<FolderContentsModel> apiResult = IocContainer.Instance.Get<QuasaRiaServerApi>().Folders.ListContents(Folder.Id.ToString());
                    if (apiResult.ResultOk)
                    {
                        bool applyFilter = filter != null;
                        bool applyEnableCheck = enableCheck != null;
                        FolderContentsModel folderContents = apiResult.Result;
                        // Folders are added first and objects second, each group sorted by name.
                        // CreateFolder's insertion relies on folders coming first in the bound
                        // collection.
                        foreach (RepositoryFolderModel childFolder in folderContents.Folders.OrderBy(f => f.Name))
                        {
                            RepositoryFolderViewModel childFolderViewModel = new RepositoryFolderViewModel(childFolder, this.parentViewModel)
                            {
                                ParentFolder = this,
                            };
                            this.Children.Add(childFolderViewModel);
                            boundCollection.Add(childFolderViewModel);
                        }
                        foreach (RepositoryObjectDescriptorModel childItem in folderContents.RepositoryObjects.OrderBy(f => f.Name))
                        {
                            if (applyFilter == false || filter(childItem))
                            {
                                RepositoryObjectViewModel childItemViewModel = RepositoryObjectViewModel.Create(childItem);
                                this.Children.Add(childItemViewModel);
                                boundCollection.Add(childItemViewModel);
                                // Without an enableCheck, IsEnabled keeps whatever value
                                // RepositoryObjectViewModel.Create gave it.
                                if (applyEnableCheck)
                                {
                                    childItemViewModel.IsEnabled = enableCheck(childItem);
                                }
                            }
                        }
                    }
                    else
                    {
                        MessagePanelWriter.SetMessageAndLog("An unexpected error occurred while retrieving the folder contents.", MessagePanelViewModel, apiResult);
                    }
                    // These two steps run after a failed call as well, so the folder counts as
                    // discovered even when it loaded nothing.
                    RaisePropertyChanged(() => ChildFolders);
                    this.childrenDiscovered = true;
                }
            }
            catch (Exception ex)
            {
                string message = "An unexpected error occurred while retrieving the folder contents.";
                logger.LogError(ex, message);
                MessagePanelViewModel.SetError(new[] { ex }, message);
            }
        }

        /// <summary>
        /// QuasaRia exceptions, including wrapped ones, go to the dedicated handler; anything else
        /// is logged and shown without a custom message.
        /// </summary>
        private void ExecuteSafely(Action action)
        {
            // Used by DiscoverChildren and Delete. The other actions have their own try/catch with
            // fixed messages.
            try
            {
                action();
            }
            catch (Exception ex) when (ex.IsExceptionOfType<QuasaRiaException>())
            {
                MessagePanelWriter.HandleQuasaRiaException(ex, MessagePanelViewModel, logger);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, ex.Message);
                // The message argument is null here, unlike the other handlers in this class,
                // which pass a fixed message.
                MessagePanelViewModel.SetError(new[] { ex }, null);
            }
        }
    }
}

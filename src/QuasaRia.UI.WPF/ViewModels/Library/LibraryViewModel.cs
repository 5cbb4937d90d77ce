/*
 * Drives a WPF dialog where a user adds an OLAP report's objects to the shared library folder in
 * the repository and subscribes the report to library objects. SetReport must run first, after
 * RepositoryViewModel is assigned. It stores the report, installs a provider filter and a
 * dimension compatibility check on the repository browser, fills AvailableLibraryObjects, roots
 * the browser at the common-libraries folder and flags objects already stored there. The commands
 * and the double-click handler then act on the browser selection or the available list, each
 * wrapped in ExecuteSafely so errors reach MessagePanelViewModel. Save finally writes the
 * subscriptions into the report's LibraryPlugin.
 */
using QuasaRia.Core.ApiClient;
using QuasaRia.Core.ApiClient.Models.Folders;
using QuasaRia.Core.ApiClient.Models.RepositoryObjects;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Library;
using QuasaRia.Core.Olap.Library;
using QuasaRia.Core.Olap.Reports.Plugins;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Repository.Folders;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.Core.Serialization;
using QuasaRia.UI.WPF.Dialogs;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.Helpers.MessagePanel;
using QuasaRia.UI.WPF.ViewModels.Messages;
using QuasaRia.UI.WPF.ViewModels.Repository;
using QuasaRia.UI.WPF.ViewModels.Repository.Objects;
using QuasaRia.UI.WPF.ViewModels.Repository.Objects.Library;
using QuasaRia.UI.WPF.Views.Repository;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace QuasaRia.UI.WPF.ViewModels.Library
{
    public class LibraryViewModel : QuasaRiaViewModel
    {
        /// <summary>
        /// Assigned only by SetReport; Save and the subscribe checks dereference it, so they depend
        /// on SetReport having run.
        /// </summary>
        private Core.Reports.Olap.OlapReport report;

        /// <summary>
        /// When true, AddObjectsToLibrary shows an info message instead of saving anything to the
        /// repository.
        /// </summary>
        private bool subscribeOnly;

        public bool SubscribeOnly
        {
            get { return subscribeOnly; }
            set
            {
                // The change notification is raised only when the value actually changes, so
                // setting the same value twice notifies once.
                if (subscribeOnly != value)
                {
                    subscribeOnly = value;
                    RaisePropertyChanged(() => SubscribeOnly);
                }
            }
        }

        /// <summary>
        /// Kept so that AddObjectsToLibrary can refresh the folder with the same filter the browser
        /// uses; it stays null when SetReport received an empty provider filter.
        /// </summary>
        private Func<RepositoryObjectDescriptorModel, bool> repositoryObjectFilter;

        /// <summary>
        /// Kept for the same folder refresh; SetReport always assigns it.
        /// </summary>
        private Func<RepositoryObjectDescriptorModel, bool> repositoryObjectEnableCheck;

        /// <summary>
        /// Deferred query over the view models, so each enumeration reflects the current
        /// IsNewlySubscribed flags.
        /// </summary>
        public IEnumerable<AvailableLibraryObject> NewlySubscribedLibraryObjects
        {
            get
            {
                return AvailableLibraryObjects
                    .Where(l => l.IsNewlySubscribed)
                    .Select(l => l.AvailableLibraryObject);
            }
        }

        public RepositoryViewModel RepositoryViewModel { get; set; }

        /// <summary>
        /// Recomputed on every access because both the collection and the IsSelected flags change
        /// while the dialog is open.
        /// </summary>
        private IEnumerable<AvailableLibraryObjectViewModel> SelectedAvailableItems => AvailableLibraryObjects.Where(o => o.IsSelected);

        private bool HasSelectedAvailableItems => SelectedAvailableItems.Any();

        public RelayCommand AddObjectToLibraryCommand { get; private set; }

        public RelayCommand SubscribeToLibraryObjectsCommand { get; private set; }

        public ObservableCollection<AvailableLibraryObjectViewModel> AvailableLibraryObjects { get; } = new ObservableCollection<AvailableLibraryObjectViewModel>();
        /// <summary>
        /// Index of the available objects by library object Id, used to flag the ones found in the
        /// repository. Only SetReport fills it; objects added later by SubscribeToLibraryObjects
        /// are not indexed.
        /// </summary>
        public Dictionary<Guid, AvailableLibraryObjectViewModel> availableObjectsById = new Dictionary<Guid, AvailableLibraryObjectViewModel>();

        public MessagePanelViewModel MessagePanelViewModel { get; } = new MessagePanelViewModel();

        public LibraryViewModel()
        {
            // Both commands use the unsecured claim, so their availability depends only on their
            // can-execute delegates.
            var controlLabelClaim = new ClaimTypes().Unsecured;

            AddObjectToLibraryCommand = new RelayCommand(
                "Add Item to Library",
                controlLabelClaim,
                p => { AddObjectsToLibrary(); },
                p => CanAddObjectsToLibrary());

            SubscribeToLibraryObjectsCommand = new RelayCommand(
                "Subscribe to Library Objects",
                controlLabelClaim,
                p => { SubscribeToLibraryObjects(); },
                p => CanSubscribeToLibraryObjects());
        }

        /// <summary>
        /// The filter lists the library providers to show; an empty filter shows all providers. The
        /// filter must not contain repeated providers, because ToDictionary throws on duplicate
        /// keys. RepositoryViewModel must already be set, since this method writes its Filter and
        /// EnableCheck.
        /// </summary>
        public void SetReport(Core.Reports.Olap.OlapReport report, Func<IEnumerable<AvailableLibraryObjectViewModel>> getAvailableObjectsFunc, IEnumerable<LibraryObjectProvider> filter, bool subscribeOnly)
        {
            Core.Contracts.Contract.RequiresNotNull(report, "report");
            this.report = report;
            SubscribeOnly = subscribeOnly;

            var hasFilter = filter.Any();
            var filterValues = filter.ToDictionary(f => f);
            // Example: with filter { A } an available object from provider B is dropped; with an
            // empty filter every object passes.
            Func<AvailableLibraryObjectViewModel, bool> whereFunc = alo => !hasFilter || filterValues.ContainsKey(alo.LibraryObjectProvider);

            // Keyed case-insensitively, so a library object's dimension name matches regardless of
            // letter case.
            var reportDimensions = report.AvailableDimensions().ToUniqueDictionary(d => d.UniqueName, StringComparer.InvariantCultureIgnoreCase);

            // Without a filter the browser's existing Filter is left untouched.
            if (hasFilter)
            {
                // Each descriptor is wrapped in a view model only to read its provider and test it
                // against the same filter set.
                repositoryObjectFilter = descriptor =>
                {
                    var vm = new LibraryRepositoryObjectViewModel(descriptor);
                    return filterValues.ContainsKey(vm.LibraryObjectProvider);
                };

                RepositoryViewModel.Filter = repositoryObjectFilter;
            }

            // Applied to every descriptor the browser shows. It compares the object with the
            // report dimensions captured above, so later dimension changes in the report are not
            // seen by this check.
            repositoryObjectEnableCheck = descriptor =>
            {
                var vm = new LibraryRepositoryObjectViewModel(descriptor);

                return vm.CheckCompatibleWithReportDimensions(reportDimensions);
            };

            RepositoryViewModel.EnableCheck = repositoryObjectEnableCheck;

            // Sorted by provider, then by name, so objects from one provider appear together and
            // alphabetically.
            var availableObjectsToAdd = getAvailableObjectsFunc()
                .Where(whereFunc)
                .OrderBy(o => o.Subscription.LibraryObjectProvider)
                .ThenBy(o => o.LibraryObject.Name);

            // The Ids are collected as strings because the descriptor query below takes string
            // Ids.
            var subscribedObjectIds = new List<string>();

            foreach (var availableObject in availableObjectsToAdd)
            {
                AvailableLibraryObjects.Add(availableObject);
                subscribedObjectIds.Add(availableObject.LibraryObject.Id.ToString());
                // The indexer assignment lets a repeated Id replace the earlier entry instead of
                // throwing, though both still appear in the list.
                availableObjectsById[availableObject.LibraryObject.Id] = availableObject;
            }

            var api = IocContainer.Instance.Get<QuasaRiaServerApi>();
            var libraryFolderResult = api.Folders.GetSpecialFolder(FolderType.CommonLibraries);

            // There are three outcomes: a successful call returning null shows a permissions
            // warning, a successful call returning a folder roots the browser there, and a failed
            // call is logged. Loading continues in every case.
            if (libraryFolderResult.ResultOk)
            {
                if (libraryFolderResult.Result == null)
                {
                    MessagePanelViewModel.SetWarning("You do not have permissions to read the library folder or it does not exist. If you require access, talk to your QuasaRia administrator.");
                }
                else
                {
                    // The browser shows this one folder as its only root.
                    RepositoryViewModel.TopFolders = new RepositoryFolderViewModel[]
                    {
                        new RepositoryFolderViewModel(
                            libraryFolderResult.Result,
                            RepositoryViewModel,
                            null)
                    };
                }
            }
            else
            {
                MessagePanelWriter.SetMessageAndLog("An unexpected error occurred while retrieving the library folder.", MessagePanelViewModel, libraryFolderResult);
            }

            // Checks which of the available objects are already stored in the repository.
            var subscribedLibraryObjectsResult = api.RepositoryObjects.GetRepositoryObjectDescriptors(subscribedObjectIds, false);

            if (subscribedLibraryObjectsResult.ResultOk)
            {
                foreach (var subscribedLibraryDescriptor in subscribedLibraryObjectsResult.Result)
                {
                    // Only descriptors that exist and are not deleted mark their object as
                    // InLibrary; all others keep their current value.
                    if (subscribedLibraryDescriptor.Exists && !subscribedLibraryDescriptor.Deleted)
                    {
                        // This relies on every returned Id being one that was requested, because
                        // an unknown Id is not present in the dictionary.
                        availableObjectsById[subscribedLibraryDescriptor.Id].InLibrary = true;
                    }
                }
            }
            else
            {
                MessagePanelWriter.SetMessageAndLog("An unexpected error occurred while retrieving the subscribed objects.", MessagePanelViewModel, subscribedLibraryObjectsResult);
            }
        }

        /// <summary>
        /// Returns true when at least one object could not be subscribed or the library items could
        /// not be fetched, and false otherwise. The report's LibraryPlugin is created when there
        /// are subscriptions and removed when there are none.
        /// </summary>
        public bool Save()
        {
            var errors = new List<string>();
            var libraryPlugin = report.PluginManager.GetIfExists<LibraryPlugin>();
            // Deferred query, so the Any, Select and foreach calls below each re-read the current
            // IsSubscribed flags.
            var newSubscriptions = AvailableLibraryObjects.Where(o => o.IsSubscribed).Select(o => o.Subscription);

            if (newSubscriptions.Any())
            {
                var libraryObjectsResult = IocContainer.Instance
                    .Get<QuasaRiaServerApi>()
                    .RepositoryObjects.GetRepositoryObjectDescriptors(newSubscriptions.Select(s => s.RepositoryObjectId.ToString()), true);

                if (libraryObjectsResult.ResultOk)
                {
                    // Used to look up each subscription's descriptor by repository object Id.
                    var libraryObjectsById = libraryObjectsResult.Result.ToUniqueDictionary(d => d.Id);

                    if (libraryPlugin == null)
                    {
                        // The plugin is created only at this point, once there is something to
                        // save and the descriptors were fetched.
                        libraryPlugin = report.PluginManager.Get<LibraryPlugin>();
                    }

                    foreach (var subscription in newSubscriptions)
                    {
                        if (libraryObjectsById.TryGetValue(subscription.RepositoryObjectId, out var libraryDescriptor))
                        {
                            // A subscription whose descriptor was not returned keeps its previous
                            // RepositoryObjectExists value.
                            subscription.RepositoryObjectExists = !libraryDescriptor.Deleted;
                        }
                    }

                    // The plugin receives every subscribed object, old and new; only the newly
                    // subscribed ones are processed per provider below.
                    libraryPlugin.Save(newSubscriptions);

                    var serializer = new GenericJsonSerializer<RepositoryLibraryObject>();

                    // Each provider has its own plugin, so new subscriptions are grouped by
                    // provider and handed over together.
                    foreach (var group in AvailableLibraryObjects.Where(o => o.IsNewlySubscribed).GroupBy(o => o.LibraryObjectProvider))
                    {
                        var plugin = LibraryPlugin.GetPlugin(group.Key, report);

                        if (plugin == null)
                        {
                            // The group is skipped with an info message, and its objects are not
                            // added to the error list.
                            MessagePanelViewModel.SetInfo($"Could not find the plugin for provider: {group.Key}", true);
                            continue;
                        }

                        var libraryObjects = new List<ILibraryObject>();

                        foreach (var newSubscribedObject in group)
                        {
                            // The stored serialized form is rebuilt into the live library object
                            // that the provider plugin subscribes.
                            if (libraryObjectsById.TryGetValue(newSubscribedObject.Id, out var libraryDescriptor))
                            {
                                IEnumerable<Core.Validation.ValidationMessage> errorMessages = null;
                                var repositoryObject = SerializedObject.Deserialize<RepositoryLibraryObject>(libraryDescriptor.Id.ToString(), libraryDescriptor.Name, libraryDescriptor.SerializedObject, serializer, out errorMessages);

                                libraryObjects.Add(repositoryObject.WrappedObject);
                            }
                            else
                            {
                                // Each error entry reads "Name (provider description)", the same
                                // format used for plugin failures below.
                                errors.Add($"{newSubscribedObject.Name} ({group.Key.ToDescription()})");
                            }
                        }

                        if (libraryObjects.Any())
                        {
                            // Subscribe returns the objects it could not subscribe, and each of
                            // them is reported as an error.
                            var failures = plugin.Subscribe(libraryObjects);

                            if (failures.Any())
                            {
                                errors.AddRange(failures.Select(ns => $"{ns.Name} ({group.Key.ToDescription()})"));
                            }
                        }
                    }

                    if (errors.Any())
                    {
                        var errorJoin = errors.JoinNonNullOrWhitespace(Environment.NewLine);

                        // Example: two failures give the header, a blank line, and then one "Name
                        // (provider)" entry per line.
                        MessagePanelViewModel.SetInfo($"Could not subscribe the following: {Environment.NewLine}{Environment.NewLine}{errorJoin}".Trim(), true);
                    }
                }
                else
                {
                    MessagePanelWriter.SetMessageAndLog("An unexpected error occurred while retrieving the library items.", MessagePanelViewModel, libraryObjectsResult);
                    // When the descriptors cannot be fetched, every newly subscribed name counts
                    // as an error, so Save returns true.
                    errors.AddRange(AvailableLibraryObjects.Where(o => o.IsNewlySubscribed).Select(ns => ns.Name));
                }
            }
            else if (libraryPlugin != null)
            {
                // With no subscriptions left, the plugin is removed so the report no longer
                // carries an empty library section.
                report.PluginManager.Remove<LibraryPlugin>();
            }

            return errors.Any();
        }

        public void OnItemDoubleClicked(object sender, RepositoryObjectDoubleClickedEventArgs args)
        {
            // A double-click subscribes only the clicked item, under the same checks as the
            // subscribe command.
            var selectedObjects = new RepositoryObjectViewModel[] { args.Item };

            if (CanSubscribeToLibraryObjects(selectedObjects))
            {
                SubscribeToLibraryObjects(selectedObjects);
            }
        }

        /// <summary>
        /// Enabled only when at least one available item is selected, a folder is selected and can
        /// be modified, and no selected name clashes with an object in that folder.
        /// </summary>
        private bool CanAddObjectsToLibrary()
        {
            var selectedFolder = RepositoryViewModel.SelectedFolder;
            var selectedAvailableItems = SelectedAvailableItems.ToArray();
            var canModify = selectedAvailableItems.Any() && (selectedFolder?.CanModify ?? false);

            if (canModify)
            {
                canModify = NoNameConflicts(selectedFolder, selectedAvailableItems);
            }

            return canModify;
        }

        /// <summary>
        /// Names are compared case-insensitively, and a clash counts only when the Ids differ, so
        /// re-adding the same object is allowed. Example: the folder holds "Sales" with Id A;
        /// selecting "sales" with Id B gives false, and with Id A gives true. If an exception is
        /// thrown, it is logged and the value computed so far is returned.
        /// </summary>
        private bool NoNameConflicts(RepositoryFolderViewModel selectedFolder, IEnumerable<AvailableLibraryObjectViewModel> selectedAvailableItems)
        {
            var noNameConflicts = true;

            ExecuteSafely(
                () =>
                {
                    var selectedFolderObjectNames = selectedFolder.Children.OfType<RepositoryObjectViewModel>().ToUniqueDictionary(o => o.Name, StringComparer.InvariantCultureIgnoreCase);

                    // The loop stops at the first conflict.
                    for (var i = 0; noNameConflicts && i < selectedAvailableItems.Count(); i++)
                    {
                        var selectedAvailableItem = selectedAvailableItems.ElementAt(i);

                        if (selectedFolderObjectNames.TryGetValue(selectedAvailableItem.Name, out var existingObject))
                        {
                            noNameConflicts = selectedAvailableItem.Id == existingObject.Id;
                        }
                    }
                }
            );

            return noNameConflicts;
        }

        /// <summary>
        /// Serialize and save the selected library objects in the AvailableLibraryObjects collection.
        /// Places the LibraryObjects in the current folder of the Repository browser.
        /// </summary>
        private void AddObjectsToLibrary()
        {
            ExecuteSafely(
                () =>
                {
                    // Messages from earlier actions are cleared so only the results of this run
                    // are shown.
                    MessagePanelViewModel.Clear();

                    if (subscribeOnly)
                    {
                        MessagePanelViewModel.SetInfo("This screen only allows you to subscribe to library items.  To add items to the library, visit the main Library screen on the Insert tab.", true);
                    }
                    else if (NoNameConflicts(RepositoryViewModel.SelectedFolder, SelectedAvailableItems))
                    {
                        var api = IocContainer.Instance.Get<QuasaRiaServerApi>();
                        var parent = RepositoryViewModel.SelectedFolder;
                        var save = false;

                        foreach (var availableObject in SelectedAvailableItems)
                        {
                            var libraryObject = new RepositoryLibraryObject(availableObject.LibraryObject, availableObject.LibraryObjectProvider);
                            // Each object is saved separately, so one failure is reported and the
                            // rest are still saved.
                            var result = api.RepositoryObjects.Save(parent.Id.ToString(), libraryObject, null);

                            if (result.ResultOk)
                            {
                                // A successful save also marks the object as subscribed, so the
                                // next Save includes it in the report.
                                availableObject.InLibrary = true;
                                availableObject.IsSubscribed = true;
                                save = true;
                            }
                            else
                            {
                                MessagePanelWriter.SetMessageAndLog($"An unexpected error occurred while adding '{availableObject.Name}' to the library.", MessagePanelViewModel, result);
                            }
                        }

                        // The folder is refreshed once, after all saves, and only if at least one
                        // save succeeded.
                        if (save)
                        {
                            parent.Refresh(repositoryObjectFilter, repositoryObjectEnableCheck, RepositoryViewModel.SelectedFolderContents);
                        }
                    }
                }
            );
        }

        /// <summary>
        /// True only when the list is non-empty, every item is a library repository object, and
        /// every required dimension named in each item's descriptor resolves in the report's cube.
        /// Example: an item that requires a dimension the cube lacks makes the result false. The
        /// flag stops further schema lookups once it is false.
        /// </summary>
        private bool CanSubscribeToLibraryObjects(IEnumerable<RepositoryAttributesViewModel> items)
        {
            var metadataComplete = items.Any() && items.All(o => o is LibraryRepositoryObjectViewModel);

            if (metadataComplete)
            {
                report.AvailableDimensions();

                foreach (LibraryRepositoryObjectViewModel item in items)
                {
                    if (metadataComplete)
                    {
                        foreach (var requiredDimension in item.Descriptor.PropertyValue("LibraryObject.RequiredDimension"))
                        {
                            if (metadataComplete)
                            {
                                metadataComplete = report.Schema.GetDimension(report.CubeUniqueName, requiredDimension) != null;
                            }
                        }
                    }
                }
            }

            return metadataComplete;
        }

        private bool CanSubscribeToLibraryObjects()
        {
            return CanSubscribeToLibraryObjects(RepositoryViewModel.SelectedItems);
        }

        private void SubscribeToLibraryObjects(IEnumerable<RepositoryAttributesViewModel> items)
        {
            ExecuteSafely(
                () =>
                {
                    MessagePanelViewModel.Clear();
                    var api = IocContainer.Instance.Get<QuasaRiaServerApi>();
                    // Keyed by Id; ToDictionary throws if the same Id appears twice in the
                    // selection.
                    var newSubscriptions = items.OfType<LibraryRepositoryObjectViewModel>().ToDictionary(vm => vm.Id);
                    var duplicates = new List<LibraryRepositoryObjectViewModel>();

                    foreach (var libraryObject in newSubscriptions.Values)
                    {
                        // An item counts as a duplicate when a different available object with the
                        // same provider has the same name, ignoring case.
                        var conflict = AvailableLibraryObjects.Any(l => l.Id != libraryObject.Id
                                                                                 && l.Name.Equals(libraryObject.Name, StringComparison.OrdinalIgnoreCase)
                                                                                 && l.LibraryObjectProvider == libraryObject.LibraryObjectProvider);

                        if (conflict)
                        {
                            duplicates.Add(libraryObject);
                        }
                    }

                    var continueWithoutDuplicates = true;

                    if (duplicates.Any())
                    {
                        var factory = IocContainer.Instance.Get<UIFactory>();
                        var resultText = $"There are already items in the report with the same name: {Environment.NewLine}{Environment.NewLine}";
                        resultText += duplicates.OrderBy(e => e.LibraryObjectProvider).Select(e => $"{e.LibraryObjectProvider.ToDescription()}: '{e.Name}'").JoinNonNullOrWhitespace(Environment.NewLine);
                        resultText += $"{Environment.NewLine}{Environment.NewLine}Do you want to overwrite them?";
                        // Yes keeps the duplicates so they replace the existing items, No drops
                        // them from this run, and Cancel stops the whole subscription.
                        var selection = factory.ShowMessageBox(resultText, "Duplicate Items Detected", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);

                        if (selection == MessageBoxResult.Cancel)
                        {
                            continueWithoutDuplicates = false;
                        }
                        else if (selection == MessageBoxResult.No)
                        {
                            foreach (var duplicate in duplicates)
                            {
                                newSubscriptions.Remove(duplicate.Id);
                            }
                        }
                        else
                        {
                            //Overwrite
                        }
                    }

                    if (continueWithoutDuplicates)
                    {
                        // Descriptors are fetched only for the Ids still in the dictionary after
                        // the duplicate choice.
                        var libraryObjectsResult = api.RepositoryObjects.GetRepositoryObjectDescriptors(newSubscriptions.Keys.Select(k => k.ToString()), true);

                        if (libraryObjectsResult.ResultOk)
                        {
                            // The selection is copied to an array first, because
                            // SelectedAvailableItems filters on the IsSelected flag being cleared.
                            // Afterwards only the objects added below remain selected.
                            SelectedAvailableItems.ToArray().ForEach(a => a.IsSelected = false);

                            foreach (var libraryDescritor in libraryObjectsResult.Result)
                            {
                                // Maps the returned descriptor back to the selected browser item
                                // by Id; the item's name and provider are used for the replacement
                                // below.
                                var libraryDescriptor = newSubscriptions[libraryDescritor.Id];

                                var serializer = new GenericJsonSerializer<RepositoryLibraryObject>();
                                IEnumerable<Core.Validation.ValidationMessage> errorMessages = null;
                                var descriptor = SerializedObject.Deserialize<RepositoryLibraryObject>(libraryDescritor.Id.ToString(), libraryDescritor.Name, libraryDescritor.SerializedObject, serializer, out errorMessages);
                                var libraryObject = descriptor.WrappedObject;

                                // The repository name takes precedence, so an object renamed in
                                // the repository carries the new name into the report.
                                if (libraryObject.Name != descriptor.Name)
                                {
                                    libraryObject.Name = descriptor.Name;
                                }

                                var provider = LibraryPlugin.LibraryObjectProviderForObject(libraryObject);
                                // The new entry is marked as stored, selected and subscribed, so
                                // Save will include it.
                                var subscribedObject = new AvailableLibraryObjectViewModel(new AvailableLibraryObject(libraryObject, provider), false)
                                {
                                    InLibrary = true,
                                    IsSelected = true,
                                    IsSubscribed = true
                                };

                                // An existing entry with the exact same name and provider is
                                // replaced. This is how choosing Yes overwrites a duplicate.
                                var add = AvailableLibraryObjects.FirstOrDefault(av => av.Name == libraryDescriptor.Name && av.LibraryObjectProvider == libraryDescriptor.LibraryObjectProvider);

                                if (add != null)
                                {
                                    AvailableLibraryObjects.Remove(add);
                                }

                                AvailableLibraryObjects.Add(subscribedObject);
                            }
                        }
                        else
                        {
                            MessagePanelWriter.SetMessageAndLog("An unexpected error occurred while retrieving the library objects.", MessagePanelViewModel, libraryObjectsResult);
                        }
                    }
                }
            );
        }

        private void SubscribeToLibraryObjects()
        {
            SubscribeToLibraryObjects(RepositoryViewModel.SelectedItems);
        }

        /// <summary>
        /// Catches any exception from the action, logs it, and shows it in the message panel.
        /// Nothing is rethrown, so a failing command does not escape into the UI.
        /// </summary>
        private void ExecuteSafely(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                var message = "An unexpected error occurred while viewing the library.";

                IocContainer.Instance.Get<ILogger<LibraryViewModel>>().LogError(e, message);

                MessagePanelViewModel.SetError(new[] { e }, message);
            }
        }
    }
}

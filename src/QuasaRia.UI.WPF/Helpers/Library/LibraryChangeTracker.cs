/*
 * Detects which library-subscribed objects of an OLAP report were edited and lets the user choose,
 * per object, to push the edit to the library or unsubscribe. TrackChanges must run first to
 * snapshot clones of the subscribed objects. HandleChanges later compares live objects with those
 * snapshots by serialized JSON and shows a modal dialog of the differences. It then saves the
 * chosen library updates and finally syncs the report's LibraryPlugin subscriptions. Save problems
 * come back as LibrarySaveFailure entries rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.ApiClient;
using QuasaRia.Core.ApiClient.Models.RepositoryObjects;
using QuasaRia.Core.Collections.Dictionaries;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Library;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap.Library;
using QuasaRia.Core.Olap.Reports.Plugins;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Serialization;
using QuasaRia.Core.Serialization.Reports;
using QuasaRia.Core.Web;
using QuasaRia.UI.WPF.Helpers.MessagePanel;
using QuasaRia.UI.WPF.ViewModels.Library;
using QuasaRia.UI.WPF.ViewModels.Library.Changes;
using QuasaRia.UI.WPF.ViewModels.Messages;
using QuasaRia.UI.WPF.Views.Library;
using Newtonsoft.Json;

namespace QuasaRia.UI.WPF.Helpers.Library
{
    public class LibraryChangeTracker
    {
        private OlapReport report;
        /// <summary>
        /// Snapshots keyed by view model id; a repeated TrackChanges call overwrites an id's
        /// earlier snapshot.
        /// </summary>
        private Dictionary<Guid, ILibraryObject> libraryObjects = new Dictionary<Guid, ILibraryObject>();

        public LibraryChangeTracker(OlapReport report)
        {
            Contract.RequiresNotNull(report, nameof(report));
            this.report = report;
        }

        public void TrackChanges(IEnumerable<ILibraryObjectViewModel> libraryObjects)
        {
            Contract.RequiresNotNull(libraryObjects, nameof(libraryObjects));

            // Objects not subscribed from the library get no snapshot, so FindChangedObjects never
            // reports them. The clone keeps the snapshot from following later edits to the live
            // object.
            foreach (ILibraryObjectViewModel libraryObject in libraryObjects.Where(lo => lo.IsSubscribedFromLibrary))
            {
                this.libraryObjects[libraryObject.Id] = (ILibraryObject)libraryObject.LibraryObject.Clone();
            }
        }

        public IEnumerable<LibrarySaveFailure> HandleChanges(IEnumerable<ILibraryObjectViewModel> libraryObjects, MessagePanelViewModel messagePanelViewModel, LibraryObjectProvider libraryObjectProvider)
        {
            // Stays empty when nothing changed, when the dialog is cancelled or when no object is
            // marked for a library update.
            IEnumerable<LibrarySaveFailure> failures = Enumerable.Empty<LibrarySaveFailure>();
            var unsubscribed = new List<Guid>();

            IEnumerable<ChangedLibraryObject> changedObjects = this.FindChangedObjects(libraryObjects);
            if (changedObjects.Any())
            {
                ChangedLibraryObjectsView view = IocContainer.Instance.Get<ChangedLibraryObjectsView>();
                view.ViewModel.SetChangedObjects(changedObjects, libraryObjectProvider);

                // Choices apply only when the dialog is confirmed, with the view model's Validate
                // passed to ShowModalView. On cancel nothing is updated or unsubscribed, but the
                // subscription sync below still runs.
                if (IocContainer.Instance.Get<UIFactory>().ShowModalView(view, "Changed Library Items", view.ViewModel.Validate))
                {
                    // if any library objects need to be updated, update BEFORE saving the report.
                    IEnumerable<ChangedLibraryObjectViewModel> updates = view.ViewModel.ChangedObjects.Where(c => c.SubscriptionOption == SubscriptionOption.UpdateLibraryCopy);
                    if (updates.Any())
                    {
                        failures = this.UpdateLibraryObjects(updates.Select(o => o.ChangedObject), messagePanelViewModel, libraryObjectProvider);
                    }

                    foreach (ChangedLibraryObjectViewModel subscription in view.ViewModel.ChangedObjects.Where(c => c.SubscriptionOption == SubscriptionOption.Unsubscribe))
                    {
                        // First throws if the chosen id is not in libraryObjects.
                        ILibraryObjectViewModel libraryObject = libraryObjects.First(o => o.Id == subscription.Id);
                        libraryObject.IsSubscribedFromLibrary = false;
                        // The id is recorded before RegenerateLibraryObjectId, so the plugin is
                        // later told to unsubscribe the library id and not the new id that breaks
                        // the object's link to the library item.
                        unsubscribed.Add(libraryObject.Id);

                        libraryObject.RegenerateLibraryObjectId();
                    }
                }
            }

            // Runs whether or not the dialog was shown, so subscription changes made elsewhere are
            // registered even when nothing was edited.
            this.HandleSubscriptionChanges(libraryObjects, unsubscribed, this.report, libraryObjectProvider);

            return failures;
        }

        private void HandleSubscriptionChanges(IEnumerable<ILibraryObjectViewModel> viewModels, List<Guid> unsubscribed, OlapReport report, LibraryObjectProvider libraryObjectProvider)
        {
            LibraryPlugin libraryPlugin = report.PluginManager.GetIfExists<LibraryPlugin>();
            // The branch depends on whether any view models were passed at all, not on whether any
            // are still subscribed.
            if (viewModels.Any())
            {
                if (libraryPlugin == null)
                {
                    // GetIfExists returned null, so the plugin is requested through Get instead.
                    libraryPlugin = report.PluginManager.Get<LibraryPlugin>();
                }

                foreach (Guid nonsubscribed in unsubscribed)
                {
                    libraryPlugin.Unsubscribe(nonsubscribed);
                }

                foreach (ILibraryObjectViewModel viewModel in viewModels)
                {
                    // Only objects whose subscription status changed and that are now subscribed
                    // are added; dialog unsubscribes were handled by the loop above.
                    if (viewModel.SubscriptionStatusChanged
                        && viewModel.IsSubscribedFromLibrary)
                    {
                        libraryPlugin.Subscribe(viewModel.Id, libraryObjectProvider);
                    }
                }
            }
            else
            {
                // This report is no longer subscribed to anything, remove the plugin
                if (libraryPlugin != null)
                {
                    libraryPlugin.UnsubscribeAll(libraryObjectProvider);
                }
            }
        }

        private IEnumerable<ChangedLibraryObject> FindChangedObjects(IEnumerable<ILibraryObjectViewModel> changedLibraryObjects)
        {
            Contract.RequiresNotNull(changedLibraryObjects, nameof(changedLibraryObjects));
            var changes = new List<ChangedLibraryObject>();

            // Type names are written for each object, so objects of different concrete types with
            // equal properties still serialize differently.
            var serializer = new GenericJsonSerializer<ILibraryObject>(TypeNameHandling.Objects);
            foreach (ILibraryObjectViewModel lo in changedLibraryObjects)
            {
                ILibraryObject original;
                if (lo.IsSubscribedFromLibrary && this.libraryObjects.TryGetValue(lo.Id, out original))
                {
                    var context = new OlapResetNonPersistablesEventArgs(this.report, IocContainer.Instance.Get<QuasaRia.Core.Security.SecurityInfo.ISecurityInfo>());

                    // create a deep clone of the original library object
                    ILibraryObject originalObjectClone = (ILibraryObject)original.Clone();
                    // Both sides are reset on clones, so values that are not persisted cannot
                    // cause a false difference, and neither the snapshot nor the live object is
                    // modified.
                    LibraryPlugin.ResetLibraryObjectNonPersistables(originalObjectClone, context);
                    string serializedOriginalObject = serializer.Serialize(originalObjectClone);

                    // create a deep clone of the changed library object
                    ILibraryObject changedObjectClone = (ILibraryObject)lo.LibraryObject.Clone();
                    LibraryPlugin.ResetLibraryObjectNonPersistables(changedObjectClone, context);
                    string serializedChangedObject = serializer.Serialize(changedObjectClone);

                    // Exact string equality of the JSON decides the change; the recorded pair
                    // holds the snapshot and the live object, not the reset clones.
                    if (serializedOriginalObject != serializedChangedObject)
                    {
                        changes.Add(new ChangedLibraryObject(original, lo.LibraryObject));
                    }
                }
            }

            return changes;
        }

        private IEnumerable<LibrarySaveFailure> UpdateLibraryObjects(IEnumerable<ILibraryObject> changedLibraryObjects, MessagePanelViewModel messagePanelViewModel, LibraryObjectProvider libraryObjectProvider)
        {
            var failures = new List<LibrarySaveFailure>();

            QuasaRiaServerApi api = IocContainer.Instance.Get<QuasaRiaServerApi>();
            IEnumerable<string> ids = changedLibraryObjects.Select(l => l.Id.ToString());

            // One request fetches descriptors for all changed objects, and each descriptor
            // supplies the folder its object is saved back into.
            QuasaRiaServerApiResult<IEnumerable<RepositoryObjectDescriptorModel>> descriptorResult = api.RepositoryObjects.GetRepositoryObjectDescriptors(ids, false);
            if (descriptorResult.ResultOk)
            {
                // Use a dictionary for quick lookups
                Dictionary<Guid, RepositoryObjectDescriptorModel> descriptors = descriptorResult.Result.ToDictionary(l => l.Id);

                foreach (ILibraryObject libraryObject in changedLibraryObjects)
                {
                    try
                    {
                        var repositoryObject = new QuasaRia.Core.Olap.Library.RepositoryLibraryObject(libraryObject, libraryObjectProvider);
                        // An id missing from the descriptors throws here and is caught below,
                        // becoming a failure for that object only.
                        RepositoryObjectDescriptorModel descriptor = descriptors[libraryObject.Id];
                        QuasaRiaServerApiResult<NullApiResult> result = api.RepositoryObjects.Save(descriptor.FolderId.ToString(), repositoryObject, "Updated Library Object");
                        if (!result.ResultOk)
                        {
                            failures.Add(new LibrarySaveFailure(libraryObject, result));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Catching per object lets the remaining objects still be saved after one
                        // of them fails.
                        IocContainer.Instance.Get<IOldLogger>().Error<LibraryChangeTracker>($"An unexpected error occurred while update library object '{libraryObject.Name}'.", ex);
                        failures.Add(new LibrarySaveFailure(libraryObject, ex));
                    }
                }
            }
            else
            {
                // Nothing is saved and the returned list is empty, so this problem reaches the
                // user only through the message panel.
                MessagePanelWriter.SetMessageAndLog("An unexpected issue occurred while retrieving the library objects.", messagePanelViewModel, descriptorResult);
            }

            return failures;
        }
    }
}

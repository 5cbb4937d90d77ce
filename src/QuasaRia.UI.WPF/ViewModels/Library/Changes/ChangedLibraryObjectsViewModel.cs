/*
 * Holds the changed library objects the user must resolve, one ChangedLibraryObjectViewModel per
 * object, plus bulk commands that set every row's subscription choice at once. SetChangedObjects
 * fills the list from the server. One descriptor request finds which originals were deleted, then
 * a permission check per object decides whether that row may offer an update. Validate reports an
 * error while any row still holds Choose. Failures from either server call are reported through
 * MessagePanelWriter to MessagePanelViewModel.
 */
using QuasaRia.Core.ApiClient;
using QuasaRia.Core.ApiClient.Models.RepositoryObjects;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Library;
using QuasaRia.Core.Olap.Library;
using QuasaRia.Core.Security;
using QuasaRia.Core.Security.Permissions;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Validation;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.Helpers.Library;
using QuasaRia.UI.WPF.Helpers.MessagePanel;
using QuasaRia.UI.WPF.ViewModels.Messages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace QuasaRia.UI.WPF.ViewModels.Library.Changes
{
    public class ChangedLibraryObjectsViewModel : QuasaRiaViewModel
    {
        private bool canUpdateAllObjects = false;
        private bool canUnsubscribeAllObjects = false;

        public RelayCommand UpdateAllCommand { get; private set; }

        public RelayCommand UnsubscribeAllCommand { get; private set; }

        public bool CanUpdateAllObjects
        {
            get { return canUpdateAllObjects; }
            private set
            {
                if (canUpdateAllObjects != value)
                {
                    canUpdateAllObjects = value;
                    RaisePropertyChanged(() => CanUpdateAllObjects);
                }
            }
        }

        public bool CanUnsubscribeAllObjects
        {
            get { return canUnsubscribeAllObjects; }
            private set
            {
                if (canUnsubscribeAllObjects != value)
                {
                    canUnsubscribeAllObjects = value;
                    RaisePropertyChanged(() => CanUnsubscribeAllObjects);
                }
            }
        }

        public ObservableCollection<ChangedLibraryObjectViewModel> ChangedObjects { get; } = new ObservableCollection<ChangedLibraryObjectViewModel>();
        public MessagePanelViewModel MessagePanelViewModel { get; } = new MessagePanelViewModel();

        public ChangedLibraryObjectsViewModel()
        {
            var claimType = new QuasaRia.Core.Security.ClaimTypes.ClaimTypes().Unsecured;

            // Update All can run only while CanUpdateAllObjects is true, which SetChangedObjects
            // sets for more than one object and clears on any permission failure.
            UpdateAllCommand = new RelayCommand("Update All Objects", claimType,
                p => { UpdateAllObjects(); },
                p => CanUpdateAllObjects
            );

            UnsubscribeAllCommand = new RelayCommand("Unsubscribe All Objects", claimType,
                p => { UnsubscribeAllObjects(); },
                null
            );
        }

        public void SetChangedObjects(IEnumerable<ChangedLibraryObject> changedObjects, LibraryObjectProvider libraryObjectProvider)
        {
            var api = IocContainer.Instance.Get<QuasaRiaServerApi>();
            var securityInfo = IocContainer.Instance.Get<ISecurityInfo>();
            // With zero or one object both bulk flags end up false.
            var hasMultipleObjects = changedObjects.Count() > 1;

            CanUpdateAllObjects = hasMultipleObjects;
            CanUnsubscribeAllObjects = hasMultipleObjects;
            var deletedObjects = new Dictionary<Guid, RepositoryObjectDescriptorModel>();

            // The ids are sent as strings in a single request; if it fails, no rows are added and
            // the bulk flags keep the values just set.
            var result = api.RepositoryObjects.GetRepositoryObjectDescriptors(changedObjects.Select(c => c.OriginalObject.Id.ToString()), false);
            
            if (result.ResultOk)
            {
                // Only descriptors marked Deleted are kept, keyed by Id, so each changed object
                // can be looked up in the loop below.
                deletedObjects = result.Result.Where(d => d.Deleted).ToDictionary(d => d.Id);
                foreach (var changed in changedObjects)
                {
                    var canUpdateLibraryObject = false;
                    var permission = api.Permissions.HasPermission(securityInfo.UserId, changed.OriginalObject.Id, PermissionType.CreateModify);
                    if (permission.ResultOk)
                    {
                        canUpdateLibraryObject = permission.Result;
                    }
                    else
                    { 
                        MessagePanelWriter.SetMessageAndLog($"An unexpected error occurred while retrieving the permissions for '{changed.OriginalObject.Name}'", MessagePanelViewModel, permission);
                        canUpdateLibraryObject = false;
                        // One failed permission check disables Update All for the whole list, and
                        // the affected row is treated as not updatable.
                        CanUpdateAllObjects = false;
                    }
                    
                    var isDeleted = deletedObjects.ContainsKey(changed.OriginalObject.Id);
                    // The flag is set after construction, so the row first builds an
                    // Unsubscribe-only list and then, if the flag is true, rebuilds it with Choose
                    // selected; an object whose original was deleted never offers an update, even
                    // with permission.
                    var vm = new ChangedLibraryObjectViewModel(changed, libraryObjectProvider) { CanUpdateLibraryObject = canUpdateLibraryObject && !isDeleted };
                    // Rows are appended without clearing ChangedObjects first.
                    ChangedObjects.Add(vm);
                }
            }
            else
            {
                MessagePanelWriter.SetMessageAndLog("Could not retrieve the library items from QuasaRia Server", MessagePanelViewModel, result);
            }
        }

        public IEnumerable<ValidationMessage> Validate()
        {
            var validationMessages = new List<ValidationMessage>();
            // A single error covers every undecided row; the result is empty when all rows are
            // resolved, including when ChangedObjects is empty.
            if (ChangedObjects.Any(co => co.SubscriptionOption == SubscriptionOption.Choose))
            {
                validationMessages.Add(new ValidationMessage
                {
                    Level = ValidationLevel.Error,
                    Message = "You must decide what you want to do, for each item from the library that has been edited."
                });
            }

            return validationMessages;
        }

        private void UnsubscribeAllObjects()
        {
            ChangedObjects.ForEach(c => c.SubscriptionOption = SubscriptionOption.Unsubscribe);
        }

        private void UpdateAllObjects()
        {
            // Rows without update rights fall back to Unsubscribe, so after this no row is left on
            // Choose.
            ChangedObjects.ForEach(c => c.SubscriptionOption = c.CanUpdateLibraryObject ? SubscriptionOption.UpdateLibraryCopy : SubscriptionOption.Unsubscribe);
        }
    }
}

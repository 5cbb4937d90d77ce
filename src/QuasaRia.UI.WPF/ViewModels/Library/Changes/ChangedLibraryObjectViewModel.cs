/*
 * Wraps one changed library object as a list row, exposing its name and id and a subscription
 * choice that is written straight back to the wrapped ChangedLibraryObject. The choices offered
 * depend on CanUpdateLibraryObject. The constructor builds the list with that flag false. Setting
 * the flag later rebuilds the list and resets the current choice to its first entry.
 */
using QuasaRia.Core.Library;
using QuasaRia.Core.Olap.Library;
using QuasaRia.Core.Validation;
using QuasaRia.UI.WPF.Helpers.Library;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace QuasaRia.UI.WPF.ViewModels.Library.Changes
{
    public class ChangedLibraryObjectViewModel : QuasaRiaViewModel
    {
        private ChangedLibraryObject changedObject;
        private bool canUpdateLibraryObject;

        public LibraryObjectProvider LibraryObjectProvider { get; }
        public string Name => changedObject.ChangedObject.Name;
        public Guid Id => changedObject.ChangedObject.Id;
        public ILibraryObject ChangedObject => changedObject.ChangedObject;

        public SubscriptionOption SubscriptionOption 
        {
            get { return changedObject.SubscriptionOption; }
            set
            {
                if (SubscriptionOption != value)
                {
                    changedObject.SubscriptionOption = value;
                    RaisePropertyChanged(() => SubscriptionOption);
                }
            }
        }

        public bool CanUpdateLibraryObject
        {
            get { return canUpdateLibraryObject; }
            set
            {
                if (canUpdateLibraryObject != value)
                {
                    canUpdateLibraryObject = value;
                    // Clearing first matters because RefreshSubscriptionOptions only appends;
                    // without it Unsubscribe would appear twice after the flag changes.
                    SubscriptionOptions.Clear();
                    RefreshSubscriptionOptions();
                    RaisePropertyChanged(() => CanUpdateLibraryObject);
                }
            }
        }

        public ObservableCollection<SubscriptionOption> SubscriptionOptions { get; } = new ObservableCollection<SubscriptionOption>();

        public ChangedLibraryObjectViewModel(ChangedLibraryObject changedObject, LibraryObjectProvider libraryObjectProvider)
        {
            this.changedObject = changedObject;
            LibraryObjectProvider = libraryObjectProvider;

            RefreshSubscriptionOptions();
        }

        private void RefreshSubscriptionOptions()
        {
            // The order of the adds sets the default: with update rights the list is Choose,
            // UpdateLibraryCopy, Unsubscribe and First() picks Choose, so the user must decide;
            // without them only Unsubscribe is offered and it becomes the selection.
            if (canUpdateLibraryObject)
            {
                SubscriptionOptions.Add(SubscriptionOption.Choose);
                SubscriptionOptions.Add(SubscriptionOption.UpdateLibraryCopy);
            }

            SubscriptionOptions.Add(SubscriptionOption.Unsubscribe);
            SubscriptionOption = SubscriptionOptions.First();
        }
    }
}

/*
 * Wraps one library object offered in a subscription dialog. It exposes the object's identity and
 * provider through the underlying AvailableLibraryObject and keeps the dialog's choices as
 * bindable flags. The subscription state at dialog open is fixed in the constructor and compared
 * with the current IsSubscribed, so newly subscribed objects can be told apart.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Library;
using QuasaRia.Core.Olap.Library;
using System;

namespace QuasaRia.UI.WPF.ViewModels.Library
{
    public class AvailableLibraryObjectViewModel : QuasaRiaViewModel
    {
        /// <summary>
        /// Fixed at construction and read only by IsNewlySubscribed.
        /// </summary>
        private bool wasSubscribedAtDialogOpen;
        private bool isSelected;
        private bool isSubscribed;
        private bool inLibrary;
        private bool hasSubscriptionChanges;
        private bool libraryObjectAddedToAvailableObjects;

        public AvailableLibraryObjectViewModel(AvailableLibraryObject availableLibraryObject, bool wasSubscribedAtDialogOpen)
        {
            // Every delegating property below dereferences this object. Id, Name and the provider
            // also go through its LibraryObject or Subscription.
            Contract.RequiresNotNull(availableLibraryObject, nameof(availableLibraryObject));
            this.AvailableLibraryObject = availableLibraryObject;
            this.wasSubscribedAtDialogOpen = wasSubscribedAtDialogOpen;
        }

        public AvailableLibraryObject AvailableLibraryObject { get; private set; }

        public Guid Id
        {
            get { return this.AvailableLibraryObject.LibraryObject.Id; }
        }

        public string Name
        {
            get { return this.AvailableLibraryObject.LibraryObject.Name; }
        }

        public LibraryObjectProvider LibraryObjectProvider
        {
            // The provider comes from the subscription, not from the library object itself.
            get { return this.AvailableLibraryObject.Subscription.LibraryObjectProvider; }
        }

        public string LibraryObjectProviderDisplayName
        {
            get { return this.LibraryObjectProvider.GetDisplayName(); }
        }

        public ILibraryObject LibraryObject
        {
            get { return this.AvailableLibraryObject.LibraryObject; }
        }

        public LibrarySubscription Subscription
        {
            get { return this.AvailableLibraryObject.Subscription; }
        }

        public bool IsSelected
        {
            get { return this.isSelected; }
            set
            {
                if (this.isSelected != value)
                {
                    this.isSelected = value;
                    this.RaisePropertyChanged(() => this.IsSelected);
                }
            }
        }

        /// <summary>
        /// Starts false whatever wasSubscribedAtDialogOpen holds, because the field is not seeded
        /// from it.
        /// </summary>
        public bool IsSubscribed
        {
            get { return this.isSubscribed; }
            set
            {
                if (this.isSubscribed != value)
                {
                    this.isSubscribed = value;
                    this.hasSubscriptionChanges = value;
                    this.RaisePropertyChanged(() => this.IsSubscribed);
                }
            }
        }

        public bool InLibrary
        {
            get { return this.inLibrary; }
            set
            {
                if (this.inLibrary != value)
                {
                    this.inLibrary = value;
                    this.RaisePropertyChanged(() => this.InLibrary);
                }
            }
        }

        public bool LibraryObjectAddedToAvailableObjects
        {
            get { return this.libraryObjectAddedToAvailableObjects; }
            set
            {
                if (this.libraryObjectAddedToAvailableObjects != value)
                {
                    this.libraryObjectAddedToAvailableObjects = value;
                    this.RaisePropertyChanged(() => this.LibraryObjectAddedToAvailableObjects);
                }
            }
        }

        public bool IsNewlySubscribed
        {
            // True only for an object subscribed now but not when the dialog opened. An object
            // opened unsubscribed and then checked gives true. One already subscribed at open
            // gives false even while it stays checked.
            get { return this.IsSubscribed && !this.wasSubscribedAtDialogOpen; }
        }
    }
}

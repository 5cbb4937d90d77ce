/*
 * Holds three lists of repository objects that need the user's attention: deleted, modified and
 * missing. Each list comes with its heading, and the class also holds an icon source. SetObjects
 * empties all three ObservableCollections and refills them, wrapping each descriptor in the row
 * view model for its list. The Has flags are computed from the collections each time they are
 * read. The headings are built from ObjectTypes, which the constructor sets, so the messages have
 * text before any binding reads them.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using QuasaRia.Core.ApiClient.Models.RepositoryObjects;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using Humanizer;
using System.Linq;

namespace QuasaRia.UI.WPF.ViewModels.Repository.ModifiedObjects
{
    public class ModifiedObjectsViewModel : QuasaRiaViewModel
    {
        #region Instance variables

        private string objectTypes;
        private string objectIconSource;
        private string deletedObjectsMessage;
        private string modifiedObjectsMessage;
        private string missingObjectsMessage;

        #endregion

        #region Properties

        /// <summary>
        /// Setting the type noun rebuilds all three headings, e.g. "Reports" gives "The following
        /// reports have been deleted in QuasaRia:". The headings are written to fields, so no change
        /// notification is raised for them; set ObjectTypes before binding. A null value throws.
        /// </summary>
        public string ObjectTypes
        {
            get { return this.objectTypes; }
            set
            {
                if (this.objectTypes != value)
                {
                    this.objectTypes = value;
                    // Humanize splits PascalCase and the casing argument lowercases the result.
                    // For example, "Objects" gives "objects" and "LibraryObjects" gives "library
                    // objects".
                    var objectTypesPublicName = this.objectTypes.Humanize(LetterCasing.LowerCase);
                    this.deletedObjectsMessage = "The following " + objectTypesPublicName + " have been deleted in QuasaRia:";
                    this.modifiedObjectsMessage = "The following " + objectTypesPublicName + " have been modified in QuasaRia:";
                    this.missingObjectsMessage = "The following " + objectTypesPublicName + " cannot be found in your repository:";

                    this.RaisePropertyChanged(() => this.ObjectTypes);
                }
            }
        }

        public string ObjectIconSource
        {
            get { return this.objectIconSource; }
            set
            {
                if (this.objectIconSource != value)
                {
                    this.objectIconSource = value;
                    this.RaisePropertyChanged(() => this.ObjectIconSource);
                }
            }
        }

        /// <summary>
        /// Assigning this directly replaces the text built from ObjectTypes. The replacement lasts
        /// until ObjectTypes is set to a different value, which rebuilds all three headings.
        /// </summary>
        public string ModifiedObjectsMessage
        {
            get { return this.modifiedObjectsMessage; }
            set
            {
                if (this.modifiedObjectsMessage != value)
                {
                    this.modifiedObjectsMessage = value;
                    this.RaisePropertyChanged(() => this.ModifiedObjectsMessage);
                }
            }
        }

        public string DeletedObjectsMessage
        {
            get { return this.deletedObjectsMessage; }
            set
            {
                if (this.deletedObjectsMessage != value)
                {
                    this.deletedObjectsMessage = value;
                    this.RaisePropertyChanged(() => this.DeletedObjectsMessage);
                }
            }
        }

        public string MissingObjectsMessage
        {
            get { return this.missingObjectsMessage; }
            set
            {
                if (this.missingObjectsMessage != value)
                {
                    this.missingObjectsMessage = value;
                    this.RaisePropertyChanged(() => this.MissingObjectsMessage);
                }
            }
        }

        /// <summary>
        /// Evaluated on each read. SetObjects raises no notification for these flags, so they
        /// reflect the collections only at the moment a binding reads them.
        /// </summary>
        public bool HasDeletedObjects
        {
            get { return this.DeletedObjects.Any(); }
        }

        public bool HasModifiedObjects
        {
            get { return this.ModifiedObjects.Any(); }
        }

        public bool HasMissingObjects
        {
            get { return this.MissingObjects.Any(); }
        }

        /// <summary>
        /// Get-only and created once, so bindings always hold the same instance. SetObjects refills
        /// the collection rather than replacing it, and each Clear and Add raises
        /// CollectionChanged.
        /// </summary>
        public ObservableCollection<DeletedObjectViewModel> DeletedObjects { get; } = new ObservableCollection<DeletedObjectViewModel>();

        public ObservableCollection<ModifiedObjectViewModel> ModifiedObjects { get; } = new ObservableCollection<ModifiedObjectViewModel>();

        public ObservableCollection<MissingObjectViewModel> MissingObjects { get; } = new ObservableCollection<MissingObjectViewModel>();

        #endregion

        #region Constructor

        /// <summary>
        /// Goes through the setter so that the three headings get built. This works because the
        /// field starts null, so the check null != "Objects" passes.
        /// </summary>
        public ModifiedObjectsViewModel()
        {
            this.ObjectTypes = "Objects";
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the objects available
        /// </summary>
        public void SetObjects(IEnumerable<RepositoryObjectDescriptorModel> deletedObjects, IEnumerable<RepositoryObjectDescriptorModel> modifiedObjects, IEnumerable<RepositoryObjectDescriptorModel> missingObjects)
        {
            // Empty sequences are accepted and simply leave the matching collection empty.
            Contract.RequiresNotNull(deletedObjects, "deletedObjects");
            Contract.RequiresNotNull(modifiedObjects, "modifiedObjects");
            Contract.RequiresNotNull(missingObjects, "missingObjects");

            // All three lists are cleared before any is refilled, so rows from an earlier call
            // never mix with the new ones. Duplicate descriptors in an input produce duplicate
            // rows.
            this.DeletedObjects.Clear();
            this.ModifiedObjects.Clear();
            this.MissingObjects.Clear();

            // Each row's base constructor calls RepositoryObjectViewModel.Create. A descriptor of
            // an unmapped type therefore throws partway through, leaving the collections partly
            // filled.
            deletedObjects.ForEach(d => this.DeletedObjects.Add(new DeletedObjectViewModel(d)));
            modifiedObjects.ForEach(m => this.ModifiedObjects.Add(new ModifiedObjectViewModel(m)));
            missingObjects.ForEach(m => this.MissingObjects.Add(new MissingObjectViewModel(m)));
        }

        #endregion
    }
}

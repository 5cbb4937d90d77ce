/*
 * A base view model that wraps an IRepositoryAttributes record for display and editing. Name and
 * Version are copied into local fields at construction, so they can change and raise
 * notifications, while Id, ModifiedBy, the dates and the deletion data are read live from the
 * wrapped record. Subclasses supply the type, the permission flags, deletion and the storage side
 * of a rename. Rename runs the subclass's DoRename first and only then updates the local Name and
 * Version. IsCut and IsEnabled combine so that a cut item always reads as disabled.
 */
using System;
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Repository;

namespace QuasaRia.UI.WPF.ViewModels.Repository
{
    public abstract class RepositoryAttributesViewModel : QuasaRiaViewModel, INameable
    {
        private          IRepositoryAttributes attributes;
        private          bool                  isSelected;
        private          string                name;
        private          int                   version;
        private          bool                  isCut;
        /// <summary>
        /// Starts true, so an item is enabled unless it is explicitly disabled or cut.
        /// </summary>
        private          bool                  isEnabled = true;

        public abstract string Type { get; }
        public abstract bool CanModify { get; }
        public abstract bool CanChangePermissions { get; }
        public abstract bool Delete(bool showConfirmationMessage = true);

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                // Raises a change notification only when the value actually differs.
                if (value != isSelected)
                {
                    isSelected = value;
                    this.RaisePropertyChanged(() => IsSelected);
                }
            }
        }

        public IRepositoryAttributes Attributes
        {
            get => attributes;
        }
        public Guid Id
        {
            // Read live from the wrapped record, so a GenerateNewId call shows up here at once,
            // although no notification is raised for it.
            get => attributes.Id;
        }
        public string Name
        {
            get => name;
            set
            {
                if (name != value)
                {
                    name = value;
                    this.RaisePropertyChanged(() => Name);
                }
            }
        }
        public string ModifiedBy
        {
            get => attributes.ModifiedBy;
        }
        public DateTime DateModified
        {
            get => attributes.DateModified.ToLocalTime();
        }
        public bool Deleted
        {
            get => attributes.Deleted;
        }
        public string DeletedBy
        {
            get => attributes.DeletedBy;
        }
        public string DateDeleted
        {
            // Gives an empty string when the record has no deletion date, so the display shows a
            // blank rather than a default date.
            get => attributes.DateDeleted.HasValue
                       ? attributes.DateDeleted.Value.ToLocalTime().ToShortDateAndTimeString()
                       : string.Empty;
        }
        public int Version
        {
            get => version;
            set
            {
                if (version != value)
                {
                    version = value;
                    this.RaisePropertyChanged(() => Version);
                }
            }
        }
        public bool IsCut
        {
            get => isCut;
            set
            {
                if (isCut != value)
                {
                    isCut = value;
                    this.RaisePropertyChanged(() => IsCut);
                    // IsEnabled depends on IsCut, so both bindings must be told.
                    this.RaisePropertyChanged(() => IsEnabled);
                }
            }
        }
        public bool IsEnabled
        {
            // With isEnabled true and IsCut true, this returns false; clearing the cut restores
            // the stored flag.
            get => isEnabled && !IsCut;
            set
            {
                // Compares against the backing field, so setting this while the item is cut
                // changes the stored flag but the visible value stays false.
                if (isEnabled != value)
                {
                    isEnabled = value;
                    this.RaisePropertyChanged(() => IsEnabled);
                }
            }
        }

        /// <summary>
        /// DoRename runs first, so if it throws, Name and Version keep their old values; on success
        /// the local version goes up by one, for example from 3 to 4, while attributes.Version is
        /// not touched here.
        /// </summary>
        public virtual void Rename(string newName)
        {
            this.DoRename(newName);
            Name = newName;
            this.Version += 1;
        }

        protected abstract void DoRename(string newName);

        public void GenerateNewId()
        {
            // Writes straight to the shared attributes object, and Id reads it back from there.
            Attributes.Id = Guid.NewGuid();
        }

        public RepositoryAttributesViewModel(IRepositoryAttributes attributes)
        {
            Contract.RequiresNotNull(attributes, nameof(attributes));

            this.attributes = attributes;
            // These are copied once, and later changes to attributes.Name or attributes.Version do
            // not reach these fields.
            this.name       = attributes.Name;
            this.version    = attributes.Version;
        }
    }
}

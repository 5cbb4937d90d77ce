/*
 * Edits a BucketingDimension together with an ordered list of BucketMemberViewModel items. The
 * name is held locally; each non-blank rename writes the dimension's UniqueName and asks every
 * member to rebuild its own, while Caption and NullValues write straight through to the dimension.
 * The constructor builds the add, remove and reorder commands; subclasses supply AddNewMember and
 * so choose the member type. Mutating work and validation run through ExecuteSafely, which clears
 * the message panel first, then logs any exception and shows it in the panel instead of letting it
 * propagate. Library subscription is read once at construction, so SubscriptionStatusChanged can
 * report whether the user toggled it.
 */
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Bucketing;
using QuasaRia.Core.Olap.Elements.Members.Bucketing;
using QuasaRia.Core.Olap.Library;
using QuasaRia.Core.Olap.Reports.Plugins;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.Core.Validation;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.ViewModels.Library;
using QuasaRia.UI.WPF.ViewModels.Messages;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace QuasaRia.UI.WPF.ViewModels.Bucketing
{
    public abstract class BucketingDimensionViewModel : QuasaRiaViewModel, INameable, IDataErrorInfo, ILibraryObjectViewModel
    {

        /// <summary>
        /// Shared by every ExecuteSafely call and cleared at the start of each, so it shows only
        /// the latest failure.
        /// </summary>
        public MessagePanelViewModel MessagePanelViewModel { get; } = new MessagePanelViewModel();

        private BucketMemberViewModel selectedMember;

        private bool isSelected;

        private string name;

        /// <summary>
        /// Snapshot of the subscription state taken in the constructor and compared against
        /// isSubscribedFromLibrary.
        /// </summary>
        protected bool wasOriginallySubscribed;

        protected bool isSubscribedFromLibrary;

        public BucketingDimension Dimension { get; private set; }

        /// <summary>
        /// Collection order is the order members are validated and saved, and the order the move
        /// commands change.
        /// </summary>
        public ObservableCollection<BucketMemberViewModel> Members { get; } = new ObservableCollection<BucketMemberViewModel>();

        public BucketMemberViewModel SelectedMember
        {
            get { return selectedMember; }
            set
            {
                if (selectedMember != value)
                {
                    selectedMember = value;
                    this.RaisePropertyChanged(() => this.SelectedMember);
                    // HasSelectedMember is derived from the selection, so it is raised alongside
                    // it; the move commands' can-execute checks depend on both.
                    this.RaisePropertyChanged(() => this.HasSelectedMember);
                }
            }
        }

        public bool HasSelectedMember => selectedMember != null;

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected != value) {
                    isSelected = value;
                    this.RaisePropertyChanged(() => this.IsSelected);
                }
            }
        }

        public string Name
        {
            get { return name; }
            set
            {
                var newName = value?.RemoveInvalidCharacters() ?? string.Empty;
                if (name != newName)
                {
                    NameValidationMessage = string.IsNullOrWhiteSpace(newName) ? "Name is blank." : null;
                    name = newName;
                    // Runs after the field is assigned because RenameMembers reads this.name, and
                    // before the notifications, so listeners already see the members' updated
                    // unique names.
                    this.RenameMembers();
                    this.RaisePropertyChanged(() => this.Name);
                    // UniqueName is derived from Name and has no setter, so it must be raised by
                    // hand here.
                    this.RaisePropertyChanged(() => this.UniqueName);
                    this.RaisePropertyChanged(() => this.NameValidationMessage);
                    this.RaisePropertyChanged(() => this.Error);
                    this.RaisePropertyChanged(() => this.HasError);
                }
            }
        }

        public string NameValidationMessage { get; protected set; }

        /// <summary>
        /// A null Name gives a null UniqueName rather than an empty bracketed one.
        /// </summary>
        public string UniqueName => Name?.EnsureSquareBrackets();

        public string Caption
        {
            get { return Dimension.Caption; }
            set
            {
                if (this.Caption != value)
                {
                    CaptionValidationMessage = string.IsNullOrWhiteSpace(value) ? "Caption is blank." : null;
                    Dimension.Caption = value;
                    this.RaisePropertyChanged(() => this.Caption);
                    this.RaisePropertyChanged(() => this.CaptionValidationMessage);
                    this.RaisePropertyChanged(() => this.Error);
                    this.RaisePropertyChanged(() => this.HasError);
                }
            }
        }

        /// <summary>
        /// Write-through to the dimension; no validation applies to this value.
        /// </summary>
        public NullValueHandling NullValues
        {
            get { return this.Dimension.NullValues; }
            set
            {
                if (this.Dimension.NullValues != value)
                {
                    this.Dimension.NullValues = value;
                    this.RaisePropertyChanged(() => this.NullValues);
                }
            }
        }

        public string CaptionValidationMessage { get; protected set; }

        public bool AdvancedFeaturesEnabled { get; set; }

        public RelayCommand AddNewMemberCommand { get; private set; }

        public RelayCommand RemoveMemberCommand { get; private set; }

        public RelayCommand MoveMemberUpCommand { get; private set; }

        public RelayCommand MoveMemberDownCommand { get; private set; }

        public bool HasError => !string.IsNullOrWhiteSpace(this.Error);

        public virtual string Error => new[] { NameValidationMessage, CaptionValidationMessage }.JoinNonNullOrWhitespace(Environment.NewLine);

        public Guid Id => this.Dimension.Id;

        /// <summary>
        /// True if the report is subscribed to the library version of this dimension; false otherwise.
        /// </summary>
        public bool IsSubscribedFromLibrary
        {
            get { return this.isSubscribedFromLibrary; }
            set
            {
                if (IsSubscribedFromLibrary != value)
                {
                    isSubscribedFromLibrary = value;
                    this.RaisePropertyChanged(() => this.IsSubscribedFromLibrary);
                }
            }
        }

        /// <summary>
        /// True only when the current state differs from the loaded one: subscribed at load and
        /// then unticked gives true, while ticking it back gives false again.
        /// </summary>
        public bool SubscriptionStatusChanged => this.wasOriginallySubscribed != this.isSubscribedFromLibrary;

        public ILibraryObject LibraryObject => Dimension;

        public virtual string this[string columnName] => columnName == "Name" ? NameValidationMessage : columnName == "Caption" ? CaptionValidationMessage : null;

        public BucketingDimensionViewModel(BucketingDimension dimension, OlapReport report)
        {
            Contract.RequiresNotNull(dimension, nameof(dimension));

            Dimension = dimension;

            // Taken from the dimension's Name, not its UniqueName; validation messages stay null
            // until Name or Caption is set.
            name = dimension.Name;

            // All four commands are created with this same claim value.
            string unsecured = new ClaimTypes().Unsecured;
            AddNewMemberCommand = new RelayCommand("Add Member", unsecured, p => this.AddNewMember());
            // Removal acts on the command parameter, not on SelectedMember, and is enabled
            // whenever a parameter is supplied.
            RemoveMemberCommand = new RelayCommand("Remove Member", unsecured, p => this.RemoveMember(p), p => p != null);
            // Both move commands act only on SelectedMember. HasSelectedMember is checked first,
            // so a null selection is never passed to CanMoveUp or CanMoveDown.
            MoveMemberUpCommand = new RelayCommand("Move Up", unsecured, p => this.MoveMemberUp(), p => this.CanMoveMemberUp());
            MoveMemberDownCommand = new RelayCommand("Move Down", unsecured, p => this.MoveMemberDown(), p => this.CanMoveMemberDown());

            // The report is used only for this lookup and is not stored.
            isSubscribedFromLibrary = LibraryPlugin.IsSubscribed(dimension.Id, report);
            wasOriginallySubscribed = isSubscribedFromLibrary;
        }

        public virtual IEnumerable<ValidationMessage> Validate()
        {
            var result = new List<ValidationMessage>();
            // If a check throws, the messages gathered so far are still returned and the exception
            // appears in the message panel.
            this.ExecuteSafely(() =>
            {
                if (string.IsNullOrWhiteSpace(Name))
                {
                    result.Add(new ValidationMessage
                    {
                        Level = ValidationLevel.Error,
                        Message = "A bucketing dimension is missing a name.",
                        ValidatedObject = this
                    });
                }

                if (string.IsNullOrWhiteSpace(Caption))
                {
                    result.Add(new ValidationMessage
                    {
                        Level = ValidationLevel.Error,
                        Message = "A bucketing dimension is missing a caption.",
                        ValidatedObject = this
                    });
                }

                // Member messages follow the dimension's own, in member order.
                foreach (var member in this.Members)
                {
                    result.AddRange(member.Validate());
                }

                // Blank names are skipped because each member already reports them. The comparison
                // ignores case, so "Low" and "low" collide, and any number of duplicates yields
                // this one message.
                if (this.Members.Select(m => m.Name).Where(n => !string.IsNullOrWhiteSpace(n)).FindDuplicates(StringComparison.OrdinalIgnoreCase).Any())
                {
                    result.Add(new ValidationMessage
                    {
                        Level = ValidationLevel.Error,
                        Message = "Some buckets have the same name.",
                        ValidatedObject = this
                    });
                }

            });

            return result.AsEnumerable();
        }

        public virtual void Save()
        {
            this.ExecuteSafely(() =>
            {
                // The dimension's unique name is written before the members save, the same order
                // RenameMembers uses.
                this.Dimension.UniqueName = this.name.EnsureSquareBrackets();
                this.Members.ForEach(m => m.Save());
            });
        }

        public void RegenerateLibraryObjectId()
        {
            this.Dimension.RegenerateLibraryObjectId();
        }

        protected virtual void RemoveMember(object parameter)
        {
            this.ExecuteSafely(() =>
            {
                // A parameter that is not a BucketMemberViewModel throws an InvalidCastException
                // here, which ExecuteSafely catches and shows in the panel.
                var bucketMember = (BucketMemberViewModel)parameter;
                // Checked before removal: removing the selected member selects the first one left,
                // or null when the list is empty, which disables both move commands. Removing any
                // other member keeps the selection.
                var wasSelected = this.SelectedMember != null && bucketMember == this.SelectedMember;

                this.Members.Remove(bucketMember);

                if (wasSelected)
                {
                    this.SelectedMember = this.Members.FirstOrDefault();
                }
            });
        }

        protected virtual void RenameMembers()
        {
            this.ExecuteSafely(() =>
            {
                // Blank names are skipped, so the dimension keeps its last non-blank unique name
                // and the members are not renamed.
                if (!string.IsNullOrWhiteSpace(this.name))
                {
                    this.Dimension.UniqueName = this.name.EnsureSquareBrackets();
                    this.Members.ForEach(m => m.OnDimensionRenamed(this.name));
                }
            });
        }

        protected virtual void MoveMemberUp()
        {
            this.ExecuteSafely(() =>
            {
                // Wraps the single selected member in an array because MoveUp and MoveDown take a
                // set of items.
                this.Members.MoveUp(new[] { this.SelectedMember });
            });
        }

        private bool CanMoveMemberUp()
        {
            return this.HasSelectedMember && this.Members.CanMoveUp(new[] { this.SelectedMember });
        }

        protected virtual void MoveMemberDown()
        {
            this.ExecuteSafely(() =>
            {
                this.Members.MoveDown(new[] { this.SelectedMember });
            });
        }

        private bool CanMoveMemberDown()
        {
            return this.HasSelectedMember && this.Members.CanMoveDown(new[] { this.SelectedMember });
        }

        /// <summary>
        /// Subclasses create the concrete member view model and add it to Members.
        /// </summary>
        protected abstract void AddNewMember();

        protected void ExecuteSafely(Action action)
        {
            try
            {
                // Cleared before the action runs, so a successful action also removes the previous
                // error.
                MessagePanelViewModel.Clear();

                action();
            }
            catch (Exception ex)
            {
                // The logger is resolved from the container only when an exception occurs.
                Core.IoC.IocContainer.Instance.Get<Microsoft.Extensions.Logging.ILogger<BucketingDimensionViewModel>>().LogError(ex, "An unexpected error occurred when editing a bucket dimension.");

                MessagePanelViewModel.SetError(new List<Exception> { ex });
            }
        }

    }
}

/*
 * Abstract WPF view model for editing one variable dimension of an OLAP report: it holds member
 * view models in an observable list, edits the dimension's name and variant type, and writes the
 * member list back to the dimension on Save. Subclasses supply member creation through the two
 * abstract AddMember/AddNewVariableMember methods and set fcClipboardItemType. Validation runs per
 * property as values change and in full through Validate, and the results are exposed both as
 * message properties and through IDataErrorInfo for binding. Cut, copy and paste move members
 * through the clipboard under an identifier built from the item type and the dimension's unique
 * name, and pasted members are renamed and rebound to this dimension before being added.
 */
using QuasaRia.Core.Data;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Helpers;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Reports;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.Core.Security.ClaimTypes.ReportDesign.Variables;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Validation;
using QuasaRia.SharedClientServices;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Helpers.Clipboard;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.ViewModels.Library;
using QuasaRia.UI.WPF.ViewModels.Variables.VariableMembers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace QuasaRia.UI.WPF.ViewModels.Variables.VariableDimensions
{
    [Description("Variable Dimension")]
    public abstract class VariableDimensionViewModel : QuasaRiaViewModel, IDataErrorInfo, Core.CommonInterfaces.INameable, IDisposable
    {
        /// <summary>
        /// Prefix of the clipboard identifier; the full form is built in the Dimension setter.
        /// </summary>
        protected const string fcClipboardIDBase = "FCVariableMembers.";

        private VariableMemberViewModel selectedMember;
        protected Core.Reports.Olap.OlapReport report;
        private string validationMessage;
        private string nameValidationMessage;
        private string duplicateMemberNamesMessage;
        private string variantTypeValidationMessage;
        protected bool disposed;
        /// <summary>
        /// Recomputed only when Dimension is assigned, so it reflects whatever fcClipboardItemType
        /// held at that moment.
        /// </summary>
        protected string fcClipboardIdentifier;
        protected string fcClipboardItemType;
        private Dimension dimension;

        public abstract VariableMemberViewModel AddMember(IVariableMember member);

        public abstract void AddNewVariableMember();

        /// <summary>
        /// A lazy query over Members filtered on each member's IsSelected flag, so every
        /// enumeration reflects the current collection; callers that modify Members must snapshot
        /// it first.
        /// </summary>
        public IEnumerable<VariableMemberViewModel> SelectedMembers
        {
            get { return Members.Where(c => c.IsSelected); }
        }

        /// <summary>
        /// A fresh GUID per view model instance, not taken from the dimension, so two view models
        /// over the same dimension get different ids.
        /// </summary>
        public string DimensionId { get; }

        public Dimension Dimension
        {
            get { return dimension; }
            set
            {
                dimension = value;
                // For example, item type "X" and unique name "[Region]" give
                // "FCVariableMembers.X.[Region]"; a null dimension leaves the identifier ending in
                // "X.".
                fcClipboardIdentifier = fcClipboardIDBase + fcClipboardItemType + "." + dimension?.UniqueName;
            }
        }

        public ObservableCollection<VariableMemberViewModel> Members { get; }

        public bool HasSelectedMember
        {
            get { return SelectedMember != null; }
        }

        public VariableMemberViewModel SelectedMember
        {
            get { return selectedMember; }
            set
            {
                if (selectedMember != value)
                {
                    // The member being left is validated against the whole list before the switch,
                    // so its errors show up as soon as the user moves away from it.
                    if (selectedMember != null)
                    {
                        selectedMember.Validate(Members);
                    }

                    selectedMember = value;
                    RaisePropertyChanged(() => SelectedMember);
                    RaisePropertyChanged(() => HasSelectedMember);
                }
            }
        }

        public IEnumerable<VariantType> AvailableVariantTypes
        {
            get
            {
                // Builds a new list on each read containing every enum value except Unknown.
                List<VariantType> list = new List<VariantType>();
                foreach (VariantType vType in Enum.GetValues(typeof(VariantType)))
                {
                    if (vType != VariantType.Unknown)
                    {
                        list.Add(vType);
                    }
                }
                return list.AsEnumerable();
            }
        }

        public VariantType VariantType
        {
            get { return Dimension.VariantType; }
            set
            {
                if (VariantType != value)
                {
                    // The new type is stored only for a VariableDimension; for any other dimension
                    // nothing is stored, but validation and the change notification still run.
                    if (Dimension is Core.Olap.Elements.Dimensions.Variables.VariableDimension)
                    {
                        // The .NET data type is set together with the variant type so the two stay
                        // in step.
                        Dimension.DataSourceDataType = value.ToDotNetType();
                        Dimension.VariantType = value;
                    }

                    ValidateVariantType();
                    RaisePropertyChanged(() => VariantType);
                }
            }
        }

        public string Name
        {
            get { return Dimension.Name; }
            set
            {
                // Null becomes an empty string and invalid characters are stripped before
                // comparison, so setting a value that only differs by invalid characters causes no
                // change.
                string newName = ((value != null ? NameUtils.RemoveInvalidCharacters(value, NameUtils.InvalidCharacterSetCategory.Legacy) : null) ?? string.Empty);
                if (Name != newName)
                {
                    // The name is stored only through the dimension's unique name, wrapped by
                    // EnsureSquareBrackets; the checks that follow read Name back from Dimension.
                    Dimension.UniqueName = newName.EnsureSquareBrackets();
                    if (!string.IsNullOrWhiteSpace(Name))
                    {
                        //Update child member unique names as
                        //member names and uniquenames are generated from dimension name.
                        Members.ForEach(m => m.UpdateName(m.Name));
                    }

                    ValidateName();
                    RaisePropertyChanged(() => Name);
                    // Dimension is also raised because its unique name changed in place.
                    RaisePropertyChanged(() => Dimension);
                }
            }
        }

        public string NameValidationMessage
        {
            get { return nameValidationMessage; }
            set
            {
                if (nameValidationMessage != value)
                {
                    nameValidationMessage = value;
                    RaisePropertyChanged(() => NameValidationMessage);
                }
            }
        }

        public string DuplicateMemberNamesMessage
        {
            get { return duplicateMemberNamesMessage; }
            set
            {
                if (duplicateMemberNamesMessage != value)
                {
                    duplicateMemberNamesMessage = value;
                    RaisePropertyChanged(() => DuplicateMemberNamesMessage);
                }
            }
        }

        public string VariantTypeValidationMessage
        {
            get { return variantTypeValidationMessage; }
            set
            {
                if (variantTypeValidationMessage != value)
                {
                    variantTypeValidationMessage = value;
                    RaisePropertyChanged(() => VariantTypeValidationMessage);
                }
            }
        }

        public bool HasValidationErrors
        {
            get { return !string.IsNullOrWhiteSpace(ValidationMessage); }
        }

        public string ValidationMessage
        {
            get { return validationMessage; }
            set
            {
                if (validationMessage != value)
                {
                    validationMessage = value;
                    RaisePropertyChanged(() => ValidationMessage);
                    // HasValidationErrors is derived from ValidationMessage, so it is raised
                    // together with it.
                    RaisePropertyChanged(() => HasValidationErrors);
                }
            }
        }

        /// <summary>
        /// IDataErrorInfo object-level error; it holds the combined text from the last Validate
        /// call, not a fresh check.
        /// </summary>
        public virtual string Error
        {
            get { return ValidationMessage; }
        }

        public virtual bool IsSubscribedFromLibrary
        {
            get
            {
                return false;
            }
            set
            {
                // Types that don't override this property throw when it is set.
                throw new NotImplementedException("This variable type is not able to be put into the Library.");
            }
        }

        public virtual bool IsPartiallySubscribedFromLibrary
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// IDataErrorInfo per-property error used by WPF bindings; only Name and VariantType report
        /// anything, and any other column returns null, meaning no error.
        /// </summary>
        public virtual string this[string columnName]
        {
            get
            {
                string message = null;
                if (columnName == "Name")
                    message = NameValidationMessage;
                else if (columnName == "VariantType")
                    message = VariantTypeValidationMessage;

                return message;
            }
        }

        public RelayCommand AddNewMemberCommand { get; private set; }
        public RelayCommand DeleteMemberCommand { get; private set; }
        public RelayCommand MoveMemberUpCommand { get; private set; }
        public RelayCommand MoveMemberDownCommand { get; private set; }

        public VariableDimensionViewModel(Core.Reports.Olap.OlapReport report)
        {
            // The GUID is assigned here in the constructor.
            DimensionId = Guid.NewGuid().ToString();
            Members = new ObservableCollection<VariableMemberViewModel>();

            // Members is created before the report check, so the collection exists even if the
            // contract check throws.
            Core.Contracts.Contract.RequiresNotNull(report, "report");
            this.report = report;
            // Placeholder that subclasses are expected to replace; the clipboard identifier only
            // picks up the new value when Dimension is next assigned.
            fcClipboardItemType = "SET ME IN THE SUBCLASS";
            VariableClaimTypes claimTypes = new VariableClaimTypes();
            AddNewMemberCommand = new RelayCommand(
                    "Add Member",
                    claimTypes.AddVariableMember,
                    p => AddNewVariableMember(), null);
            DeleteMemberCommand = new RelayCommand(
                    "Delete Member",
                    claimTypes.DeleteVariableMember,
                    p => DeleteVariableMember((VariableMemberViewModel)p), p => HasSelectedMember);
            // Moving members uses the Unsecured claim, unlike adding and deleting.
            MoveMemberUpCommand = new RelayCommand(
                    "Move Up",
                    claimTypes.Unsecured,
                    p => MoveMemberUp(), p => CanMoveMemberUp());
            MoveMemberDownCommand = new RelayCommand(
                    "Move Down",
                    claimTypes.Unsecured,
                    p => MoveMemberDown(), p => CanMoveMemberDown());
        }

        public VariableDimensionViewModel(Core.Reports.Olap.OlapReport report, Dimension dimension, IEnumerable<IVariableMember> members)
            : this(report)
        {
            // Assigning through the property also computes the clipboard identifier, using the
            // item type in effect at this point.
            Dimension = dimension;
        }

        public virtual void Save()
        {
            //Subclasses should override Save to save whatever
            //property values they need, then call the base Save method
            // to update Dimension.Members.
            ((VariableDimension)Dimension).SetMembers(Members.Select(m => m.Member));
        }

        public virtual IEnumerable<ValidationMessage> Validate()
        {
            List<ValidationMessage> messages = new List<ValidationMessage>();

            // Each check refreshes its own message property first, and the method then reads that
            // property to decide whether to report an error.
            ValidateName();
            if (!String.IsNullOrWhiteSpace(NameValidationMessage))
                messages.Add(new ValidationMessage { Level = ValidationLevel.Error, Message = NameValidationMessage, ValidatedObject = this });

            ValidateVariantType();
            if (!String.IsNullOrWhiteSpace(VariantTypeValidationMessage))
                messages.Add(new ValidationMessage { Level = ValidationLevel.Error, Message = VariantTypeValidationMessage, ValidatedObject = this });

            // Unique names are compared ignoring case, so "[A].[x]" and "[a].[X]" count as
            // duplicates.
            IEnumerable<string> duplicateMemberNames = Members.Select(m => m.Member.UniqueName).FindDuplicates(StringComparison.OrdinalIgnoreCase);
            this.DuplicateMemberNamesMessage = null;
            foreach (string memberName in duplicateMemberNames)
            {
                string message = $"There is more than one member with the unique name {memberName}.";
                messages.Add(new ValidationMessage { Message = message, Level = ValidationLevel.Error });
                // Each duplicate message is appended with no separator between messages.
                DuplicateMemberNamesMessage += message;
            }

            // Each member is checked against the full list, so members can detect conflicts with
            // their siblings.
            foreach (VariableMemberViewModel viewModel in Members)
                messages.AddRange(viewModel.Validate(Members));

            // All collected messages, including the per-member ones, are joined one per line into
            // ValidationMessage, which also drives HasValidationErrors and Error.
            ValidationMessage = messages.Select(v => v.Message).JoinNonNullOrWhitespace(Environment.NewLine);

            return messages.AsEnumerable();
        }

        public bool CanCutMembers()
        {
            return SelectedMembers.Any();
        }

        public void CutMembers()
        {
            if (this.CanCutMembers())
            {
                var copiedMembers = SelectedMembers;
                // Members are placed on the clipboard before they are removed.
                ClipboardHelper.CopyToClipboard(copiedMembers.Select(c => c.Member), fcClipboardIdentifier);
                // ToList takes a snapshot because SelectedMembers is a live query over Members,
                // which RemoveMember changes during the loop.
                foreach (VariableMemberViewModel member in copiedMembers.ToList())
                    RemoveMember(member);
            }
        }

        public bool CanCopyMembers()
        {
            return SelectedMembers.Any();
        }

        public void CopyMembers()
        {
            if (CanCopyMembers())
            {
                ClipboardHelper.CopyToClipboard(SelectedMembers.Select(c => c.Member), fcClipboardIdentifier);
            }
        }

        public bool CanPasteMembers()
        {
            return ClipboardHelper.CanPaste(fcClipboardIdentifier);
        }

        public void PasteMembers()
        {
            if (CanPasteMembers())
            {
                // Reads only entries stored under this dimension's identifier, so members copied
                // from a dimension of another item type or another unique name are not offered.
                var copiedMembers = ClipboardHelper.GetFromClipboard<IVariableMember>(fcClipboardIdentifier);
                ISecurityInfo security = IocContainer.Instance.Get<ISecurityInfo>();
                OlapResetNonPersistablesEventArgs args = new OlapResetNonPersistablesEventArgs(report, security);

                // Clearing the selection lets the first pasted member become selected further
                // down.
                SelectedMember = null;
                foreach (IVariableMember clipboardMember in copiedMembers)
                {
                    if (!string.IsNullOrEmpty(clipboardMember.Name))
                    {
                        //Automatically number paste clipboardMembers as required.
                        string name = clipboardMember.Name.GenerateAutoNumberedName(Members.Select(m => m.Name), Int32.MaxValue);
                        RelatedMemberVariableMember relatedMember = clipboardMember as RelatedMemberVariableMember;
                        if (relatedMember != null)
                        {
                            relatedMember.Name = name;
                        }
                        else
                        {
                            MemberSetVariableMember set = clipboardMember as MemberSetVariableMember;
                            if (set != null)
                            {
                                set.Name = name;
                            }
                            else
                            {
                                // Members other than related members and member sets get a unique
                                // name built as a child of this dimension from the new name.
                                clipboardMember.UniqueName = dimension.CreateChildUniqueName(name);
                            }
                        }
                    }

                    // Rebinding to this dimension happens for every pasted member, whether or not
                    // it has a name.
                    UpdatePastedDimension(clipboardMember);
                    if (!string.IsNullOrEmpty(clipboardMember.Name))
                        ((Core.Serialization.Reports.IPersistable)clipboardMember).ResetNonPersistables(args);

                    // The subclass's AddMember wraps the model in a view model and adds it to the
                    // list.
                    VariableMemberViewModel viewModel = AddMember(clipboardMember);
                    if (SelectedMember == null)
                        SelectedMember = viewModel;
                }
            }
        }

        public virtual IEnumerable<ILibraryObjectViewModel> LibraryObjectViewModels()
        {
            // Returns this view model as its only item when a subclass implements
            // ILibraryObjectViewModel, otherwise an empty sequence.
            ILibraryObjectViewModel viewModel = this as ILibraryObjectViewModel;
            if (viewModel != null)
                return viewModel.Yield();

            return Enumerable.Empty<ILibraryObjectViewModel>();
        }

        /// <summary>
        /// A dimension is used with a member to identify where in the hierarchy the member belongs to.
        /// Members from the clipboard do not have a dimension (new members have a dimension,
        /// a set references the main variable dimension, a constant doesn't reference a dimension).
        /// If we are dropping a member into the variable from the clipboard, we need
        /// to make sure the dimension is set appropriately.
        /// </summary>
        /// <param name="clipboardMember"></param>
        private void UpdatePastedDimension(IVariableMember clipboardMember)
        {
            // Only constants and related members are rebound; every other member type is left as
            // it came from the clipboard.
            if (clipboardMember is ConstantVariableMember || clipboardMember is RelatedMemberVariableMember)
            {
                Member relatedMember = (Member)clipboardMember;
                if (relatedMember.Dimension == null) // if from the clipboard - reset to the current dimension
                {
                    relatedMember.Dimension = Dimension;
                }
                else if (relatedMember.Dimension.Equals(Dimension) && relatedMember.Dimension != Dimension) // if from another dimension with the same name - we must reset this to the current dimension so the correct member is returned
                {
                    relatedMember.Dimension = Dimension;
                }
            }
        }

        protected virtual void DeleteVariableMember(VariableMemberViewModel viewModel)
        {
            RemoveMember(viewModel);
            // Falls back to the first remaining member, or to null when the list is now empty,
            // which in turn disables the delete command.
            SelectedMember = Members.FirstOrDefault();
        }

        protected virtual void ValidateName()
        {
            // Whitespace-only names count as missing.
            if (string.IsNullOrWhiteSpace(Name))
            {
                NameValidationMessage = "Name is required.";
            }
            else
            {
                NameValidationMessage = null;
            }
        }

        protected void AddMember(VariableMemberViewModel viewModel)
        {
            Core.Contracts.Contract.RequiresNotNull(viewModel, "viewModel");
            Members.Add(viewModel);
        }

        protected void RemoveMember(VariableMemberViewModel viewModel)
        {
            Core.Contracts.Contract.RequiresNotNull(viewModel, "viewModel");
            Members.Remove(viewModel);
        }

        private void ValidateVariantType()
        {
            // The separator starts empty so the first message has no leading newline; each later
            // message starts on its own line, for example two failing members give two lines.
            string seperator = string.Empty;
            StringBuilder sb = new StringBuilder();
            foreach (VariableMemberViewModel memberViewModel in Members)
            {
                if (!memberViewModel.ValidateVariantType(VariantType))
                {
                    sb.Append(seperator);
                    sb.Append(string.Format("Member '{0}' is not valid for this data type: {1}", memberViewModel.Name, VariantType));
                    seperator = Environment.NewLine;
                }
            }

            // With no members, or with all members valid, the message is null rather than an empty
            // string.
            if (sb.Length == 0)
                this.VariantTypeValidationMessage = null;
            else
                this.VariantTypeValidationMessage = sb.ToString();
        }

        private bool CanMoveMemberUp()
        {
            // The count comes from the members' IsSelected flags, while the item moved is
            // SelectedMember; both must agree for a move to act on the row the user sees.
            return SelectedMembers.Count() == 1 && Members.CanMoveUp(new[] { SelectedMember });
        }

        private void MoveMemberUp()
        {
            Members.MoveUp(new[] { SelectedMember });
        }

        private bool CanMoveMemberDown()
        {
            return SelectedMembers.Count() == 1 && Members.CanMoveDown(new[] { SelectedMember });
        }

        private void MoveMemberDown()
        {
            Members.MoveDown(new[] { SelectedMember });
        }

        public virtual void Dispose()
        {
            // Dispose only sets the disposed flag, so calling it more than once has no further
            // effect.
            if (!disposed)
            {
                disposed = true;
            }
        }
    }
}

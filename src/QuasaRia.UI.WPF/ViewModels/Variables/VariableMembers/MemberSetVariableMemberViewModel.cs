/*
 * Edits a member-set variable member and exposes it as a library object. The set itself is edited
 * through a TextBoxSelectionViewModel whose filter excludes calculated, rollup, scoped and
 * related-member-variable members. Its selection changes refresh DisplayValue, and its validation
 * result feeds MemberSelectionValidationMessage, which the indexer returns for "DisplayValue" and
 * Error merges in. Name edits strip invalid characters and carry an untouched caption along.
 * Library subscription is read from the report at construction, and SubscriptionStatusChanged
 * compares the current flag with that starting value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Controls;
using QuasaRia.Core.Data;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Elements.Members.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members.Scoped;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Library;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Validation;
using QuasaRia.UI.WPF.Helpers.Selections;
using QuasaRia.UI.WPF.ViewModels.Library;
using QuasaRia.UI.WPF.ViewModels.Selections.ControlTypes;

namespace QuasaRia.UI.WPF.ViewModels.Variables.VariableMembers
{
    public class MemberSetVariableMemberViewModel : VariableMemberViewModel, ILibraryObjectViewModel
    {
        private MemberSetVariableMember member;

        private string memberSelectionValidationMessage;
        private TextBoxSelectionViewModel memberSelection;
        private MemberSetVariableDimension libraryObject;
        /// <summary>
        /// The subscription state read at construction, used as the baseline for
        /// SubscriptionStatusChanged.
        /// </summary>
        private bool wasOriginallySubscribed;
        private bool isSubscribedFromLibrary;

        public override string Name
        {
            get { return member.Name; }
            set
            {
                // A null name becomes an empty string. Invalid characters of the LegacyAndSpaces
                // category are removed before comparing, so typing only removed characters raises
                // no change.
                string newVal = value?.RemoveInvalidCharacters(NameUtils.InvalidCharacterSetCategory.LegacyAndSpaces) ?? string.Empty;
                if (Name != newVal)
                {
                    // The caption follows the name only while it is null or still equals the base
                    // name. For example, with name "Sales" and caption "Sales", a new name
                    // "Sales2" also becomes the caption, while a caption "Total sales" is kept.
                    if (Caption == null || Caption == base.Name)
                    {
                        Caption = newVal;
                    }
                    base.Name = newVal;
                    // After the base name is set, member.Name is taken from the text of
                    // member.CodeValue, and the Name getter returns member.Name.
                    member.Name = member.CodeValue.ToString();
                    ValidateName();
                    RaisePropertyChanged(() => Name);
                }
            }
        }


        public string Caption
        {
            get { return member.Caption; }
            set
            {
                if (Caption != value)
                {
                    member.Caption = value;
                    RaisePropertyChanged(() => Caption);
                }
            }
        }

        public TextBoxSelectionViewModel MemberSelection
        {
            get => memberSelection;
        }

        /// <summary>
        /// Shows the selection's expression text, which is refreshed through the SelectionChanged
        /// handler.
        /// </summary>
        public string DisplayValue
        {
            get
            {
                return memberSelection.Expression;
            }
        }

        public override string Error
        {
            get { return new[] { base.Error, MemberSelectionValidationMessage }.JoinNonNullOrWhitespace(Environment.NewLine); }
        }

        public string MemberSelectionValidationMessage
        {
            get
            {
                return memberSelectionValidationMessage;
            }

            set
            {
                if (memberSelectionValidationMessage != value)
                {
                    memberSelectionValidationMessage = value;
                    RaisePropertyChanged(() => MemberSelectionValidationMessage);
                    RaisePropertyChanged(() => Error);
                    RaisePropertyChanged(() => HasError);
                }
            }
        }

        /// <summary>
        /// "DisplayValue" is the column tied to the selection error, matching the property the view
        /// shows for the set.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                var validationMessage = null as string;
                if (columnName == "DisplayValue")
                {
                    validationMessage = MemberSelectionValidationMessage;
                }
                else
                {
                    validationMessage = base[columnName];
                }
                return validationMessage;
            }
        }

        #region Library object stuff

        public Guid Id
        {
            get { return member.Id; }
        }

        public override bool IsSubscribedFromLibrary
        {
            get { return isSubscribedFromLibrary; }
            set
            {
                if (IsSubscribedFromLibrary != value)
                {
                    isSubscribedFromLibrary = value;
                    RaisePropertyChanged(() => IsSubscribedFromLibrary);
                }
            }
        }

        public bool SubscriptionStatusChanged
        {
            // True only while the flag differs from the value read at construction; setting it
            // back makes this false again.
            get { return wasOriginallySubscribed != isSubscribedFromLibrary; }
        }

        public ILibraryObject LibraryObject
        {
            get { return libraryObject; }
        }

        #endregion

        public MemberSetVariableMemberViewModel(MemberSetVariableMember member, Dimension dimension, OlapReport report) : base(member, dimension)
        {
            this.member = member;

            memberSelection = new TextBoxSelectionViewModel(member.MemberSet, report, false);
            // Calculated, rollup, scoped and related-member-variable members cannot be picked into
            // the set.
            memberSelection.MemberFilter = (m) => !(m is CalculatedMember) && !(m is RollupMember) && !(m is ScopedMember) && !(m is RelatedMemberVariableMember);
            memberSelection.SelectionChanged += MemberSelection_SelectionChanged;

            // The library object is a new MemberSetVariableDimension wrapping this member, created
            // once per view model.
            libraryObject = new MemberSetVariableDimension() { VariableMember = member };

            isSubscribedFromLibrary = Core.Olap.Reports.Plugins.LibraryPlugin.IsSubscribed(member.Id, report);
            wasOriginallySubscribed = isSubscribedFromLibrary;
        }

        public override IEnumerable<ValidationMessage> Validate(IEnumerable<VariableMemberViewModel> allVariableMembers)
        {
            var messages = base.Validate(allVariableMembers).ToList();
            // The selection is validated first so that its message is current before it is copied.
            memberSelection.Validate();
            MemberSelectionValidationMessage = memberSelection.ValidationMessage;

            // Selection errors take precedence. The empty check runs only when there are none, and
            // it overwrites the copied message with the empty-value text.
            if (memberSelection.HasValidationErrors)
            {
                messages.AddRange(memberSelection.ValidationErrors.Select(m => new ValidationMessage
                {
                    Level = ValidationLevel.Error,
                    Message = m,
                    ValidatedObject = this
                }));
            }
            else if (memberSelection.IsEmpty)
            {
                MemberSelectionValidationMessage = "The value of member set variable cannot be left empty.";
                messages.Add(new ValidationMessage
                {
                    Level = ValidationLevel.Error,
                    Message = MemberSelectionValidationMessage,
                    ValidatedObject = this
                });
            }

            return messages.AsEnumerable<ValidationMessage>();
        }

        public override bool ValidateVariantType(VariantType variantType)
        {
            return true;
        }

        public void RegenerateLibraryObjectId()
        {
            // The null-conditional call does nothing when there is no member.
            member?.RegenerateLibraryObjectId();
        }

        private void MemberSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The string must match the DisplayValue property name for bindings to refresh.
            RaisePropertyChanged("DisplayValue");
        }
    }
}

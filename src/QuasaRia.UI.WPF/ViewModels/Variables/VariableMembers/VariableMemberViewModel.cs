/*
 * Base view model for a variable member. It exposes the member's name for editing and builds the
 * member's unique name and code value from it. It validates the name and reports errors through
 * IDataErrorInfo and through Validate. Subclasses can change the required-name message, add their
 * own checks to Error, the indexer and Validate, and must say whether the member's value suits a
 * VariantType.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Validation;

using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace QuasaRia.UI.WPF.ViewModels.Variables.VariableMembers
{
    [Description("Variable Member")]
    public abstract class VariableMemberViewModel : QuasaRiaViewModel, IDataErrorInfo, Core.CommonInterfaces.INameable
    {
        public abstract bool ValidateVariantType(VariantType variantType);

        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    this.RaisePropertyChanged(() => IsSelected);
                }
            }
        }

        /// <summary>
        /// Virtual so subclasses can change the wording. Validate reports this text, and
        /// ValidateName stores it as the name error.
        /// </summary>
        public virtual string NameFieldValidationMessage => "Name is required.";

        public IVariableMember Member { get; private set; }
        public Dimension Dimension { get; private set; }

        public virtual string Name
        {
            get
            {
                // Derived from the unique name on each read, so it reflects whatever UpdateName
                // last built.
                return Member.UniqueName?.ToName();
            }
            set
            {
                if (Name != value)
                {
                    UpdateName(value);
                }
            }
        }

        public bool HasError => !string.IsNullOrWhiteSpace(Error);

        public virtual string Error
        {
            get
            {
                return new[] { NameValidationMessage }.JoinNonNullOrWhitespace(Environment.NewLine);
            }
        }

        /// <summary>
        /// WPF calls this for each bound column; only "Name" has a message here, and every other
        /// column reports no error.
        /// </summary>
        public virtual string this[string columnName] => columnName switch
        {
            "Name" => NameValidationMessage,
            _ => null,
        };

        private string nameValidationMessage;
        public string NameValidationMessage
        {
            get { return nameValidationMessage; }
            set
            {
                if (nameValidationMessage != value)
                {
                    nameValidationMessage = value;
                    // Error and HasError are computed from this message, so they are raised too
                    // and bound error displays refresh.
                    this.RaisePropertyChanged(() => NameValidationMessage);
                    this.RaisePropertyChanged(() => Error);
                    this.RaisePropertyChanged(() => HasError);
                }
            }
        }

        public virtual bool IsSubscribedFromLibrary
        {
            get
            {
                return false;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public VariableMemberViewModel(IVariableMember member, Dimension dimension)
        {
            // Both arguments are checked here, because Name, UpdateName and ValidateName all use
            // them without null checks.
            Contract.RequiresNotNull(member, nameof(member));
            Contract.RequiresNotNull(dimension, nameof(dimension));

            Member = member;
            Dimension = dimension;
        }

        public virtual IEnumerable<ValidationMessage> Validate(IEnumerable<VariableMemberViewModel> allVariableMembers)
        {
            List<ValidationMessage> retval = new List<ValidationMessage>();
            // Re-validates now rather than trusting the stored message, so a name that was never
            // edited is still checked.
            ValidateName();
            if (!string.IsNullOrWhiteSpace(NameValidationMessage))
            {
                retval.Add(new ValidationMessage
                {
                    Level = ValidationLevel.Error,
                    Message = NameFieldValidationMessage,
                    ValidatedObject = this,
                });
            }

            return retval;
        }

        /// <summary>
        /// A null or blank name clears both the unique name and the code value to empty. If the
        /// dimension has a unique name of its own, the member's unique name is built from it,
        /// otherwise the name is used as is. The code value is the name as typed in both cases.
        /// </summary>
        public void UpdateName(string newValue)
        {
            string newName = newValue ?? string.Empty;
            if (string.IsNullOrWhiteSpace(newName))
            {
                Member.UniqueName = string.Empty;
                Member.CodeValue = new Variant(string.Empty);
            }
            else
            {
                if (string.IsNullOrWhiteSpace(Dimension.UniqueName))
                {
                    // The parent dimension has no unique name yet, so the member's name is used as is.
                    Member.UniqueName = newName;
                    Member.CodeValue = new Variant(newName);
                }
                else
                {
                    Member.UniqueName = Dimension.CreateChildUniqueName(newName);
                    Member.CodeValue = new Variant(newName);
                }
            }

            // Validates before raising Name, so the error and the new name reach the bindings
            // together.
            ValidateName();
            this.RaisePropertyChanged(() => Name);
        }

        protected virtual void ValidateName()
        {
            // Checks for empty rather than whitespace, because UpdateName has already turned a
            // blank entry into an empty unique name.
            if (string.IsNullOrEmpty(Name))
            {
                NameValidationMessage = NameFieldValidationMessage;
            }
            else
            {
                NameValidationMessage = null;
            }
        }
    }
}

/*
 * Edits a SQL parameter member of a variable. It adds a required Caption and an IsDefault flag on
 * top of the base name handling. Caption errors join the base name errors in Error, in the
 * IDataErrorInfo indexer and in Validate. The member is kept here with its concrete type, next to
 * the interface-typed Member of the base class.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Validation;

using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.UI.WPF.ViewModels.Variables.VariableMembers
{
    public class SqlVariableMemberViewModel : VariableMemberViewModel
    {
        private SqlParameterVariableMember member;

        /// <summary>
        /// Replaces the base "Name is required." text, so a missing name is reported as a missing
        /// parameter value.
        /// </summary>
        public override string NameFieldValidationMessage => "Parameter value is required.";

        public bool IsDefault
        {
            get
            {
                return member.IsDefault;
            }
            set
            {
                if (value != IsDefault)
                {
                    member.IsDefault = value;
                    this.RaisePropertyChanged(() => IsDefault);
                }
            }
        }

        public override string Name
        {
            get
            {
                // Same derivation as the base Name, through the shared Member, and setting it
                // still goes through the base UpdateName.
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

        public string Caption
        {
            get { return member.Caption; }
            set
            {
                if (Caption != value)
                {
                    member.Caption = value;
                    // Validated on every change, so the message updates as the user types.
                    ValidateCaption();
                    this.RaisePropertyChanged(() => Caption);
                }
            }
        }

        private string captionValidationMessage;
        public string CaptionValidationMessage
        {
            get { return captionValidationMessage; }
            set
            {
                if (captionValidationMessage != value)
                {
                    captionValidationMessage = value;
                    this.RaisePropertyChanged(() => CaptionValidationMessage);
                    this.RaisePropertyChanged(() => Error);
                    this.RaisePropertyChanged(() => HasError);
                }
            }
        }

        /// <summary>
        /// Joins the base name error and the caption error with newlines, and skips any that are
        /// null or whitespace. With neither set, the result is the empty join and HasError is
        /// false.
        /// </summary>
        public override string Error => new[] { base.Error, CaptionValidationMessage }.JoinNonNullOrWhitespace(Environment.NewLine);

        public override string this[string columnName]
        {
            get
            {
                string retval = null;
                // Only "Caption" is answered here; every other column, "Name" included, goes to
                // the base indexer.
                if (columnName == nameof(Caption))
                {
                    retval = CaptionValidationMessage;
                }
                else
                {
                    retval = base[columnName];
                }

                return retval;
            }
        }

        public SqlVariableMemberViewModel(SqlParameterVariableMember member, Core.Olap.Elements.Dimensions.Dimension dimension) : base(member, dimension)
        {
            this.member = member;
        }

        public override IEnumerable<ValidationMessage> Validate(IEnumerable<VariableMemberViewModel> allVariableMembers)
        {
            // Runs the base name check first, so a result can hold both the name error and the
            // caption error, in that order.
            List<ValidationMessage> retval = base.Validate(allVariableMembers).ToList();
            ValidateCaption();
            if (!string.IsNullOrWhiteSpace(CaptionValidationMessage))
            {
                retval.Add(new ValidationMessage
                {
                    Level = ValidationLevel.Error,
                    Message = CaptionValidationMessage,
                    ValidatedObject = this,
                });
            }

            return retval;
        }

        /// <summary>
        /// Tests whether the member's code value converts to the given type. Only a FormatException
        /// is turned into false; any other exception thrown by the conversion propagates.
        /// </summary>
        public override bool ValidateVariantType(VariantType variantType)
        {
            bool retval = false;
            try
            {
                member.CodeValue.Value(variantType);
                retval = true; 
            }
            catch (FormatException)
            {
            }

            return retval;
        }

        private void ValidateCaption()
        {
            if (string.IsNullOrWhiteSpace(Caption))
            {
                CaptionValidationMessage = "Caption is required.";
            }
            else
            {
                CaptionValidationMessage = null;
            }
        }
    }
}

/*
 * Edits a constant variable member through its text form. Value keeps the typed text apart from
 * the member's stored variant, and the variant changes only when that text converts to the
 * dimension's data source type. Empty and conversion failures are kept in ValueValidationMessage,
 * which the "Value" column indexer returns and Error merges in. Validate rechecks the current text
 * and appends any failure to the base messages. ValidateVariantType reports whether the stored
 * value can be read as a given variant type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Validation;
using QuasaRia.UI.WPF.Helpers.Validation;
using QuasaRia.UI.WPF.ViewModels.Selections;

namespace QuasaRia.UI.WPF.ViewModels.Variables.VariableMembers
{
    public class ConstantVariableMemberViewModel : VariableMemberViewModel
    {
        private ConstantVariableMember member;

        private string valueValidationMessage;
        /// <summary>
        /// Holds the text as typed, which can differ from member.Value after a failed conversion.
        /// </summary>
        private string memberValue;

        public string Value
        {
            get { return memberValue; }
            set
            {
                if (value != memberValue)
                {
                    memberValue = value;
                    var val = new Core.Data.Variant(value);
                    object v;
                    // If the text does not convert, member.Value keeps its earlier value while
                    // memberValue already holds the new text, so the view and the stored member
                    // differ until a convertible value is entered.
                    if (val.TryConvert(Dimension.DataSourceDataType, out v))
                    {
                        member.Value = val;
                        // ValidateValue still checks for empty text, which a successful conversion
                        // alone does not rule out.
                        ValidateValue();
                    }
                    else
                    {
                        ValueValidationMessage =
                            $"The value '{value}' cannot be converted to {Dimension.DataSourceDataType.Name}.";
                    }
                }
            }
        }

        public override string Error
        {
            // Combines the base error with the value message, so a conversion failure also shows
            // up in the member's overall error.
            get { return new[] { base.Error, ValueValidationMessage }.JoinNonNullOrWhitespace(Environment.NewLine); }
        }

        public string ValueValidationMessage
        {
            get
            {
                return valueValidationMessage;
            }

            set
            {
                if (valueValidationMessage != value)
                {
                    // Error is raised as well because it includes this message, and HasError is
                    // raised alongside it.
                    valueValidationMessage = value;
                    RaisePropertyChanged(() => ValueValidationMessage);
                    RaisePropertyChanged(() => Error);
                    RaisePropertyChanged(() => HasError);
                }
            }
        }

        public override string this[string columnName]
        {
            get
            {
                var validationMessage = null as string;
                if (columnName == "Value")
                {
                    validationMessage = ValueValidationMessage;
                }
                else
                {
                    validationMessage = base[columnName];
                }
                return validationMessage;
            }
        }

        public ConstantVariableMemberViewModel(ConstantVariableMember member, Dimension dimension) : base(member, dimension)
        {
            this.member = member;
            // The starting text comes from the stored variant, so an existing member opens showing
            // its saved value without any check running.
            this.memberValue = member.Value.GetValueAsString();
        }

        public override IEnumerable<ValidationMessage> Validate(IEnumerable<VariableMemberViewModel> allVariableMembers)
        {
            var messages = base.Validate(allVariableMembers).ToList();

            // Emptiness and conversion are checked again here, so the message reflects the
            // current text, including a value that was rejected during editing.
            ValidateValue();
            if (!string.IsNullOrWhiteSpace(ValueValidationMessage))
            {
                messages.Add(new ValidationMessage()
                {
                    Level = ValidationLevel.Error,
                    Message = ValueValidationMessage,
                    ValidatedObject = this
                });
            }

            return messages.AsEnumerable<ValidationMessage>();
        }

        public override bool ValidateVariantType(Core.Data.VariantType variantType)
        {
            bool isValid = false;
            try
            {
                // Reading the value as the requested type is the test. A FormatException marks it
                // invalid, and any other exception goes on to the caller.
                member.Value.Value(variantType);
                isValid = true;
            }
            catch (FormatException)
            {
                //swallow exception
            }
            return isValid;
        }

        private void ValidateValue()
        {
            object v;
            // IsNullOrEmpty lets text made only of spaces through to the conversion check.
            if (string.IsNullOrEmpty(Value))
            {
                var validationMessage = "Parameter value is required.";
                ValueValidationMessage = validationMessage;
            }
            else if (!new Core.Data.Variant(Value).TryConvert(Dimension.DataSourceDataType, out v))
            {
                ValueValidationMessage =
                    $"The value '{Value}' cannot be converted to {Dimension.DataSourceDataType.Name}.";
            }
            else
            {
                ValueValidationMessage = null;
            }
        }
    }
}

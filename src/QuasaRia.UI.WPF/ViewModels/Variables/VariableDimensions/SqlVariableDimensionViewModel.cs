/*
 * Wraps a SqlVariableDimension for editing, with ControlType and Caption reading and writing
 * straight through to the wrapped dimension and raising change notifications only when the value
 * differs. A Caption edit is checked at once and the result is kept in CaptionValidationMessage.
 * The column indexer returns that message for "Caption", and Validate reruns the check and appends
 * any failure as an error to the base messages. Members are wrapped as SqlVariableMemberViewModel,
 * and each one added becomes the selected member.
 */
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Controls;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Validation;

namespace QuasaRia.UI.WPF.ViewModels.Variables.VariableDimensions
{
    public class SqlVariableDimensionViewModel : VariableDimensionViewModel
    {
        /// <summary>
        /// The same object is assigned to the base Dimension, so edits through this field and
        /// through the base class reach one dimension.
        /// </summary>
        private SqlVariableDimension sqlDimension;
        private string captionValidationMessage;

        public ControlType ControlType
        {
            get => sqlDimension.ControlType;

            set
            {
                // Compares against the dimension's current value, so assigning the same value
                // raises no notification.
                if (ControlType != value)
                {
                    sqlDimension.ControlType = value;
                    RaisePropertyChanged(() => ControlType);
                }
            }
        }

        public string Caption
        {
            get => sqlDimension.Caption;

            set
            {
                if (Caption != value)
                {
                    sqlDimension.Caption = value;
                    // The message is updated before Caption's change is announced, so an error
                    // lookup triggered by that notification sees the result for the new text.
                    ValidateCaption();
                    RaisePropertyChanged(() => Caption);
                }
            }
        }

        public string CaptionValidationMessage
        {
            get => captionValidationMessage;

            set
            {
                if (captionValidationMessage != value)
                {
                    captionValidationMessage = value;
                    RaisePropertyChanged(() => CaptionValidationMessage);
                }
            }
        }

        /// <summary>
        /// Only "Caption" is answered here; every other property name falls back to the base
        /// indexer.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                var validationMessage = null as string;
                if (columnName == "Caption")
                {
                    validationMessage = CaptionValidationMessage;
                }
                else
                {
                    validationMessage = base[columnName];
                }
                return validationMessage;
            }
        }

        /// <summary>
        /// Starts from a new empty SqlVariableDimension and makes it the base Dimension.
        /// </summary>
        public SqlVariableDimensionViewModel(OlapReport report) : base(report)
        {
            sqlDimension = new SqlVariableDimension();
            Dimension = sqlDimension;
        }

        public SqlVariableDimensionViewModel(
            OlapReport report,
            Dimension dimension,
            IEnumerable<IVariableMember> members)
            : base(report, dimension, members)
        {
            // The cast throws InvalidCastException when the given dimension is not a
            // SqlVariableDimension. Each member then goes through AddMember, so the last one ends
            // up selected.
            sqlDimension = (SqlVariableDimension)dimension;
            members.ForEach((m) => AddMember(m));
        }

        public override void AddNewVariableMember()
        {
            // New members are bound to this dimension and start with an empty string as their code
            // value.
            var member = new SqlParameterVariableMember
            {
                Dimension = Dimension,
                CodeValue = new Core.Data.Variant(string.Empty)
            };

            AddMember(member);
        }

        public override IEnumerable<ValidationMessage> Validate()
        {
            var messages = base.Validate().ToList();

            // The setter only checks on edits, so this call also covers a caption that was never
            // touched.
            ValidateCaption();
            if (!string.IsNullOrWhiteSpace(CaptionValidationMessage))
            {
                messages.Add(new ValidationMessage()
                {
                    Level = ValidationLevel.Error,
                    Message = CaptionValidationMessage,
                    ValidatedObject = this
                });
            }

            return messages.AsEnumerable();
        }

        /// <summary>
        /// The cast throws for any member that is not a SqlParameterVariableMember. The wrapped
        /// member is passed to the view-model overload of AddMember and then selected.
        /// </summary>
        public override QuasaRia.UI.WPF.ViewModels.Variables.VariableMembers.VariableMemberViewModel AddMember(IVariableMember member)
        {
            var vm = new VariableMembers.SqlVariableMemberViewModel((SqlParameterVariableMember)member, Dimension);
            AddMember(vm);
            SelectedMember = vm;
            return vm;
        }

        private void ValidateCaption()
        {
            // A caption of only spaces counts as missing, just like null or empty.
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

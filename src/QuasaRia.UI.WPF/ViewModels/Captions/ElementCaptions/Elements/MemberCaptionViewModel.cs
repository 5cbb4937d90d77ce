/*
 * Edits a caption override for one OLAP member. The user narrows to a dimension and then picks a
 * member in a selection dialog. The Member setter keeps the dimension, base element, original name
 * and ElementCaption key consistent. The Dimension setter drops the member, so a new one has to be
 * chosen. The report captured here and refreshed on reset feeds the dialog, and paste checks look
 * the member up by code in the target report's schema.
 */
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Reports.Captions;
using QuasaRia.Core.Olap.Reports.Captions.ElementCaptionKeys;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.Core.Validation;
using QuasaRia.SharedClientServices.MemberSelection;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.ViewModels.Captions.ElementCaptions;
using QuasaRia.UI.WPF.ViewModels.Selections;
using Humanizer;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.UI.WPF.ViewModels.Captions.ElementCaptions.Elements
{
    public class MemberCaptionViewModel : OlapElementCaptionViewModel, IHasSettableDimension
    {
        private Dimension dimension;
        private Member member;
        private OlapReport report;

        public MemberCaptionViewModel(ElementCaption elementCaption, OlapReport report)
            : base(elementCaption, report)
        {
            // The key is expected to resolve to a Member. Assigning it through the setter also
            // sets the dimension and rebuilds the caption key.
            this.Member = (Member)elementCaption.ElementCaptionKey.GetElement(report.Schema, report.CubeUniqueName);
            this.report = report;
            // The command is enabled only while a dimension is set, because the dialog lists
            // members of that dimension.
            this.SelectMemberCommand = new RelayCommand("Select Member", new ClaimTypes().Unsecured, p => this.SelectMember(), p => this.Dimension != null);
        }

        public Dimension Dimension
        {
            get { return this.dimension; }
            set
            {
                if (this.dimension != value)
                {
                    this.dimension = value;
                    // Switching dimension drops the member and the element, so nothing is resolved
                    // until a member of the new dimension is picked.
                    this.member = null;
                    this.element = null;
                    this.RaisePropertyChanged(() => this.Dimension);
                    this.RaisePropertyChanged(() => this.Element);
                    this.RaisePropertyChanged(() => this.Member);
                    this.RaisePropertyChanged(() => this.Caption);
                }
            }
        }

        public RelayCommand SelectMemberCommand { get; private set; }

        public Member Member
        {
            get { return this.member; }
            set
            {
                if (this.member != value)
                {
                    this.member = value;
                    this.element = value;
                    // The dimension follows the member, so a null member clears the dimension as
                    // well.
                    this.dimension = this.member?.Dimension;
                    // The original name is the member's code value as text, not its caption.
                    this.originalElementName = this.member?.CodeValue.ToString();
                    if (this.member == null)
                    {
                        this.ElementCaption.ElementCaptionKey = null;
                    }
                    else
                    {
                        this.ElementCaption.ElementCaptionKey = new MemberElementCaptionKey(this.member);
                    }

                    this.RaisePropertyChanged(() => this.Member);
                    this.RaisePropertyChanged(() => this.Dimension);
                    this.RaisePropertyChanged(() => this.Caption);
                    this.RaisePropertyChanged(() => this.OriginalElementName);
                }
            }
        }

        public override string Caption
        {
            // With no stored override (null), the member's evaluated caption is shown instead.
            get { return base.Caption ?? this.member?.EvaluateMemberCaption().GetValueAsString(); }
            set { base.Caption = value; }
        }

        public override string LetterBall { get { return "M"; } }

        public override void ResetNonPersistables(OlapResetNonPersistablesEventArgs args)
        {
            // Finds the member again by unique name in the reset report's schema, so Member must
            // be non-null on entry. The fields are written directly instead of through the setter,
            // so the ElementCaption key is not rebuilt here. Every dependent property is therefore
            // raised explicitly below.
            this.member = args.Report.Schema.GetMember(args.Report.CubeUniqueName, this.Member.UniqueName, this.Member.Dimension.CanCreateNonDataSourceMemberByDefault());
            this.dimension = this.member.Dimension;
            this.element = this.member;
            // Keeps later member dialogs working against the report that was just reset.
            this.report = args.Report;
            this.RaisePropertyChanged(() => this.Member);
            this.RaisePropertyChanged(() => this.Dimension);
            this.RaisePropertyChanged(() => this.Caption);
            this.RaisePropertyChanged(() => this.Element);
            this.RaisePropertyChanged(() => this.OriginalElementName);
        }

        public override string CanPasteMessage(OlapReport report)
        {
            string result = null;
            if (this.Member != null && !string.IsNullOrEmpty(this.Caption))
            {
                // The member must exist by code within its dimension in the target schema. A null
                // lookup result blocks the paste with a message.
                if (report.Schema.GetMemberByCode(report.CubeUniqueName, this.member.Dimension, this.Member.CodeValue, false) == null)
                {
                    result = this.Member.UniqueName.RemoveSquareBrackets() + " does not exist.";
                }
            }
            else
            {
                result = "Caption is incomplete.";
            }

            return result;
        }

        private void SelectMember()
        {
            // Opens a single-select dialog on the current dimension with the current member
            // preselected. Only members whose caption may be overridden are offered.
            SelectMembersSettings settings = new SelectMembersSettings(this.report, this.dimension, new Member[] { this.Member }, SelectionMode.Single);
            settings.MemberFilter = m => m.CanOverrideCaptionInMemberCaptionsScreen;
            if (MemberSelectionHelper.SelectMembersWithDialog(settings, out IEnumerable<Member> newMembers))
            {
                Member newMember = newMembers.FirstOrDefault();
                if (newMember != null)
                {
                    // If the same member is picked again, the setter does nothing, so the lines
                    // that follow still refresh the element, name and key. They also raise
                    // Element, which the setter never raises.
                    this.Member = newMember;
                    this.element = newMember;
                    this.originalElementName = newMember?.CodeValue.ToString();
                    this.RaisePropertyChanged(() => this.Element);
                    this.RaisePropertyChanged(() => this.OriginalElementName);
                    this.ElementCaption.ElementCaptionKey = new MemberElementCaptionKey(newMember);
                }
            }
        }

        protected override bool ValidateElement(List<ValidationMessage> validationMessages)
        {
            bool result = (this.Element != null);
            if (!result)
            {
                validationMessages.Add(new ValidationMessage
                {
                    Level = ValidationLevel.Error,
                    Message = "Member has not been specified.",
                });
            }

            return result;
        }
    }
}

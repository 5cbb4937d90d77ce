/*
 * Drives a selection on a RelatedMemberDimension. The constructor builds a
 * RelatedMemberVariableViewModel over the dimension's variable member, fed with members grouped
 * from the dimension of that member's effective member. Choosing a member through the command, or
 * calling UpdateRelatedMember, runs one shared path: it raises the effective-member properties,
 * hands the variable member to report.UpdateVariables and then notifies that the selection
 * changed. The Dimension property is set once in the constructor and is read again on every
 * change.
 */
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Selections.Variables;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.ViewModels.Generic.Members;
using QuasaRia.UI.WPF.ViewModels.Variables;
using QuasaRia.UI.WPF.ViewModels.Variables.VariableDimensions;
using QuasaRia.UI.WPF.ViewModels.Variables.VariableMembers;
using System.Collections.Generic;

namespace QuasaRia.UI.WPF.ViewModels.Selections.Variables
{
    public class RelatedMemberDimensionSelectionViewModel : VariableSelectionViewModel
    {
        private readonly RelatedMemberVariableSelection relatedMemberSelection;
        private readonly OlapReport report;
        private RelatedMemberVariableViewModel relatedMemberVariableViewModel;

        public RelatedMemberDimensionSelectionViewModel(
            RelatedMemberVariableSelection relatedMemberSelection,
            OlapReport report
        )
        {
            this.relatedMemberSelection = relatedMemberSelection;
            this.report = report;

            Selection = relatedMemberSelection;
            // Throws InvalidCastException if the selection's dimension is not a
            // RelatedMemberDimension.
            Dimension = (RelatedMemberDimension)relatedMemberSelection.Dimension;

            // The command ignores its parameter and always runs SelectRelatedMember.
            SelectMembersCommand = new RelayCommand(
                "Select Member",
                new ClaimTypes().Unsecured,
                p => SelectRelatedMember()
            );

            var dimensionViewModel = new VariableMembersGroupedByDimensionViewModel(
                report,
                Dimension.VariableMember.EffectiveMember.Dimension,
                false
            );
            relatedMemberVariableViewModel = new RelatedMemberVariableViewModel(
                Dimension.VariableMember,
                dimensionViewModel,
                report
            );
        }

        public RelayCommand SelectMembersCommand { get; private set; }

        public RelatedMemberDimension Dimension { get; private set; }
        public Member EffectiveMember { get { return relatedMemberVariableViewModel.EffectiveMember; } }
        public Dimension RelatedDimension { get { return Dimension.RelatedDimension; } }
        /// <summary>
        /// Read through EffectiveMember, so it is re-read each time RelatedMemberChanged raises it.
        /// </summary>
        public object EffectiveMemberCodeValue { get { return relatedMemberVariableViewModel.EffectiveMember.CodeValue.Value(); } }
        /// <summary>
        /// Always false, and nothing in this class sets Error.
        /// </summary>
        public bool HasError { get { return false; } }

        public string Error { get; private set; }

        public override void UpdateAvailableDimensions(IEnumerable<Dimension> dimensions)
        {
            // not needed
        }

        public override void Validate()
        {
            // nothing to validate
        }

        /// <summary>
        /// Sets the related member directly, with no picker, and then follows the same update path
        /// as the command.
        /// </summary>
        public void UpdateRelatedMember(Member newRelatedMember)
        {
            relatedMemberVariableViewModel.RelatedMember = new MemberViewModel(newRelatedMember);
            RelatedMemberChanged();
        }

        private void SelectRelatedMember()
        {
            try
            {
                // Changes are pushed out only when SelectRelatedMember returns true.
                if (relatedMemberVariableViewModel.SelectRelatedMember())
                {
                    RelatedMemberChanged();
                }
            }
            catch (System.Exception e)
            {
                // Exceptions are logged and swallowed, so the command never throws to its caller.
                IocContainer.Instance.Get<IOldLogger>().Error<RelatedMemberDimensionSelectionViewModel>("An unexpected error occurred while selecting the related member.", e);
            }
        }

        /// <summary>
        /// The bound properties are refreshed first, then the report's variables are updated, and
        /// the selection-changed notice is raised last.
        /// </summary>
        private void RelatedMemberChanged()
        {
            RaisePropertyChanged(() => EffectiveMember);
            RaisePropertyChanged(() => EffectiveMemberCodeValue);

            report.UpdateVariables(new[] { Dimension.VariableMember });
            NotifySelectionChanged();
        }
    }
}

/*
 * Lets a user choose the part for a BOM part variable dimension in a report. The part lives on the
 * dimension's variable member and is set either directly through BOMPartMember or through the
 * nested BOMPartMemberVariableViewModel that SelectMembersCommand invokes. Both paths end in
 * SelectedBOMPartMemberChanged, which raises the dependent properties, pushes the variable member
 * into the report's variables and signals that the selection changed. HasError stays true while no
 * part is chosen.
 */
using System;
using System.Collections.Generic;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Members.Data;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Selections.Variables;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.ViewModels.Variables.VariableMembers;
using QuasaRia.Core.Olap.Elements.Dimensions;

namespace QuasaRia.UI.WPF.ViewModels.Selections.Variables
{
    public class BOMPartDimensionSelectionViewModel : VariableSelectionViewModel
    {
        private OlapReport report;

        public BOMPartVariableDimension Dimension { get; private set; }

        public BOMPartMemberVariableViewModel BOMPartMemberVariableViewModel => bomPartMemberVariableViewModel;
        private BOMPartMemberVariableViewModel bomPartMemberVariableViewModel;

        public DimensionMember BOMPartMember
        {
            get => Dimension.VariableMember.PartMember;
            set
            {
                if (value != BOMPartMember)
                {
                    Dimension.VariableMember.PartMember = value;
                    // HasError depends on BOMPartMember being null, so it must be re-raised
                    // whenever the part changes; this raises it with the part and its code, and
                    // updates the report's variables, as a part chosen in the picker does.
                    SelectedBOMPartMemberChanged();
                }
            }
        }

        /// <summary>
        /// Shows the part's code value, or "Undefined" when no part is set or its code value is
        /// null.
        /// </summary>
        public object BOMPartMemberCodeValue => BOMPartMember?.CodeValue.Value() ?? "Undefined";

        public RelayCommand SelectMembersCommand { get; private set; }

        public BOMPartDimensionSelectionViewModel(BOMPartVariableSelection selection, OlapReport report)
        {
            Contract.RequiresNotNull(selection, "selection");
            Contract.RequiresNotNull(report, "report");
            this.report = report;
            Dimension = (BOMPartVariableDimension) selection.Dimension;
            Selection = selection;

            SelectMembersCommand = new RelayCommand("Select Member",
                new ClaimTypes().Unsecured, p => SelectBOMPartMember(), null);

            // The picker is given the same variable member that BOMPartMember reads and writes.
            bomPartMemberVariableViewModel = new BOMPartMemberVariableViewModel(Dimension.VariableMember,
                Dimension, report);
        }


        public override void Validate()
        {
        }

        public override void UpdateAvailableDimensions(IEnumerable<Dimension> dimensions)
        {
        }

        public bool HasError => BOMPartMember == null;

        /// <summary>
        /// Only a true result from the picker triggers change handling; a false result changes
        /// nothing here. Any exception is logged and swallowed, so the command does not throw back
        /// to the view.
        /// </summary>
        private void SelectBOMPartMember()
        {
            try
            {
                bool selected = bomPartMemberVariableViewModel.SelectBOMPartMember();
                if (selected)
                {
                    SelectedBOMPartMemberChanged();
                }
            }
            catch (Exception ex)
            {
                IocContainer.Instance.Get<IOldLogger>().Error<BOMPartDimensionSelectionViewModel>(
                    "An unexpected error occurred while selecting the BOM part member.", ex);
            }
        }

        /// <summary>
        /// Property notifications come first, then the report's variables are updated with the
        /// variable member, and only then are listeners told the selection changed, so they see the
        /// report already updated.
        /// </summary>
        private void SelectedBOMPartMemberChanged()
        {
            RaisePropertyChanged(() => BOMPartMember);
            RaisePropertyChanged(() => BOMPartMemberCodeValue);
            RaisePropertyChanged(() => HasError);

            report.UpdateVariables(new BOMPartVariableMember[] {Dimension.VariableMember});
            NotifySelectionChanged();
        }
    }
}

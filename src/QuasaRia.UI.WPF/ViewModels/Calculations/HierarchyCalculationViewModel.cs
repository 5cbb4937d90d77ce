using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Reports.Calculations.Validation;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.UI.WPF.ViewModels.Calculations;

namespace QuasaRia.UI.WPF.ViewModels.Calculations
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using QuasaRia.Core.Contracts;
    using QuasaRia.Core.Extensions;
    using QuasaRia.Core.Olap.Elements.Hierarchies;
    using QuasaRia.Core.Olap.Elements.Members;
    using QuasaRia.Core.Olap.Elements.Members.Calculations;
    using QuasaRia.Core.Olap.Reports.Calculations.Validation;
    using QuasaRia.Core.Reports.Olap;
    using QuasaRia.Core.Reports.Olap.Plugins;

    /// <summary>
    /// Handles the related calcs and the MTH properties.  
    /// </summary>
    public class HierarchyCalculationViewModel : CalculatedMemberViewModel
    {
        /// <summary>
        /// The parent child hierarchy where the calc goes.  This is used to find the available calcs.
        /// </summary>
        protected ParentChildHierarchy parentChildHierarchy;

        /// <summary>
        /// The list of all the calcs known about.  The hierarchy is not aware of unsaved calcs 
        /// so the list of calcs that are currently being designed
        /// </summary>
        private List<CalculatedMember> editingHierarchyCalculatedMembers;

        private DimensionAndMemberListViewCalculationModel dimensionAndMemberListViewModel;

        public HierarchyCalculationViewModel(OlapReport report, CalculatedMember calculatedMember, ParentChildHierarchy parentChildHierarchy, List<CalculatedMember> editingHierarchyCalculatedMembers, bool advancedFeaturesEnabled)
            : base(report, calculatedMember, null, advancedFeaturesEnabled)
        {
            Contract.RequiresNotNull(parentChildHierarchy, "parentChildHierarchy");
            this.parentChildHierarchy = parentChildHierarchy;
            this.editingHierarchyCalculatedMembers = editingHierarchyCalculatedMembers;

            AllCalculationsFunc = () => AllCalculations();
            ExclusionsFunc = () => GetMemberListExclusions();

            dimensionAndMemberListViewModel = DimensionAndMemberListViewModel;
            SelectedDimensionFunc = () => dimensionAndMemberListViewModel.SelectedDimension;
            SelectedMembersFunc = () => dimensionAndMemberListViewModel.SelectedMembers;

            // Default the dimension / members to the filter

            dimensionAndMemberListViewModel.SelectedDimension = dimensionAndMemberListViewModel.AvailableDimensions.FirstOrDefault(dvm => dvm.Dimension == parentChildHierarchy.Dimension);

            CaretIndex = calculatedMember.DefaultExpression.Expression.Length;

            SelectedCalcChangeUIUpdating = true;
        }


        /// <summary>
        /// Expose the Selected Calculation back in the VM structure as we could be in a hierarchy or in an axis for the same calc.
        /// </summary>
        public CalculatedMemberViewModel SelectedCalculation
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Expose the DAMLVM
        /// </summary>
        public DimensionAndMemberListViewCalculationModel DimensionAndMemberListViewModel
        {
            get
            {
                if (dimensionAndMemberListViewModel == null)
                {
                    dimensionAndMemberListViewModel = new DimensionAndMemberListViewCalculationModel
                    {
                        AllCalculationsFunc = AllCalculationsFunc,
                        ExcludedCalculationsFunc = ExclusionsFunc,
                        SelectionAction = selectedMember => InsertAtCaret(selectedMember.Dimension.CreateChildUniqueName(selectedMember.CodeValue.GetValueAsString())),
                    };

                    dimensionAndMemberListViewModel.Initialise(report);
                }

                return dimensionAndMemberListViewModel;
            }
        }

        /// <summary>
        /// Set the report for this view model
        /// </summary>
        /// <param name="report">Where to find the calcs</param>
        public void SetReport(OlapReport report)
        {
            Contract.RequiresNotNull(report, "report");
            this.report = report;
        }

        /// <summary>
        /// Get all the calcs that make up the uncommitted list
        /// </summary>
        /// <returns>List of calculated members</returns>
        public IEnumerable<CalculatedMember> MembersUnderDesign()
        {
            return editingHierarchyCalculatedMembers;
        }


        /// <summary>
        /// Get a collection of all the calcs that are currently available 
        /// </summary>
        /// <returns>MemberList for all the calcs in the report but not the current one</returns>
        public IEnumerable<CalculatedMember> AllCalculations()
        {
            var calculationPlugin = report.PluginManager.Get<CalculationPlugin>();
            return parentChildHierarchy.GetAllCalcs().Union(calculationPlugin.CalculatedMembers).Union(MembersUnderDesign()).Where(c => c != CalculatedMember);
        }


        public IEnumerable<CalculatedMember> GetMemberListExclusions()
        {
            return new[] { CalculatedMember };
        }

        protected override IEnumerable<CalculatedMember> RunAfterAvailableCalcList()
        {
            return AllCalculations().Except(GetMemberListExclusions());
        }

        public override void Validate()
        {
            var validationMessages = new CalculatedMemberValidator(report, parentChildHierarchy.GetAllCalcs().Where(c => c != CalculatedMember), null).Validate(CalculatedMember);
            ExpressionValidationMessage = validationMessages.Any() ? validationMessages.JoinNonNullOrWhitespace(Environment.NewLine) : null;
        }
    }
}

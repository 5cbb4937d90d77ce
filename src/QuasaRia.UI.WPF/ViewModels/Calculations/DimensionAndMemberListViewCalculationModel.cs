/*
 * Provides the dimension and member lists for a calculation picker by filtering what the base list
 * view model and the report schema supply. Two optional delegates shape the result:
 * AllCalculationsFunc swaps the schema's calculated members for the ones it returns, and
 * ExcludedCalculationsFunc removes the dimensions and members it returns. Both delegates are
 * called each time a list is built, so the lists reflect their current output. A static helper
 * gathers the report's shown and filtered dimensions, mapping attribute dimensions to their
 * parents.
 */
using QuasaRia.Core.Collections;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.SharedClientServices.MemberSelection;
using QuasaRia.UI.WPF.ViewModels.Generic.Members;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace QuasaRia.UI.WPF.ViewModels.Calculations
{
    public class DimensionAndMemberListViewCalculationModel : DimensionAndMemberListViewModel
    {

        /// <summary>
        /// When null, the schema's own calculated members are kept unchanged.
        /// </summary>
        private Func<IEnumerable<OlapElement>> allCalculationsFunc;

        private Func<IEnumerable<OlapElement>> excludedCalculationsFunc;

        public Func<IEnumerable<OlapElement>> AllCalculationsFunc
        {
            get { return allCalculationsFunc; }
            set { allCalculationsFunc = value; }
        }

        public Func<IEnumerable<OlapElement>> ExcludedCalculationsFunc
        {
            get { return excludedCalculationsFunc; }
            set { excludedCalculationsFunc = value; }
        }

        /// <summary>
        /// For example, Product across, an attribute of Time down, and a selection on Region with a
        /// selected member give Product, Time and Region.
        /// </summary>
        public static IEnumerable<Dimension> GetDimensionListForConditions(OlapReport report)
        {
            Contract.RequiresNotNull(report, nameof(report));

            var dimensions = new UniqueList<Dimension>();

            // Union drops a dimension that appears on both axes; across-axis dimensions come
            // first.
            var displayedDimensions = report.AcrossAxis.Dimensions.Union(report.DownAxis.Dimensions).Where(d => !(d is WhitespaceDimension)).ToList();
            foreach (var selection in report.Selections.SelectionsInOrder().OfType<SingleDimensionSelection>())
            {
                // Adds only selections that have at least one selected member and a dimension not
                // already on an axis, in SelectionsInOrder order.
                if (!displayedDimensions.Contains(selection.Dimension) && selection.SelectedMembers.Any())
                {
                    displayedDimensions.Add(selection.Dimension);
                }
            }

            foreach (var dimension in displayedDimensions)
            {
                var dimension1 = dimension;
                // Attribute dimensions are replaced by their parent dimension.
                if (dimension is AttributeDimension)
                {
                    dimension1 = ((AttributeDimension)dimension).ParentDimension;
                }

                dimensions.Add(dimension1);
            }

            return dimensions;
        }

        protected override IEnumerable<Dimension> GetDimensionList(OlapReport report)
        {
            var dimensions = base.GetDimensionList(report);

            // Don't show any variable dimensions that aren't constants.
            dimensions = dimensions.Where(d => !(d is VariableDimension) || d is ConstantVariableDimension);

            if (excludedCalculationsFunc != null)
            {
                // The delegate can return members as well as dimensions; only Dimension instances
                // affect this list.
                dimensions = dimensions.Except(this.excludedCalculationsFunc().OfType<Dimension>());
            }

            return dimensions;
        }

        protected override List<Member> GetMemberList(List<ISelection> selections, CancellationToken cancellationToken)
        {
            var args = new GetMembersArgs(Report.CubeUniqueName, SelectedDimension.Dimension, selections, cancellationToken);
            var allSchemaMembers = Report.Schema.GetMembers(args);

            IEnumerable<Member> allAvailableMembers;
            if (allCalculationsFunc != null)
            {
                // Calculated members from the schema are dropped and replaced by the delegate's
                // members for the selected dimension; Union keeps a single copy of any member in
                // both.
                allAvailableMembers = allSchemaMembers.Where(m => !(m is Core.Olap.Elements.Members.Calculations.CalculatedMember));
                var allCalculations = this.allCalculationsFunc().OfType<Member>().Where(m => m.Dimension == SelectedDimension.Dimension);
                allAvailableMembers = allAvailableMembers.Union(allCalculations);
            }
            else
            {
                allAvailableMembers = allSchemaMembers;
            }

            if (excludedCalculationsFunc != null)
            {
                var excludedCalculations = this.excludedCalculationsFunc().OfType<Member>();
                allAvailableMembers = allAvailableMembers.Except(excludedCalculations);
            }

            // Member-set variable members are always removed, whichever delegates are set.
            var membersList = allAvailableMembers.Where(m => !(m is Core.Olap.Elements.Members.Variables.MemberSetVariableMember)).ToList();

            // Constant members are handled in place on the list before the visibility filter runs.
            MemberHelper.HandleConstantMembers(membersList, this.SelectedDimension.Dimension);
            // Only visible members are returned, in ascending CodeValue order.
            return membersList.Where(m => m.Visible).OrderBy(m => m.CodeValue).ToList();
        }
    }
}

/*
 * Presents a bill-of-materials hierarchy as a read-only parent-child tree whose only editable
 * setting is the aggregation operator applied to the nodes. The operator is stored on the
 * hierarchy's import arguments. Changing it updates those arguments and every root node's subtree
 * at once. CommitChangesToHierarchy writes the operator into the hierarchy before the base commit
 * runs, and new calculated members are tagged with the bill-of-materials system owner.
 */
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Hierarchies.BillOfMaterials;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.ERP.Generic.Hierarchies;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.Core.Reports.Olap;
using System.Collections.ObjectModel;

namespace QuasaRia.UI.WPF.ViewModels.Hierarchies
{
    public class BillOfMaterialsHierarchyViewModel : ParentChildHierarchyViewModel
    {
        protected BillOfMaterialsHierarchy billOfMaterialsHierarchy;
        protected BillOfMaterialsHierarchyImportArguments importArgs;

        /// <summary>
        /// Choices offered for AggregationOperation, filled once in the constructor with Minus and
        /// Plus.
        /// </summary>
        public ObservableCollection<HierarchyAggregation> HierarchyAggregations { get; } = new ObservableCollection<HierarchyAggregation>();

        public override bool ReadOnly
        {
            get { return true; }
        }

        public bool CanChangeAggregationOperation
        {
            get { return true; }
        }

        [TrackChangeProperty]
        public HierarchyAggregation AggregationOperation
        {
            get { return importArgs.AggregationOperator; }
            set
            {
                // Comparing against the current value keeps an unchanged selection from re-walking
                // the whole tree and raising a change notification.
                if (this.AggregationOperation != value)
                {
                    importArgs.AggregationOperator = value;
                    foreach (var rootNode in this.RootNodes)
                    {
                        rootNode.RecursiveSetAggregationOperator(value);
                    }
                    RaisePropertyChanged(() => AggregationOperation);
                }
            }
        }

        public override bool CanCustomizeRollups
        {
            get { return false; }
        }

        public BillOfMaterialsHierarchyViewModel(OlapReport report, BillOfMaterialsHierarchy hierarchy,
            HierarchiesViewModel hierarchiesViewModel)
            : base(report, hierarchy, hierarchiesViewModel)
        {
            this.billOfMaterialsHierarchy = hierarchy;
            // The import arguments are the backing store for AggregationOperation, so this cast
            // must succeed before the property is first read.
            this.importArgs = (BillOfMaterialsHierarchyImportArguments)(object)hierarchy.ImportArguments;
            // Only subtracting and adding are valid for bill of materials hierarchies.
            HierarchyAggregations.Add(HierarchyAggregation.Minus);
            HierarchyAggregations.Add(HierarchyAggregation.Plus);
        }


        public override void CommitChangesToHierarchy()
        {
            // Applied before the base commit so that the committed hierarchy already carries the
            // chosen operator on its nodes.
            billOfMaterialsHierarchy.RecursivelyUpdateNodeAggregation(this.AggregationOperation);
            base.CommitChangesToHierarchy();
        }

        protected override void ConfigureNewCalculatedMember(CalculatedMember calcMember)
        {
            base.ConfigureNewCalculatedMember(calcMember);
            calcMember.Owner = CalculationOwner.SystemBillOfMaterialHierarchy;
        }
    }
}

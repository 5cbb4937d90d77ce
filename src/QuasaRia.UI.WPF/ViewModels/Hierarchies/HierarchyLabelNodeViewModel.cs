/*
 * Wraps a label member of a parent-child hierarchy as a tree node whose text is the member's
 * caption. An empty caption is shown as the placeholder "(whitespace)", and the setter strips that
 * placeholder out again, so the placeholder text itself is not stored in the caption. Label nodes
 * are set to subtract in aggregation, report an empty validation message, and get a newly created
 * label member when pasted.
 */
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.Core.Reports.Olap;
using System.Diagnostics;

namespace QuasaRia.UI.WPF.ViewModels.Hierarchies
{
    [DebuggerDisplay("{Label}")]
    public class HierarchyLabelNodeViewModel : HierarchyNodeViewModel
    {
        private const string _whitespaceIdentifier = "(whitespace)";

        [TrackChangeProperty]
        public string Label
        {
            get
            {
                // The member is cast to LabelMember, so this view model works only on nodes whose
                // member is a label.
                string _label = ((LabelMember)this.HierarchyNode.Member).Caption;

                if (_label == string.Empty)
                {
                    _label = _whitespaceIdentifier;
                }

                return _label;
            }
            set
            {
                // Null becomes empty, and the placeholder is removed wherever it appears; for
                // example "A (whitespace)" is stored as "A ".
                string _labelToSet = value ?? string.Empty;
                _labelToSet = _labelToSet.Replace(_whitespaceIdentifier, "");

                if (this.Label != _labelToSet)
                {
                    ((LabelMember)this.HierarchyNode.Member).Caption = _labelToSet;

                    RaisePropertyChanged(() => Label);
                    this.RaiseErrorEvents();
                }
            }
        }

        public override string PromptName
        {
            get { return "the selected label item"; }
        }

        public override string NameAndCaption
        {
            get { return this.Label; }
        }

        public HierarchyLabelNodeViewModel(OlapReport report, ParentChildHierarchyViewModel hierarchyViewModel,
            ParentChildNode hierarchyNode, HierarchyNodeViewModel parentNode, bool isReadOnly)
            : base(report, hierarchyViewModel, hierarchyNode, parentNode, isReadOnly)
        {
            HierarchyNode.AggregationOperator = HierarchyAggregation.Minus;
        }

        protected override string GenerateValidationMessage()
        {
            return string.Empty;
        }

        public override void PrepareForPaste(OlapReport _report, ParentChildHierarchyViewModel vm)
        {
            // Builds a label member in the same dimension from the node's caption before the base
            // paste preparation, so the pasted node does not keep the copied node's member.
            var label = MemberUtils.CreateLabelMember(HierarchyNode.Member.Dimension, this.Caption);
            HierarchyNode.SetMember(label);
            base.PrepareForPaste(_report, vm);
        }
    }
}

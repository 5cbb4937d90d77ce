/*
 * Adds the bill-of-materials variant of a parent-child hierarchy, plus an exception type for
 * duplicated hierarchies. The abstract class keeps serialized import arguments and leaves
 * attribute injection, refresh and pre-run hooks to subclasses. Its main logic switches a whole
 * tree between aggregating and non-aggregating. The public entry sets the operator on every node
 * from the roots down, swapping internal nodes' members between calculated and plain members as
 * needed. After that it reprocesses the hierarchy unless aggregation was turned off.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Runtime.Serialization;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Data;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Elements.Members.Data;
using QuasaRia.Core.Olap.Serialization;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Olap.Reports;
using QuasaRia.Core.Olap.Reports.Formatting.Rows.Hierarchies;
using QuasaRia.Core.Olap.Elements.Tuples;

namespace QuasaRia.Core.Olap.Elements.Hierarchies.BillOfMaterials
{
    /// <summary>
    /// Exception type for a duplicated bill-of-materials hierarchy; the protected constructor lets
    /// it be rebuilt by runtime serialization.
    /// </summary>
    [System.Serializable]
    public class BillOfMaterialsHierarchyDuplicatedException : Exception
    {
        public BillOfMaterialsHierarchyDuplicatedException() { }
        public BillOfMaterialsHierarchyDuplicatedException(string message) : base(message) { }
        public BillOfMaterialsHierarchyDuplicatedException(string message, Exception inner) : base(message, inner) { }
        protected BillOfMaterialsHierarchyDuplicatedException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// A parent child hierarchy specific to BOMs.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public abstract class BillOfMaterialsHierarchy : ParentChildHierarchy
    {
        /// <summary>
        /// The class opts in to JSON serialization, so this attribute is what lets the import
        /// arguments persist with the hierarchy.
        /// </summary>
        [JsonProperty]
        private HierarchyImportArguments importArguments;

        /// <summary>
        /// Gets the injected attribute dimensions.
        /// </summary>
        /// <value>
        /// The injected attribute dimensions.
        /// </value>
        public abstract IEnumerable<InjectedAttributeDimension> InjectedAttributeDimensions { get; }
        public virtual HierarchyImportArguments ImportArguments { get => importArguments; set => importArguments = value; }

        /// <summary>
        /// Abstract hook for subclasses, called with the report and whether the connection
        /// selection changed.
        /// </summary>
        public abstract void Refresh(OlapReport report, bool connectionSelectionChanged);
        public abstract void BeforeReportRun(OlapReportSpec spec, OlapReport report);

        /// <summary>
        /// Initializes a new instance of the <see cref="BillOfMaterialsHierarchy"/> class.
        /// </summary>
        /// <param name="dimension">The dimension.</param>
        public BillOfMaterialsHierarchy(Dimension dimension) :
                base(dimension)
        {
        }

        /// <summary>
        /// Appends a bold format to the inherited depthFormats list; each call adds another entry
        /// rather than replacing one.
        /// </summary>
        public void AddLevelOneFormat()
        {
            LevelFormat format = new LevelFormat();
            format.FormatStyle.Font.FontStyle = Reports.Formatting.Fonts.FontStyle.Bold;

            this.depthFormats.Add(format);
        }

        /// <summary>
        /// Recursively change the aggregation operator of this hierarchy.
        /// </summary>
        /// <param name="aggregationOperator">The aggregation operator</param>
        public void RecursivelyUpdateNodeAggregation(HierarchyAggregation aggregationOperator)
        {
            // Iterate over root nodes and recursively update out aggregation operator.
            foreach (ParentChildNode rootNode in this.rootNodes)
            {
                RecursivelyUpdateNodeAggregation(rootNode, aggregationOperator);
            }

            // With Plus the calculated members created below need the hierarchy processed again;
            // DoNotAggregate skips that step.
            if (aggregationOperator != HierarchyAggregation.DoNotAggregate)
            {
                ProcessHierarchy();
            }
        }

        public override object Clone()
        {
            BillOfMaterialsHierarchy result = (BillOfMaterialsHierarchy)base.Clone();

            // The import arguments are cloned, so the copy does not share them with the source;
            // null stays null.
            result.importArguments = (HierarchyImportArguments)this.importArguments?.Clone();

            return result;
        }

        /// <summary>
        /// Recursively update node aggreation from this point on down the tree.
        /// We are careful to create and preserve calculated members for all BOM tree
        /// internal nodes - placing newly created calcs in the non-bom adhoc dimension.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="aggregationOperator">The aggregation operator.</param>
        private void RecursivelyUpdateNodeAggregation(ParentChildNode node, HierarchyAggregation aggregationOperator)
        {
            // Every node gets the operator, leaves included; only internal nodes have their member
            // swapped below.
            node.AggregationOperator = aggregationOperator;
            if (node.Children.Any())
            {
                // Children are updated first, so when this node's calculated member is rebuilt
                // from its children they already carry the new operator and members.
                foreach (ParentChildNode child in node.Children)
                {
                    this.RecursivelyUpdateNodeAggregation(child, aggregationOperator);
                }

                //Create a calculated member for SystemBom nodes when Plus and convert back to normal if DoNotAggregate
                CalculatedMember calc = node.Member as CalculatedMember;
                // A calculated member is created only when one is not there already, which keeps
                // existing calculated members.
                if (aggregationOperator == HierarchyAggregation.Plus && calc == null)
                {
                    Variant codeValue = node.Member.CodeValue;
                    Variant captionValue = codeValue;
                    if (node.Member is DimensionMember dMember)
                    {
                        // For dimension members the caption comes from the caption member's code;
                        // otherwise the code doubles as caption.
                        captionValue = dMember.CaptionMember.CodeValue;
                    }

                    // The unique name is built from the code plus "hier", e.g. code A100 gives a
                    // child unique name made from "A100hier".
                    calc = new CalculatedMember
                    {
                        Dimension = this.Dimension,
                        CodeValue = codeValue,
                        Caption = captionValue.GetValueAsString(),
                        Owner = CalculationOwner.SystemBillOfMaterialHierarchy,
                        UniqueName = Dimension.CreateChildUniqueName(codeValue.GetValueAsString() + "hier")
                    };

                    if (node.Member is IHasInjectedAttributes searchMember)
                    {
                        calc.SetAttributeValues(searchMember.InjectedAttributes);
                    }

                    node.SetMember(calc);
                    // Called after SetMember so the new calculation is filled from the node's
                    // children.
                    node.UpdateCalculatedMemberFromChildren();
                }
                else if (aggregationOperator == HierarchyAggregation.DoNotAggregate && calc != null)
                {
                    // Turning aggregation off replaces the calculated member with a non-database
                    // member that keeps its name and caption, then copies the injected attributes
                    // back.
                    Member m = Dimension.CreateNonDatabaseMember(new Variant(calc.Name), new Variant(calc.Caption));
                    node.SetMember(m);

                    if (m is IHasInjectedAttributes searchMember)
                    {
                        searchMember.SetAttributeValues(calc.InjectedAttributes);
                    }
                }

                foreach (ParentChildNode child in node.Children)
                {
                    this.RecursivelyUpdateNodeAggregation(child, aggregationOperator);
                }
            }
            else
            {
                // Nodes without children are marked as leaves whatever the operator.
                node.NodeType = HierarchyNodeType.Leaf;
            }
        }
    }
}

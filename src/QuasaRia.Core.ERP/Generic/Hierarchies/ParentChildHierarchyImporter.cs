using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Data;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Hierarchies.BillOfMaterials;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Reports.Olap;
using Member = QuasaRia.Core.Olap.Elements.Members.Member;

namespace QuasaRia.Core.ERP.Generic.Hierarchies
{
    /// <summary>
    /// Base for importers that build parent-child hierarchies. It supplies helpers for leaf and
    /// aggregated nodes.
    /// </summary>
    public abstract class ParentChildHierarchyImporter : IHierarchyImporter
    {
        /// <summary>
        /// Performs the hierarchy assembly operation
        /// </summary>
        public abstract IEnumerable<Hierarchy> Import(Dimension dimension,IDataProvider dataProvider, HierarchyImportArguments args);

        /// <summary>
        /// Flag indicate whether this operation requires arguments.  If set to false, <see cref="CreateImportArguments"/>
        /// will not be called and the hierarchy assemly operation will be executed immediately after the user chooses the hierarchy from the <see cref="HierarchyContextMenu"/>.
        /// </summary>
        public virtual bool RequiresArguments => false;

        public virtual bool AllowHierarchyTrimming => false;
        /// <summary>
        /// Parent-child imports need no filter dimension.
        /// </summary>
        public virtual string FilterControlDimensionName => "NotRequired";

        /// <summary>
        /// Creates the <see cref="HierarchyImportArguments"/> object that is passed with to the <see cref="Import"/> method, can be overridden in derived classes.
        /// </summary>
        /// <param name="dimension">The parent dimension, this will be the hierarchy color dimension, calling the base method will create null here.</param>
        /// <param name="report">The current <see cref="OlapReport"/>.</param>
        /// <param name="hierarchyImporterSetting">The <see cref="HierarchyImporterSetting"/> that contains the filter choices.</param>
        public virtual HierarchyImportArguments CreateImportArguments(Dimension dimension, OlapReport report,
                                                                      HierarchyImporterSetting hierarchyImporterSetting)
        {
            return new HierarchyImportArguments(hierarchyImporterSetting);
        }

        /// <summary>
        /// Both branches produce the same kind of member; this helper never goes through the
        /// dimension cache.
        /// </summary>
        protected void AddLeafNode(ParentChildNode parentNode, string codeValue, string captionValue)
        {
            var parentHierarchy = parentNode.Hierarchy;
            var childNode = new ParentChildNode {NodeType = HierarchyNodeType.Leaf};
            childNode.SetHierarchy(parentHierarchy);
            Member member = null;
            // always new up a new member for performance, we don't need properties or flattened cache
            // moreover there can be alot of distingic leaf member in some coa, creating new member
            // and saving it to cache of the dimension may become an issue and slow down
            if (parentHierarchy.Dimension is DataDimension dataDimension)
            {
                member = dataDimension.CreateNonDatabaseMember(new Variant(codeValue), new Variant(captionValue));
            }
            else
            {
                member = parentHierarchy.Dimension.CreateNonDatabaseMember(new Variant(codeValue), new Variant(captionValue));
            }

            childNode.SetMember(member);
            parentNode.AddChild(childNode);

        }

        /// <summary>
        /// Creates an aggregated node whose member is calculated, so it is not stored in the
        /// dimension.
        /// </summary>
        protected ParentChildNode CreateAggregatedNode(ParentChildHierarchy hierarchy, string codeValue, string captionValue)
        {
            var childNode = new ParentChildNode {NodeType = HierarchyNodeType.Aggregation};
            childNode.SetHierarchy(hierarchy);

            // An empty code throws here. A code "100" becomes "N100", unless the hierarchy is a
            // bill of materials.
            if (char.IsDigit(codeValue.First()) && !(hierarchy is BillOfMaterialsHierarchy))
            {
                // some coa may have the same code for leaf nodes and non-leaf node as the distinct set of leaf values
                // SelectDistinctLiteralSegmentValues used in dictionary synch in segment window returns only string
                // to make it work we will need to add another arguemnt and write additional queries which we have
                // decided not to for future maintenance
                codeValue = "N" + codeValue;
            }
            //better performance without lock or IsActionRequired
            // a whole real hierarchy is build doing this, and not sure we could keep it in cache as well
            // which we may want to do in future, so calculated member
            var member = new CalculatedMember();
            // The unique name uses the prefixed code, so the heading cannot clash with a leaf that
            // has the same digits.
            member.UniqueName = hierarchy.Dimension.CreateChildUniqueName(codeValue);
            member.Caption = captionValue;
            member.Owner = CalculationOwner.SystemHierarchy;
            member.CodeValue = new Variant(codeValue);
            member.Dimension = hierarchy.Dimension;
            var node = member;

            childNode.SetMember(node);
            return childNode;
        }
    }
}

/*
 * Builds a bill-of-materials hierarchy for a part dimension that adds five extra attribute
 * dimensions and reloads its root nodes from imported hierarchies. Refresh imports through the
 * current data provider first and then through each active connection in turn. It keeps the first
 * hierarchy whose roots have children, else the first with any roots, else builds a single
 * placeholder root for the requested part. The chosen roots are cloned into rootNodes before
 * ProcessHierarchy runs. BeforeReportRun makes the report select every member of the part
 * dimension.
 */
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Dimensions.Connections;
using QuasaRia.Core.Controls;
using QuasaRia.Core.Data;
using QuasaRia.Core.ERP.Epicor.Hierarchies;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Hierarchies.BillOfMaterials;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Data;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.Core.ERP.Epicor.Hierarchies
{
    /// <summary>
    /// Under opt-in serialization, none of the members declared here is written to JSON, because
    /// none carries a JsonProperty attribute.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class EpicorBillOfMaterialsHierarchy : BillOfMaterialsHierarchy
    {
        /// <summary>
        /// Exposes the private list, so callers see the five attributes in the order the
        /// constructor adds them.
        /// </summary>
        public override IEnumerable<InjectedAttributeDimension> InjectedAttributeDimensions => injectedAttributes;
        public InjectedAttributeDimension QtyPerDimension { get; private set; }
        public InjectedAttributeDimension QuantityRequiredDimension { get; private set; }
        public InjectedAttributeDimension EstScrapTypeDimension { get; private set; }
        public InjectedAttributeDimension EstScrapDimension { get; private set; }
        public InjectedAttributeDimension IsLeafDimension { get; private set; }

        /// <summary>
        /// Backing list for InjectedAttributeDimensions; Clone gives each copy its own list
        /// instance.
        /// </summary>
        private List<InjectedAttributeDimension> injectedAttributes = new List<InjectedAttributeDimension>();

        /// <summary>
        /// Creates the five attribute dimensions, each parented to the given dimension and named by
        /// appending a bracketed suffix to its UniqueName. A dimension "[Part]" therefore yields
        /// "[Part].[QtyPer]", "[Part].[QtyReq]" and so on. Each one uses ControlType.Unknown and
        /// pairs a CLR type with the matching VariantType.
        /// </summary>
        public EpicorBillOfMaterialsHierarchy(Dimension dimension)
          : base(dimension)
        {
            QtyPerDimension = new InjectedAttributeDimension()
            {
                Caption = "Qty Per",
                ControlType = ControlType.Unknown,
                DataSourceDataType = typeof(decimal),
                VariantType = VariantType.Decimal,
                ParentDimension = dimension,
                UniqueName = dimension.UniqueName + ".[QtyPer]"
            };
            this.injectedAttributes.Add(QtyPerDimension);

            QuantityRequiredDimension = new InjectedAttributeDimension()
            {
                Caption = "Qty Required",
                ControlType = ControlType.Unknown,
                DataSourceDataType = typeof(decimal),
                VariantType = VariantType.Decimal,
                ParentDimension = dimension,
                UniqueName = dimension.UniqueName + ".[QtyReq]"
            };
            this.injectedAttributes.Add(QuantityRequiredDimension);

            EstScrapTypeDimension = new InjectedAttributeDimension()
            {
                Caption = "Est Scrap Type",
                ControlType = ControlType.Unknown,
                DataSourceDataType = typeof(string),
                VariantType = VariantType.String,
                ParentDimension = dimension,
                UniqueName = dimension.UniqueName + ".[EstScrapType]"
            };
            this.injectedAttributes.Add(EstScrapTypeDimension);

            EstScrapDimension = new InjectedAttributeDimension()
            {
                Caption = "Est Scrap",
                ControlType = ControlType.Unknown,
                DataSourceDataType = typeof(decimal),
                VariantType = VariantType.Decimal,
                ParentDimension = dimension,
                UniqueName = dimension.UniqueName + ".[EstScrap]"
            };
            this.injectedAttributes.Add(EstScrapDimension);

            // This is the only Boolean attribute and the last entry added to the list.
            IsLeafDimension = new InjectedAttributeDimension()
            {
                Caption = "Is Leaf",
                ControlType = ControlType.Unknown,
                DataSourceDataType = typeof(Boolean),
                VariantType = VariantType.Boolean,
                ParentDimension = dimension,
                UniqueName = dimension.UniqueName + ".[IsLeaf]"
            };
            this.injectedAttributes.Add(IsLeafDimension);

        }

        /// <summary>
        /// Forces the spec to select every member of this hierarchy's dimension before the report
        /// runs. If the spec has no SingleDimensionSelection for the dimension, the report's
        /// default selection is cast to one and added to the spec; the cast throws if the default
        /// is another selection type. Any existing picks are then cleared and replaced.
        /// </summary>
        public override void BeforeReportRun(OlapReportSpec spec, OlapReport report)
        {
            var partDimension = Dimension;
            var partSelections = spec.Selections.OfType<SingleDimensionSelection>();
            // Members of AllMembers that are not DimensionMember are left out of the selection.
            var allPartMembers = AllMembers.OfType<DimensionMember>();
            var partSelection = partSelections.FirstOrDefault(p => p.Dimension == partDimension);
            if (partSelection == null)
            {
                partSelection = (SingleDimensionSelection)report.Selections.DefaultSelection(partDimension);
                spec.Selections.Add(partSelection);
            }
            partSelection.Clear();
            partSelection.AddRange(allPartMembers);

        }

        /// <summary>
        /// Does nothing unless the import arguments report a needed refresh or the connection
        /// selection changed. Otherwise it reimports, picks one hierarchy to copy roots from, and
        /// rebuilds this hierarchy's nodes.
        /// </summary>
        public override void Refresh(OlapReport report, bool connectionSelectionChanged)
        {
            var importArgs = ((EpicorBillOfMaterialsHierarchyImportArguments)ImportArguments);
            if (importArgs.RequiresRefresh(report, Dimension) || connectionSelectionChanged)
            {
                // Parameters are updated before CreateImporter and Import run, so every import
                // below uses the report's current values.
                importArgs.UpdateParameters(report, Dimension);

                // first we try the current connection and try to find a result that is non-zero.
                EpicorBillOfMaterialsHierarchy hierarchyWithMembers = null;

                var importer = (EpicorBillOfMaterialsHierarchyImporter) ImportArguments.CreateImporter();
                // A hierarchy counts as populated when at least one root node has a child. A null
                // entry, or roots with no children, fails the test.
                Func<EpicorBillOfMaterialsHierarchy, bool> hierarchyWithMembersFilter = hier => hier != null && hier.RootNodes.Any(n => n.Children.Any());

                IList<EpicorBillOfMaterialsHierarchy> allHierarchies = new List<EpicorBillOfMaterialsHierarchy>();
                // When this is null, only the active connections below are searched.
                if (ImportArguments.DataProvider != null)
                {
                    // Cast keeps null entries, which is why the filter and the later fallback both
                    // check for null. Every imported hierarchy is kept in allHierarchies for that
                    // fallback.
                    var currentHierarchies = importer.Import(Dimension, importArgs.DataProvider, importArgs).Cast<EpicorBillOfMaterialsHierarchy>().ToArray();
                    ((List<EpicorBillOfMaterialsHierarchy>)allHierarchies).AddRange(currentHierarchies);
                    // Stops at the first populated hierarchy, so later ones in the array are not
                    // examined.
                    for (var i = 0; hierarchyWithMembers == null && i < currentHierarchies.Count(); i++)
                    {
                        var currentHierarchy = currentHierarchies[i];
                        if (hierarchyWithMembersFilter(currentHierarchy))
                            hierarchyWithMembers = currentHierarchy;
                    }
                }

                // Searches each active connection in order and stops the outer loop as soon as one
                // yields a populated hierarchy, so connections after it are never imported.
                if (hierarchyWithMembers == null)
                {
                    var dataProviders = IocContainer.Instance.Get<IDataProviderCollection>();
                    var connSelections = report.Selections.ConnectionSelection();
                    // The order of the active connection members sets the order in which they are
                    // searched.
                    var connections = ((ConnectionDimension) connSelections.Dimension).ActiveMembers(connSelections).ToArray();
                    for (var connIndex = 0;
                         hierarchyWithMembers == null && connIndex < connections.Count();
                         connIndex++)
                    {
                        var conn = connections[connIndex];
                        var dataProvider = dataProviders.Get(conn);
                        // Unlike the Cast above, OfType drops nulls and any results of another
                        // type.
                        var currentHierarchies = importer.Import(Dimension, dataProvider, importArgs).OfType<EpicorBillOfMaterialsHierarchy>().ToArray();
                        ((List<EpicorBillOfMaterialsHierarchy>)allHierarchies).AddRange(currentHierarchies);
                        for (var i = 0; hierarchyWithMembers == null && i < currentHierarchies.Count(); i++)
                        {
                            var currentImportedHierarchy = currentHierarchies[i];
                            if (hierarchyWithMembersFilter(currentImportedHierarchy))
                                hierarchyWithMembers = currentImportedHierarchy;
                        }
                    }
                }

                // didn't find the hierarchy with members. give it the normal treatment. pick the first hierarchy with root nodes, or null.
                if (hierarchyWithMembers == null)
                {
                    // Falls back over every hierarchy imported from both sources, in import order:
                    // the first non-null one with at least one root node, even if those roots have
                    // no children.
                    hierarchyWithMembers =
                        allHierarchies.Where(h => h != null).FirstOrDefault(h => h.RootNodes.Any());
                }

                // Old roots are discarded before either branch, so the result holds only the
                // placeholder root or the copied roots.
                rootNodes.Clear();
                if (hierarchyWithMembers == null)
                {
                    // no hierarchies returned rows. need to add fake root node.
                    AddFakeRootNode(importArgs, report);
                } else
                {
                    rootNodes.Clear();
                    // Adds Clone() of each root node, not the imported nodes themselves, and the
                    // cast to ParentChildNode throws if a clone is another type.
                    var rootNodesClone = hierarchyWithMembers.RootNodes.Select(n => n.Clone()).Cast<ParentChildNode>();
                    rootNodes.AddRange(rootNodesClone);
                }

                // Runs after the roots are replaced, in both branches, whenever a refresh
                // happened.
                ProcessHierarchy();
            }
        }

        /// <summary>
        /// After the base clone, the copy gets a new list holding the same attribute dimension
        /// objects. Adding to or removing from one list therefore leaves the other unchanged.
        /// </summary>
        public override object Clone()
        {
            var clone = (EpicorBillOfMaterialsHierarchy)base.Clone();
            clone.injectedAttributes = new List<InjectedAttributeDimension>(this.injectedAttributes);
            return clone;
        }

        /// <summary>
        /// Builds a single placeholder root for importArgs.PartNum when no import returned roots.
        /// The part code is looked up as a member of this dimension in the report's cube; if none
        /// exists, a non-database member is created with the code as both arguments. The root is an
        /// Aggregation node using Multiply. Its hierarchy is set before its member, and it is
        /// appended to rootNodes, which Refresh has just cleared.
        /// </summary>
        private void AddFakeRootNode(EpicorBillOfMaterialsHierarchyImportArguments importArgs, OlapReport report)
        {
            Member rootMember = null;
            
            var dimMemberVariant = new Variant(importArgs.PartNum);
            rootMember = report.Schema.GetMemberByCode(report.CubeUniqueName, Dimension, dimMemberVariant, false);
            if (rootMember == null)
            {
                rootMember = Dimension.CreateNonDatabaseMember(dimMemberVariant, dimMemberVariant);
            }

            var rootNode = new ParentChildNode()
            {
                AggregationOperator = HierarchyAggregation.Multiply,
                NodeType = HierarchyNodeType.Aggregation
            };
            rootNode.SetHierarchy(this);
            rootNode.SetMember(rootMember);
            rootNodes.Add(rootNode);
        }
    }
}

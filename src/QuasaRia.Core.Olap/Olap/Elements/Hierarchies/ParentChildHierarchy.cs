/*
 * Models a user-defined parent-child hierarchy over one dimension as a forest of ParentChildNode
 * trees. Each node wraps a member and has a type (aggregation, calculated, leaf, label, range,
 * wildcard). The serialized parts are the roots, the formats and the id. A non-serialized
 * codeToNode index maps member codes to nodes and is rebuilt by ProcessHierarchy,
 * ResetNonPersistables or Clone. Membership queries use that index plus a lazily built list of
 * range and wildcard members. ReprocessDownTuples walks query result tuples in hierarchy order,
 * inserting label rows and dropping rows under hidden nodes.
 */
using QuasaRia.Core.Collections;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Elements.Members.Data.Values;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Library;
using QuasaRia.Core.Olap.Reports.Formatting.Rows.Hierarchies;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Serialization.Reports;
using Humanizer;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.Core.Olap.Elements.Hierarchies
{
    /// <summary>
    /// Opt-in serialization means only the [JsonProperty] members below are written, so codeToNode
    /// and the range/wildcard cache must be rebuilt after loading.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ParentChildHierarchy : Hierarchy, ILibraryObject, ICloneable
    {
        /// <summary>
        /// Top-level trees in display order; each node's Children hold the rest of the hierarchy.
        /// </summary>
        [JsonProperty]
        protected List<ParentChildNode> rootNodes = new List<ParentChildNode>();

        [JsonProperty]
        protected List<LevelFormat> depthFormats = new List<LevelFormat>();

        [JsonProperty]
        protected LeafLevelFormat leafFormat;

        [JsonProperty]
        protected DefaultLabelFormat defaultLabelFormat;

        /// <summary>
        /// Library identity, generated per instance and replaced by RegenerateLibraryObjectId.
        /// </summary>
        [JsonProperty]
        protected Guid id = Guid.NewGuid();

        /// <summary>
        /// Lazily built cache of the members of range and wildcard nodes in codeToNode; every
        /// rebuild of codeToNode sets it back to null so IncludedBy recomputes it.
        /// </summary>
        private List<Member> wildcardAndRangeMembers;
        /// <summary>
        /// Keyed by CodeValue.ToString(), so two nodes with the same code share one entry and the
        /// later registration wins.
        /// </summary>
        private Dictionary<string, ParentChildNode> codeToNode = new Dictionary<string, ParentChildNode>();

        public IEnumerable<ParentChildNode> RootNodes {
            get {
                return rootNodes;
            }
            // The given sequence is copied into a new list; codeToNode is left as it was, so
            // lookups reflect the new roots only after ProcessHierarchy or ResetNonPersistables.
            set {
                Contract.RequiresNotNull(value, "value");
                rootNodes = new List<ParentChildNode>(value);
            }
        }

        /// <summary>
        /// Still read from JSON so content stored with a single root can be moved into rootNodes by
        /// ResetNonPersistables.
        /// </summary>
        [JsonProperty]
        [Obsolete("Use RootNodes instead")]
        public ParentChildNode RootNode { get; set; }

        [JsonProperty]
        [Obsolete("Use the Visible property on the RootNodes instead")]
        public bool HideRootNode { get; set; }

        /// <summary>
        /// Replaced during ResetNonPersistables and UpdateQuasaRiaCreatedDimensions, where the
        /// stored dimension is swapped for the live one.
        /// </summary>
        [JsonProperty]
        public Dimension Dimension { get; private set; }

        public IEnumerable<LevelFormat> DepthFormats {
            get {
                return depthFormats;
            }
            set {
                Contract.RequiresNotNull(value, "value");
                depthFormats = new List<LevelFormat>(value);
            }
        }

        public LeafLevelFormat LeafFormat {
            get {
                return leafFormat;
            }
            set {
                leafFormat = value;
            }
        }
        public DefaultLabelFormat DefaultLabelFormat {
            get {
                return defaultLabelFormat;
            }
            set {
                defaultLabelFormat = value;
            }
        }

        public Guid Id {
            get {
                return id;
            }
        }

        public override string Name {
            get {
                return base.Name;
            }
            // The assigned text is not stored as given; it becomes a child unique name of the
            // dimension, which the getter then reads back through base.Name.
            set {
                this.UniqueName = Dimension.CreateChildUniqueName(value);
            }
        }
        /// <summary>
        /// A single-element array; it holds null when Dimension is null rather than being empty.
        /// </summary>
        public virtual IEnumerable<string> RequiredDimensions {
            get {
                return new string[]
                {
                    Dimension?.UniqueName
                };
            }
        }

        public ParentChildHierarchy(Dimension dimension)
        {
            Contract.RequiresNotNull(dimension, "dimension");
            this.Dimension = dimension;
            // Falls back to a name built from the dimension's unique name when it has no caption,
            // then pluralizes it, so a caption of "Account" gives "Accounts".
            string name = dimension.Caption ?? NameUtils.ToName(dimension.UniqueName);
            name = name.Pluralize(true);
            this.UniqueName = name;
        }

        /// <summary>
        /// Creates an empty summing aggregation root whose system-owned calculated member uses the
        /// given text as unique-name part, code and caption, then registers it like any other root.
        /// </summary>
        public void AddRootNode(string nameAndCaption)
        {
            Contract.RequiresNotNullOrEmpty(nameAndCaption, "nameAndCaption");

            ParentChildNode node = new ParentChildNode();
            node.SetHierarchy(this);
            node.AggregationOperator = HierarchyAggregation.Plus;
            node.NodeType = HierarchyNodeType.Aggregation;

            CalculatedMember member = new CalculatedMember();
            member.Owner = CalculationOwner.SystemHierarchy;
            member.Dimension = Dimension;
            member.UniqueName = Dimension.CreateChildUniqueName(nameAndCaption);
            member.CodeValue = new Variant(nameAndCaption);
            member.Caption = nameAndCaption;
            node.SetMember(member);
            AddRootNode(node);
        }

        public void AddRootNode(ParentChildNode rootNode)
        {
            Contract.RequiresNotNull(rootNode, "rootNode");
            // Only the root's own code is indexed here; descendants of a prebuilt node are not, so
            // lookups for them need a later ProcessHierarchy.
            codeToNode[rootNode.Member.CodeValue.ToString()] = rootNode;
            // The new root may be a range or wildcard node, so the cached list is dropped.
            wildcardAndRangeMembers = null;
            rootNodes.Add(rootNode);
        }

        public override Dimension GetDimension()
        {
            return Dimension;
        }

        /// <summary>
        /// Collects calculated members in parent-before-child order; children are visited only
        /// beneath aggregation nodes, so members under other node types are not returned.
        /// </summary>
        public List<CalculatedMember> GetAllCalcs()
        {
            List<CalculatedMember> result = new List<CalculatedMember>();
            rootNodes.ForEach(n => RecursiveRetrieveHierarchyCalculations(n, result));
            return result;
        }

        /// <summary>
        /// The order depends on parentFirst: with it set each node precedes its children, otherwise
        /// each node follows them (A with children B, C gives A, B, C or B, C, A).
        /// </summary>
        public List<ParentChildNode> OrderedNodeList()
        {
            List<ParentChildNode> result = new List<ParentChildNode>();
            rootNodes.ForEach(n => RecursiveOrderedNodeList(n, result));
            return result;
        }

        public IEnumerable<Member> AllMembers {
            get {
                return OrderedNodeList().Select(n => n.Member);
            }
        }

        /// <summary>
        /// The clone gets its own root list and index; each cloned tree is re-registered and
        /// pointed at the clone, so lookups on the clone return its own cloned nodes.
        /// </summary>
        public override object Clone()
        {
            ParentChildHierarchy hierarchy = (ParentChildHierarchy)base.Clone();

            hierarchy.rootNodes = new List<ParentChildNode>();
            hierarchy.codeToNode = new Dictionary<string, ParentChildNode>();
            foreach (var rn in rootNodes) {
                ParentChildNode rnClone = (ParentChildNode)rn.Clone();
                RecursiveSetNodeProperties(rnClone, hierarchy.Dimension, hierarchy);
                hierarchy.rootNodes.Add(rnClone);
            }
            hierarchy.leafFormat = (LeafLevelFormat)leafFormat?.Clone();
            hierarchy.depthFormats = new List<LevelFormat>(depthFormats.Select(f => (LevelFormat)f.Clone()));
            hierarchy.defaultLabelFormat = (DefaultLabelFormat)defaultLabelFormat?.Clone();
            // The cache would otherwise hold the original's members.
            hierarchy.wildcardAndRangeMembers = null;
            return hierarchy;
        }

        public void RegenerateLibraryObjectId()
        {
            id = Guid.NewGuid();
        }

        /// <summary>
        /// Rebuilds the code index from scratch and normalizes every node's member; call it after
        /// changing the trees so lookups and calculated aggregations are current.
        /// </summary>
        public void ProcessHierarchy()
        {
            Dimension dim = this.Dimension;
            codeToNode = new Dictionary<string, ParentChildNode>();
            wildcardAndRangeMembers = null;
            List<CalculatedMember> allCalculations = new List<CalculatedMember>();
            // Children are processed before their parent, so an aggregation node's calculation is
            // rebuilt from children that already carry their final unique names.
            rootNodes.ForEach(n => RecursiveProcessHierarchy(n, allCalculations));
        }

        /// <summary>
        /// Runs after deserialization: moves any obsolete single RootNode into rootNodes, rebinds
        /// Dimension to the report's cube and re-indexes all nodes; returns false when the
        /// dimension is no longer in the cube.
        /// </summary>
        public override bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            bool returnValue = true;
            var olapArgs = (OlapResetNonPersistablesEventArgs)args;
            if (RootNode != null) {
                // With HideRootNode set, only the old root's children become roots, so the hidden
                // level disappears instead of being kept as a node.
                if (HideRootNode) {
                    foreach (var childNode in RootNode.Children) {
                        rootNodes.Add(childNode);
                    }
                } else {
                    rootNodes.Add(RootNode);
                }
                // Clearing it makes the migration happen once, even if this method runs again.
                RootNode = null;
            }

            string cubeName = olapArgs.Report.CubeUniqueName;
            string dimName = this.Dimension.UniqueName;
            this.Dimension = olapArgs.GetDimension(this.Dimension);
            if (null == this.Dimension) {
                args.AddValidationMessage("Cannot find dimension " + dimName + " in cube " + cubeName + ".  The hierarchy " + this.UniqueName + " will be removed.", Validation.ValidationLevel.Error);
                returnValue = false;
            } else {
                // Each node re-adds itself to the fresh index while resetting its own state.
                codeToNode = new Dictionary<string, ParentChildNode>();
                rootNodes.ForEach(n => n.RecursiveResetNonPersistables(Dimension, this, olapArgs, codeToNode, false));
                wildcardAndRangeMembers = null;
            }

            return returnValue;
        }

        /// <summary>
        /// True when the member is in the hierarchy (by code or by range/wildcard) or when some
        /// calculated node's formula depends on it.
        /// </summary>
        public bool RequiresMember(Member member)
        {
            bool result = HasMember(member);
            if (!result) {
                result = RequiredByCalculatedNode(member) != null;
            }
            return result;
        }

        /// <summary>
        /// Returns the range or wildcard member that contains the given member, else the first
        /// calculated member that depends on it, else null; an exact code match alone gives null
        /// here.
        /// </summary>
        public Member RequiredBy(Member member)
        {
            Member result = IncludedBy(member);
            if (null == result) {
                result = RequiredByCalculatedNode(member);
            }
            return result;
        }

        /// <summary>
        /// A fast dictionary lookup by code first, then the slower containment test against range
        /// and wildcard members.
        /// </summary>
        public bool HasMember(Member member)
        {
            bool result = codeToNode.ContainsKey(member.CodeValue.ToString());
            if (!result) {
                result = IncludedBy(member) != null;
            }
            return result;
        }

        public Member IncludedBy(Member member)
        {
            // Built once per index state; AddRootNode, Clone, ProcessHierarchy and
            // ResetNonPersistables reset it.
            if (null == wildcardAndRangeMembers) {
                wildcardAndRangeMembers = codeToNode.Values.Where(pcn => pcn.NodeType == HierarchyNodeType.Range || pcn.NodeType == HierarchyNodeType.Wild).Select(n => n.Member).ToList();
            }
            // Uses the effective-member comparison, and the first range or wildcard member that
            // contains it is returned.
            return wildcardAndRangeMembers.FirstOrDefault(m => m.Contains(member, RelatedMemberVariableComparison.EffectiveMember));
        }

        /// <summary>
        /// Returns null when no indexed node has the member's code.
        /// </summary>
        public ParentChildNode GetNode(Member member)
        {
            ParentChildNode node = null;
            codeToNode.TryGetValue(member.CodeValue.ToString(), out node);
            return node;
        }

        public ParentChildNode GetNode(Guid nodeId)
        {
            Contract.RequiresNotEmpty(nodeId, "nodeId");

            // A linear search over indexed nodes only, so a node missing from codeToNode is not
            // found even if it is in the trees.
            return codeToNode.Values.FirstOrDefault(n => n.Id == nodeId);
        }

        public override void SetCaptionOverride(string caption)
        {
            //Can't be overriden by parent child hierarchies
            return;
        }

        #region private
        /// <summary>
        /// Depth counts edges on the longest root-to-leaf path; a forest of single nodes, or no
        /// roots at all, gives 0.
        /// </summary>
        public int CalculateHierarchyDepth()
        {
            int maxDepth = 0;
            foreach (ParentChildNode rootNode in rootNodes) {
                int rootDepth = CalculateNodeDepth(rootNode);
                maxDepth = System.Math.Max(maxDepth, rootDepth);
            }
            return maxDepth;
        }

        /// <summary>
        /// A node without children has depth 0, otherwise one more than its deepest child; A over B
        /// over C gives 2 for A.
        /// </summary>
        private int CalculateNodeDepth(ParentChildNode node)
        {
            int depth = 0;
            if (node.Children.Any()) {
                foreach (ParentChildNode child in node.Children) {
                    int childDepth = CalculateNodeDepth(child);
                    if (childDepth > depth) {
                        depth = childDepth;
                    }
                }
                depth++;
            }
            return depth;
        }

        /// <summary>
        /// Used by Clone to index every cloned node into the new hierarchy and attach it there; the
        /// dimension argument is passed down unchanged.
        /// </summary>
        private void RecursiveSetNodeProperties(ParentChildNode node, Dimension dimension, ParentChildHierarchy hierarchy)
        {
            SetNodeProperties(node, hierarchy);
            foreach (ParentChildNode child in node.Children) {
                RecursiveSetNodeProperties(child, dimension, hierarchy);
            }
        }

        private void SetNodeProperties(ParentChildNode node, ParentChildHierarchy hierarchy)
        {
            hierarchy.codeToNode[node.Member.CodeValue.ToString()] = node;
            node.SetHierarchy(hierarchy);
        }

        private List<CalculatedMember> RecursiveRetrieveHierarchyCalculations(ParentChildNode thisNode, List<CalculatedMember> resultList)
        {
            if (thisNode.Member is CalculatedMember) {
                resultList.Add((CalculatedMember)thisNode.Member);
            }
            if (thisNode.NodeType == HierarchyNodeType.Aggregation) {
                foreach (ParentChildNode childNode in thisNode.Children) {
                    RecursiveRetrieveHierarchyCalculations(childNode, resultList);
                }
            }
            return resultList;
        }

        /// <summary>
        /// Emits the node before or after its subtree depending on parentFirst, giving pre-order or
        /// post-order lists.
        /// </summary>
        private void RecursiveOrderedNodeList(ParentChildNode thisNode, List<ParentChildNode> resultList, bool onlyIncludeVisibleNodes = false)
        {
            if (onlyIncludeVisibleNodes && thisNode.Hidden) return;

            if (parentFirst == true) {
                resultList.Add(thisNode);
            }
            foreach (ParentChildNode child in thisNode.Children) {
                RecursiveOrderedNodeList(child, resultList);
            }
            if (parentFirst == false) {
                resultList.Add(thisNode);
            }
        }

        /// <summary>
        /// Mirrors the tree (roots and children in reverse, parent before children), which yields
        /// exactly the reverse of the post-order list: for A with children B, C, post-order is B,
        /// C, A and this gives A, C, B.
        /// </summary>
        private void RecursiveReverseOrderNodeList(ParentChildNode thisNode, List<ParentChildNode> resultList)
        {
            resultList.Add(thisNode);
            foreach (ParentChildNode child in thisNode.Children.Reverse()) {
                RecursiveReverseOrderNodeList(child, resultList);
            }
        }

        private List<ParentChildNode> ReverseOrderedNodeList()
        {
            List<ParentChildNode> result = new List<ParentChildNode>();
            foreach (ParentChildNode rootNode in rootNodes.AsEnumerable().Reverse()) {
                RecursiveReverseOrderNodeList(rootNode, result);
            }
            return result;
        }

        /// <summary>
        /// Post-order walk that gives aggregation and calculated members their unique names from
        /// their codes, refreshes aggregations from their children and re-indexes every node.
        /// </summary>
        private void RecursiveProcessHierarchy(ParentChildNode thisNode, List<CalculatedMember> calculatedMembers)
        {
            foreach (ParentChildNode childNode in thisNode.Children) {
                RecursiveProcessHierarchy(childNode, calculatedMembers);
            }
            string uniqueName = Dimension.CreateChildUniqueName(thisNode.Member.CodeValue);
            switch (thisNode.NodeType) {
                case HierarchyNodeType.Aggregation:
                    thisNode.Member.UniqueName = uniqueName;
                    thisNode.Member.Dimension = Dimension;
                    thisNode.UpdateCalculatedMemberFromChildren();
                    CalculatedMember calculatedMember = thisNode.Member as CalculatedMember;
                    if (null != calculatedMember) {
                        calculatedMembers.Add(calculatedMember);
                    }
                    break;
                case HierarchyNodeType.Calculated:
                    thisNode.Member.UniqueName = uniqueName;
                    thisNode.Member.Dimension = Dimension;
                    // A calculated node's member must be a CalculatedMember, or this cast throws.
                    calculatedMembers.Add((CalculatedMember)thisNode.Member);
                    break;
                case HierarchyNodeType.Leaf:
                    // Leaf members are not renamed; they must already belong to this hierarchy's
                    // dimension.
                    if (thisNode.Member.Dimension != Dimension) {
                        throw new InvalidOperationException(thisNode.Member.UniqueName + " : All items within a hierarchy must come from the same dimension. Expected Dimension " + Dimension.UniqueName + ".");
                    }
                    break;
            }

            // Range, wildcard and label nodes are indexed too, which is what IncludedBy later
            // filters on.
            codeToNode[thisNode.Member.CodeValue.ToString()] = thisNode;
        }

        #endregion

        public void UpdateVariables(IEnumerable<IVariableMember> variables)
        {
            rootNodes.ForEach(n => n.UpdateVariablesRecursive(variables));
        }

        /// <summary>
        /// Only applies when the dimension is one created by this application; it is rebound to the
        /// matching new dimension, by Id first and then by unique name, and roots that fail to
        /// update are dropped. Returns false, changing nothing, when no match exists.
        /// </summary>
        public override bool UpdateQuasaRiaCreatedDimensions<T>(IEnumerable<T> dimensions)
        {
            bool success = true;
            IQuasaRiaCreatedDimension hierarchyDimension = Dimension as IQuasaRiaCreatedDimension;
            if (null != hierarchyDimension) {
                T dim = dimensions.FirstOrDefault(d => d.Id == hierarchyDimension.Id);
                if (null == dim) {
                    dim = dimensions.FirstOrDefault(d => d.UniqueName == hierarchyDimension.UniqueName);
                }
                if (null == dim) {
                    success = false;
                } else {
                    Dimension = dim as Dimension;
                    // Failed roots are gathered first because removing them while iterating
                    // rootNodes would invalidate the loop.
                    List<ParentChildNode> invalidRootNodes = new List<ParentChildNode>();
                    foreach (var rootNode in rootNodes) {
                        if (!rootNode.UpdateQuasaRiaCreatedMemberRecursive(dim)) {
                            invalidRootNodes.Add(rootNode);
                        }
                    }
                    foreach (var invalidRootNode in invalidRootNodes) {
                        rootNodes.Remove(invalidRootNode);
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Reorders and augments sorted down-axis tuples to follow the hierarchy: label nodes get
        /// synthesized rows, and rows under hidden nodes are dropped. Without any label or hidden
        /// node the input list itself is returned.
        /// </summary>
        public UniqueList<TypedOlapTuple<Member>> ReprocessDownTuples(UniqueList<TypedOlapTuple<Member>> distinctDownTuples)
        {
            UniqueList<TypedOlapTuple<Member>> processedTupleList = new UniqueList<TypedOlapTuple<Member>>();
            IEnumerable<TypedOlapTuple<Member>> tuplesToProcess = distinctDownTuples;
            List<ParentChildNode> orderedNodeList = null;
            // When children come before parents, both the node order and the tuples are reversed
            // so the walk can always move from parent to children; the result is reversed back at
            // the end.
            if (this.parentFirst) {
                orderedNodeList = this.OrderedNodeList();
            } else {
                orderedNodeList = this.ReverseOrderedNodeList();
                tuplesToProcess = tuplesToProcess.Reverse();
            }
            if (orderedNodeList.Any(onl => onl.NodeType == HierarchyNodeType.Label || onl.Hidden)) { // If onlyLabelNodes is true we will need to insert itemX rows with no down data and apply formulas for those.
                var tupleEnumerator = tuplesToProcess.GetEnumerator();
                if (tupleEnumerator.MoveNext()) { // Safe-guard to ensure empty list will not be processed
                    bool completelyProcessed = false;
                    while (!completelyProcessed) {
                        if (!rootNodes.Any(n => CheckContainedRecursive(tupleEnumerator.Current, n))) {
                            // A tuple under no node is skipped so every pass makes progress.
                            completelyProcessed = !tupleEnumerator.MoveNext();
                        } else {
                            // Each pass walks all roots from the current tuple; it returns true
                            // once the enumerator is exhausted, otherwise the next pass restarts
                            // at the roots with the tuple that stopped this one.
                            completelyProcessed = this.OutputHierarchyRecursive(rootNodes, processedTupleList, tupleEnumerator, orderedNodeList);
                        }
                    }
                    if (!this.parentFirst) {
                        processedTupleList = new UniqueList<TypedOlapTuple<Member>>(processedTupleList.Reverse());
                    }
                }
            } else {
                // Nothing to insert or hide, so the caller receives the same list instance.
                processedTupleList = distinctDownTuples;
            }
            return processedTupleList;
        }

        /// <summary>
        /// Walks one level of nodes in order, emitting label rows and consuming consecutive tuples
        /// whose member in this dimension each node contains, then recursing into aggregation
        /// children. The shared enumerator carries progress across calls, and the result tells
        /// whether it ran out.
        /// </summary>
        private bool OutputHierarchyRecursive(IEnumerable<ParentChildNode> nodesThisLevel, UniqueList<TypedOlapTuple<Member>> result, IEnumerator<TypedOlapTuple<Member>> tupleEnumerator, List<ParentChildNode> orderedNodeList, bool parentHidden = false)
        {
            Contract.RequiresNotNull(tupleEnumerator.Current, "The Current item in tupleEnumerator was NULL.");

            bool thisNodesSubTreeContainsHierarchyMembers = false;
            // First we must determine if this statement will produce any results.  If none of the current tuple is within this nodes definition, then we can just bypass this node.
            var enumerator = nodesThisLevel.GetEnumerator();
            while (!thisNodesSubTreeContainsHierarchyMembers && enumerator.MoveNext()) {
                thisNodesSubTreeContainsHierarchyMembers = CheckContainedRecursive(tupleEnumerator.Current, enumerator.Current);
            }

            // Once true, later nodes on this level and deeper levels emit no more data, though
            // labels may still be added.
            bool downDataConsumed = false;
            if (thisNodesSubTreeContainsHierarchyMembers) {
                // Matches the reversed tuple order used in the reverse traversal.
                if (!this.parentFirst) {
                    nodesThisLevel = nodesThisLevel.Reverse();
                }
                foreach (var node in nodesThisLevel) {
                    if (node.NodeType == HierarchyNodeType.Label) {
                        // Labels under a hidden ancestor are suppressed along with the rows they
                        // would head.
                        if (!parentHidden) {
                            // The label row is modelled on a neighbouring tuple, so it carries
                            // that tuple's other-dimension members.
                            var insertionTuple = SelectInsertionTuple(result.LastOrDefault(), tupleEnumerator.Current, LabelIsAtEndOfHierarchy(node, orderedNodeList));
                            if (insertionTuple != null) {
                                result.Add(BuildLabelTuple(insertionTuple, node));
                            }
                        }
                    } else if (!downDataConsumed) {
                        // Then we must pull down tuples for this node until we have exhausted this node, then move onto the next node.
                        var outputTuple = tupleEnumerator.Current;
                        bool thisNodeContainsCurrentTuple = false;
                        do {
                            // Tuples with no member from this dimension never match, which ends
                            // this node's run.
                            Member thisNodesMemberInCurrentTuple = outputTuple.FirstOrDefault(r => r.Dimension == Dimension);
                            if (thisNodesMemberInCurrentTuple != null) {
                                thisNodeContainsCurrentTuple = node.Member.Contains(thisNodesMemberInCurrentTuple, RelatedMemberVariableComparison.EffectiveMember);
                                if (thisNodeContainsCurrentTuple) { // The outputTuple contains a member definition within the current node so we can output it
                                    // Hidden tuples are still consumed so they are not picked up
                                    // by a later node, but they are not output.
                                    if (!parentHidden && !node.Hidden) {
                                        result.Add(outputTuple);
                                    }
                                    downDataConsumed = !tupleEnumerator.MoveNext();
                                    outputTuple = tupleEnumerator.Current;
                                }
                            }
                        } while (thisNodeContainsCurrentTuple && !downDataConsumed);
                        if (downDataConsumed) { // We cannot use the current enumerator value to access this hierarchy as we've already fetched tuples up to downAndInsert.
                            outputTuple = null; // by setting output tuple to NULL, there are no remaining down tuples to output.
                        }
                    }

                    if (node.NodeType == HierarchyNodeType.Aggregation && !downDataConsumed) {
                        // Hidden status is inherited, so every row beneath a hidden aggregation is
                        // dropped.
                        downDataConsumed = OutputHierarchyRecursive(node.Children, result, tupleEnumerator, orderedNodeList, parentHidden || node.Hidden);
                    }
                }
            }
            return downDataConsumed;
        }

        /// <summary>
        /// Depth-first test whether the tuple's member in this dimension falls under the node or,
        /// for aggregation nodes only, any descendant; it stops at the first hit.
        /// </summary>
        private bool CheckContainedRecursive(TypedOlapTuple<Member> currentTuple, ParentChildNode node)
        {
            Member nodeMemberInTuple = currentTuple.FirstOrDefault(r => r.Dimension == Dimension);
            bool containsTuple = node.Member.Contains(nodeMemberInTuple, RelatedMemberVariableComparison.EffectiveMember);
            if (!containsTuple && node.NodeType == HierarchyNodeType.Aggregation) {
                var enumerator = node.Children.GetEnumerator();
                while (!containsTuple && enumerator.MoveNext()) {
                    containsTuple = CheckContainedRecursive(currentTuple, enumerator.Current);
                }
            }
            return containsTuple;
        }

        /// <summary>
        /// Copies the template tuple position by position: members before this dimension's member
        /// are kept, that member becomes the label's member, and each later one becomes
        /// NullMember.Get(Dimension). With (P, A, Q) and A from this dimension, the row is (P,
        /// label, null).
        /// </summary>
        private TypedOlapTuple<Member> BuildLabelTuple(TypedOlapTuple<Member> tuple, ParentChildNode labelNode)
        {
            TypedOlapTuple<Member> result = new TypedOlapTuple<Member>();
            bool foundLabelDimension = true;
            foreach (var member in tuple) {
                if (member.Dimension == Dimension) {
                    result.Add(labelNode.Member);
                    foundLabelDimension = false;
                } else if (foundLabelDimension) {
                    result.Add(member);
                } else {
                    result.Add(NullMember.Get(Dimension));
                }
            }
            return result;
        }

        /// <summary>
        /// A label at the end of the hierarchy copies the row before it in the parent-first walk,
        /// or the upcoming row in the reversed walk. Other labels prefer the upcoming row in the
        /// parent-first walk and the previous one in the reversed walk, using the other when the
        /// preferred one is null; null from both means no label row.
        /// </summary>
        private TypedOlapTuple<Member> SelectInsertionTuple(TypedOlapTuple<Member> lastTuple, TypedOlapTuple<Member> nextTuple, bool labelIsAtEndOfHierarchy)
        {
            TypedOlapTuple<Member> result = null;
            if (labelIsAtEndOfHierarchy) {
                if (this.parentFirst) {
                    result = lastTuple;
                } else {
                    result = nextTuple;
                }
            } else {
                if (this.parentFirst) {
                    result = nextTuple ?? lastTuple;
                } else {
                    result = lastTuple ?? nextTuple;
                }
            }
            return result;
        }

        /// <summary>
        /// A label counts as being at the end when only label nodes remain after it in output
        /// order. With parentFirst and order [A, L1, B, L2, L3], L2 gives true (L2, L3 remain) and
        /// L1 gives false because B follows.
        /// </summary>
        private bool LabelIsAtEndOfHierarchy(ParentChildNode thisNode, List<ParentChildNode> orderedNodeList)
        {
            Contract.Requires<Exception>(thisNode.NodeType == HierarchyNodeType.Label, "LabelAtEndOfRun can only be called for Label nodes");
            bool result = false;
            if (this.parentFirst) {
                result = thisNode == orderedNodeList.LastOrDefault();
                if (!result) {
                    int nodeIndex = orderedNodeList.IndexOf(thisNode);
                    var remaining = orderedNodeList.Skip(nodeIndex);
                    result = remaining.Count(n => n.NodeType == HierarchyNodeType.Label) == remaining.Count();
                }
            } else {
                // In the reversed list the end of the output is at the front, so the nodes before
                // this one, excluding it, are tested instead.
                result = thisNode == orderedNodeList.FirstOrDefault();
                if (!result) {
                    int nodeIndex = orderedNodeList.IndexOf(thisNode);
                    var remaining = orderedNodeList.Take(nodeIndex);
                    result = remaining.Count(n => n.NodeType == HierarchyNodeType.Label) == remaining.Count();
                }

            }
            return result;
        }

        /// <summary>
        /// The validator is returned after running so the caller can read its findings.
        /// </summary>
        public ParentChildHierarchyValidator Validate(IEnumerable<Hierarchy> allHierarchies, IEnumerable<Member> nonHierarchyMembersInDimension)
        {
            ParentChildHierarchyValidator validator = new ParentChildHierarchyValidator();
            validator.Validate(this, allHierarchies, nonHierarchyMembersInDimension);
            return validator;
        }

        public int MaxDepth()
        {
            int depth = 0;
            if (rootNodes.Any()) {
                depth = rootNodes.Max(n => n.MaxDepth(0));
            }
            return depth;
        }

        public void TrimToDepth(int depth)
        {
            // Trims only when the tree is deeper than the requested depth; roots start counting at
            // 1.
            if (depth < MaxDepth()) {
                foreach (var rootNode in rootNodes) {
                    rootNode.TrimToDepth(1, depth);
                }
            }
        }

        /// <summary>
        /// Each tree collects the nodes it keeps, and only collected nodes that still have children
        /// become the new roots, so the hierarchy ends up at most two levels deep.
        /// </summary>
        public void TrimToLeafNodesAndImmediateParent()
        {
            List<ParentChildNode> immediateParent = new List<ParentChildNode>();
            foreach (var node in rootNodes) {
                node.TrimToLeafNodesAndImmediateParent(immediateParent);
            }
            rootNodes.Clear();
            rootNodes.AddRange(immediateParent.Where(n => n.Children.Any()));
        }

        private QuasaRia.Core.Olap.Elements.Members.Member RequiredByCalculatedNode(QuasaRia.Core.Olap.Elements.Members.Member member)
        {
            Member result = null;
            // Snapshot of the calculated nodes; the first one whose member depends on the given
            // member is returned, or null if none does.
            var calculations = new List<ParentChildNode>(codeToNode.Values.Where(pcn => pcn.NodeType == HierarchyNodeType.Calculated));
            foreach (var node in calculations) {
                if (null != result)
                    break;
                var calc = (CalculatedMember)node.Member;
                if (calc.DependsOn(member))
                    result = calc;
            }
            return result;
        }
    }
}

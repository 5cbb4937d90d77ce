/*
 * Represents one node of a parent/child hierarchy tree: a member, an ordered list of child nodes,
 * the operator by which the node rolls up into its parent, and a node type that decides which
 * operations are allowed. Only the fields marked for JSON are persisted, so the Hierarchy link is
 * lost on deserialization. RecursiveResetNonPersistables walks the tree to restore it, assign the
 * dimension to every member and register valid nodes by code value. Other recursive walks build
 * calculated expressions from children, push variable values down, prune members rejected by an
 * updated dimension, validate nodes and flatten the tree to a depth or to leaf parents.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json;
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Hierarchies.BillOfMaterials;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Reports;
using QuasaRia.Core.Olap.Reports.Calculations;
using QuasaRia.Core.Olap.Reports.Formatting.Rows.Hierarchies;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Validation;
using QuasaRia.Core.IoC;

namespace QuasaRia.Core.Olap.Elements.Hierarchies
{
    [DebuggerDisplay("{NodeType}: {Member.CodeValue.GetValueAsString()}")]
    [JsonObject(MemberSerialization.OptIn)]
    [Description("Parent Child Node")]
    public class ParentChildNode : ICloneable, INameable
    {
        /// <summary>
        /// Serialized so the identity survives a round trip; the initializer only matters for new
        /// nodes. Clone copies it through MemberwiseClone, so a clone has the same Id as its
        /// source.
        /// </summary>
        [JsonProperty]
        private Guid id = Guid.NewGuid();

        public Guid Id { get { return id; } }

        #region Properties

        /// <summary>
        /// Gets or sets a reference to the Member that represents this hierarchy node.
        /// </summary>
        [JsonProperty]
        public Member Member { get; private set; }

        /// <summary>
        /// Gets a reference to the child hierarchy nodes of this node.
        /// </summary>
        public IEnumerable<ParentChildNode> Children { get { return children; } }

        /// <summary>
        /// Gets a value indicating whether or not this hierarchy node has any child nodes.
        /// </summary>
        public bool HasChildren { get { return children.Any(); } }

        /// <summary>
        /// Gets or sets the roll-up (aggregation) operator of this hierarchy node.
        /// </summary>
        [JsonProperty]
        public HierarchyAggregation AggregationOperator { get; set; }

        /// <summary>
        /// Gets the roll-up operator of this hierarchy node as a symbol.
        /// </summary>
        public string AggregationOperatorAsSymbol
        {
            get
            {
                // The enum values are used directly as character codes;
                // UpdateCalculatedMemberFromChildren uses the same cast to write operators into
                // expressions.
                return ((char)AggregationOperator).ToString();
            }
        }

        /// <summary>
        /// Not serialized, so it is null until SetHierarchy, Clone or RecursiveResetNonPersistables
        /// assigns it; SetName and the BillOfMaterials checks in validation read it.
        /// </summary>
        public ParentChildHierarchy Hierarchy { get; private set; }

        /// <summary>
        /// Gets or sets the type of node in the hierarchy tree.
        /// </summary>
        [JsonProperty]
        public HierarchyNodeType NodeType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not this hierarchy node is hidden to users.
        /// </summary>
        [JsonProperty]
        public bool Hidden { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not data may be directly submitted to this node.
        /// </summary>
        [JsonProperty]
        public bool IsSubmittable { get; set; }

        /// <summary>
        /// Gets or sets a reference to the presentation format that is applied to this hierarchy node.
        /// </summary>
        public ParentChildHierarchyNodeFormat Format
        {
            get { return format; }
            set { format = value; }
        }

        public bool CanRename
        {
            get
            {
                // SetName and SetCaption do not consult this flag; they check whether the member
                // is a CalculatedMember instead.
                return NodeType == HierarchyNodeType.Aggregation || NodeType == HierarchyNodeType.Calculated;
            }
        }

        /// <summary>
        /// Gets the name of the member associated with this hierarchy node.
        /// </summary>
        public string Name
        {
            get
            {
                // Null when there is no member or unique name; SortChildrenAfterTrimming orders
                // leaf nodes by this value.
                return this.Member?.UniqueName?.ToName();
            }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ParentChildNode"/> class.
        /// </summary>
        public ParentChildNode()
        {
            // A new node is an Aggregation node with the Plus operator, so AddChild works on it
            // without further setup.
            children = new List<ParentChildNode>();
            AggregationOperator = HierarchyAggregation.Plus;
            NodeType = HierarchyNodeType.Aggregation;
            Hidden = false;
        }

        #region Public Methods

        public void SetHierarchy(ParentChildHierarchy hierarchy)
        {
            Hierarchy = hierarchy;
        }

        /// <summary>
        /// Sets the member associated with this hierarchy node.
        /// </summary>
        /// <param name="member">The member to associate.</param>
        public void SetMember(Member member)
        {
            Contract.RequiresNotNull(member, nameof(member));
            Member = member;
        }

        public void SetName(string name)
        {
            if (this.Member is CalculatedMember)
            {
                // The dimension builds the unique name from the plain name, so Hierarchy must
                // already be set or this dereference fails.
                this.Member.UniqueName = Hierarchy.GetDimension().CreateChildUniqueName(name);
            }
            else
            {
                throw new InvalidOperationException("Cannot set the name of a leaf aggregation member");
            }
        }

        public void SetCaption(string caption)
        {
            if (this.Member is CalculatedMember)
            {
                ((CalculatedMember)this.Member).Caption = caption;
            }
            else
            {
                throw new InvalidOperationException("Cannot set the caption of a leaf aggregation member");
            }
        }

        /// <summary>
        /// Sets the children hierarchy nodes of this node.
        /// </summary>
        /// <param name="_children">The children hierarchy nodes to set.</param>
        public void SetChildren(IEnumerable<ParentChildNode> _children)
        {
            // Copies the sequence into a new list, so later changes to the caller's collection do
            // not reach this node.
            children = new List<ParentChildNode>(_children);
        }

        public object Clone()
        {
            // MemberwiseClone copies every field shallowly; the following lines replace the
            // children, format and member references with copies so the clone shares no mutable
            // subtree with the source.
            var parentChild = (ParentChildNode)this.MemberwiseClone();
            parentChild.SetHierarchy(Hierarchy);
            // Each child is cloned recursively, giving a deep copy of the whole subtree; all
            // clones still point at the same Hierarchy object.
            parentChild.children = new List<ParentChildNode>(this.Children.Select(c => c.Clone()).Cast<ParentChildNode>());
            parentChild.Format = (ParentChildHierarchyNodeFormat)this.Format?.Clone();
            parentChild.Hidden = this.Hidden;
            parentChild.IsSubmittable = this.IsSubmittable;
            parentChild.Member = (Member)this.Member?.Clone();
            return parentChild;
        }

        /// <summary>
        /// Adds the specified node as a child to this node.
        /// </summary>
        /// <param name="child">The child node to add to this node.</param>
        public void AddChild(ParentChildNode child)
        {
            // Only Aggregation nodes accept children; Calculated, Leaf and other types throw
            // InvalidOperationException.
            Contract.Requires<InvalidOperationException>(this.NodeType == HierarchyNodeType.Aggregation,
                "Cannot add a child to a calculated or leaf node.");
            children.Add(child);
        }

        public void RemoveChild(ParentChildNode child)
        {
            // Does nothing if the node is not a child; no node-type check is made here.
            children.Remove(child);
        }

        /// <summary>
        /// Builds a calculated member's default expression from its children, in list order. Each
        /// rolled-up child adds its operator character and its member's expression. Before a
        /// Multiply or Divide child, the running text is wrapped in parentheses so the operator
        /// applies to the whole result so far. For children with expressions a, b and c and
        /// operators Plus, Plus and Multiply, the text grows from a to a+b to (a+b) followed by
        /// Multiply's character and c. Nodes whose member is not calculated are left untouched.
        /// </summary>
        public void UpdateCalculatedMemberFromChildren()
        {
            var calculatedMember = this.Member as CalculatedMember;
            if (calculatedMember != null)
            {
                if (this.children?.Any() == true)
                {
                    string expression = string.Empty;
                    foreach (var child in this.children)
                    {
                        // No operator is written while the expression is still empty, so the first
                        // contributing child's own operator is ignored.
                        if (expression != string.Empty && child.AggregationOperator != HierarchyAggregation.DoNotAggregate)
                        {
                            if (child.AggregationOperator == HierarchyAggregation.Multiply || child.AggregationOperator == HierarchyAggregation.Divide)
                            {
                                expression = "(" + expression + ")";
                            }
                            expression += ((char)child.AggregationOperator).ToString();
                        }

                        if (child.AggregationOperator != HierarchyAggregation.DoNotAggregate)
                        {
                            expression += child.Member.ToExpression();
                        }
                    }

                    if (!string.IsNullOrEmpty(expression))
                    {
                        calculatedMember.DefaultExpression = new ConditionalExpression(expression);
                    }
                    else
                    {
                        // Every child is DoNotAggregate, so no expression can be formed.
                        throw new HierarchyException("None of the children of aggregated node '" +
                            this.Member.CodeValue + "' are set to roll up into it.", this);
                    }
                }
                else
                {
                    throw new HierarchyException("The aggregated node '" +
                        this.Member.CodeValue + "' has no children.", this);
                }
            }
        }

        /// <summary>
        /// Restores links after deserialization by walking the subtree depth first. The flag passed
        /// down records whether any aggregation ancestor, or this node, is submittable. Valid nodes
        /// are registered in codeToNode only after their children, so descendants are added before
        /// their parents. The children's return values are ignored; an invalid child is simply left
        /// out of the map.
        /// </summary>
        public bool RecursiveResetNonPersistables(Dimension dimension, ParentChildHierarchy hierarchy, OlapResetNonPersistablesEventArgs args, Dictionary<string, ParentChildNode> codeToNode, bool ancestorIsSubmittable)
        {
            var isValid = true;

            this.SetHierarchy(hierarchy);
            this.Member.Dimension = dimension;

            switch (this.NodeType)
            {
                case HierarchyNodeType.Aggregation:
                    ancestorIsSubmittable = ancestorIsSubmittable || this.IsSubmittable;
                    // Iterates over a copied list rather than the live children list.
                    foreach (var c in this.children.ToList())
                    {
                        c.RecursiveResetNonPersistables(dimension, hierarchy, args, codeToNode, ancestorIsSubmittable);
                    }
                    // An aggregation node is valid only if it has at least one child, whatever its
                    // children's own results were.
                    isValid = children.Any();
                    break;

                case HierarchyNodeType.Calculated:
                    isValid = this.Member.ResetNonPersistables(args);
                    break;

                case HierarchyNodeType.Leaf:
                case HierarchyNodeType.Range:
                case HierarchyNodeType.Wild:
                    // Input nodes below a submittable aggregation become read-only, and all others
                    // become submittable. For example, a leaf under a submittable parent gets
                    // false, while a leaf with no submittable ancestor gets true.
                    this.IsSubmittable = !ancestorIsSubmittable;
                    isValid = this.Member.ResetNonPersistables(args);
                    break;

                case HierarchyNodeType.Label:
                    isValid = this.Member.ResetNonPersistables(args);
                    break;

                default:
                    throw new NotImplementedException($"Unsupported node type '{this.NodeType}' for node with member '{this.Member?.UniqueName}'.");
            }

            if (isValid)
            {
                // register node with codeToNode, so it can be added to the dimension
                var codeValue = Member.CodeValue.ToString();

                // A duplicate code value is only logged; the assignment below still replaces the
                // earlier node, so the last node visited wins.
                if (codeToNode.TryGetValue(codeValue, out var existingNode))
                {
                    IocContainer.Instance.Get<IOldLogger>().Warn<ParentChildNode>(
                          $"Hierarchy nodes ({existingNode.NodeType}: {existingNode.Member.UniqueName} & " +
                          $"{this.NodeType}: {Member.UniqueName}) with same Member.CodeValue " +
                          $"'{codeValue}' found during ParentChildNode.RecursiveResetNonPersistables.", null);
                }

                codeToNode[codeValue] = this;
            }

            return isValid;
        }

        /// <summary>
        /// Offers every variable to this node's member, then recurses into the children. The
        /// non-short-circuit |= makes sure every node and variable is processed even after a change
        /// has been found. Returns true if any member reported a change.
        /// </summary>
        public bool UpdateVariablesRecursive(IEnumerable<IVariableMember> variables)
        {
            bool changesMade = false;

            foreach (var variable in variables)
                changesMade |= this.Member.UpdateVariableValue(variable);

            foreach (var node in this.children)
                changesMade |= node.UpdateVariablesRecursive(variables);

            return changesMade;
        }

        /// <summary>
        /// Checks only this node and does not recurse into its children's own validation.
        /// Aggregation nodes get name, roll-up and submittable-conflict checks. Other node types
        /// delegate to their member, and Calculated nodes additionally get the name check below.
        /// </summary>
        public IEnumerable<ValidationMessage> Validate()
        {
            var result = new List<ValidationMessage>();

            if (this.Member == null)
            {
                result.Add(new ValidationMessage
                {
                    Level = ValidationLevel.Error,
                    Message = "A Parent/Child node does not have an associated member.",
                    ValidatedObject = this
                });
            }
            else if (this.NodeType == HierarchyNodeType.Aggregation)
            {
                ValidateUniqueName(result);

                if (!(this.Hierarchy is BillOfMaterialsHierarchy))
                {
                    // All returns true on an empty list, so an aggregation node with no children
                    // also gets this error.
                    if (this.children.All(n => n.AggregationOperator == HierarchyAggregation.DoNotAggregate))
                    {
                        result.Add(new ValidationMessage
                        {
                            Level = ValidationLevel.Error,
                            Message = "At least one child of aggregation node '" + this.Member.UniqueName.ToName() + "' must rollup into it.",
                            ValidatedObject = this
                        });
                    }
                }

                // Only aggregation descendants count here; a submittable leaf below a submittable
                // parent does not raise this error.
                if (this.IsSubmittable && this.children.Any(n => n.SelfOrDescendantAggregationNodeIsSubmittable()))
                {
                    result.Add(new ValidationMessage
                    {
                        Level = ValidationLevel.Error,
                        Message = "Parent aggregation node '" + this.Member.UniqueName.ToName() + "' is submittable, but also has a child or descendant which is submittable.",
                        ValidatedObject = this
                    });
                }
            }
            else
            {
                result.AddRange(Member.Validate());
            }

            if (this.Member != null && this.NodeType == HierarchyNodeType.Calculated)
            {
                ValidateUniqueName(result);
            }

            return result;
        }

        /// <summary>
        /// Nodes whose member does not implement the interface count as valid. If the member
        /// rejects the updated dimension, the node returns false without visiting its children, and
        /// its parent then removes it.
        /// </summary>
        public bool UpdateQuasaRiaCreatedMemberRecursive<T>(T updatedDimension) where T: IQuasaRiaCreatedDimension
        {
            bool valid = true;

            if (this.Member is IQuasaRiaCreatedMember quasaRiaMember)
            {
                valid = quasaRiaMember.UpdateQuasaRiaCreatedDimension(updatedDimension);
            }

            if (valid)
            {
                // update or prune child members now
                List<ParentChildNode> invalidChildren = new List<ParentChildNode>();

                foreach (var child in this.Children)
                {
                    if (!child.UpdateQuasaRiaCreatedMemberRecursive(updatedDimension))
                    {
                        invalidChildren.Add(child);
                    }
                }

                // Removal is deferred to a second loop because changing the list while enumerating
                // it would throw.
                foreach (var child in invalidChildren)
                {
                    this.children.Remove(child);
                }
            }

            return valid;
        }

        /// <summary>
        /// Returns the depth of the deepest node in the subtree, counting from nodeDepth. For
        /// example, MaxDepth(0) on a root with one child that has one grandchild returns 2, and a
        /// childless node returns nodeDepth itself.
        /// </summary>
        public int MaxDepth(int nodeDepth)
        {
            var maxDepth = nodeDepth;

            if ( 
                this.Children.Any() 
                )
            {
                maxDepth = this.Children.Max(c => c.MaxDepth(nodeDepth + 1));
            }

            return maxDepth;
        }

        /// <summary>
        /// Flattens aggregation levels below maxDepth. At currentDepth == maxDepth, aggregation
        /// children are removed and their non-aggregation descendants are reattached here. Deeper
        /// calls collect those descendants and hand them upward. Trace with maxDepth 1, starting
        /// from root at depth 0: root has aggregation A, A has aggregation B, and B has leaves L1
        /// and L2. B at depth 2 returns L1 and L2; A at depth 1 adds them, drops B and re-sorts,
        /// leaving root → A → L1, L2.
        /// </summary>
        public IEnumerable<ParentChildNode> TrimToDepth(
            int currentDepth, 
            int maxDepth
            )
        {
            var removedNodes = new List<ParentChildNode>();
            var hasNonAggregation = false;

            // Iterates over a copy because aggregation children may be removed and lifted nodes
            // added during the loop.
            foreach (var child in new List<ParentChildNode>(this.children))
            {
                if (child.NodeType == HierarchyNodeType.Aggregation)
                {
                    var removedChildren = child.TrimToDepth(currentDepth + 1, maxDepth);
                    if (currentDepth == maxDepth)
                    {
                        if (removedChildren.Any())
                        {
                            this.children.AddRange(removedChildren);
                            hasNonAggregation = true;
                        }
                        this.children.Remove(child); // remove all aggregation members entirely
                    }
                    else if (currentDepth > maxDepth)
                    {
                        removedNodes.AddRange(removedChildren);
                        this.children.Remove(child); // remove all descendant
                    }
                }
                else if (currentDepth > maxDepth)
                {
                    // Not removed here; the parent call removes this whole node and keeps only the
                    // returned nodes.
                    removedNodes.Add(child);
                }
            }

            if (hasNonAggregation) // need to resort children so that we don't get odd sorting in trimmed dimensions
            {
                this.SortChildrenAfterTrimming();
            }

            return removedNodes;
        }

        /// <summary>
        /// Aggregation nodes keep their relative order at the top, and the rest are ordered by
        /// Name. OrderBy is stable, so nodes with equal names keep their order.
        /// </summary>
        private void SortChildrenAfterTrimming()
        {
            var previousChildren = new List<ParentChildNode>(this.children);
            this.children.Clear();

            foreach (var aggregationNode in previousChildren.Where(c => c.NodeType == HierarchyNodeType.Aggregation))
            {
                // move all aggregation nodes to the top of list
                this.children.Add(aggregationNode);
            }

            foreach (var nonAggregationNode in previousChildren.Where(c => c.NodeType != HierarchyNodeType.Aggregation).OrderBy(n => n.Name))
            {
                // add the remaining nodes alphabetically
                this.children.Add(nonAggregationNode);
            }
        }

        /// <summary>
        /// Post-order walk. Any node with at least one non-aggregation child drops its aggregation
        /// children and is added to newRootNodes, deepest nodes first. A node with only aggregation
        /// children keeps them and is not added.
        /// </summary>
        public void TrimToLeafNodesAndImmediateParent(List<ParentChildNode> newRootNodes)
        {
            foreach (var node in this.children.Where(c => c.NodeType == HierarchyNodeType.Aggregation))
            {
                node.TrimToLeafNodesAndImmediateParent(newRootNodes);
            }

            var leafNodes = new List<ParentChildNode>(this.children.Where(c => c.NodeType != HierarchyNodeType.Aggregation));

            if (leafNodes.Any())
            {
                this.children.Clear();
                this.children.AddRange(leafNodes);
                newRootNodes.Add(this); // this node is now a root, it will be added to the hierarchy once we've finished traversing
            }
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Serialized as a private field; the constructor ensures it is never null, and SetChildren
        /// replaces it wholesale.
        /// </summary>
        [JsonProperty]
        private List<ParentChildNode> children;

        /// <summary>
        /// The Format property is not marked for JSON, so the format is persisted through this
        /// field.
        /// </summary>
        [JsonProperty]
        private ParentChildHierarchyNodeFormat format;

        #endregion

        #region Private Methods
        /// <summary>
        /// Adds an error if the member's unique name is blank. Otherwise, for non-Leaf nodes, the
        /// code value must not start with a digit, except in BillOfMaterials hierarchies.
        /// </summary>
        private void ValidateUniqueName(List<ValidationMessage> result)
        {
            if (string.IsNullOrWhiteSpace(Member.UniqueName))
            {
                result.Add(new ValidationMessage
                {
                    Level = ValidationLevel.Error,
                    Message = $"A {NodeType} hierarchy node does not have a name.",
                    ValidatedObject = this
                });
            }
            else if (NodeType != HierarchyNodeType.Leaf)
            {
                string name = Member.CodeValue.ToString();
                if (
                    Char.IsDigit(name.First()) && 
                    !(Hierarchy is BillOfMaterialsHierarchy)
                    )
                {
                    result.Add(new ValidationMessage
                    {
                        Level = ValidationLevel.Error,
                        Message = $"{name} is not a valid name, names must start with a non numeric character.",
                        ValidatedObject = this
                    });
                }
            }
        }

        /// <summary>
        /// Searches the whole subtree, this node included, but only aggregation nodes'
        /// IsSubmittable flags are considered.
        /// </summary>
        private bool SelfOrDescendantAggregationNodeIsSubmittable()
        {
            return (this.NodeType == HierarchyNodeType.Aggregation && this.IsSubmittable) || this.children.Any(n => n.SelfOrDescendantAggregationNodeIsSubmittable());
        }
        #endregion
    }
}

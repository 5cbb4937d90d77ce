using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Results.Grouping.Keys;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Serialization.Reports;
using Newtonsoft.Json;
using System;

namespace QuasaRia.Core.Olap.Reports.Results.Grouping
{
	/// <summary>
	/// Object containing the runtime data for a ParentChildHierarchy
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	[System.Diagnostics.DebuggerDisplay("{key.Tuple}: {index}")]
	public class ParentChildHierarchyRuntimeData : HierarchyRuntimeData
	{
		/// <summary>
		/// Returns a node in the <see cref="ParentChildHierarchyRuntimeData"/>
		/// </summary>
		public ParentChildNode Node { get; private set; }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="tuple">OlapTuple identifying the hierarchy group data.</param>
		/// <param name="dimension">Dimension to which this hierarchy group applies</param>
		/// <param name="node"></param>
		/// <param name="depth"></param>
		/// <param name="index"></param>
		public ParentChildHierarchyRuntimeData(TypedOlapTuple<Member> tuple, Dimension dimension, ParentChildNode node, int depth, int index)
			: base(dimension, depth, index)
		{
			// The node id becomes part of the key, so the same tuple under different nodes yields
			// distinct groups.
			Contract.RequiresNotNull(node, "node");
			this.key = new ParentChildGroupKey(tuple, node.Id);
			this.Node = node;
		}

		/// <summary>
		/// parameterless ctor for serialization only
		/// </summary>
		public ParentChildHierarchyRuntimeData()
		{
		}

		/// <summary>
		/// After deserialization, the Node is looked up again from the hierarchy by the key's
		/// persisted NodeId, because Node itself is not serialized.
		/// </summary>
		public override bool ResetNonPersistables(ResetNonPersistablesEventArgs args, Hierarchy hierarchy)
		{
			bool result = base.ResetNonPersistables(args, hierarchy);
			if (result)
			{
                // These casts assume a ParentChildGroupKey and a ParentChildHierarchy; any other
                // type throws InvalidCastException.
                ParentChildGroupKey pKey = (ParentChildGroupKey)this.key;
                ParentChildHierarchy pHie = (ParentChildHierarchy)hierarchy;
                this.Node = pHie.GetNode(pKey.NodeId);
                // This returns false when the hierarchy no longer has that node, and Node is then
                // left null.
                result = Node != null;
			}
			return result;
		}
	}
}

using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Utilities;
using Newtonsoft.Json;
using System;

namespace QuasaRia.Core.Olap.Reports.Results.Grouping.Keys
{
	/// <summary>
	/// An object that contains a TypedOlapTuple that in combination with a Dimension object or its name/id and an id, uniquely identifies
	/// a particular Parent Child Hierarchy Data
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class ParentChildGroupKey : HierarchyDataKey
	{
		/// <summary>
		/// Returns the id of the parent child node.
		/// </summary>
		public Guid NodeId
		{
			// Keys created through the no-argument constructor keep Guid.Empty until
			// deserialization fills in the id.
			get { return this.nodeId; }
		}

		/// <summary>
		/// Field representing the <see cref="NodeId"/> associated with this object.
		/// </summary>
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
		protected Guid nodeId = Guid.Empty;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="tuple">The olap tuple identifying the group.</param>
		/// <param name="nodeId">The node id identifying the group.</param>
		public ParentChildGroupKey(TypedOlapTuple<Member> tuple, Guid nodeId)
			: base(tuple)
		{
			this.nodeId = nodeId;
		}

		/// <summary>
		/// no arg ctor for serialization only
		/// </summary>
		public ParentChildGroupKey()
		{
		}

		public override bool Equals(object obj)
		{
			// The base check ensures that obj has this exact type, which makes the cast below
			// safe.
			bool result = base.Equals(obj);
			if (result)
			{
				ParentChildGroupKey other = (ParentChildGroupKey)obj;

				result = this.nodeId == other.nodeId;
			}

			return result;
		}

		public override int GetHashCode()
		{
			// The node id is combined with the base tuple hash, so keys that differ only by node
			// id usually hash apart.
			return HashCodeGenerator.Generate(new object[] { this.nodeId }, base.GetHashCode());
		}
	}
}

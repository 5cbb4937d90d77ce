using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Tuples;
using Newtonsoft.Json;

namespace QuasaRia.Core.Olap.Reports.Results.Grouping.Keys
{
	/// <summary>
	/// An object that contains a TypedOlapTuple that in combination with a Dimension object or its name/id uniquely identifies
	/// a particular Subtotal Data
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class SubtotalGroupKey : HierarchyDataKey
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="tuple">The olap tuple identifying the group.</param>
		public SubtotalGroupKey(TypedOlapTuple<Member> tuple)
			: base(tuple)
		{
		}

		/// <summary>
		/// no-arg ctor for serializatio only.
		/// </summary>
		public SubtotalGroupKey()
		{
		}
	}
}

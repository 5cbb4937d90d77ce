using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Hierarchies;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Results.Grouping.Keys;
using Newtonsoft.Json;
using System.Linq;

namespace QuasaRia.Core.Olap.Reports.Results.Grouping
{
	/// <summary>
	/// object containing the runtime data for a Subtotal
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	[System.Diagnostics.DebuggerDisplay("{key.Tuple}: {index}")]
	public class SubtotalHierarchyRuntimeData : HierarchyRuntimeData
	{
		/// <summary>
		/// Set only by SetIndent; the value is 0 or 1.
		/// </summary>
		private int indentation;

		/// <summary>
		/// Leaf subtotals, those with no child groups, sit one step further in. A leaf with a grand
		/// total on the same dimension gets 2.
		/// </summary>
		public override int Indentation
		{
			get
			{
				int result = this.indentation;
				if (!this.HasLeaves)
				{
					result++;
				}

				return result;
			}
		}

		public bool IsGrandTotal
		{
			get
			{
				// This is a grand total when any rollup member in the key's tuple rolls up an
				// AllMember.
				return this.key.Tuple.OfType<RollupMember>().Any(m => m.RelatedMember is AllMember);
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="tuple">OlapTuple identifying the hierarchy group.</param>
		/// <param name="dimension">Dimension to which this group applies</param>
		/// <param name="depth"></param>
		/// <param name="index"></param>
		public SubtotalHierarchyRuntimeData(TypedOlapTuple<Member> tuple, Dimension dimension, int depth, int index)
			: base(dimension, depth, index)
		{
			this.key = new SubtotalGroupKey(tuple);
		}

		/// <summary>
		/// parameterless ctor for serialization only
		/// </summary>
		public SubtotalHierarchyRuntimeData()
		{
		}

		/// <summary>
		/// Subtotals in the same dimension as the grand total are indented one level beneath it; a
		/// null grandTotalData leaves the indentation at 0.
		/// </summary>
		public void SetIndent(SubtotalHierarchyRuntimeData grandTotalData)
		{
			this.indentation = 0;
			if (grandTotalData?.Dimension == Dimension)
			{
				this.indentation++;
			}
		}
	}
}

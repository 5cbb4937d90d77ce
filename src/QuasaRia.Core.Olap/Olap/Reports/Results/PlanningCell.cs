using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Tuples;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace QuasaRia.Core.Olap.Reports.Results
{
	/// <summary>
	/// Encapsulates a value in a grid cell that can be edited in order to perform a planning operation
	/// (i.e. a change issued by a user, which will produce a <see cref="QuasaRia.Core.Olap.Writeback.PlanningChange">PlanningChange</see>).
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class PlanningCell : ICloneable
	{
		/// <summary>
		/// The x (horizontal) and y (vertical) values of the cell location on the grid
		/// </summary>
		/// <remarks>
		/// This is the current cell location, which may change if columns/rows are reordered
		/// </remarks>
		[JsonProperty]
		public Point Location { get; set; }

		/// <summary>
		/// The coordinate of the cell in Olap format
		/// </summary>
		[JsonProperty]
		public OlapTuple Tuple { get; set; }

		/// <summary>
		/// The tuple of actual members corresponding to this cell, when the <see cref="Tuple"/> contains sets, etc.
		/// May be null.
		/// </summary>
		/// <remarks>
		/// This is usually the location containing just a single Cell (for an entered value) and the members are those of the corresponding row and columns
		/// </remarks>
		public OlapTuple ExpandedTuple { get; set; }

		/// <summary>
		/// The original value of the cell as retrieved
		/// </summary>
		/// <remarks>
		/// If the value in the grid cell is modified, this original value is kept to use in creating the <see cref="PlanningChange">planning change</see> 
		/// </remarks>
		[JsonProperty]
		public decimal? OriginalValue { get; set; }

		/// <summary>
		/// The new value of the cell
		/// </summary>
		/// <remarks>
		/// The value in the downstream grid immediately follows a round trip to the server, so the downstream grid has not yet been assigned the new value.
		/// Once the new value of a cell is assigned in the downstream grid, it also gets assigned to this property in order to send a new planning change to the server.
		/// </remarks>
		public decimal? NewValue { get; set; }
		/// <summary>
		/// The formula entered for the cell, serialized with the cell, unlike NewValue and
		/// ExpandedTuple, which are not persisted.
		/// </summary>
		[JsonProperty]
		public string Formula { get; set; }

		/// <summary>
		/// Causes the NewValue to be restored to its original value before sending the data for execution
		/// </summary>
		/// <remarks>
		/// This is used in the context of Cut/Copy/Paste, to set the value back to the original value
		/// immediately before exectuion, in case a paste operation set a new value but no
		/// new value is actually created due to the paste not occurring over a leaf cell or writable measure.
		/// </remarks>
		public bool RestoreNewValue { get; set; }

		/// <summary>
		/// A flag that is set during planning execution and indicates that members were inferred in order to create a writeback cell,
		/// or else a drillthrough command.
		/// </summary>
		public List<Member> InferredMembers { get; } = new List<Member>();

		/// <summary>
		/// Returns a copy whose tuples are new OlapTuple instances, so changing the copy's tuple
		/// membership leaves this cell's tuples untouched.
		/// </summary>
		public object Clone()
		{
			// MemberwiseClone copies the remaining fields as they are, so InferredMembers is the
			// same list object in both cells and additions through one are seen by the other.
			var result = (PlanningCell)this.MemberwiseClone();
			// Tuple is assumed non-null here; a cell without a Tuple throws on Clone.
			result.Tuple = new OlapTuple(this.Tuple.Elements);
			// ExpandedTuple may be null, and in that case the clone keeps it null.
			if (this.ExpandedTuple != null)
			{
				result.ExpandedTuple = new OlapTuple(this.ExpandedTuple.Elements);
			}

			return result;
		}
	}
}

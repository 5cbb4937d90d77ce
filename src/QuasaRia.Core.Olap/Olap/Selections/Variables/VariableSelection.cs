using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Reports.Olap;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace QuasaRia.Core.Olap.Selections.Variables
{
	/// <summary>
	/// A Selection of a <see cref="VariableDimension"/>
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public abstract class VariableSelection : Selection, ISelectionHasSingleDimension
	{
		/// <summary>
		/// Always a single-element sequence holding this selection's one dimension.
		/// </summary>
		public override IEnumerable<Dimension> Dimensions
		{
			get
			{
				return new[] { this.Dimension };
			}
		}

		public abstract Dimension Dimension { get; }

		/// <summary>
		/// Never empty here; subclasses may override this.
		/// </summary>
		public override bool IsEmpty
		{
			get
			{
				// VariableSelections cannot be empty by default, but an extending class might want this behavior.
				return false;
			}
		}

		/// <summary>
		/// The dimension argument is not stored here; each subclass keeps its own field and exposes
		/// it through Dimension.
		/// </summary>
		public VariableSelection(VariableDimension dimension)
		{

		}

		#region ISelection methods

		/// <summary>
		/// No ability to exclude members, so this always returns "false"
		/// </summary>
		/// <param name="member"></param>
		/// <returns></returns>
		public override bool ReferencesMember(Member member)
		{
			// A variable selection never reports a member as referenced.
			return false;
		}

		#endregion ISelection methods

		#region Abstract methods

		/// <summary>
		/// Refreshes the selection from the <paramref name="report"/>'s corresponding SQM cube
		/// </summary>
		/// <param name="report"></param>
		public abstract void Refresh(OlapReport report);

		#endregion Abstract methods
	}
}

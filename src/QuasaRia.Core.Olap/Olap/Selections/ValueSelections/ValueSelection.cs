using System;
using Newtonsoft.Json;

namespace QuasaRia.Core.Olap.Selections.ValueSelections
{
	/// <summary>
	/// This class is designed to act as a holder of value selection critera
	/// for use in Dimension Matching to determine which facts are includable.
	/// 
	/// This class is lightweight by design for fast serialization and due
	/// to expected high volume of instanciation.  Because of this it is by
	/// desing as stupidly simple as possible.
	/// 
	/// </summary>
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public abstract class ValueSelection : ICloneable
	{
		/// <summary>
		/// Evaluates the given value against this ValueSelection to determine whether
		/// this selection "Contains" the given value.
		/// </summary>
		/// <param name="value">The value to evaluate.</param>
		/// <returns>True if this selection "Contains" the given value.</returns>
		public abstract bool Contains(decimal value);

		/// <summary>
		/// Returns a user friendly description of this ValueSelection.
		/// </summary>
		public abstract string Description
		{
			get;
		}

		#region ICloneable

		/// <summary>
		/// This implementation performs a quick shallow Memberwise Copy.  Because this class
		/// should be as simple as possible, this is acceptable.
		/// </summary>
		/// <returns></returns>
		public virtual object Clone()
		{
			// A shallow copy is enough while subclasses hold only decimal fields; any reference
			// field added later would be shared between the copies.
			return this.MemberwiseClone();
		}

		#endregion
	}
}

using System;
using Newtonsoft.Json;

namespace QuasaRia.Core.Olap.Selections.ValueSelections
{
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class LessThanValueSelection : SingleValueSelection
	{
		/// <summary>
		/// Gets a user friendly description of the ValueSelection's state.
		/// </summary>
		public override string Description
		{
			get { return String.Format("< {0}", Value); }
		}

		/// <summary>
		/// Evaluates to true if the given value is &lt; the current value.
		/// </summary>
		/// <param name="value">The value to be evaluated against.</param>
		/// <returns>True if the ValueSelection Contains the given value</returns>
		public override bool Contains(decimal value)
		{
			// The bound is exclusive, so "< 5" does not contain 5.
			return value < Value;
		}
	}
}

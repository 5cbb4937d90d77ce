using System;
using Newtonsoft.Json;

namespace QuasaRia.Core.Olap.Selections.ValueSelections
{
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class EqualToValueSelection : SingleValueSelection
	{
		/// <summary>
		/// Gets a user friendly description of the ValueSelection's state.
		/// </summary>
		public override string Description
		{
			get { return String.Format("Equals {0}", Value);}
		}

		/// <summary>
		/// Evaluates to true if the given value is equal to the current Value;
		/// </summary>
		/// <param name="value">Value to be evaluated against.</param>
		/// <returns>True if the ValueSelection Contains the given value.</returns>
		public override bool Contains(decimal value)
		{
			// Exact decimal equality; 1.0 and 1.00 compare equal because decimal equality ignores
			// scale.
			return (this.value == value);
		}
	}
}

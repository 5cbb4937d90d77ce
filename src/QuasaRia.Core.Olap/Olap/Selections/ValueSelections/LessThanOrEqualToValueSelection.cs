using System.ComponentModel;
using Newtonsoft.Json;

namespace QuasaRia.Core.Olap.Selections.ValueSelections
{
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	[Description("Less Than or Equal To")]
	public class LessThanOrEqualToValueSelection : SingleValueSelection
	{
		/// <summary>
		/// Gets a user friendly description of the ValueSelection's state.
		/// </summary>
		public override string Description
		{
			get { return string.Format("<= {0}", Value); }
		}

		/// <summary>
		/// Evaluates to true if the given value is less than or equal to the current test;
		/// </summary>
		/// <param name="value">Value to be evaluated against.</param>
		/// <returns>True if the ValueSelection Contains the given value</returns>
		public override bool Contains(decimal value)
		{
			// The bound is inclusive, so "<= 5" contains 5 but not 5.0001.
			return value <= this.value;
		}
	}
}

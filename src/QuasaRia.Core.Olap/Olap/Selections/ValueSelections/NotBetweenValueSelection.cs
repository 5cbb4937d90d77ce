using System;
using System.Linq;
using Newtonsoft.Json;

namespace QuasaRia.Core.Olap.Selections.ValueSelections
{
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class NotBetweenValueSelection : BetweenValueSelection
	{
		/// <summary>
		/// Gets a user friendly description of the ValueSelection's state.
		/// </summary>
		public override string Description
		{
			get { return String.Format("Not Between {0} and {1}", StartValue, EndValue); }
		}

		/// <summary>
		/// Evaluates to true if the given value is not between the StartValue and the EndValue;
		/// </summary>
		/// <param name="value">Value to be evaluated against.</param>
		/// <returns>True if the ValueSelection Contains the given value.</returns>
		public override bool Contains(decimal value)
		{
			// The exact opposite of Between: Not Between 10 and 20 excludes 10 and 20 themselves,
			// and contains every value when StartValue is greater than EndValue.
			return !base.Contains(value);
		}
	}
}

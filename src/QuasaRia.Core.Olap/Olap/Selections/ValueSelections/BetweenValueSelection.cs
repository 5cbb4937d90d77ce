using System;
using System.Linq;
using Newtonsoft.Json;

namespace QuasaRia.Core.Olap.Selections.ValueSelections
{
	/// <summary>
	/// Only fields marked JsonProperty are serialized, so startValue and endValue are the whole
	/// persisted state.
	/// </summary>
	[JsonObject(MemberSerialization= MemberSerialization.OptIn)]
	
	public class BetweenValueSelection : ValueSelection
	{
		[JsonProperty]
		protected decimal startValue;

		[JsonProperty]
		protected decimal endValue;

		/// <summary>
		/// Gets or sets the StartValue that the Selection will use as the lower limit (>=) on a between clause.
		/// </summary>
		public decimal StartValue
		{
			get
			{
				return startValue;
			}
			set { startValue = value; }
		}

		/// <summary>
		/// Gets or sets the EndValue that the Selection will use as the upper limit (&lt;=) on a between clause.
		/// </summary>
		public decimal EndValue
		{
			get
			{
				return endValue;
			}
			set { endValue = value; }
		}

		#region Overrides from Base Class

		/// <summary>
		/// Gets a user friendly description of the ValueSelection's state.
		/// </summary>
		public override string Description
		{
			get { return String.Format("Between {0} and {1}", StartValue, EndValue); }
		}

		/// <summary>
		/// Determines whether or not the BetweenValueSelection Contains the decimal value being passed in.
		/// </summary>
		/// <param name="value">The value to be evaluated against for Containment.</param>
		/// <returns>True if the ValueSelection Contains the given value.</returns>
		public override bool Contains(decimal value)
		{
			//If the value is >= the Start and <= the End then return true.
			return ((value >= startValue) && (value <= endValue));
		}

		#endregion
	}

}

using Newtonsoft.Json;

namespace QuasaRia.Core.Olap.Selections.ValueSelections
{
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public abstract class SingleValueSelection : ValueSelection
	{
		/// <summary>
		/// This is the only serialized state shared by all the single-bound comparisons.
		/// </summary>
		[JsonProperty]
		protected decimal value;

		/// <summary>
		/// Gets or sets the Value that the SingleValue Selection will use to evaluate Contains()
		/// </summary>
		public decimal Value { get { return value; } set { this.value = value; } }
	}
}

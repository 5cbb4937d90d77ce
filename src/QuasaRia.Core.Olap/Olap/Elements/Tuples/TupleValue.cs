/*
 * Pairs a member tuple with the cell value it addresses in a report. The parameterized constructor
 * requires a non-null tuple with at least one element, while the parameterless one starts with an
 * empty tuple and no value.
 */
namespace QuasaRia.Core.Olap.Elements.Tuples
{
	using System.Diagnostics;
	using System.Linq;

	using Core.Data;

	using Members;

	using Contracts;

	using Utilities;

	/// <summary>
	/// Represents a tuple-value combo for data in an <see cref="OlapReport" />.
	/// </summary>
	[DebuggerDisplay("{Tuple.ElementUniqueNames}: {Value.Value()}")]
	public class TupleValue
	{
		#region Properties

		public TypedOlapTuple<Member> Tuple { get; set; }

		public Variant Value { get; set; }

		#endregion


		#region Init

		public TupleValue()
		{
			Tuple = new TypedOlapTuple<Member>();
		}

		public TupleValue(TypedOlapTuple<Member> tuple, Variant value)
		{
			Contract.RequiresNotNull(tuple, nameof(tuple));
			Contract.Requires<System.ArgumentException>(tuple.Any(), "Tuple has no elements");

			Tuple = tuple;
			Value = value;
		}

		#endregion


		#region Methods

		/// <summary>
		/// Combines the tuple's and value's hashes; Equals is not overridden, so instances still
		/// compare by reference.
		/// </summary>
		public override int GetHashCode()
		{
			return HashCodeGenerator.Generate(new object[] { Tuple, Value }, 1);
		}

		#endregion
	}
}

using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Utilities;
using Newtonsoft.Json;

namespace QuasaRia.Core.Olap.Reports.Results.Grouping.Keys
{
	/// <summary>
	/// An object that contains a TypedOlapTuple that in combination with a Dimension object or its name/id uniquely identifies
	/// a particular Hierarchy data
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public abstract class HierarchyDataKey : System.ICloneable
	{
		/// <summary>
		/// The olap tuple identifying the group.
		/// </summary>
		[JsonProperty]
		protected TypedOlapTuple<Member> tuple = new TypedOlapTuple<Member>();

		/// <summary>
		/// Return the tuple for this group
		/// </summary>
		public TypedOlapTuple<Member> Tuple
		{
			get { return this.tuple; }
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="tuple">The olap tuple identifying the group.</param>
		public HierarchyDataKey(TypedOlapTuple<Member> tuple)
		{
			// The members are copied into this key's own tuple, so later changes to the caller's
			// tuple do not change the key.
			Contract.RequiresNotNull(tuple, "tuple");
			this.tuple.AddRange(tuple);
		}

		/// <summary>
		/// no-arg ctor for serialization only.
		/// </summary>
		public HierarchyDataKey()
		{
		}

		public override bool Equals(object obj)
		{
			var result = false;
			// Keys of different concrete types never compare equal, even when their tuples match.
			if (obj != null && this.GetType() == obj.GetType())
			{
				HierarchyDataKey other = obj as HierarchyDataKey;
				// This uses the tuple's == operator, not reference equality of the two tuple
				// objects.
				result = this.tuple == other.tuple;
			}

			return result;
		}

		public static bool operator ==(HierarchyDataKey first, HierarchyDataKey second)
		{
			if (object.ReferenceEquals(first, second))
			{
				return true;
			}

			if (object.ReferenceEquals(first, null) || object.ReferenceEquals(second, null))
			{
				return false;
			}

			return first.Equals(second);
		}

		public static bool operator !=(HierarchyDataKey first, HierarchyDataKey second)
		{
			return !(first == second);
		}

		public override int GetHashCode()
		{
			// The hash uses only the tuple, which keeps it consistent with Equals; subclasses add
			// their own fields on top of it.
			return HashCodeGenerator.Generate(new object[] { this.tuple }, 1);
		}

		public object Clone()
		{
			HierarchyDataKey clone = (HierarchyDataKey)this.MemberwiseClone();
			// The tuple is copied so the clone's tuple can change without altering this key; a
			// subclass's other fields are copied by MemberwiseClone.
			clone.tuple = new TypedOlapTuple<Member>(this.tuple);
			return clone;
		}
	}
}

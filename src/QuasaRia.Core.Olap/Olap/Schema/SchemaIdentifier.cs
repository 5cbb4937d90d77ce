using Newtonsoft.Json;
using System;

using QuasaRia.Core.CommonInterfaces.Schema;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Utilities;

namespace QuasaRia.Core.Olap.Schema
{
	/// <summary>
	/// Wrapper class to identify <see cref="Catalog">Catalogs</see>
	/// and <see cref="BaseCube">Cubes</see>.
	/// <br />
	/// This class provides simple streamlined serialization/deserialization
	/// to quickly make comparison by the serialized state of the class,
	/// regardless of the revision of the class involved.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class SchemaIdentifier : ICloneable, ISchemaIdentifier
	{
		#region ISchemaIdentifier Members

		/// <summary>
		/// Name of the schema being identified.
		/// </summary>
		[JsonProperty]
		public string Name { get; set; }

		/// <summary>
		/// Version of the schema being identified.
		/// </summary>
		/// <remarks>
		/// Marked as a double because in most cases when using the cube version
		/// will work, but for the specific case of APD reports we need to check
		/// the underlying catalog of the cube.
		/// Cube versions are in the range of (4.0 - 4.10 + (1.0 per increment))
		/// Catalog versions are in the range of (4.7.5 - N)
		/// </remarks>
		[JsonProperty]
		public double Version { get; set; }

		#endregion

		public override bool Equals(object obj)
		{
			if (obj == null || this.GetType() != obj.GetType())
				return false;

			SchemaIdentifier otherObj = (SchemaIdentifier)obj;

			// Names compare without regard to case, but Version must match exactly as a double;
			// "Sales" 4.1 equals "SALES" 4.1.
			return ((String.Equals(this.Name, otherObj.Name, StringComparison.OrdinalIgnoreCase))
					&& (this.Version == otherObj.Version));

		}

		public static bool operator ==(SchemaIdentifier first, SchemaIdentifier second)
		{
			//Handle if these are the same object in Memory
			if (first as object == second as object) return true;
			
			//Handle if one is null, but not both
			if (first as object == null || second as object == null) return false;

			//At this point neither object is null and our "Equals" operation will evaluate correctly.
			return first.Equals(second);
		}

		public static bool operator !=(SchemaIdentifier first, SchemaIdentifier second)
		{
			return !(first == second);
		}

		public override int GetHashCode()
		{
			// Name is hashed without regard to case, in line with Equals.
			return HashCodeGenerator.Generate(new object[] { Name?.ToUpperInvariant(), Version }, 1);
		}

		#region ICloneable Members

		/// <summary>
		/// Does a Memory copy.  Because this class only has instance variables of types that do not need deep copying no special
		/// </summary>
		/// <returns></returns>
		public object Clone()
		{
			// Name is a string and Version a double, so a shallow copy is enough.
			return this.MemberwiseClone();
		}

		#endregion

		/// <summary>
		/// Generates a SchemaIdentifier based on the properties of another <see cref="ISchemaIdentifier"/>
		/// </summary>
		/// <param name="schemaIdentifier"></param>
		/// <returns></returns>
		public static SchemaIdentifier From(ISchemaIdentifier schemaIdentifier)
		{
			// An existing SchemaIdentifier is returned as the same instance, not a copy, so
			// changing the result changes the input.
			if (schemaIdentifier is SchemaIdentifier typedSchema)
				return typedSchema;
			return new SchemaIdentifier
			{
				Name = schemaIdentifier.Name,
				Version = schemaIdentifier.Version
			};
		}

		public override string ToString()
		{
			return $"Catalog Name: {Name}, Catalog Version: {Version}";
		}
	}
}

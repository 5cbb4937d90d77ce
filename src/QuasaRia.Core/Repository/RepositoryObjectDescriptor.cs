/*
 * Describes a stored repository object: its identity, folder, version, audit fields, serialized
 * payload and a multi-value property bag. Clone copies the scalar fields shallowly but gives the
 * copy its own property dictionary. IsType matches the stored type name against a CLR type.
 */
using System;
using QuasaRia.Core.Collections.Dictionaries;
using QuasaRia.Core.CommonInterfaces;

namespace QuasaRia.Core.Repository
{
	public class RepositoryObjectDescriptor : IRepositoryAttributes, IHasNameAndId, IRepositoryObject, ICloneable
	{
		public DateTime? DateDeleted { get; set; }
		public DateTime DateModified { get; set; }

		public bool Deleted { get; set; }
		public string DeletedBy { get; set; }

		public Guid Id { get; set; }

		public Guid FolderId { get; set; }

		public string ModifiedBy { get; set; }
		public string Name { get; set; }

		public string Type { get; set; }

		public int Version { get; set; }
		public DateTime DateLastAccessed { get; set; }

		public string Comments { get; set; }

		public string SerializedObject { get; set; }

		/// <summary>
		/// The private setter means only this class, in Clone, can swap in a different dictionary
		/// instance.
		/// </summary>
		public MultiValueDictionary<string, string> Properties { get; private set; } = new MultiValueDictionary<string, string>();

		public bool Exists { get; set; } = true;

		#region Implementation of ICloneable

		public object Clone()
		{
			var clone = (RepositoryObjectDescriptor)MemberwiseClone();
			// MemberwiseClone alone would leave the clone sharing the original's Properties
			// dictionary. So a new one is built with the same ValueUniqueKeyFunction and refilled
			// key by key through the indexer.
			clone.Properties = new MultiValueDictionary<string, string>(Properties.ValueUniqueKeyFunction);
			foreach (var key in Properties.Keys)
			{
				clone.Properties[key] = Properties[key];
			}
			return clone;
		}

		#endregion

		public bool IsType(Type type)
		{
			// Compares against Type.FullName, so the stored Type string must be the
			// namespace-qualified name without the assembly. For example, a type Foo in namespace
			// A.B matches only "A.B.Foo".
			return this.Type == type.FullName;
		}
	}
}

/*
 * Describes a catalog file, optionally with a customer overrides file. Identity rests only on Id,
 * which Equals, ==, != and GetHashCode all use.
 */
using System;
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Repository;
using Newtonsoft.Json;

namespace QuasaRia.Core.Data.Connections.Catalogs
{
    [JsonObject(MemberSerialization.Fields)]
    public class Catalog : ICloneable, IRepositoryObject, IHasId, INameable
    {
        [JsonProperty]
        public string FilePath { get; set; }
        
        [JsonProperty]
        private string customerOverridesFilePath;
        /// <summary>
        /// Wraps the serialized private field, so JSON stores the path under the field's name.
        /// </summary>
        public string CustomerOverridesFilePath
        {
            get => customerOverridesFilePath;
            set => customerOverridesFilePath = value;
        }

        public bool HasCustomerOverrides => !string.IsNullOrWhiteSpace(CustomerOverridesFilePath);
        public string Name { get; set; }
        [JsonProperty]
        public Guid Id { get; set; } = Guid.NewGuid();
        public string CatalogXml { get; set; }
        public string CustomerOverridesXml { get; set; }
        /// <summary>
        /// Shallow copy that keeps the same Id, so the clone compares equal to the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
        
        public override bool Equals(object obj)
        {
            var result = false;
            if (obj is Catalog catalog)
            {
                result = Id == catalog.Id;
            }

            return result;
        }

        /// <summary>
        /// The casts to object compare references, so this operator is not called again. Two nulls
        /// are equal, one null is not, and otherwise Equals compares Ids.
        /// </summary>
        public static bool operator ==(Catalog first, Catalog second)
        {
            if ((object) first == (object) second)
            {
                return true;
            }

            if ((object) first == null || (object) second == null)
            {
                return false;
            }

            return first.Equals(second);
        }

        public static bool operator !=(Catalog first, Catalog second)
        {
            return !(first == second);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

    }
}

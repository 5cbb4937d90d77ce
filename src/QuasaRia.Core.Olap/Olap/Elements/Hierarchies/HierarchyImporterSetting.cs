/*
 * Identifies a hierarchy importer by assembly name and type name. Equality and hashing both use
 * exactly these two strings, so two separately created settings naming the same type are equal.
 */
using System;
using Newtonsoft.Json;
using QuasaRia.Core.Utilities;

namespace QuasaRia.Core.Olap.Elements.Hierarchies {
    [JsonObject( MemberSerialization.OptIn )]
    public class HierarchyImporterSetting : ICloneable {
        [JsonProperty]
        private string assemblyName;
        [JsonProperty]
        private string typeName;

        public string AssemblyName {
            get {
                return assemblyName;
            }
            set {
                assemblyName = value;
            }
        }

        public string TypeName {
            get {
                return typeName;
            }
            set {
                typeName = value;
            }
        }

        public override bool Equals( object obj ) {
            // GetType is compared exactly, so an instance of a derived type never equals a base
            // instance with the same names.
            if( obj == null || GetType() != obj.GetType() ) {
                return false;
            }
            var other = (HierarchyImporterSetting) obj;
            // String == is ordinal and case-sensitive. Two null names compare equal.
            return AssemblyName == other.AssemblyName && TypeName == other.TypeName;
        }

        public override int GetHashCode() {
            // The hash is built from the same two fields as Equals, which keeps equal settings
            // hashing alike.
            return HashCodeGenerator.Generate( new[] { AssemblyName, TypeName }, 1 );
        }

        public object Clone() {
            // A shallow copy is sufficient because both fields are immutable strings.
            return MemberwiseClone();
        }
    }
}

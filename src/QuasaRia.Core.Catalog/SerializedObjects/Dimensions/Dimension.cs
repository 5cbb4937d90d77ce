/*
 * Abstract base for catalog dimensions. It holds the serialized Name and Caption and an
 * unserialized Attributes list, which is rebuilt or re-linked at load time. Equality and hashing
 * use Name alone, so two dimensions with the same name compare equal even when their other
 * settings differ.
 */
using QuasaRia.Core.Utilities;
using Humanizer;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;
using Attribute = QuasaRia.Core.Catalog.NonSerializedObjects.Attributes.Attribute;

namespace QuasaRia.Core.Catalog.SerializedObjects.Dimensions
{
    [XmlType(Namespace = CatalogXmlNavigator.XmlNamespace)]
    [DebuggerDisplay("Name = {Name}, Caption = {Caption}")]
    public abstract class Dimension : CatalogObject, ICloneable, IEquatable<Dimension>
    {
        [XmlAttribute(AttributeName = "name")] public string Name { get; set; }

        [XmlAttribute(AttributeName = "caption")]
        public string Caption { get; set; }

        [XmlIgnore] public List<Attribute> Attributes = new List<Attribute>();

        public string OriginalName { get; set; }

        /// <summary>
        /// Linear search with exact, case-sensitive matching; returns null when no attribute has
        /// that unique name.
        /// </summary>
        public Attribute Attribute(string uniqueName)
        {
            return Attributes.FirstOrDefault(a => a.UniqueName == uniqueName);
        }

        /// <summary>
        /// An empty or whitespace Caption becomes the humanized name in title case, e.g.
        /// ProductCategory gives "Product Category". Each attribute is pointed back at this
        /// instance.
        /// </summary>
        public override void ResetNonPersistables(ICatalogProvider catalogProvider, object state)
        {
            if (string.IsNullOrWhiteSpace(Caption))
            {
                Caption = Name.Humanize(LetterCasing.Title);
            }

            foreach (var a in Attributes)
            {
                a.Dimension = this;
            }
        }

        /// <summary>
        /// MemberwiseClone copies the scalar properties. Attributes gets a new list of cloned
        /// items, so adding or removing attributes on the copy leaves the original unchanged.
        /// </summary>
        public virtual object Clone()
        {
            var retVal = (Dimension)MemberwiseClone();

            retVal.Attributes = new List<Attribute>(Attributes.Select(a => (Attribute)a.Clone()));

            return retVal;
        }

        /// <summary>
        /// Built from Name only, which matches Equals, so dimensions can serve as dictionary keys.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCodeGenerator.Generate(new string[] { Name }, 1);
        }

        /// <summary>
        /// Ordinal, case-sensitive name comparison. The runtime type is not compared.
        /// </summary>
        public bool Equals(Dimension other)
        {
            if (other == null)
                return false;

            return this.Name == other.Name;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Dimension);
        }
    }
}

/*
 * Holds a member's attribute values read from the Attributes element. Clone gives the copy its own
 * list of cloned AttributeMember items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace QuasaRia.Core.Catalog.SerializedObjects.Members
{
    [XmlRoot(Namespace = CatalogXmlNavigator.XmlNamespace)]
    public class Member : ICloneable
    {
        [XmlArray(ElementName = "Attributes")]
        public List<AttributeMember> Attributes { get; set; } = new List<AttributeMember>();

        public object Clone()
        {
            Member clone = (Member)MemberwiseClone();
            // Without this, the clone would share the original's list and items.
            clone.Attributes = new List<AttributeMember>(Attributes.Select(a => (AttributeMember)a.Clone()));
            return clone;
        }
    }
}

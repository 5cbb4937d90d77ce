/*
 * Pairs an attribute dimension name, read from the dimension attribute, with the element's text as
 * Value. Clone is a shallow copy of these two strings.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace QuasaRia.Core.Catalog.SerializedObjects.Members
{
    [XmlRoot(Namespace = CatalogXmlNavigator.XmlNamespace)]
    [DebuggerDisplay("AttributeDimension = {AttributeDimension}")]
    public class AttributeMember : ICloneable
    {
        [XmlAttribute(AttributeName = "dimension")]
        public string AttributeDimension { get; set; }

        /// <summary>
        /// Hidden from the editor but still serialized as the element's text content.
        /// </summary>
        [XmlText]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string Value { get; set; }

        public object Clone() => MemberwiseClone();
    }
}

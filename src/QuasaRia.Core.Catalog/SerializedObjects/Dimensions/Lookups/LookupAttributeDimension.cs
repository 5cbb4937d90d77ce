/*
 * An attribute of a lookup dimension, with a name, a caption and a data type. Clone makes a
 * memberwise copy, and ResetNonPersistables fills a missing caption from the name.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using QuasaRia.Core.Data;
using Humanizer;

namespace QuasaRia.Core.Catalog.SerializedObjects.Dimensions.Lookups
{
    [DebuggerDisplay("Name = {Name}, Caption = {Caption}")]
	[XmlRoot(Namespace = "http://www.quasaria.uk/Catalog")]
	public class LookupAttributeDimension : ICloneable
    {
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "caption")]
        public string Caption { get; set; }

        /// <summary>
        /// DefaultValue keeps String out of the XML, so the initializer must match it or a round
        /// trip changes the type.
        /// </summary>
        [XmlAttribute(AttributeName = "dataType"), System.ComponentModel.DefaultValue(VariantType.String)]
        public VariantType DataType { get; set; } = VariantType.String;

        public object Clone()
        {
            return this.MemberwiseClone();
        }

        public void ResetNonPersistables(ICatalogProvider catalogProvider, object state)
        {
            // Blank or whitespace captions become the name in title case via Humanizer; for
            // example, order_status gives Order Status. A caption that is set stays untouched.
            if (String.IsNullOrWhiteSpace(Caption))
                this.Caption = this.Name.Humanize(LetterCasing.Title);
        }
    }
}

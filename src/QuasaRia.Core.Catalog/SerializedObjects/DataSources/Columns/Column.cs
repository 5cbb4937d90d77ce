/*
 * Holds one catalog column's name, caption, data type and maximum length as XML attributes, fills
 * in derived defaults after loading, and offers a shallow copy.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using QuasaRia.Core.Data;
using Humanizer;

namespace QuasaRia.Core.Catalog.SerializedObjects.DataSources.Columns
{
    [DebuggerDisplay("Name = {Name}, Caption = {Caption}")]
    [XmlType(Namespace = CatalogXmlNavigator.XmlNamespace)]
    public class Column : CatalogObject, ICloneable
    {
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "caption")]
        public string Caption { get; set; }

        /// <summary>
        /// XmlSerializer leaves this attribute out on write when the value equals String.
        /// </summary>
        [DefaultValue(VariantType.String)]
        [XmlAttribute(AttributeName = "dataType")]
        public VariantType DataType { get; set; }

        [XmlAttribute(AttributeName = "maxLength")]
        public int MaxLength { get; set; } = 0;

        public Column()
        {
        }

        public Column(string name)
        {
            this.Name = name;
        }

        public override void ResetNonPersistables(ICatalogProvider catalogProvider, object state)
        {
            // A blank caption is derived from the name with Humanizer in title case, so a name
            // like OrderDate becomes Order Date.
            if (string.IsNullOrWhiteSpace(this.Caption))
            {
                this.Caption = this.Name.Humanize(LetterCasing.Title);
            }

            // Unknown is normalized to String, the same value declared as the serialization
            // default above.
            if (this.DataType == VariantType.Unknown)
            {
                this.DataType = VariantType.String;
            }
        }

        /// <summary>
        /// Shallow copy: reference members, such as a derived class's lists, are shared with the
        /// original.
        /// </summary>
        public virtual object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}

/*
 * Holds the measures dimension's name and caption, filling the caption after load if it was left
 * out.
 */
using System;
using System.Xml.Serialization;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Columns;
using Humanizer;

namespace QuasaRia.Core.Catalog.SerializedObjects.Dimensions
{
    [XmlType(Namespace = "http://www.quasaria.uk/Catalog")]
    public class MeasuresDimensionProperties : CatalogObject
    {
        [XmlAttribute(AttributeName = "dimensionName")]
        public string MeasuresDimensionName { get; set; }

        [XmlAttribute(AttributeName = "dimensionCaption")]
        public string MeasuresDimensionCaption { get; set; }

        public override void ResetNonPersistables(ICatalogProvider catalogProvider, object state)
        {
            // A blank caption is derived from the name in title case; for example, MeasureValues
            // becomes Measure Values. A caption that is set is kept.
            if (String.IsNullOrWhiteSpace(this.MeasuresDimensionCaption))
                this.MeasuresDimensionCaption = this.MeasuresDimensionName.Humanize(LetterCasing.Title);
        }
    }
}

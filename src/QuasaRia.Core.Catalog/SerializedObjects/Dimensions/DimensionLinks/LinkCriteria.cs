/*
 * Base for every link criterion, combining catalog object behaviour with a Clone that each
 * subclass must supply.
 */
using System;
using System.Xml.Serialization;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Relationships;

namespace QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks
{
    [XmlType(Namespace = "http://www.quasaria.uk/Catalog")]
    public abstract class LinkCriteria : CatalogObject, ICloneable
    {
        public abstract object Clone();
    }
}

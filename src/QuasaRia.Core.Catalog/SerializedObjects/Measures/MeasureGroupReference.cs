/*
 * Holds the name of one measure group, read from the name attribute, and can be copied.
 */
using System;

namespace QuasaRia.Core.Catalog.SerializedObjects.Measures
{
    [System.Xml.Serialization.XmlType(Namespace = CatalogXmlNavigator.XmlNamespace)]
    [System.Diagnostics.DebuggerDisplay("ColumnName = {ColumnName}")]
    public class MeasureGroupReference : CatalogObject, ICloneable
    {
        [System.Xml.Serialization.XmlAttribute(AttributeName = "name")]
        public string MeasureGroupName { get; set; }

        /// <summary>
        /// Nothing to resolve; only the stored name is kept.
        /// </summary>
        public override void ResetNonPersistables(ICatalogProvider catalogProvider, object state)
        {
        }

        /// <summary>
        /// The memberwise copy shares only the name string, which is immutable, so changing the
        /// clone's name leaves the original unchanged.
        /// </summary>
        public object Clone() => MemberwiseClone();
    }
}

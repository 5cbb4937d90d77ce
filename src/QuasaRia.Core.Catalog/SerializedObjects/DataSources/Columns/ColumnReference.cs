/*
 * Names one column and carries an ExcludeColumnMode for it, both read from the name and mode
 * attributes of a catalog element.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace QuasaRia.Core.Catalog.SerializedObjects.DataSources.Columns
{
    [DebuggerDisplay("ColumnName = {ColumnName}")]
    [XmlType(Namespace = CatalogXmlNavigator.XmlNamespace)]
    public class ColumnReference : CatalogObject
    {
        /// <summary>
        /// Stays null when the name attribute is absent.
        /// </summary>
        [XmlAttribute(AttributeName = "name")]
        public string ColumnName { get; set; }

        /// <summary>
        /// The serializer omits the attribute when Mode equals HideByDefault.
        /// </summary>
        [XmlAttribute(AttributeName = "mode")]
        [DefaultValue(ExcludeColumnMode.HideByDefault)]
        public ExcludeColumnMode Mode { get; set; }

        /// <summary>
        /// Left empty because both properties come straight from XML and nothing derived needs
        /// rebuilding.
        /// </summary>
        public override void ResetNonPersistables(ICatalogProvider catalogProvider, object state)
        {
        }
    }
}

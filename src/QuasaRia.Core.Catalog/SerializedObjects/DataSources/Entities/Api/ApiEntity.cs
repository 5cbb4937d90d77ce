/*
 * An entity with an extra id attribute; its reset only delegates to the base entity, which resets
 * its columns and rebuilds the exclusion set.
 */
using System.Diagnostics;
using System.Xml.Serialization;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Columns;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Columns.Api;

namespace QuasaRia.Core.Catalog.SerializedObjects.DataSources.Entities.Api
{
    [DebuggerDisplay("Name = {Name}, ColumnCount={Columns.Count}")]
    [XmlRoot(Namespace = CatalogXmlNavigator.XmlNamespace)]
    public class ApiEntity : Entity
    {
        [XmlAttribute(AttributeName = "id")]
        public string Id { get; set; }

        public override void ResetNonPersistables(ICatalogProvider catalogProvider, object state)
        {
            base.ResetNonPersistables(catalogProvider, state);
        }
    }
}

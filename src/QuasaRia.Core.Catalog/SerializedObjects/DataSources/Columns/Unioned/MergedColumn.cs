/*
 * Column backed by a list of ColumnSource entries serialized under a Sources element. Cloning
 * copies each source, so the clone's sources can change without touching the original's.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
namespace QuasaRia.Core.Catalog.SerializedObjects.DataSources.Columns.Unioned
{
    [XmlType(Namespace = "http://www.quasaria.uk/Catalog")]
    public class MergedColumn : Column
    {
        [XmlArray(ElementName = "Sources")]
        [XmlArrayItem(ElementName = "ColumnSource", Type = typeof(ColumnSource))]
        public List<ColumnSource> SourceColumns { get; set; }

        public override object Clone()
        {
            var result = (MergedColumn)base.Clone();

            result.SourceColumns = new List<ColumnSource>(SourceColumns.Select(s => (ColumnSource)s.Clone()));
            return result;
        }
    }
}

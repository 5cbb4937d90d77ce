/*
 * Serialized column list whose visible flag makes it either a list of excluded columns or a list
 * of the only included ones. ResetNonPersistables must run before IsExcludedColumn, because
 * IsExcludedColumn reads the upper-cased name set that the reset builds.
 */
using QuasaRia.Core.CommonInterfaces.Schema;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
namespace QuasaRia.Core.Catalog.SerializedObjects.DataSources.Columns
{
    [XmlType(Namespace = "http://www.quasaria.uk/Catalog")]
    public class ColumnVisibility : CatalogObject, ICloneable
    {
        [XmlArrayItem(ElementName = "Column", IsNullable = false)]
        public List<ColumnReference> Columns { get; set; } = new List<ColumnReference>();

        [XmlAttribute("visible")]
        public bool Visible { get; set; }

        public override void ResetNonPersistables(ICatalogProvider catalogProvider, object state)
        {
            Columns.ForEach(c => c.ResetNonPersistables(catalogProvider, this));
            columnNames = new HashSet<string>(Columns.Select(c => c.ColumnName.ToUpperInvariant()));
        }

        private HashSet<string> columnNames;

        public bool IsExcludedColumn(string columnName)
        {
            // Matching ignores case. For example, with Columns {"Price"}, Visible false excludes
            // "price", while Visible true keeps it and excludes all other columns.
            bool result = columnNames.Contains(columnName.ToUpperInvariant());

            if (!Visible)
            {
                return result;
            }
            else
            {
                return !result;
            }
        }

        public object Clone()
        {
            var result = (ColumnVisibility)MemberwiseClone();
            // The clone gets a new list holding the same ColumnReference objects, and it shares
            // the original's name set.
            result.Columns = new List<ColumnReference>(Columns);
            return result;
        }
    }
}

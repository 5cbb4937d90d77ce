/*
 * Points at a column by table name and column name read from XML, and carries an unserialized
 * column object that is set elsewhere. Equality and hashing ignore case on both names and ignore
 * that object, so a source naming ORDERS and Id matches one naming orders and ID. Cloning also
 * clones the carried column object.
 */
using System;
using System.Xml.Serialization;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Utilities;

namespace QuasaRia.Core.Catalog.SerializedObjects.DataSources.Columns
{
    [XmlRoot(Namespace = CatalogXmlNavigator.XmlNamespace)]
    public class ColumnSource : CatalogObject, ICloneable
    {
        [XmlAttribute(AttributeName = "table")]
        public string CatalogTableName { get; set; }

        [XmlAttribute(AttributeName = "column")]
        public string ColumnName { get; set; }

        /// <summary>
        /// Reference to the column.
        /// Cloned for use.
        /// </summary>
        [XmlIgnore]
        public QuasaRia.Core.Data.Columns.Column Column { get; set; }

        public override void ResetNonPersistables(ICatalogProvider catalogProvider, object state)
        {
            // Nothing to do
        }

        public object Clone()
        {
            ColumnSource Clone = (ColumnSource)this.MemberwiseClone();
            // The null-conditional leaves the clone's column null, rather than throwing, when no
            // column object has been set.
            Clone.Column = (QuasaRia.Core.Data.Columns.Column)this.Column?.Clone();
            return Clone;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            ColumnSource o = obj as ColumnSource;
            return this.CatalogTableName.Equals(o.CatalogTableName, StringComparison.OrdinalIgnoreCase) &&
                   this.ColumnName.Equals(o.ColumnName, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            // Names are upper-cased before hashing so that values equal under the case-insensitive
            // Equals also hash alike.
            return HashCodeGenerator.Generate(new[] { this.CatalogTableName?.ToUpperInvariant(), this.ColumnName?.ToUpperInvariant() });
        }
    }
}

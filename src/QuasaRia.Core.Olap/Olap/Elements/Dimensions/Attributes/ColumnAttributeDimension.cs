/*
 * Attribute dimension backed by a list of column sources, each tied to a catalog table name, that
 * resolves to a column placed on a given table. Cloning and copying rebuild the source list from
 * cloned sources, so each instance gets its own list.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using Newtonsoft.Json;

#endregion

namespace QuasaRia.Core.Olap.Elements.Dimensions.Attributes
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ColumnAttributeDimension : AttributeDimension
    {
        public List<ColumnSource> Sources { get; private set; } = new();

        public override object Clone()
        {
            ColumnAttributeDimension clone = (ColumnAttributeDimension)base.Clone();
            clone.Sources = new List<ColumnSource>(Sources.Select(s => (ColumnSource)s.Clone()));
            return clone;
        }

        public override void CopyFrom(OlapElement other)
        {
            base.CopyFrom(other);
            ColumnAttributeDimension att = (ColumnAttributeDimension)other;
            Sources.Clear();
            Sources.AddRange(att.Sources.Select(s => (ColumnSource)s.Clone()));
        }

        public Column DatabaseColumn(Entity databaseTable, string catalogTableName)
        {
            Column column = null;
            // Catalog table names are matched ignoring case, and the first matching source wins.
            ColumnSource columnSource = Sources.FirstOrDefault(s =>
                s.CatalogTableName.Equals(catalogTableName, StringComparison.OrdinalIgnoreCase));
            // A missing source and a source without a column both log a warning and return null,
            // so callers must handle null.
            if (columnSource?.Column == null)
            {
                IocContainer.Instance.Get<IOldLogger>().Warn<ColumnAttributeDimension>(
                    "Cannot find the column '" + catalogTableName + "'.'" + Name +
                    "' in the database. It could be that this report was created for a different ERP version.", null);
                return null;
            }

            // The clone, not the source's stored column object, is retargeted to the supplied
            // table.
            column = (Column)columnSource.Column.Clone();
            column.UpdateTable(databaseTable);
            return column;
        }
    }
}

/*
 * Identifies a data column by catalog table name and column name, and can carry the resolved
 * Column object. Clone makes a shallow copy and then clones the Column, so the copy does not share
 * it; a null Column stays null.
 */
#region

using System;
using QuasaRia.Core.Catalog;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Data;
using QuasaRia.Core.Olap.Elements.Members.Data.Values;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

#endregion

namespace QuasaRia.Core.Olap.Elements.Dimensions
{
    [System.Diagnostics.DebuggerDisplay("{DebuggerDisplay,nq}")]
    public class ColumnSource : ICloneable
    {
        public string CatalogTableName { get; set; }

        public string ColumnName { get; set; }

        public Column Column { get; set; }

        /// <summary>
        /// Text shown for this object in the debugger, as set by the DebuggerDisplay attribute on
        /// the class.
        /// </summary>
        private string DebuggerDisplay => GetType().Name + ": CatalogTable: " + CatalogTableName + " ColumnName: " + ColumnName;
        
        public object Clone()
        {
            var clone = (ColumnSource) MemberwiseClone();
            clone.Column = (Column) Column?.Clone();
            return clone;
        }
    }
}

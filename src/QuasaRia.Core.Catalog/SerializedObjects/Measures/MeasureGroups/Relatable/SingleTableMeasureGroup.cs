/*
 * Models a measure group over exactly one table. Attribute discovery scans only that table, and
 * the column view is always the group's own Table.
 */
using QuasaRia.Core.Catalog.NonSerializedObjects.Attributes.MeasureGroups;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Entities;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions;

namespace QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups.Relatable
{
    [XmlRoot(Namespace = CatalogXmlNavigator.XmlNamespace)]
    [DebuggerDisplay("Name = {Name}, Caption = {Caption}")]
    public class SingleTableMeasureGroup : RelatableMeasureGroup
    {
        /// <summary>
        /// With an empty columnSources map, no column is skipped as belonging to another table, so
        /// every database column of TableName becomes an attribute under parentDimension.
        /// </summary>
        internal override IEnumerable<MeasureGroupAttribute> DiscoverAttributes(ICatalogProvider catalogProvider,
            Cube cube, Dimension parentDimension)
        {
            var result = new Dictionary<string, MeasureGroupAttribute>();

            DiscoverAttributesInTable(TableName, Table, catalogProvider, cube, parentDimension, result,
                new Dictionary<string, DataSources.Columns.ColumnSource>());

            return result.Values;
        }


        /// <summary>
        /// Ignores the argument and returns the resolved Table, which is null until
        /// ResetNonPersistables has run.
        /// </summary>
        protected override Entity GetTableView(string catalogTableName)
        {
            return Table;
        }
    }
}

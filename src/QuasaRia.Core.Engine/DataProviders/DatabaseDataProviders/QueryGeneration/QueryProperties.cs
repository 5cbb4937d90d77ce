using QuasaRia.Core.Collections;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Columns.Calculated;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Dimensions.Lookups;
using System;
using System.Collections.Generic;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration
{
    /// <summary>
    /// Encapsulates all of the various elements that the Query Objects, which
    /// generate and execute queries to retrieve data from the database, require.
    /// </summary>
    public class QueryProperties : ICloneable
    {
        #region Internal Properties
        /// <summary>
        /// Counts are plain values, so a clone starts with the same numbers and changes to them
        /// stay separate.
        /// </summary>
        public int LabelColumnCount { get; set; }

        public int ValueColumnCount { get; set; }

        /// <summary>
        /// Provides a list of dimensions in the query that are dimension joins (ones where a join was
        /// added, not a common table join).  This is used later to ensure that we don't add a lookup
        /// table joins to that table.
        /// </summary>
        public List<DataDimension> JoinedDimensions { get; private set; } = new List<DataDimension>();

        public Entity FromTable { get; internal set; }

        /// <summary>
        /// Provides an alias for olap elements, specifically ones that require center table names (measure groups and dimensions).
        /// </summary>
        public Dictionary<OlapElement, string> Aliases { get; private set; } = new Dictionary<OlapElement, string>();

        /// <summary>
        /// Provides a list of lookup dimensions and their final parent attribute dimension.  If a lookup dimension is found
        /// here, it should be ignored because the hierarchy attribute will have been added which is then further queried
        /// to return the lookup.
        /// </summary>
        public Dictionary<LookupDimension, ColumnAttributeDimension> LookupDimensions { get; } = new Dictionary<LookupDimension, ColumnAttributeDimension>();

        public UniqueList<Dimension> SelectedDimensions { get; private set; } = new UniqueList<Dimension>();

        public Dictionary<Column, CalculatedColumn> PlanningHierarchySubstituteColumns { get; set; }
        #endregion

        /// <summary>
        /// Lists and dictionaries are copied so a clone can add joins, aliases or selections
        /// without touching the original. LookupDimensions and PlanningHierarchySubstituteColumns
        /// are not copied, so both objects share them.
        /// </summary>
        public object Clone()
        {
            var result = (QueryProperties)this.MemberwiseClone();
            result.JoinedDimensions = new List<DataDimension>(this.JoinedDimensions);
            result.Aliases = new Dictionary<OlapElement, string>(this.Aliases);
            result.SelectedDimensions = new UniqueList<Dimension>(this.SelectedDimensions);
            return result;
        }
    }
}

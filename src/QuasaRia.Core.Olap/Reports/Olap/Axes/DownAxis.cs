/*
 * Manages a down axis on which each dimension gets its own column, with ordinals following the
 * order of Dimensions. Update replaces the dimension list and rebuilds the columns from it.
 * UpdateColumnIndexes works the other way, rebuilding Dimensions from the order of the tuples
 * before the base class reindexes the columns. AddDimension and AddWhitespaceColumn keep the list
 * order in step with column ordinals, and selection changes are ignored.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Reports.Olap.Columns;
using QuasaRia.Core.Reports.Olap.EventArgs;
using Newtonsoft.Json;

namespace QuasaRia.Core.Reports.Olap.Axes
{
    [JsonObject(MemberSerialization.OptIn)]
    [SuppressMessage("Zalvinix.Standards", "OG0003:All Fields, properties, and methods must include the appropriate access modifier", Justification = "Reviewed. Suppression is OK here.")]
    [SuppressMessage("Zalvinix.Standards", "OG0004:Classes with DataContractSerializer attribute must include all accessors with corresponding data members", Justification = "Ignore. Not serialized with just DataMember set ")]
    public class DownAxis : Axis
    {
        #region Constructors

        public DownAxis()
            : base()
        {
        }

        public DownAxis(OlapReport report)
            : base(report)
        {
        }

        #endregion

        #region Overrides

        /// <summary>
        /// override base so we can recreate Dimensions based on tuples
        /// </summary>
        public override void UpdateColumnIndexes(Dictionary<OlapTuple, int> newIndexes)
        {
            // Dimensions are rebuilt in column order, so with indexes {T2: 0, T1: 1} the
            // dimensions of T2 come before those of T1. Only tuple elements that are Dimension
            // objects are taken.
            Dimensions.Clear();
            var tempDimList = new UniqueList<Dimension>();
            var tuples = newIndexes.OrderBy(kvp => kvp.Value).Select(kvp => kvp.Key);
            foreach (OlapTuple tuple in tuples)
            {
                tempDimList.AddRange(tuple.OfType<Dimension>());
            }
            Dimensions.AddRange(tempDimList);
            base.UpdateColumnIndexes(newIndexes);
        }

        #endregion

        #region Protected Methods

        protected void RegenerateColumnDefinitions()
        {
            ColumnDefinitions = GenerateColumnDefinitions(Dimensions, ColumnDefinitions.AllColumns);
        }

        public ColumnDefinitionCollection GenerateColumnDefinitions(IEnumerable<Dimension> dimensionsInAxis, IEnumerable<Reports.Olap.Columns.ColumnDefinition> existingDefinitions)
        {
            // Assigns ordinals from 0 in the order the dimensions are given, one column per
            // dimension. Properties from existingDefinitions are then applied to the new
            // collection.
            var newDefinitions = new ColumnDefinitionCollection();
            int index = 0;
            foreach (Dimension dim in dimensionsInAxis)
            {
                var newDef = new Reports.Olap.Columns.ColumnDefinition { Ordinal = index };
                index++;
                newDef.AddOlapElement(dim);
                newDefinitions.AddColumn(newDef);
            }
            newDefinitions.SetPropertiesFromPreviousColumnDefinitions(existingDefinitions, false);
            return newDefinitions;
        }
        #endregion
        #region Public Methods

        public override void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        { }

        internal void Update(IEnumerable<Dimension> downDimensions)
        {
            Clear();
            Dimensions.AddRange(downDimensions);
            RegenerateColumnDefinitions();
        }

        internal void AddWhitespaceColumn(int ordinal)
        {
            // Each call adds a new WhitespaceDimension instance at the given ordinal.
            AddDimension(new WhitespaceDimension(), ordinal);
        }

        internal void AddDimension(Dimension dimension, int ordinal)
        {
            // A dimension already on the axis is ignored, so no second column is added for it.
            if (!Dimensions.Contains(dimension))
            {
                bool added = false;
                // For example, with columns at ordinals 0 (A) and 2 (C), AddDimension(X, 1) finds
                // C as the first column after ordinal 1. X is inserted before C, giving [A, X, C],
                // and X's column gets ordinal 1.
                var nextColumn = ColumnDefinitions.AllColumns.OrderBy(c => c.Ordinal)
                    .FirstOrDefault(c => c.Ordinal > ordinal);
                if (nextColumn != null)
                {
                    Dimension nextDimension = nextColumn.Tuple.OfType<Dimension>().FirstOrDefault();
                    if (nextDimension != null)
                    {
                        int index = Dimensions.IndexOf(nextDimension);
                        // If the next dimension is not in the list, the new one is appended
                        // rather than inserted before it.
                        if (index != -1)
                        {
                            Dimensions.Insert(index, dimension);
                            added = true;
                        }
                    }
                }
                if (!added)
                {
                    Dimensions.Add(dimension);
                }

                var newDef = new Reports.Olap.Columns.ColumnDefinition() { Ordinal = ordinal};
                newDef.AddOlapElement(dimension);
                ColumnDefinitions.AddColumn(newDef);
            }
        }

        internal bool RemoveAllColumnsButThis(OlapTuple tuple)
        {
            // Dimensions is reduced only when the collection reports a removal. The tuple must
            // contain a Dimension, otherwise First throws.
            bool removed = ColumnDefinitions.RemoveAllColumnsButThis(tuple);
            if (removed)
            {
                var dimension = tuple.OfType<Dimension>().First();
                Dimensions.Clear();
                Dimensions.Add(dimension);
            }
            return removed;
        }

        public void SetColumnProperties(OlapTuple tuple, QuasaRia.Core.Olap.Reports.SortOrder sortOrder, bool hidden)
        {
            ColumnDefinitions.SetColumnProperties(tuple, sortOrder, hidden);
        }
    }
    #endregion
}

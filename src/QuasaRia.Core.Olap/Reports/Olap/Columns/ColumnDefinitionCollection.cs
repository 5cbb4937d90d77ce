/*
 * Holds a report's column definitions and offers lookups and edits keyed either by column Id or by
 * tuple. Reads hand out clones: AllColumns clones the whole collection and sorts it by Ordinal,
 * and GetColumn returns a copy. A change made to a returned column therefore needs a method that
 * finds the stored column again, such as SetOrdinal by tuple, or needs the column passed back
 * through AddColumn. Ordinals are plain integers that the collection never renumbers as a whole;
 * ShiftColumnsRight, UpdateColumnIndexes and SetOrdinal set them directly. After loading,
 * ResetNonPersistables drops every column whose elements could not be restored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

using QuasaRia.Core.Collections;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Serialization.Reports;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Serialization;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using Newtonsoft.Json.Serialization;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Reports.EventArgs;
using QuasaRia.Core.Olap.Reports;
using Newtonsoft.Json.Converters;

namespace QuasaRia.Core.Reports.Olap.Columns
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ColumnDefinitionCollection : ICloneable, IPersistable
    {
        /// <summary>
        /// Columns are matched in two ways: by Id, as in HasColumn(Guid), GetColumn(Guid) and
        /// Except through the Id-based Equals; or by tuple with the OlapTuple == operator, as in
        /// most other lookups.
        /// </summary>
        [JsonProperty]
        UniqueList<ColumnDefinition> columnDefinitions = new UniqueList<ColumnDefinition>();

        public bool IsEmpty
        {
            get { return !columnDefinitions.Any(); }
        }

        public IReadOnlyCollection<ColumnDefinition> AllColumns
        {
            get
            {
                // Each read clones every column into a new ordered list, so callers can't change
                // stored columns through it; columns with equal Ordinal keep their stored order
                // because OrderBy is stable.
                return new List<ColumnDefinition>(((ColumnDefinitionCollection)this.Clone()).columnDefinitions.OrderBy(c => c.Ordinal));
            }
        }

        public int Count
        {
            get { return columnDefinitions.Count; }
        }

        public int MaxOrdinal()
        {
            // An empty collection reports 0, the same as a collection whose highest ordinal is 0.
            var ordinal = 0;

            if (columnDefinitions.Any())
            {
                ordinal = columnDefinitions.Max(c => c.Ordinal);
            }

            return ordinal;
        }

        public bool HasColumn(Guid columnId)
        {
            return columnDefinitions.Any(c => c.Id == columnId);
        }

        public bool HasColumn(OlapTuple tuple)
        {
            Contract.RequiresNotNull(tuple, nameof(tuple));
            // The contracts reject a null or empty tuple before any comparison is made.
            Contract.Requires<ArgumentException>(tuple.Any(), "Tuple must contain at least one element.");

            return columnDefinitions.Any(c => c.Tuple == tuple);
        }

        public bool HasColumn(Member member)
        {
            Contract.RequiresNotNull(member, nameof(member));

            // True when any column's tuple contains the member, even alongside other elements.
            return columnDefinitions.Any(c => c.Tuple.Contains(member));
        }

        public void AddColumn(ColumnDefinition column)
        {
            Contract.RequiresNotNull(column, nameof(column));

            columnDefinitions.Add(column);
        }

        public void UpdateColumnMembers(IEnumerable<Member> members)
        {
            Contract.RequiresNotNull(members, nameof(members));

            foreach (var column in columnDefinitions)
            {
                foreach (var m in members.Where(m => m != default(Member)))
                {
                    if (column.Tuple.Contains(m))
                    {
                        // Replace old with new!
                        column.Tuple.Add(m);
                    }
                }
            }
        }

        internal void UpdateColumnIndexes(Dictionary<OlapTuple, int> newIndexes)
        {
            foreach (var column in columnDefinitions)
            {
                int newIndex;
                // Example: with newIndexes {A: 0, B: 1}, the columns for A, B and C get ordinals
                // 0, 1 and 9999.
                if (!newIndexes.TryGetValue(column.Tuple, out newIndex))
                {
                    // Move all undefined to end so they don't mess up your indexing.
                    newIndex = 9999;
                }

                column.Ordinal = newIndex;
            }
        }

        public void SetOrdinal(ColumnDefinition column, int ordinal)
        {
            // The lookup is by tuple, not by Id, so a column from GetColumn or AllColumns updates
            // the stored column; an unknown tuple is ignored.
            var currentColumn = columnDefinitions.FirstOrDefault(c => c.Tuple == column.Tuple);
            if (currentColumn != default(ColumnDefinition))
            {
                currentColumn.Ordinal = ordinal;
            }
        }

        internal void ClearAllColumnSorts()
        {
            columnDefinitions.ForEach(c => c.SortOrder = SortOrder.Unspecified);
        }

        internal void SetColumnSort(OlapTuple tuple, SortOrder sortOrder)
        {
            var thisColumn = columnDefinitions.FirstOrDefault(c => c.Tuple == tuple);
            if (thisColumn != default(ColumnDefinition))
            {
                thisColumn.SortOrder = sortOrder;
            }
        }

        internal void ShiftColumnsRight(int ordinal)
        {
            foreach (var newColumn in columnDefinitions)
            {
                // Example: ordinals 0, 1, 2 shifted at 1 become 0, 2, 3, which leaves 1 free for a
                // column inserted there.
                if (newColumn.Ordinal >= ordinal)
                {
                    newColumn.Ordinal += 1;
                }
            }
        }

        public ColumnDefinition GetColumn(Guid id)
        {
            // Returns a clone, or null when no column has this Id.
            return columnDefinitions.FirstOrDefault(c => c.Id == id)?.Clone() as ColumnDefinition;
        }

        public ColumnDefinition GetColumn(OlapTuple tuple)
        {
            Contract.RequiresNotNull(tuple, nameof(tuple));
            Contract.Requires<ArgumentException>(tuple.Any(), "Tuple must contain at least one element.");

            return columnDefinitions.FirstOrDefault(c => c.Tuple == tuple)?.Clone() as ColumnDefinition;
        }

        public bool RemoveColumn(ColumnDefinition column)
        {
            Contract.RequiresNotNull(column, nameof(column));

            return columnDefinitions.Remove(column);
        }

        public void OnCaptionsChanged(object sender, CaptionsChangedEventArgs args)
        {
            // Every element of every column's tuple is passed to args.SetCaption.
            foreach (var column in this.columnDefinitions)
            {
                foreach (var element in column.Tuple)
                {
                    args.SetCaption(element);
                }
            }
        }

        internal void SetColumnProperties(OlapTuple tuple, SortOrder sortOrder, bool hidden)
        {
            // Hidden and sort order are both set on the first column whose tuple matches; if
            // nothing matches, nothing changes.
            var thisColumn = columnDefinitions.FirstOrDefault(c => c.Tuple == tuple);
            if (thisColumn != default(ColumnDefinition))
            {
                thisColumn.Hidden = hidden;
                thisColumn.SortOrder = sortOrder;
            }
        }

        internal bool RemoveAllColumnsButThis(OlapTuple tuple)
        {
            var result = false;

            // Iterates a copy because the loop removes from columnDefinitions; the result is true
            // only if at least one column was removed.
            foreach (var column in new List<ColumnDefinition>(columnDefinitions))
            {
                if (column.Tuple != tuple)
                {
                    columnDefinitions.Remove(column);
                    result = true;
                }
            }

            return result;
        }

        public void SetColumnVisibility(ColumnDefinition column, bool visible)
        {
            ChangeColumnVisibility(column, visible);
        }

        public void UnhideAllColumns()
        {
            foreach (var column in this.columnDefinitions)
            {
                SetColumnVisibility(column, true);
            }
        }

        public object Clone()
        {
            // Each column is cloned with its Id kept, so the copy's columns equal the originals
            // but own separate tuples.
            var result = new ColumnDefinitionCollection();
            foreach (var column in columnDefinitions)
            {
                result.AddColumn((ColumnDefinition)column.Clone());
            }

            return result;
        }

        public bool UpdateVariables(IEnumerable<IVariableMember> variables)
        {
            bool result = false;
            foreach (var column in this.columnDefinitions)
            {
                bool hasOutOfRangeVariable = false;
                foreach (var member in column.Tuple.OfType<Member>())
                {
                    foreach (var variable in variables)
                    {
                        // The update call comes before || so it runs for every variable, even
                        // after result is already true; result ends true if any member reported a
                        // change.
                        result = member.UpdateVariableValue(variable) || result;
                    }

                    // Once one related member resolves out of range, the flag stays set for that
                    // column. The flag is written for every column, so a column whose variables
                    // came back in range is cleared.
                    if (!hasOutOfRangeVariable && member is RelatedMemberVariableMember relatedMember)
                    {
                        hasOutOfRangeVariable = relatedMember.EffectiveMember is RelatedVariableOutOfRangeMember;
                    }
                }

                column.ColumnHasOutOfRangeVariable = hasOutOfRangeVariable;
            }

            return result;
        }

        public void UpdateQuasaRiaCreatedDimensions<T>(IEnumerable<T> dimensions) where T : IQuasaRiaCreatedDimension
        {
            var columnsToRemove = new List<ColumnDefinition>();
            foreach (var column in this.columnDefinitions)
            {
                foreach (var member in column.Tuple.OfType<Member>())
                {
                    // Only members of the QuasaRia-created kind are refreshed, matched to a
                    // dimension by their own dimension's UniqueName; members with no match are
                    // left unchanged.
                    if (member is IQuasaRiaCreatedMember)
                    {
                        var dimension = dimensions.FirstOrDefault(d => d.UniqueName == member.Dimension.UniqueName);
                        if (dimension != null)
                        {
                            member.UpdateQuasaRiaCreatedDimension(dimension);
                        }
                    }
                }

                // Iterates a copy because the loop adds and removes tuple elements. A dimension
                // still present in the new set is added again from the new instance. One that is
                // absent is removed, and a column left with an empty tuple is queued for removal.
                foreach (IQuasaRiaCreatedDimension dimension in new List<IQuasaRiaCreatedDimension>(column.Tuple.OfType<IQuasaRiaCreatedDimension>()))
                {
                    var matchingDimension = dimensions.FirstOrDefault(d => d.UniqueName == dimension.UniqueName);
                    if (matchingDimension != null)
                    {
                        column.Tuple.Add(matchingDimension as Dimension);
                    }
                    else
                    {
                        column.Tuple.Remove(dimension as Dimension);
                        if (!column.Tuple.Any())
                        {
                            columnsToRemove.Add(column);
                        }
                    }
                }
            }

            // Removal waits until here because columnDefinitions was being enumerated above.
            foreach (var column in columnsToRemove)
            {
                this.RemoveColumn(column);
            }
        }

        internal void SetPropertiesFromPreviousColumnDefinitions(IEnumerable<ColumnDefinition> previousDefinitions, bool includeOrdinal = false)
        {
            foreach (var column in previousDefinitions)
            {
                // Settings carry over by tuple, so a rebuilt column with a new Id inherits the
                // sort and hidden state of its predecessor. The ordinal carries over only when
                // includeOrdinal is set, and previous columns with no match are ignored.
                var thisColumn = columnDefinitions.FirstOrDefault(c => c.Tuple == column.Tuple);
                if (thisColumn != default(ColumnDefinition))
                {
                    thisColumn.SortOrder = column.SortOrder;
                    thisColumn.Hidden = column.Hidden;
                    if (includeOrdinal)
                    {
                        thisColumn.Ordinal = column.Ordinal;
                    }
                }
            }
        }

        internal IEnumerable<ColumnDefinition> Removed(IEnumerable<ColumnDefinition> newDefinitions)
        {
            // Except uses the Id-based Equals and GetHashCode, so a column counts as removed when
            // no new definition has its Id, even if one has the same tuple. The query is deferred
            // and reads columnDefinitions only when it is enumerated.
            return columnDefinitions.Except(newDefinitions);
        }

        public bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            // Iterates a copy so failing columns can be removed during the loop; the collection
            // then reports success.
            foreach (var column in columnDefinitions.ToList())
            {
                var result = column.ResetNonPersistables(args);
                if (!result)
                {
                    columnDefinitions.Remove(column);
                }
            }

            return true;
        }

        void ChangeColumnVisibility(ColumnDefinition column, bool visible)
        {
            Contract.RequiresNotNull(column, nameof(column));

            // The visible flag is stored inverted in Hidden. The column is then passed to
            // AddColumn, because a column from GetColumn or AllColumns is a clone, and setting
            // Hidden on it alone leaves the stored column unchanged.
            column.Hidden = !visible;
            this.AddColumn(column);
        }
    }
}

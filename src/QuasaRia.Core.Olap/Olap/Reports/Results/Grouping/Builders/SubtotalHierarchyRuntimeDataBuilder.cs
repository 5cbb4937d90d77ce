/*
 * Builds expand/collapse hierarchy data for a subtotal hierarchy by walking the raw result grid
 * one row at a time. Each row with a row rollup member starts a subtotal group. That group is
 * linked under the nearest shallower group and becomes the current group for its depth. Any other
 * row becomes a detail group under the deepest current subtotal. The current groups by depth and
 * the grand total carry over from row to row, so the scan order matters, and each row's groups are
 * finally attached to its value cells by dimension.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Hierarchies;
using QuasaRia.Core.Olap.Reports.Results.Grid;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.Core.Olap.Elements.Tuples;

namespace QuasaRia.Core.Olap.Reports.Results.Grouping.Builders
{
	public class SubtotalHierarchyRuntimeDataBuilder : HierarchyRuntimeDataBuilder
    {
        protected SubtotalHierarchy subtotalHierarchy;

        public SubtotalHierarchyRuntimeDataBuilder(SubtotalHierarchy subtotalHierarchy) : base(subtotalHierarchy)
        {
            Contract.RequiresNotNull(subtotalHierarchy, "subtotalHierarchy");
            this.subtotalHierarchy = subtotalHierarchy;
        }

        protected override void BuildGroups(HierarchyRuntimeDataCollection hierarchyDataCollection, OlapQueryResult olapQueryResult, OlapReportSpec reportSpec, HierarchyRuntimeDataCollection lastReportRunHierarchyDataCollection)
        {
            // Nothing is built when expand/collapse is off or the down axis is empty.
            if (subtotalHierarchy.ExpandCollapseEnabled && !subtotalHierarchy.IsDownEmpty)
            {
                var expand = subtotalHierarchy.DefaultExpandCollapseBehavior == DefaultExpandCollapseBehavior.Expanded;
                SubtotalHierarchyRuntimeData grandTotalData = null;
                var currentSubtotalsByDepth = new Dictionary<int, SubtotalHierarchyRuntimeData>();

                // Rows are scanned in the direction that reaches each subtotal row before its
                // details: top down when parents come first, bottom up otherwise.
                if (subtotalHierarchy.ParentFirst)
                {
                    for (int i = 0; i < olapQueryResult.RawDataGrid.RowCount; i++)
                    {
                        grandTotalData = ProcessRow(hierarchyDataCollection, olapQueryResult, lastReportRunHierarchyDataCollection, expand, grandTotalData, currentSubtotalsByDepth, i);
                    }
                }
                else
                {
                    for (int i = olapQueryResult.RawDataGrid.RowCount - 1; i >= 0; i--)
                    {
                        grandTotalData = ProcessRow(hierarchyDataCollection, olapQueryResult, lastReportRunHierarchyDataCollection, expand, grandTotalData, currentSubtotalsByDepth, i);
                    }
                }
            }
        }

        private SubtotalHierarchyRuntimeData ProcessRow(HierarchyRuntimeDataCollection hierarchyDataCollection, OlapQueryResult olapQueryResult, HierarchyRuntimeDataCollection lastReportRunHierarchyDataCollection, bool expanded, SubtotalHierarchyRuntimeData grandTotalData, Dictionary<int, SubtotalHierarchyRuntimeData> currentSubtotalsByDepth, int i)
        {
            var row = olapQueryResult.RawDataGrid[i];
            var hasHierarchyMember = false;

            Dictionary<Dimension, SubtotalHierarchyRuntimeData> rowHierarchyData = new Dictionary<Dimension, SubtotalHierarchyRuntimeData>();

            // A RowRollupMember in the down tuple marks this row as a subtotal.
            var rollupMember = row.DownTuple.OfType<RowRollupMember>().FirstOrDefault();
            if (rollupMember != null)
            {
                var subtotalGroup = new SubtotalHierarchyRuntimeData(row.DownTuple, rollupMember.Dimension, rollupMember.Depth, i) { Expanded = expanded, ExpandCollapseEnabled = subtotalHierarchy.ExpandCollapseEnabled };

                // Replaces any earlier group at this depth, so later detail rows attach to the
                // newest subtotal.
                currentSubtotalsByDepth[rollupMember.Depth] = subtotalGroup;

                // A rollup of the All member is the grand total. Other subtotals are indented
                // relative to it, and grandTotalData stays null until the grand total row has been
                // seen.
                if (rollupMember.RelatedMember is AllMember) { grandTotalData = subtotalGroup; }
                else
                {
                    subtotalGroup.SetIndent(grandTotalData);
                }

                var parentGroup = ParentHierarchyData(currentSubtotalsByDepth, subtotalGroup);
                if (parentGroup != null)
                {
                    parentGroup.AddChild(subtotalGroup);
                }

                SetExpansionFromLastReportRun(subtotalGroup, lastReportRunHierarchyDataCollection, subtotalHierarchy.DefaultExpandCollapseBehavior);

                rowHierarchyData[subtotalGroup.Dimension] = subtotalGroup;

                // Each shallower subtotal other than the grand total gets an expanded group one
                // level deeper for this row, stored under its own dimension. A later entry for the
                // same dimension replaces an earlier one.
                foreach (var directParent in currentSubtotalsByDepth.Values.Where(s => s.Depth < subtotalGroup.Depth && !s.IsGrandTotal))
                {
                    var directExpanded = true;
                    var currentGroup = new SubtotalHierarchyRuntimeData(row.DownTuple, directParent.Dimension, directParent.Depth + 1, i) { Expanded = directExpanded };
                    rowHierarchyData[directParent.Dimension] = currentGroup;
                    currentGroup.SetIndent(grandTotalData);
                }

                hierarchyDataCollection.Add(subtotalGroup);
                hasHierarchyMember = true;
            }

            // if a subtotal (hierarchy) isn't formed in the current loop iteration, operate with the last available subtotal (hierarchy)
            if (hasHierarchyMember == false)
            {
                // Picks the current subtotal with the greatest depth. Last throws if no subtotal
                // row has been processed yet, so the first row scanned must be a subtotal.
                var closestParent = currentSubtotalsByDepth.OrderBy(kvp => kvp.Key).Last().Value;
                // Every current subtotal gets a detail group for this row, but only the deepest
                // one adopts it as a child.
                foreach (var existingSubtotal in currentSubtotalsByDepth.Values)
                {
                    var currentGroup = new SubtotalHierarchyRuntimeData(row.DownTuple, existingSubtotal.Dimension, existingSubtotal.Depth + 1, i);
                    rowHierarchyData[existingSubtotal.Dimension] = currentGroup;
                    currentGroup.SetIndent(grandTotalData);
                    if (existingSubtotal == closestParent)
                    {
                        existingSubtotal.AddChild(currentGroup);
                    }
                }
            }

            ApplyHierarchyDataToRow(row, rowHierarchyData);
            return grandTotalData;
        }

        /// <summary>
        /// Only value cells receive data, matched by the dimension of the first Member in the
        /// cell's tuple. A value cell whose tuple has no Member makes First throw.
        /// </summary>
        private static void ApplyHierarchyDataToRow(ResultsRow row, Dictionary<Dimension, SubtotalHierarchyRuntimeData> rowHierarchyData)
        {
            for (int columnIndex = 0; columnIndex < row.Count(); columnIndex++)
            {
                var cellData = row[columnIndex];
                if (cellData.CellType == CellType.Value)
                {
                    foreach (var dimensionHierarchyData in rowHierarchyData)
                    {
                        if (cellData.Tuple.OfType<Member>().First().Dimension == dimensionHierarchyData.Key) { cellData.HierarchyData = dimensionHierarchyData.Value; }
                    }
                }
            }
        }

        /// <summary>
        /// Searches downward from one level above the group. For example, a depth 3 group with
        /// entries at depths 0 and 1 gets the depth 1 group, while a depth 0 group gets null.
        /// </summary>
        private SubtotalHierarchyRuntimeData ParentHierarchyData(Dictionary<int, SubtotalHierarchyRuntimeData> currentSubtotalGroups, HierarchyRuntimeData subtotalGroup)
        {
            SubtotalHierarchyRuntimeData candidate = null;
            for (int depth = subtotalGroup.Depth - 1; candidate == null && depth >= 0; depth--) { currentSubtotalGroups.TryGetValue(depth, out candidate); }
            return candidate;
        }
    }
}

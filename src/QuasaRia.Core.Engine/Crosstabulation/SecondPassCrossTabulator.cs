/*
 * Builds the rows and column headers of a cross-tab result grid from values already held in a
 * consolidating tuple cache. Execute and ExecuteWithoutMeasures each size the grid, create one
 * header per cross-tab column and then walk the consolidated down tuples. Execute picks a row
 * strategy by the active hierarchy's type: subtotal, parent-child or bill-of-materials. Every
 * strategy builds rows through CreateRow, which makes a label or value cell per column.
 * GenerateColumnHeaders must run first, because value cells flag their column header as having
 * data through the header lookup it fills. A cancellation request stops the walk early and leaves
 * the grid partly filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Collections.Dictionaries;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Hierarchies.BillOfMaterials;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Elements.Members.Data.Values;
using QuasaRia.Core.Olap.Elements.Members.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members.Scoped;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Results.Grid;
using QuasaRia.Core.Olap.Reports.Results.Grouping;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Captions;
using QuasaRia.Core.Reports.Olap.Columns;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.Core.Settings;

namespace QuasaRia.Core.Engine.Crosstabulation
{
    internal partial class SecondPassCrossTabulator : Crosstabulator
    {
        /// <summary>
        /// Columns that get a header and a cell in every row: the spec's cross-tab columns, plus
        /// all across columns when none of them is visible.
        /// </summary>
        private readonly List<ColumnDefinition> crossTabColumns = new List<ColumnDefinition>();
        private readonly OlapReportSpec reportSpec;
        private readonly ConsolidatingTupleCache tupleCache;
        private readonly OlapQueryResult queryResult;
        private readonly CancellationToken cancellationToken;
        /// <summary>
        /// Header lookup keyed by column tuple; it stays null until GenerateColumnHeaders runs, so
        /// value cells can only be built after it.
        /// </summary>
        private Dictionary<OlapTuple, ColumnHeader> columnHeadersByTuple;
        /// <summary>
        /// Lazily evaluated filter over the spec's across columns; it is replaced by the full
        /// across list when no column is visible.
        /// </summary>
        private readonly IEnumerable<ColumnDefinition> visibleAcrossColumns;
        private readonly bool simplifiedSubtotalLabels;

        public SecondPassCrossTabulator(OlapReportSpec reportSpec, ConsolidatingTupleCache tupleCache, OlapQueryResult queryResult, CancellationToken cancellationToken)
        {
            Contract.RequiresNotNull(reportSpec, "reportSpec");
            Contract.RequiresNotNull(tupleCache, "tupleCache");
            Contract.RequiresNotNull(queryResult, "queryResult");

            this.reportSpec = reportSpec;
            this.tupleCache = tupleCache;
            this.queryResult = queryResult;
            this.cancellationToken = cancellationToken;

            // When no across column is visible, the whole across list is appended after the
            // cross-tab columns, so the grid still has value columns.
            visibleAcrossColumns = reportSpec.AcrossColumnDefinitions.Where(c => c.ColumnVisible);
            crossTabColumns.AddRange(reportSpec.CrossTabColumns);

            if (!visibleAcrossColumns.Any())
            {
                visibleAcrossColumns = reportSpec.AcrossColumnDefinitions;
                crossTabColumns.AddRange(reportSpec.AcrossColumnDefinitions);
            }

            var settings = IocContainer.Instance.Get<IAppSettings>();
            // Defaults to true when the setting is absent; when true, subtotal rows blank every
            // label except the rollup's own.
            simplifiedSubtotalLabels = settings.Get("SimplifiedSubtotalLabels", true);
        }
       
        /// <summary>
        /// Fills a grid of label cells only: every header is flagged as having data, and no values
        /// are looked up in the cache.
        /// </summary>
        public void ExecuteWithoutMeasures()
        {
            if (cancellationToken.IsCancellationRequested)
                return;

            queryResult.InitializeResultGrid(tupleCache.DistinctDownTuples.Count(), crossTabColumns.Count);
            GenerateColumnHeaders(reportSpec, queryResult);

            // With no value lookups there is nothing else to set ColumnHasData, so all headers are
            // flagged here up front.
            columnHeadersByTuple.Values.ForEach(c => { c.ColumnHasData = true; });

            foreach (var downTuple in ConsolidatingTupleCache.GenerateConsolidationDistinctDownTuplesList(tupleCache.DistinctDownTuples))
            {
                if (cancellationToken.IsCancellationRequested)
                    return;

                var row = queryResult.RawDataGrid.NewRow(downTuple);

                // Iterates the spec's cross-tab columns, not the field, so across columns appended
                // by the constructor get no cell in these rows.
                foreach (var colDef in reportSpec.CrossTabColumns)
                {
                    // False keeps full captions, even on subtotal rows.
                    var cellToAdd = CreateLabelColumnCell(colDef, downTuple, false);
                    row.Add(cellToAdd);
                }

                queryResult.RawDataGrid.AddRow(row);
            }
        }

        /// <summary>
        /// Value headers start as empty; CreateValueColumnCell sets ColumnHasData back to true on
        /// the first non-zero value in that column.
        /// </summary>
        public void Execute()
        {
            queryResult.InitializeResultGrid(tupleCache.DistinctDownTuples.Count(), crossTabColumns.Count);
            GenerateColumnHeaders(reportSpec, queryResult);

            //Mark data column headers to not have values
            columnHeadersByTuple.Values.Where(c => c.CellType == CellType.Value).ForEach(c => { c.ColumnHasData = false; });

            switch (reportSpec.ActiveHierarchy)
            {
                // This case must come before the parent-child case: a bill-of-materials hierarchy
                // is assigned to a ParentChildHierarchy property below, so the later case would
                // match it too.
                case BillOfMaterialsHierarchy hierarchy:
                    CrossTabulateBillOfMaterialsHierarchy(hierarchy);
                    break;
                case ParentChildHierarchy hierarchy:
                    CrossTabulateParentChildHierarchy(hierarchy);
                    break;
                default:
                    CrossTabulateSubtotalHierarchy();
                    break;
            }
        }

        /// <summary>
        /// Adds rows in the order of the consolidated tuple list, leaving out rows of hidden
        /// rollups and, when the spec hides empty rows, empty rows that do not total a detail row
        /// directly above them.
        /// </summary>
        private void CrossTabulateSubtotalHierarchy()
        {
            var downTupleList = ConsolidatingTupleCache.GenerateConsolidationDistinctDownTuplesList(tupleCache.DistinctDownTuples);

            var addedRows = 0;
            foreach (var downTuple in downTupleList)
            {
                // The row is built before the cancellation check, so a row whose build was cut
                // short is dropped rather than added.
                var row = CreateRow(downTuple, out bool rowHasAtLeastOneValue);

                if (cancellationToken.IsCancellationRequested)
                    return;

                var addRowToGrid = true;
                // Only the first rollup member in the tuple decides whether the row is a subtotal.
                var rollupMember = downTuple.OfType<RowRollupMember>().FirstOrDefault();
                if (rollupMember != null && !rollupMember.Visible)
                    addRowToGrid = false;

                // An empty row without a rollup is a plain detail row and is always dropped when
                // empty rows are hidden.
                if (addRowToGrid && reportSpec.HideRowsWithoutValues && !rowHasAtLeastOneValue)
                {
                    if (rollupMember == null)
                        addRowToGrid = false;
                    else if (rollupMember.RelatedMember is AllMember)
                        addRowToGrid = downTupleList.Any();
                    else
                    {
                        // An empty subtotal with no rows added before it has nothing to total and
                        // is dropped.
                        addRowToGrid = addedRows > 0;
                        if (addRowToGrid)
                            addRowToGrid = SubtotalHasDetailRows(downTuple, rollupMember, addedRows);
                    }
                }

                if (addRowToGrid)
                {
                    queryResult.RawDataGrid.AddRow(row);
                    addedRows++;
                }
            }
        }

        /// <summary>
        /// Checks whether the last added row is the detail row that this subtotal stands for.
        /// rowIdx is the count of rows added so far, so rowIdx - 1 indexes the last added row,
        /// assuming the grid held no rows before the walk.
        /// </summary>
        private bool SubtotalHasDetailRows(TypedOlapTuple<Member> downTuple, RowRollupMember rollupMember, int rowIdx)
        {
            var prevRow = queryResult.RawDataGrid[rowIdx - 1];

            var sameDownTuple = true;
            // Puts back the member that the rollup totals. Example: subtotal tuple (East, R) where
            // R's related member is Widgets becomes (East, Widgets), and it matches only if the
            // previous row is (East, Widgets).
            var oldDownTuple = downTuple.Select(m => m == rollupMember ? rollupMember.RelatedMember : m).ToList();
            // Compares position by position and stops at the first mismatch; the previous row's
            // tuple is indexed at the same positions, so both tuples must be at least this long.
            for (var i = 0; sameDownTuple && i < oldDownTuple.Count; i++)
            {
                var downMember = oldDownTuple[i];
                var prevRowMember = prevRow.DownTuple[i];

                //all members does not match, detail row at previous row.
                sameDownTuple = downMember == prevRowMember;
            }

            return sameDownTuple;
        }

        /// <summary>
        /// Keeps empty aggregated-node rows only when the row just kept is a detail row that the
        /// node depends on. For this the walk must see children before their parents, so a
        /// parent-first order is reversed for the walk and restored at the end.
        /// </summary>
        private void CrossTabulateParentChildHierarchy(ParentChildHierarchy parentChildHierarchy)
        {
            IEnumerable<TypedOlapTuple<Member>> downTupleList = null;
            var unsortedList = ConsolidatingTupleCache.GenerateConsolidationDistinctDownTuplesList(tupleCache.DistinctDownTuples);
            downTupleList = parentChildHierarchy.ReprocessDownTuples(unsortedList);

            // Rows are gathered here rather than added directly, so the order can be reversed back
            // before they reach the grid.
            var resultRows = new List<ResultsRow>();

            if (parentChildHierarchy.ParentFirst)
                downTupleList = downTupleList.Reverse();

            ResultsRow prevRow = null;
            TypedOlapTuple<Member> prevDownTuple = null;
            foreach (var downTuple in downTupleList)
            {
                var row = CreateRow(downTuple, out bool rowHasAtLeastOneValue);

                if (cancellationToken.IsCancellationRequested)
                    return;

                var addRowToGrid = true;
                if (reportSpec.HideRowsWithoutValues && !rowHasAtLeastOneValue)
                {
                    // An aggregated node is a calculated member whose owner belongs to a
                    // hierarchy; a label member marks a heading row.
                    var aggregatedNodeMember = downTuple.OfType<CalculatedMember>().FirstOrDefault(m => m.Owner.IsOwnedByHierarchy());
                    var labelMember = downTuple.OfType<LabelMember>().FirstOrDefault();
                    if (aggregatedNodeMember != null)
                    {
                        var member = downTuple.Member(parentChildHierarchy.Dimension);
                        if (member != null)
                        {
                            // For a root node, the node's Hidden flag sets the starting value;
                            // otherwise the row starts as kept.
                            var node = parentChildHierarchy.RootNodes.FirstOrDefault(n => n.Member == member);
                            if (node != null)
                                addRowToGrid = !node.Hidden;
                        }

                        if (!resultRows.Any())
                            addRowToGrid = false;
                        else
                        {
                            //Check if same higher level tuples
                            for (var i = 0; addRowToGrid && i < prevDownTuple.Count - 1; i++)
                            {
                                var downMember = prevDownTuple[i];
                                var currMember = downTuple[i];
                                addRowToGrid = downMember == currMember;
                            }

                            if (addRowToGrid)
                            {
                                // Takes the member from the previous row's cell in the aggregated
                                // member's dimension, such as the previous measure.
                                var prevCell = prevRow.FirstOrDefault(c => c.Tuple.OfType<Member>().FirstOrDefault()?.Dimension == aggregatedNodeMember.Dimension);
                                var prevMeasureMember = prevCell?.Tuple.OfType<Member>().FirstOrDefault();

                                addRowToGrid = false;
                                var dependentOnEnumerator = aggregatedNodeMember.DependentOn.GetEnumerator();
                                while (!addRowToGrid && dependentOnEnumerator.MoveNext())
                                {
                                    // The row is kept as soon as any dependency matches: scoped
                                    // members by containment of the effective member, other
                                    // members by equal code value.
                                    var dependentOnMember = dependentOnEnumerator.Current.FirstOrDefault();
                                    if (dependentOnMember is ScopedMember)
                                        addRowToGrid = dependentOnMember.Contains(prevMeasureMember, RelatedMemberVariableComparison.EffectiveMember);
                                    else
                                        addRowToGrid = prevMeasureMember.CodeValue == dependentOnMember.CodeValue;
                                }
                            }
                        }
                    }
                    else if (labelMember != null)
                        addRowToGrid = true;
                    else
                        addRowToGrid = false;
                }

                if (addRowToGrid)
                {
                    resultRows.Add(row);
                    // Only kept rows become the reference for the next aggregated node.
                    prevRow = row;
                    prevDownTuple = downTuple;
                }
            }

            if (parentChildHierarchy.ParentFirst)
                resultRows.Reverse();

            foreach (var row in resultRows)
            {
                queryResult.RawDataGrid.AddRow(row);
            }
        }

        /// <summary>
        /// Adds one header per cross-tab column, in column order, so the header positions line up
        /// with the cell positions in CreateRow.
        /// </summary>
        private void GenerateColumnHeaders(OlapReportSpec reportSpec, OlapQueryResult queryResult)
        {
            foreach (var colDef in crossTabColumns)
            {
                queryResult.ColumnHeaders.Add(colDef.ToColumnHeader(reportSpec.MemberCaptions));
            }

            //For Lookups
            columnHeadersByTuple = queryResult.ColumnHeaders.ToDictionary(c => new OlapTuple(c.Tuple));
        }

        /// <summary>
        /// rowHasAtLeastOneValue becomes true only when some value cell holds a non-null, non-zero
        /// value; label cells never set it.
        /// </summary>
        private ResultsRow CreateRow(TypedOlapTuple<Member> downTuple, out bool rowHasAtLeastOneValue)
        {
            rowHasAtLeastOneValue = false;
            var row = queryResult.RawDataGrid.NewRow(downTuple);

            // When the setting is on, every label on a subtotal row except the rollup's own is
            // blanked.
            var onlyShowRollupMembers = downTuple.Any(m => m is RollupMember) && simplifiedSubtotalLabels;
            foreach (var colDef in crossTabColumns)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    IocContainer.Instance.Get<IOldLogger>().Debug<SecondPassCrossTabulator>("Second Pass Crosstabulator execution cancelled at request of the user.", null);
                    // Returns the partial row; every caller checks cancellation after this and
                    // drops it.
                    return row;
                }

                var cellToAdd = colDef.ColumnType == ColumnType.Value ? CreateValueColumnCell(colDef, downTuple) : CreateLabelColumnCell(colDef, downTuple, onlyShowRollupMembers);
                if (colDef.ColumnType == ColumnType.Value)
                    rowHasAtLeastOneValue = rowHasAtLeastOneValue || (cellToAdd.Value.HasValue && !cellToAdd.Value.IsZero);

                row.Add(cellToAdd);
            }

            return row;
        }

        /// <summary>
        /// Finds the down member in the column's first dimension and shows its caption in the
        /// caption style the spec sets for that column, or the plain caption by default.
        /// </summary>
        private DataCell CreateLabelColumnCell(ColumnDefinition colDef, TypedOlapTuple<Member> downTuple, bool onlyShowRollupMember)
        {
            // First throws if the column tuple holds no dimension, so label columns must carry
            // one.
            var downDefDimension = colDef.Tuple.OfType<Dimension>().First();
            var member = downTuple.FirstOrDefault(m => m.Dimension == downDefDimension);

            var cellToAdd = new DataCell { CellType = CellType.Label };

            if (member == null)
            {
                // A tuple with no member in this dimension gets the dimension's null member and
                // its caption.
                var nullMember = NullMember.Get(downDefDimension);
                cellToAdd.AddOlapElement(nullMember);
                cellToAdd.Value = nullMember.EvaluateMemberCaption();
            }
            else
            {
                if (!onlyShowRollupMember || member is RollupMember)
                {
                    if (!reportSpec.MemberCaptions.TryGetValue(colDef.Tuple, out MemberCaption memberCaption))
                        memberCaption = MemberCaption.Caption;

                    cellToAdd.Value = member.EvaluateMemberCaption(memberCaption);
                }
                else
                    cellToAdd.Value = new Variant(string.Empty);

                cellToAdd.AddOlapElement(member);
            }
            
            return cellToAdd;
        }

        /// <summary>
        /// Looks up the value at the down tuple joined with the column's members, for example
        /// (East, Widgets) plus (Sales) gives (East, Widgets, Sales).
        /// </summary>
        private DataCell CreateValueColumnCell(ColumnDefinition colDef, TypedOlapTuple<Member> downTuple)
        {
            var tupleForValue = new TypedOlapTuple<Member>();
            tupleForValue.AddRange(downTuple);
            tupleForValue.AddRange(colDef.Tuple.OfType<Member>());

            Variant value = Variant.Null;
            // Heading rows with a label member get a null value and no lookup.
            if (!downTuple.OfType<LabelMember>().Any())
            {
                value = ValueForTuple(tupleCache, tupleForValue);

                if (value.HasValue && !value.IsZero && columnHeadersByTuple.ContainsKey(colDef.Tuple))
                    columnHeadersByTuple[colDef.Tuple].ColumnHasData = true;

                // A zero on a subtotal or grand-total row may only mean the measure is not
                // aggregated. The aggregation comes from the innermost rollup's level or, without
                // a level, from its All member, defaulting to Sum. An aggregation of None turns
                // the zero into a blank cell.
                if (value.HasValue && value.IsZero)
                {
                    var lastRollupMember = downTuple.OfType<RollupMember>().LastOrDefault();
                    if (lastRollupMember != null)
                    {
                        var level = lastRollupMember?.Level;
                        if (level != null || lastRollupMember?.RelatedMember is AllMember)
                        {
                            var measure = colDef.Tuple.FirstOrDefault(m => ((Member)m).Dimension is MeasuresDimension);
                            if (measure != null)
                            {
                                var aggregation = Aggregation.Sum;
                                if (level != null)
                                    aggregation = level.GetAggregationForMeasureMember((Member)measure);
                                else
                                    aggregation = ((AllMember)lastRollupMember.RelatedMember).GetAggregationForMeasureMember((Member)measure);

                                if (aggregation == Aggregation.None)
                                    value = Variant.Null;
                            }
                        }
                    }
                }
            }

            return new DataCell(new OlapTuple(tupleForValue)) { CellType = CellType.Value, Value = value };
        }

        /// <summary>
        /// Maps each hierarchy member to its down tuple, then walks the hierarchy's node tree from
        /// the roots and adds the rows in tree order instead of tuple-list order.
        /// </summary>
        private void CrossTabulateBillOfMaterialsHierarchy(BillOfMaterialsHierarchy hierarchy)
        {
            var downTupleList = ConsolidatingTupleCache.GenerateConsolidationDistinctDownTuplesList(tupleCache.DistinctDownTuples);
            var args = new HierarchyCrossTabulationArgs
            {
                Hierarchy = hierarchy,
                HierarchyDimensionIndex = queryResult.DimensionIndex(hierarchy.Dimension),
            };

            foreach (var downTuple in downTupleList)
            {
                if (cancellationToken.IsCancellationRequested)
                    return;

                var hierarchyMember = downTuple.Member(hierarchy.Dimension);
                if (hierarchyMember != null)
                    args.DownTuplesByHierarchyMember.Add(hierarchyMember.SelectionMember(), downTuple);
            }

            // Two tuples for the same hierarchy member would make a node's row ambiguous, so that
            // case throws rather than keeping one of them.
            if (args.DownTuplesByHierarchyMember.Values.Any(v => v.Count() > 1))
                throw new BillOfMaterialsHierarchyDuplicatedException();

            foreach (var node in hierarchy.RootNodes.Cast<ParentChildNode>())
            {
                if (cancellationToken.IsCancellationRequested)
                    return;

                CrossTabulateHierarchyNodeRecursive(node, null, args);
            }
        }

        /// <summary>
        /// Adds the row of one bill-of-materials node, its children's rows first through the
        /// normal node handling; returns whether data was added.
        /// </summary>
        private bool CrossTabulateHierarchyNodeRecursive(ParentChildNode node, ParentChildHierarchyRuntimeData parentHierarchyData, HierarchyCrossTabulationArgs args)
        {
            return CrossTabulateNormalHierarchyNode(node, parentHierarchyData, args);
        }

        /// <summary>
        /// Builds the node's row, runs its children, then adds the row either before or after the
        /// children's rows. A node without a down tuple adds nothing, and its children are not
        /// visited.
        /// </summary>
        private bool CrossTabulateNormalHierarchyNode(ParentChildNode node, ParentChildHierarchyRuntimeData parentHierarchyData, HierarchyCrossTabulationArgs args)
        {
            bool dataAdded = false;
            var downTuple = args.DownTuplesByHierarchyMember[node.Member.SelectionMember()].FirstOrDefault();

            if (downTuple != null)
            {
                var row = CreateRow(downTuple, out bool rowHasAtLeastOneValue);
                // Root nodes have depth 0, and each level below adds one.
                var depth = parentHierarchyData == null ? 0 : parentHierarchyData.Depth + 1;
                var hierarchyRuntimeData = new ParentChildHierarchyRuntimeData(downTuple, node.Hierarchy.Dimension, node, depth, 0)
                {
                    ExpandCollapseEnabled = node.Hierarchy.ExpandCollapseEnabled
                };

                parentHierarchyData?.AddChild(hierarchyRuntimeData);
                row[args.HierarchyDimensionIndex].HierarchyData = hierarchyRuntimeData;

                // Taken before the children run, so a parent-first row can be inserted ahead of
                // all rows its children add.
                var insertPosition = queryResult.RawDataGrid.RowCount;
                var childDataAdded = false;

                foreach (var child in node.Children.Cast<ParentChildNode>())
                {
                    if (cancellationToken.IsCancellationRequested)
                        return dataAdded;

                    var cda = CrossTabulateHierarchyNodeRecursive(child, hierarchyRuntimeData, args);

                    childDataAdded = cda || childDataAdded;
                }

                //If no data at this level or below don't add it.
                if (childDataAdded || rowHasAtLeastOneValue || !reportSpec.HideRowsWithoutValues)
                {
                    if (args.Hierarchy.ParentFirst)
                        queryResult.RawDataGrid.InsertRow(insertPosition, row);
                    else
                        queryResult.RawDataGrid.AddRow(row);
                    dataAdded = true;
                }
            }

            return dataAdded;
        }
       
        /// <summary>
        /// State shared by every call in one bill-of-materials walk: the hierarchy, its column
        /// position and the tuple lookup per member.
        /// </summary>
        private class HierarchyCrossTabulationArgs
        {
            public ParentChildHierarchy Hierarchy { get; set; }
            public int HierarchyDimensionIndex { get; set; }
            public MultiValueDictionary<Member, TypedOlapTuple<Member>> DownTuplesByHierarchyMember { get; } = new MultiValueDictionary<Member, TypedOlapTuple<Member>>();
        }
    }
}

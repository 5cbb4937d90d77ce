using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap.Caching;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Elements.Members.Data;
using QuasaRia.Core.Olap.Elements.Members.Hierarchies;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Reports.Olap.Columns;
using Humanizer;

namespace QuasaRia.Core.Engine
{
    /// <summary>
    /// Writes row subtotals, column totals and grand totals into a tuple cache, checking the
    /// caller's cancellation token between down-axis rows.
    /// </summary>
    internal class RollupEngine
    {
        #region Class Level Variables

        //Allows the thread to be cancelled at the request of the user.
        private readonly CancellationToken cancellationToken;

        #endregion Class Level Variables

        #region Constructors and Finalizers

        /// <summary>
        /// Initializes a new instance of the <see cref="RollupEngine"/> class.
        /// </summary>
        /// <param name="cancellationToken">
        /// The cancellationToken is used to cancel the operation at the request of the user.
        /// </param>
        public RollupEngine(CancellationToken cancellationToken)
        {
            this.cancellationToken = cancellationToken;
        }

        #endregion Constructors and Finalizers

        /// <summary>
        /// Handles Row Axis Subtotals
        /// </summary>
        /// <param name="tupleCache">Tuple Cache</param>
        /// <param name="rollupHierarchy">Subtotal Hierarchy</param>
        /// <param name="columnDefinitions">Column tuples MUST be up to date before this call</param>
        /// <returns>
        /// Whether or not the axis was changed.
        /// </returns>
        public bool DoRowSubtotals(ConsolidatingTupleCache tupleCache, SubtotalHierarchy rollupHierarchy, IEnumerable<ColumnDefinition> columnDefinitions)
        {
            // Stays false when there is no hierarchy or no down tuples, and also when cancellation
            // comes before any subtotal is injected.
            bool retval = false;

            if (rollupHierarchy != null && tupleCache.DistinctDownTuples.Any())
            {
                var logger = IocContainer.Instance.Get<IOldLogger>();
                logger.Debug<RollupEngine>("Doing Rollup for levels: " + rollupHierarchy.DownAxisLevels.Select(rl => rl.UniqueName).Humanize());
                var lastDownDimensionLevels = new Dictionary<Dimension, Level>();

                var downLevelIndexes = new Dictionary<Level, int>();
                int i = 0;

                foreach (var dLevel in rollupHierarchy.DownAxisLevels)
                {
                    // When several levels share a dimension, the later level in DownAxisLevels
                    // wins, so this map holds the deepest configured level per dimension.
                    lastDownDimensionLevels[dLevel.Dimension] = dLevel;

                    // Each level's position in DownAxisLevels; a change at index k must also flush
                    // every level with a larger index.
                    downLevelIndexes[dLevel] = i;
                    i++;
                }

                var distinctAcrossTuples = new List<TypedOlapTuple<Member>>();

                foreach (ColumnDefinition column in columnDefinitions)
                {
                    // Only value columns take part in the cartesian product with row
                    // subtotals.
                    if (column.ColumnType == ColumnType.Value)
                    {
                        distinctAcrossTuples.Add(new TypedOlapTuple<Member>(column.Tuple.Cast<Member>()));
                    }
                }

                var lastDownDimensionMembers = new Dictionary<Dimension, Member>();
                TypedOlapTuple<Member> lastSubtotalDownTuple = null;

                //--------------------------
                // ROW SUBTOTALS
                //--------------------------

                if (lastDownDimensionLevels.Any())
                {
                    // The tuples are copied to a list first because subtotal injection adds to the
                    // cache while this loop runs.
                    foreach (var downValueTuple in tupleCache.DistinctDownTuples.ToList())
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            logger.Debug<RollupEngine>("RollupEngine execution cancelled at request of the user.");
                            // An early return leaves the subtotals injected so far in the cache;
                            // the trailing subtotals and the grand total are skipped.
                            return retval;
                        }

                        var currentDownValuesByDimension = downValueTuple.ToDictionary(m => m.Dimension);

                        // The first row has no predecessor to compare with, so nothing is injected
                        // until the second row.
                        if (lastDownDimensionMembers.Count > 0)
                        {
                            bool currentAndLastMembersMatch = false;
                            foreach (var downLevel in rollupHierarchy.DownAxisLevels)
                            {
                                // After the first level whose member changes, the remaining
                                // outer-loop levels are skipped, because the inner loop has
                                // already flushed all deeper levels.
                                if (!currentAndLastMembersMatch)
                                {
                                    lastDownDimensionMembers.TryGetValue(downLevel.Dimension, out var lastDimensionMember);
                                    currentDownValuesByDimension.TryGetValue(downLevel.Dimension, out var currentDimensionMember);

                                    // Members are compared through SelectionMember, so two members
                                    // that resolve to the same selection count as no change and do
                                    // not end a group.
                                    if (currentDimensionMember?.SelectionMember() != lastDimensionMember?.SelectionMember())
                                    {
                                        retval = true;
                                        // Subtotals are built from the previous row, which is the
                                        // last row of the group that has just ended.
                                        InjectSubtotalTuplesForDownAxisLevel(tupleCache, downLevel,
                                            lastSubtotalDownTuple, distinctAcrossTuples, lastDownDimensionLevels);

                                        int levelIndex = downLevelIndexes[downLevel];
                                        // For example, with levels [A, B, C], a change at B
                                        // flushes B and then C, but not A.
                                        foreach (var level in downLevelIndexes.Where(kvp => kvp.Value > levelIndex).Select(kvp => kvp.Key))
                                        {
                                            InjectSubtotalTuplesForDownAxisLevel(tupleCache, level,
                                                lastSubtotalDownTuple, distinctAcrossTuples, lastDownDimensionLevels);
                                        }

                                        //Once one parent level subtotals push, we have to push the subsequent child levels as well.  So if the Agency
                                        //subtotal gets injected, the Br, AE, & CBU subtotals all need to be injected.
                                        currentAndLastMembersMatch = true;
                                    }
                                }
                            }
                        }

                        // Remembered for the next row, so that a group boundary is detected when
                        // the following tuple differs.
                        lastDownDimensionMembers = currentDownValuesByDimension;
                        lastSubtotalDownTuple = downValueTuple;
                    }

                    // Inject the subtotals for the last down axis tuple.
                    foreach (var downLevel in rollupHierarchy.DownAxisLevels)
                    {
                        InjectSubtotalTuplesForDownAxisLevel(tupleCache, downLevel,
                            lastSubtotalDownTuple, distinctAcrossTuples, lastDownDimensionLevels);
                        retval = true;
                    }
                }

                //If the user has defined for us to show the Across all, we will create a tuple full of
                //all members and generate this grandtotals tuple.
                if (rollupHierarchy.DownAxisAllMember.Visible)
                {
                    // A throwaway level whose only job is to carry the All member's measure
                    // aggregations into the grand-total injection.
                    var grandTotalLevel = new Level
                    {
                        Dimension = rollupHierarchy.DownAxisAllMember.Dimension,
                        Depth = 0,
                        Caption = "Sacrificial",
                    };

                    var grandTotalTuple = new TypedOlapTuple<Member>
                    {
                        new RowRollupMember(rollupHierarchy.DownAxisAllMember)
                    };

                    // copy the across aggregations we already have in the level
                    rollupHierarchy.DownAxisAllMember.AllMeasureAggregations.ForEach(a => grandTotalLevel.SetAggregationForMeasureMember(a.Key, a.Value));

                    // An empty query base means the lookup is made with the across tuple alone,
                    // giving a total over all rows.
                    InjectAcrossSubtotalTuplesInDownAxisSubtotal(tupleCache,
                        distinctAcrossTuples,
                        grandTotalLevel,
                        new List<Member>(),
                        grandTotalTuple);
                }

                // Set to true whenever a hierarchy and down tuples exist, even when no row
                // subtotal was injected.
                retval = true;
            }

            return retval;
        }

        /// <summary>
        /// Handles Column Axis Subtotals within 
        /// </summary>
        /// <param name="tupleCache">The cache containing row and column tuples.  </param>
        /// <param name="rollupHierarchy">The subtotal information.</param>
        /// <param name="columnDefinitions">Column definitions: must be updated before this call</param>
        public static void DoColumnSubtotals(ConsolidatingTupleCache tupleCache, SubtotalHierarchy rollupHierarchy, IEnumerable<ColumnDefinition> columnDefinitions)
        {
            // Runs only when there are across levels or a visible across All member; otherwise the
            // cache is left untouched.
            if (rollupHierarchy.AcrossAxisLevels.Any() || rollupHierarchy.AcrossAxisAllMember.Visible)
            {
                var injectableTupleBases = new List<TypedOlapTuple<Member>>();
                var allowableTupleBases = new List<TypedOlapTuple<Member>>();

                foreach (ColumnDefinition column in columnDefinitions)
                {
                    var columnRollupMembers = column.Tuple.OfType<ColumnRollupMember>();

                    //There is NO logic here to deal with the "inject-only" items, because injection doesn't
                    //happen on a column subtotals.
                    if (columnRollupMembers.Any())
                    {
                        var currentTuple = new TypedOlapTuple<Member>(column.Tuple.Cast<Member>());

                        // Tuples whose rollup member relates to an AllMember go first in the union
                        // below, ahead of ordinary rollup tuples.
                        if (columnRollupMembers.Any(m => m.RelatedMember is AllMember))
                        {
                            //This is an all member tuple base
                            injectableTupleBases.Add(currentTuple);
                        }
                        else
                        {
                            allowableTupleBases.Add(currentTuple);
                        }
                    }
                }

                // Union also drops duplicate tuples, so a column repeated in the definitions is
                // totalled only once per row.
                var rollupTupleBases = injectableTupleBases.Union(allowableTupleBases);

                //Let's loop through all of the inner levels and inject the summary values into the
                //tuple cache for each of the down axis tuples that we have.
                foreach (var distinctDownTuple in ConsolidatingTupleCache.GenerateConsolidationDistinctDownTuplesList(tupleCache.DistinctDownTuples))
                {
                    // Every rollup column is computed once for every consolidated down tuple, so
                    // the cost is rows times rollup columns.
                    foreach (var rollupTupleBase in rollupTupleBases)
                    {
                        //ITuple rollupTupleBase will be ITuple containing ColumnRollupMembers for each column.
                        //What we have to do is loop through the named sets defined and take the sum / average
                        //of the rows

                        // ASSUMES: All tuple bases MUST have the ColumnRollupMember with the aggregations defined in this cycle
                        var columnRollupMember = rollupTupleBase.OfType<ColumnRollupMember>().First();

                        // For example, included columns holding 10, missing and 5 total 15; a
                        // missing value adds nothing.
                        decimal foundValueSum = default(decimal);

                        foreach (var summaryMemberResult in columnRollupMember.ColumnsIncludedInTotal)
                        {
                            //The below will create a tuple based on the query tuples used to build the
                            //result row and combine it with the set of member included in the sum.

                            //For example, if this is the 'All Months' tuple base, and this is invoice,
                            //the result row will be the down axis tuple combined with the Invoice Code,
                            //all years invoice code for the row.  It will combine it with all member
                            //tuples passed to the segment: [Years].[110], [Months].[1], [Days].[20], [Invoices].[63]

                            //The method doing the retrieval will use the children of these members to build a list of
                            //tuples to lookup, for example it would be for May of 2004/ Invoice Code 1
                            //[Years].[n1-2010], [Months].[1], [Invoice]. [Code 1]) + ([Years].[n1-2010], [Months].[2], [Invoice]).[Code 1])….
                            //GenerateColumnCalcTuples will get to the bottom of the tuple.

                            //What needs to happen for the COLUMN rollup is for the users to define a set of columns to SUM and have the tuple with
                            //this math set, it will drill into the entire column and not just the one input tuple. Easiest example is, Totals are
                            //always in columns for NetAP, so in order to get Totals added, will need to have the list of columns to total.

                            var sumColumnsTupleBase =
                                new TypedOlapTuple<Member>(distinctDownTuple);
                            sumColumnsTupleBase.AddRange(summaryMemberResult);

                            // Each lookup combines the row tuple with one included column's
                            // members; values that are not found are skipped rather than treated
                            // as errors.
                            var valueResult = tupleCache.ValueForTuple(sumColumnsTupleBase, true);

                            if (valueResult.HasValue)
                            {
                                foundValueSum += valueResult.Value;
                            }
                        }

                        //No point in double-assigning a zero.
                        if (foundValueSum != decimal.Zero)
                        {
                            // Stored under the row tuple plus the rollup column tuple, which is
                            // the cell the report reads for this total.
                            var storageTupleBase = new TupleValue();

                            storageTupleBase.Tuple.AddRange(distinctDownTuple);
                            storageTupleBase.Tuple.AddRange(rollupTupleBase);

                            storageTupleBase.Value = new Data.Variant(foundValueSum);

                            tupleCache.Add(storageTupleBase, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the cartesian necessary to create for each combination of down axis rows and column
        /// tuples.
        /// </summary>        
        /// <param name="tupleCache">Tuple Cache</param>
        /// <param name="acrossColumnTuples">List of across axis tuple bases.</param>
        /// <param name="level">Level</param>                
        /// <param name="queryTupleBase">Query Tuple, without column axis tuple.</param>
        /// <param name="storageTupleBase">Storage Tuple, without column axis tuple.</param>
        private void InjectAcrossSubtotalTuplesInDownAxisSubtotal(ITupleCache tupleCache, List<TypedOlapTuple<Member>> acrossColumnTuples, Level level, List<Member> queryTupleBase, TypedOlapTuple<Member> storageTupleBase)
        {
            // Each across tuple gives one stored cell: the query base plus the across members is
            // the lookup key, and the storage base plus the same members is the stored key.
            foreach (TypedOlapTuple<Member> distinctAcrossTuple in acrossColumnTuples)
            {
                //The total has to be injected for all columns except when the ColumnRollupMember
                //is present, as with the Total column(s) with a '+' aggregation.
                if (!distinctAcrossTuple.OfType<ColumnRollupMember>().Any())
                {
                    TypedOlapTuple<Member> tupleBase = new TypedOlapTuple<Member>();

                    tupleBase.AddRange(queryTupleBase);

                    var storageTuple = new TupleValue();
                    storageTuple.Tuple.AddRange(storageTupleBase);

                    foreach (Member m in distinctAcrossTuple)
                    {
                        tupleBase.Add(m);
                        storageTuple.Tuple.Add(m);
                    }

                    //Note : This does not consider column subtotals, but considers the
                    //first across tuple member to be a measure member
                    Member measures = tupleBase.FirstOrDefault(m => m.Dimension is MeasuresDimension);

                    // When there is no measure member in the tuple, the plain aggregate lookup is
                    // used.
                    Aggregation aggregationForMeasureMember = measures != null
                        ? level.GetAggregationForMeasureMember(measures)
                        : Aggregation.Sum;

                    // None means no cell is written at all, which is different from storing a
                    // zero.
                    if (aggregationForMeasureMember != Aggregation.None)
                    {
                        // Stays zero when the lookup or the related rows give nothing, so a zero
                        // cell is still stored.
                        decimal valueResult = default(Decimal);
                        if (aggregationForMeasureMember == Aggregation.Sum)
                        {
                            var valueOfTuple = tupleCache.ValueForTuple(tupleBase, false);

                            if (valueOfTuple.HasValue)
                            {
                                valueResult = valueOfTuple.Value;
                            }
                        }
                        else
                        {
                            List<TupleValue> allRelatedRowsAndColumns =
                                tupleCache.RetrieveRowsIncludingTuple(tupleBase);

                            //Use dictionary to consolidate LTY tuples with other years tuples. -- process LTY Tuple
                            //as a code tuple (and not as a label tuple as it came from source).

                            Dictionary<TypedOlapTuple<Member>, decimal> allRowValues =
                                new Dictionary<TypedOlapTuple<Member>, decimal>();

                            // Each related row's members are mapped to their code members, so rows
                            // that differ only by label collapse into one key and their values are
                            // summed.
                            for (int t = 0; t < allRelatedRowsAndColumns.Count; t++)
                            {
                                TypedOlapTuple<Member> tuple = allRelatedRowsAndColumns[t].Tuple;

                               
                                // We can't do subtotal aggregates on tuples that contain row rollup members.
                                if (!tuple.Any(m => m is RowRollupMember))
                                {
                                    TypedOlapTuple<Member> typedTuple = new TypedOlapTuple<Member>();

                                    for (int r = 0; r < allRelatedRowsAndColumns[t].Tuple.Count; r++)

                                    {
                                        if (tuple[r] is DimensionMember )
                                        {
                                            typedTuple.Add(((DimensionMember) tuple[r]).CodeMember);
                                        }
                                        else
                                        {
                                            typedTuple.Add(tuple[r]);
                                        }

                                    }

                                    decimal previousValue;
                                    allRowValues.TryGetValue(typedTuple, out previousValue);

                                    decimal dataValue = allRelatedRowsAndColumns[t].Value.HasValue
                                        ? allRelatedRowsAndColumns[t].Value.GetValueAsDecimal()
                                        : decimal.Zero;

                                    previousValue += dataValue;

                                    allRowValues[typedTuple] = previousValue;
                                }
                            }

                            var decimalValues =
                                allRowValues.Values;

                            // With no related rows the result stays zero; Min, Max and Average
                            // over an empty set would throw.
                            if (decimalValues.Any())
                            {
                                switch (aggregationForMeasureMember)
                                {
                                    case Aggregation.Min:
                                        valueResult = decimalValues.Min(); break;
                                    case Aggregation.Max:
                                        valueResult = decimalValues.Max(); break;
                                    case Aggregation.Average:
                                        valueResult = decimalValues.Average(); break;
                                    case Aggregation.Count:
                                        // Count counts the distinct keys left after
                                        // consolidation, not distinct values; for example keys
                                        // holding 5, 5 and 7 give 3.
                                        valueResult = decimalValues.Count(); break;
                                }
                            }
                        }

                        storageTuple.Value = new Data.Variant(valueResult);

                        tupleCache.Add(storageTuple, true);
                    }
                    
                }
            }
        }

        /// <summary>
        /// Determines whether to inject subtotal tuples for the down axis level.
        /// </summary>
        /// <param name="tupleCache">The tuple cache.</param>
        /// <param name="level">The level.</param>
        /// <param name="lastSubtotalDownTuple">The last subtotal down tuple.</param>
        /// <param name="acrossColumnTuples">The across column tuples.</param>
        /// <param name="downAxisLevelsByDimension">The down axis levels by dimension.</param>
        private void InjectSubtotalTuplesForDownAxisLevel(ConsolidatingTupleCache tupleCache, Level level, TypedOlapTuple<Member> lastSubtotalDownTuple, List<TypedOlapTuple<Member>> acrossColumnTuples, Dictionary<Dimension, Level> downAxisLevelsByDimension)
        {
            // Don't inject the acrossTuple for CalculatedMembers
            if (!lastSubtotalDownTuple.Any(m => m is CalculatedMember))
            {
                // The same row tuple is rebuilt, with the member of the level's dimension replaced
                // by a RowRollupMember for that level.
                TypedOlapTuple<Member> topTupleForCartesianProduct = new TypedOlapTuple<Member>();
                List<Member> acrossTupleBaseForProduct = new List<Member>();

                TypedOlapTuple<Member> subtotalStoreTuple = new TypedOlapTuple<Member>();

                bool isDimensionLevelMatch = false;
                // The loop stops just after the first member in the level's dimension, so later
                // members are never copied into either tuple.
                for (int i = 0;
                    !isDimensionLevelMatch && i < lastSubtotalDownTuple.Count;
                    i++)
                {
                    Member m = lastSubtotalDownTuple[i];

                    isDimensionLevelMatch = m.Dimension == level.Dimension;

                    if (isDimensionLevelMatch)
                    {
                        RowRollupMember rowRollupMember = new RowRollupMember(m, level);

                        topTupleForCartesianProduct.Add(rowRollupMember);
                        subtotalStoreTuple.Add(rowRollupMember);
                    }
                    else
                    {
                        topTupleForCartesianProduct.Add(m);
                        subtotalStoreTuple.Add(m);
                    }

                    // Only members of dimensions on the subtotal axis go into the query base;
                    // other members narrow only the stored key.
                    if (downAxisLevelsByDimension.ContainsKey(m.Dimension))
                    {
                        acrossTupleBaseForProduct.Add(m);
                    }
                }

                // When the tuple has no member in the level's dimension, nothing is injected for
                // this level.
                if (isDimensionLevelMatch)
                {
                    InjectAcrossSubtotalTuplesInDownAxisSubtotal(tupleCache, acrossColumnTuples, level, acrossTupleBaseForProduct, subtotalStoreTuple);
                }
            }
        }
    }
}

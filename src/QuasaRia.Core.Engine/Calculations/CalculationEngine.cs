/*
 * Runs the calculated members of an OLAP report spec against the rows held in a
 * ConsolidatingTupleCache and writes each result back into that same cache. A caller runs a
 * pre-rollup pass with DoPreRollupCalculations and, when AnyPostRollupCalcs reports post-rollup
 * calcs, a second pass with DoPostRollupCalculations; both go through DoCalculationPass. For each
 * calc in order, CreateCellCalculations sums operand values from cache rows into a
 * CellCalculations set keyed by target cell, ExecuteCalculations evaluates each cell with a
 * CalculationProcessor, and AddValueToTupleCache adds or updates the resulting tuple. Between
 * calcs, rows that no later calc needs on an across-axis dimension may be purged, or the cache
 * rebuilt without them. The tuple cache, the spec and a per-dimension cache of related dimensions
 * are shared state that ChangeTupleCache and ChangeReportSpec swap or reset.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Elements.Members.Data;
using QuasaRia.Core.Olap.Elements.Members.Data.Values;
using QuasaRia.Core.Olap.Elements.Members.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Calculations;
using QuasaRia.Core.Olap.Reports.Calculations.Exceptions;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Columns;
using QuasaRia.Core.Settings;
using QuasaRia.Core.Statistics;
using QuasaRia.Core.Engine.Statistics;
using Microsoft.Extensions.Logging;

namespace QuasaRia.Core.Engine.Calculations
{
    /// <summary>
    /// Holds one tuple cache and one spec at a time, and the same instance serves both passes.
    /// Cache rows written by one calc are read by the calcs that follow, so the order of calcs
    /// passed in matters.
    /// </summary>
    public class CalculationEngine
    {
        /// <summary>
        /// Inner loops check this token and just stop or return early. DoCalculationPass calls
        /// ThrowIfCancellationRequested after each stage, so cancellation ends a pass with
        /// OperationCanceledException.
        /// </summary>
        private readonly CancellationToken cancellationToken;
        private ConsolidatingTupleCache tupleCache;
        private readonly IEnumerable<IDataProvider> dataProvidersInUse;
        private OlapReportSpec spec;
        private readonly ILogger<CalculationEngine> logger;
        /// <summary>
        /// Built lazily by AnyPostRollupCalcs and set back to null by ChangeReportSpec.
        /// DoPreRollupCalculations reads it when the setting below is on, so AnyPostRollupCalcs
        /// must have run first in that case.
        /// </summary>
        private HashSet<CalculatedMember> postRollupCalcs;

        /// <summary>
        /// Read once from app settings and false when not set. When true, the first pass leaves out
        /// the calcs that belong to the post-rollup set.
        /// </summary>
        private readonly bool skipSecondPassCalculationsInFirstPass;

        /// <summary>
        /// Maps a calc dimension to the dimensions to its right in the column layout that have a
        /// one-to-one relationship with it. Those dimensions are kept out of cell keys.
        /// </summary>
        private readonly Dictionary<Dimension, HashSet<Dimension>> ignoredDimOneToOneDimCache = new Dictionary<Dimension, HashSet<Dimension>>();

        public CalculationEngine(CancellationToken cancellationToken, ConsolidatingTupleCache tupleCache, IEnumerable<IDataProvider> dataProvidersInUse, OlapReportSpec spec)
        {
            // The cancellation token is a struct and needs no check; the other three arguments are
            // required.
            Contract.RequiresNotNull(tupleCache, "tupleCache");
            Contract.RequiresNotNull(dataProvidersInUse, "dataProvidersInUse");
            Contract.RequiresNotNull(spec, "spec");

            this.cancellationToken = cancellationToken;
            this.tupleCache = tupleCache;
            this.dataProvidersInUse = dataProvidersInUse;
            this.spec = spec;

            // Logger and settings are resolved from the IoC container, so the container must be
            // set up before an engine is constructed.
            logger = IocContainer.Instance.Get<ILogger<CalculationEngine>>();
            IAppSettings settings = IocContainer.Instance.Get<IAppSettings>();
            skipSecondPassCalculationsInFirstPass = settings.Get<bool>("SkipSecondPassCalculationsInFirstPass", false);
        }
        
        
        /// <summary>
        /// Builds one CalculationProcessor per calculated dimension, in the spec's
        /// calculated-dimension order. Each is stored on the spec under the dimension's unique
        /// name, replacing any processor already stored under that name. It is static because it
        /// only reads and writes the spec.
        /// </summary>
        public static void PrepareCalculatedDimensionProcessors(OlapReportSpec spec)
        {
            Contract.RequiresNotNull(spec, "spec");

            foreach(CalculatedDimension calculatedDimension in spec.CalculatedDimensionOrder)
            {
                CalculationProcessor processor = new CalculationProcessor();
                processor.Initialize(calculatedDimension, spec);
                spec.CalculationProcessors[calculatedDimension.UniqueName] = processor;
            }
        }
        
        public bool DoPreRollupCalculations(List<IResultStatistic> calcStatistics)
        {
            // With the setting on, calcs in the post-rollup set are filtered out. Otherwise every
            // calc in CalculationOrder runs in this pass, post-rollup ones included.
            IEnumerable<CalculatedMember> calcOrder = skipSecondPassCalculationsInFirstPass ? spec.CalculationOrder.Where(c => ! postRollupCalcs.Contains(c)) : spec.CalculationOrder;
            logger.LogDebug("Doing calcs in order: " + calcOrder.Select(cm => cm?.UniqueName).JoinNonNullOrWhitespace(", "));
            return DoCalculationPass(false, calcOrder, calcStatistics);
        }
        
        /// <summary>
        /// Fills the post-rollup set on first call from calcs whose IsPostRollupCalc is true. Later
        /// calls answer from that set until ChangeReportSpec clears it.
        /// </summary>
        public bool AnyPostRollupCalcs()
        {
            if (postRollupCalcs == null)
            {
                postRollupCalcs = new HashSet<CalculatedMember>(spec.CalculationOrder.Where(m => m.IsPostRollupCalc()));
            }

            return postRollupCalcs.Any();
        }

        /// <summary>
        /// Cached related-dimension results are only stored while a cache has distinct down tuples,
        /// so they depend on the old cache and are dropped here.
        /// </summary>
        public void ChangeTupleCache(ConsolidatingTupleCache tupleCache)
        {
            this.tupleCache = tupleCache;
            ignoredDimOneToOneDimCache.Clear();
        }

        /// <summary>
        /// Clearing the post-rollup set makes the next AnyPostRollupCalcs call rebuild it from the
        /// new spec's calc order.
        /// </summary>
        public void ChangeReportSpec(OlapReportSpec spec)
        {
            this.spec = spec;
            postRollupCalcs = null;
            ignoredDimOneToOneDimCache.Clear();
        }
        
        /// <summary>
        /// Returns false without running a pass when there are no post-rollup calcs.
        /// SortedCalculationCollection orders the calcs using the across dimensions, and its output
        /// is filtered back to the post-rollup set, so only those calcs run, in the sorted order.
        /// </summary>
        public bool DoPostRollupCalculations(List<IResultStatistic> calcStatistics, IEnumerable<Dimension> acrossDimensions)
        {
            bool valuesInCalculations = false;

            if (AnyPostRollupCalcs())
            {
                var calcOrder = SortedCalculationCollection.CalculationsInOrder(postRollupCalcs, spec.CalculationOrder, false, acrossDimensions)
                    .Where(c => postRollupCalcs.Contains(c));
                logger.LogDebug("Doing Post Rollup calcs in order: " + calcOrder.Select(cm => cm?.UniqueName).JoinNonNullOrWhitespace(", "));
                valuesInCalculations = DoCalculationPass(true, calcOrder, calcStatistics);
            }
            
            return valuesInCalculations;
        }
        
        /// <summary>
        /// Drops dependency tuples that contain a TupleValueMember or ConstantVariableMember,
        /// because their operands do not come from cache rows.
        /// AddTupleValueAndConstantVariableMemberOperands adds them to every cell afterwards.
        /// </summary>
        private static List<TypedOlapTuple<Member>> TuplesToCreateCellCalcsFor(ConditionalExpression thisExpression)
        {
            return thisExpression.Dependencies.Where(t => !t.Any(m => m is TupleValueMember || m is ConstantVariableMember)).ToList();
        }

        /// <summary>
        /// Adds the calc member to the injection tuple, and marks its dimension as replaced, only
        /// when some data dependency uses a dimension not yet among the injection members. For
        /// example, with an empty injection list, any dependency tuple with a member qualifies, so
        /// the calc member is added.
        /// </summary>
        private static void InjectCalcMembers(ConditionalExpression thisExpression, CalculatedMember calcMember, HashSet<Dimension> replacedDimensions,
            List<Member> injectionTupleMembers)
        {
            // inject the calculated member itself into the injection tuple
            HashSet<Dimension> injectionDims = new HashSet<Dimension>(injectionTupleMembers.Select(m => m.Dimension));
            
            // We must ensure the calc member exists in every query for which it is being calculated
            if (TuplesToCreateCellCalcsFor(thisExpression).Any(t => t.Any(m => ! injectionDims.Contains(m.Dimension))))
            {
                injectionTupleMembers.Add(calcMember);
                replacedDimensions.Add(calcMember.Dimension);
            }
        }

        /// <summary>
        /// Collects each dimension named in a data dependency that is neither the calc's own
        /// dimension nor on a report axis. GetOrCreateCellCalc leaves these dimensions out of cell
        /// keys, so rows that differ only in them map to one cell, and SaveOperand sums their
        /// values.
        /// </summary>
        private static HashSet<Dimension> ExcludeDimsForCrossDimCalc(ConditionalExpression thisExpression, CalculatedMember calcMember, IEnumerable<Dimension> reportDims)
        {
            HashSet<Dimension> excludeOtherCrossDims = new HashSet<Dimension>();
            
            foreach (TypedOlapTuple<Member> dependentTuple in TuplesToCreateCellCalcsFor(thisExpression))
            {
                foreach (Member dependentMemberInTuple in dependentTuple)
                {
                    Dimension dim = dependentMemberInTuple.Dimension;
                    if (dim != calcMember.Dimension && ! reportDims.Contains(dim))
                    {
                        excludeOtherCrossDims.Add(dim);
                    }
                }
            }

            return excludeOtherCrossDims;
        }

        /// <summary>
        /// Asks every data provider in use for the dimensions related to the calc dimension in the
        /// spec's cube. Of the dimensions to its right in the column layout, it keeps those with a
        /// one-to-one relationship to it. When no provider reports a related dimension, an empty
        /// set is still cached, provided down tuples exist.
        /// </summary>
        private HashSet<Dimension> FindRelatedDimsInRowCalc(Dimension calcDimension)
        {
            // Results are cached per dimension and cleared when the spec or tuple cache is
            // changed; a result found while there are no distinct down tuples is not cached.
            if (!ignoredDimOneToOneDimCache.TryGetValue(calcDimension, out HashSet<Dimension> ignoredDimsInRowCalc))
            {
                ignoredDimsInRowCalc = new HashSet<Dimension>();
                if (tupleCache.DistinctDownTuples.Any())
                {
                    HashSet<Dimension> relatedDims = new HashSet<Dimension>();
                    foreach (IDataProvider dataProvider in dataProvidersInUse)
                    {
                        IEnumerable<Dimension> relDimFromProvider = dataProvider.Schema.GetRelatedDimensions(spec.CubeUniqueName, calcDimension.UniqueName);
                        relatedDims.UnionWith(relDimFromProvider);
                    }

                    if (relatedDims.Any())
                    {
                        foreach (Dimension dim in spec.ColumnDefinitions.DimensionsToTheRight(calcDimension))
                        {
                            if (calcDimension.HasOneToOneRelationshipWith(dim, relatedDims))
                            {
                                ignoredDimsInRowCalc.Add(dim);
                            }
                        }
                    }

                    ignoredDimOneToOneDimCache[calcDimension] = ignoredDimsInRowCalc;
                }
            }

            return ignoredDimsInRowCalc;
        }


        /// <summary>
        /// Builds the cell key and the injection tuple for one cache row. On reaching the source
        /// member's dimension, the calc member is injected (through InjectCalcMembers) along with
        /// any injected attribute whose dimension appears in the row; the source member itself is
        /// not copied. Every other non-null member goes into both the key and the injection tuple,
        /// unless its dimension is already injected or is excluded.
        /// </summary>
        private static CalculationContext GetOrCreateCellCalc(CellCalculations cellCalcs, ConditionalExpression thisExpression, CalculatedMember calcMember, TupleValue sourceTupleData, Member sourceMember,
            HashSet<Dimension> excludeOtherCrossDims)
        {
            CalculationContext cellCalc = null;

            HashSet<Dimension> injectionDims = new HashSet<Dimension>();
            List<Member> injectionTupleMembers = new List<Member>();
            List<Member> sourceTupleMembers = new List<Member>();
            
            for (int i = 0; i < sourceTupleData.Tuple.Count; i++)
            {
                Member dependentMemberInTuple = sourceTupleData.Tuple[i];
                if (dependentMemberInTuple != null)
                {
                    // If its the Source Member (the one we're evaluating), create the Injection tuple and inject the calc into the cell calculation spec
                    // (If its NOT the source member, skip this as we don't want the calc in there)
                    if (dependentMemberInTuple.Dimension == sourceMember.Dimension)
                    {
                        InjectCalcMembers(thisExpression, calcMember, injectionDims, injectionTupleMembers);

                        foreach (AttributeMember attribute in calcMember.InjectedAttributes)
                        {
                            // An attribute is injected only when the row carries a member of that
                            // attribute's dimension.
                            if (sourceTupleData.Tuple.Any(m => m.Dimension == attribute.Dimension))
                            {
                                injectionTupleMembers.Add(attribute);
                                injectionDims.Add(attribute.Dimension);
                            }
                        }
                    }
                    // if its a cross-dim calc and its not actually cross-dim then skip
                    else
                    if (! injectionDims.Contains(dependentMemberInTuple.Dimension) && ! excludeOtherCrossDims.Contains(dependentMemberInTuple.Dimension))
                    {
                        injectionTupleMembers.Add(dependentMemberInTuple);
                        sourceTupleMembers.Add(dependentMemberInTuple);
                    }
                }
            }

            // The lookup key holds only members that were not injected or excluded. When Get
            // returns null, no tuples are set, and callers store no operand for this row.
            cellCalc = cellCalcs.Get(sourceTupleMembers);
            if (cellCalc != null)
            {
                // Create the injection tuple
                TypedOlapTuple<Member> injectionTuple = new TypedOlapTuple<Member>(injectionTupleMembers);
                cellCalc.InjectionTuple = injectionTuple;
                // The full row is kept as the source tuple, while the injection tuple is the one
                // later written to the cache with the result.
                cellCalc.SourceTuple = new TypedOlapTuple<Member>(sourceTupleData.Tuple);
            }

            return cellCalc;
        }
        
        /// <summary>
        /// Used when no single-member dependency of the expression found rows. It runs
        /// GetOrCreateCellCalc for every row containing the tuple's member on the calc's dimension,
        /// so InjectCrossDimensionalCalcData has cells to match; the returned contexts are not used
        /// here.
        /// </summary>
        private void CreateEmptyCellCalcDataForCrossDims(TypedOlapTuple<Member> tuple, CellCalculations cellCalcs, ConditionalExpression thisExpression, CalculatedMember calcMember, IEnumerable<Dimension> reportDims)
        {
            HashSet<Dimension> excludeOtherCrossDims = ExcludeDimsForCrossDimCalc(thisExpression, calcMember, reportDims);

            // First throws if the dependency tuple has no member on the calc's dimension.
            Member sourceMember = tuple.First(m => m.Dimension == calcMember.Dimension);
            
            List<TupleValue> memberRows = tupleCache.RetrieveRowsIncludingMember(sourceMember);

            foreach (TupleValue sourceTupleData in memberRows)
            {
                GetOrCreateCellCalc(cellCalcs, thisExpression, calcMember, sourceTupleData, sourceMember, excludeOtherCrossDims);
            }
        }

        /// <summary>
        /// Adds the source member's row values as an operand to each matching cell. It returns true
        /// without doing anything when some cell already holds this member's operand key; otherwise
        /// it returns whether any rows were found, after the post-rollup filter.
        /// </summary>
        private bool InjectMemberCalcData(Member sourceMember, CellCalculations cellCalcs, ConditionalExpression thisExpression, CalculatedMember calcMember, IEnumerable<Dimension> reportDims,
            bool isRowCalc, bool postRollupPass, CancellationToken token)
        {
            bool anyRows = true;
            string operandKey = CalculationContext.OperandKey(sourceMember);
            
            // If we've already done this, no need to again
            if (!cellCalcs.Any(cc => cc.ValueOperands.ContainsKey(operandKey)))
            {
                HashSet<Dimension> excludeOtherCrossDims = ExcludeDimsForCrossDimCalc(thisExpression, calcMember, reportDims);

                if (isRowCalc)
                {
                    // Row calcs also leave out the dimensions that are one-to-one with the calc's
                    // dimension, so those dimensions do not split cells.
                    excludeOtherCrossDims.UnionWith(FindRelatedDimsInRowCalc(calcMember.Dimension));
                }

                List<TupleValue> memberRows = tupleCache.RetrieveRowsIncludingMember(sourceMember);

                if (postRollupPass)
                {
                    // Filter out any tuples which themselves include the calculated member (data for calc to be added to tuple in post rollup pass)
                    // i.e. Remove calc data for Total P&L / Total (Hedge Funds) on a post rollup calc of Total (Current Year) - Total (Col 1)
                    memberRows = memberRows.Where(rd => ! rd.Tuple.Contains(calcMember)).ToList();
                }

                // The count logged here is taken after the post-rollup filter.
                logger.LogDebug($"Found {memberRows.Count} rows for member {sourceMember.UniqueName}");
                anyRows = memberRows.Any();

                // Cancellation here only stops the loop; DoCalculationPass throws on its next
                // check.
                for (int i = 0; i < memberRows.Count; i++)
                {
                    if (token.IsCancellationRequested)
                    {
                        break;
                    }

                    TupleValue sourceTupleData = memberRows[i];
                    Member sourceMemberToUse = sourceMember;
                    // For a DimensionMember, the row's own member on that dimension is used as the
                    // source, so both the cell and the operand key follow that member rather than
                    // the DimensionMember.
                    if (sourceMember is DimensionMember)
                    {
                        sourceMemberToUse = sourceTupleData.Tuple.FirstOrDefault(m => m.Dimension == sourceMember.Dimension);
                        if (sourceMemberToUse == null)
                        {
                            throw new InvalidOperationException($"A member for dimension {sourceMember.Dimension.UniqueName} cannot be found in the tuple: {sourceTupleData.Tuple.ElementUniqueNames}.");
                        }
                    }
                    
                    CalculationContext cellCalc = GetOrCreateCellCalc(cellCalcs, thisExpression, calcMember, sourceTupleData, sourceMemberToUse, excludeOtherCrossDims);
                    if (cellCalc != null)
                    {
                        // The operand key is built from the member actually used for this row,
                        // which for a DimensionMember can differ from the key checked at the
                        // start.
                        SaveOperand(sourceTupleData, CalculationContext.OperandKey(sourceMemberToUse), cellCalc);
                    }
                }
            }

            return anyRows;
        }

        /// <summary>
        /// Adds the row's value to the total already stored under the key, so every row that maps
        /// to the same cell and key is summed. TryGetValue leaves the total at zero when the key is
        /// absent. For example, rows with 5 and 7 give 12, and a row with no value adds 0 but still
        /// creates the key.
        /// </summary>
        private static void SaveOperand(TupleValue tupleData, string operandKey, CalculationContext calcContext)
        {
            var operandLookup = calcContext.ValueOperands;
            operandLookup.TryGetValue(operandKey, out var currentStoredTotal);
            
            // If there is no data in the tuple, behaves as if there is a value of zero present
            currentStoredTotal += tupleData.Value.HasValue ? tupleData.Value.GetValueAsDecimal() : decimal.Zero;
            operandLookup[operandKey] = currentStoredTotal;            
        }

        
        /// <summary>
        /// Returns a new tuple in the same member order, with each member swapped for the wildcard
        /// rollup member of its dimension when one is given.
        /// </summary>
        private static TypedOlapTuple<Member> BuildWildCardQueryTuple(TypedOlapTuple<Member> queryTuple, List<RowRollupMember> wildCardMems)
        {
            TypedOlapTuple<Member> outerTupleWithWildcards = new TypedOlapTuple<Member>();
            foreach (Member member in queryTuple)
            {
                RowRollupMember wildcardMember = wildCardMems.FirstOrDefault(w => w.Dimension == member.Dimension);
                if (wildcardMember != null)
                {
                    outerTupleWithWildcards.Add(wildcardMember);
                }
                else
                {
                    outerTupleWithWildcards.Add(member);
                }
            }

            return outerTupleWithWildcards;
        }

        /// <summary>
        /// Replaces each RowRollupMember that is neither over an AllMember nor marked with
        /// '&lt;Asterisk&gt;' in its unique name. The replacement is a new RowRollupMember over the
        /// related member's selection member, at the same level. All other members are copied
        /// unchanged.
        /// </summary>
        private TypedOlapTuple<Member> ConvertSubtotalMembersForTotalling(TypedOlapTuple<Member> tuple)
        {
            TypedOlapTuple<Member> newTuple = new TypedOlapTuple<Member>();
            foreach (Member member in tuple)
            {
                Member newMember = member;
                if (member is RowRollupMember rrMem && ! (rrMem.RelatedMember is AllMember) && ! rrMem.UniqueName.Contains("<Asterisk>"))
                {
                    newMember = new RowRollupMember(rrMem.RelatedMember.SelectionMember(), rrMem.Level);
                }
                newTuple.Add(newMember);
            }
            return newTuple;
        }

        /// <summary>
        /// Adds the values of a multi-member dependency tuple as an operand to the matching cells.
        /// Rows are fetched by the tuple, and each row is cut down to the members outside the
        /// expression's dimensions to find its cells. The row's value is then summed into those
        /// cells under the original tuple's operand key.
        /// </summary>
        private void InjectCrossDimensionalCalcData(TypedOlapTuple<Member> tuple, CellCalculations cellCalcs, ConditionalExpression thisExpression, CalculatedMember calcMember, CancellationToken token)
        {
            // Check whether we've already done this, no need to redo
            if (!cellCalcs.Any(cc => cc.ValueOperands.ContainsKey(CalculationContext.OperandKey(tuple))))
            {
                // Wildcard subtotal dimensions are collected from the tuple before any subtotal
                // conversion, so later row members can be matched against them.
                List<Dimension> wildCardDims = new List<Dimension>();
                foreach (Member member in tuple)
                {
                    if (member is RollupMember rollupMem && rollupMem.IsWildcardSubtotal)
                    {
                        wildCardDims.Add(rollupMem.Dimension);
                    }
                }

                // We need the original tuple to work out the Operand key at the end of the method, once we convert the tuple to non-wildcard members it'll be that the rows we're going to retrieve
                // will actually have the operand key which has already been evaluated
                TypedOlapTuple<Member> originalTuple = tuple; 

                // Subtotal members will actually just match the totals of the column tuple.  We'll need to convert the tuple of the subtotal into a normal query to retrieve the data
                if (tuple.Any(m => m is RowRollupMember))
                {
                    tuple = ConvertSubtotalMembersForTotalling(tuple);
                }
                
                // Rows are fetched with the converted tuple when subtotal members were present,
                // and with the original tuple otherwise.
                List<TupleValue> memberRows = tupleCache.RetrieveRowsIncludingTuple(tuple);

                // The operand key should only include dimensions used in this calculation (not any dimensions that have been attributed onto it)
                string sourceOperandKey = CalculationContext.OperandKey(originalTuple);
                // Starts from every dimension named in any dependency of this expression, the
                // calc's own dimension included.
                HashSet<Dimension> distinctDimensionsInCalc = new HashSet<Dimension>(thisExpression.Dependencies.SelectMany(t => t.Select(m => m.Dimension)));

                // Include any attributes which must also be included by virtue of their own dependant dimensions
                foreach (Dimension dimUsed in distinctDimensionsInCalc.ToList())
                {
                    HashSet<Dimension> relDimsInRowCalc = FindRelatedDimsInRowCalc(dimUsed);
                    distinctDimensionsInCalc.UnionWith(relDimsInRowCalc);
                }

                // Cancellation only stops the loop, leaving the operands gathered so far.
                for (int i = 0; i < memberRows.Count; i++)
                {
                    if (token.IsCancellationRequested)
                    {
                        break;
                    }

                    List<RowRollupMember> rowRollupsToInclude = new List<RowRollupMember>();

                    TupleValue sourceTupleData = memberRows[i];
                    // Remove the dimensions used by this calc (and their related dimensions)
                    TypedOlapTuple<Member> calcTuple = new TypedOlapTuple<Member>();
                    // A row member goes into the lookup tuple when its dimension is not used by
                    // the calc. A RowRollupMember on a wildcard dimension also has its related
                    // member appended and is kept for the wildcard lookup, so when its dimension
                    // is not a calc dimension both it and its related member end up in the lookup
                    // tuple.
                    for (int j = 0; j < sourceTupleData.Tuple.Count; j++)
                    {
                        Member curMem = sourceTupleData.Tuple[j];
                        if (! distinctDimensionsInCalc.Contains(curMem.Dimension))
                        {
                            calcTuple.Add(curMem);
                        }
                        
                        RowRollupMember curRowRollupMember = curMem as RowRollupMember;
                        if (curRowRollupMember != null && wildCardDims.Contains(curRowRollupMember.Dimension))
                        {
                            rowRollupsToInclude.Add(curRowRollupMember);
                            calcTuple.Add(curRowRollupMember.RelatedMember);
                        }
                    }

                    // Finds every cell whose key matches the reduced row.
                    List<CalculationContext> cellCalcsToUse = cellCalcs.CellCalculationsForTuple(calcTuple);
                    
                    // If we also have wildcard subtotals, aggregate their data onto their matching totals
                    if (rowRollupsToInclude.Any())
                    {
                        TypedOlapTuple<Member> wildCardQueryTuple = BuildWildCardQueryTuple(calcTuple, rowRollupsToInclude);
                        var combinedCellCalcs = cellCalcsToUse.Union(cellCalcs.CellCalculationsForTuple(wildCardQueryTuple));

                        foreach (RowRollupMember wildCardSubtotal in rowRollupsToInclude)
                        {
                            combinedCellCalcs = combinedCellCalcs.Where(mcc => mcc.InjectionTuple.FirstOrDefault(m => m.Dimension == wildCardSubtotal.Dimension).UniqueName.Replace("|Subtotal", "") == wildCardSubtotal.UniqueName.Replace("|Subtotal", ""));
                        }

                        cellCalcsToUse = combinedCellCalcs.ToList();
                    }

                    // Each selected cell receives the whole row value, so one row can add to
                    // several cells.
                    for (int currentCellCalcIdx = 0; currentCellCalcIdx < cellCalcsToUse.Count(); currentCellCalcIdx++)
                    {
                        SaveOperand(sourceTupleData, sourceOperandKey, cellCalcsToUse[currentCellCalcIdx]);
                    }
                }
            }
        }

        /// <summary>
        /// Runs each calc in order against the current tuple cache, and results are written into
        /// the same cache the next calc reads. Returns true if any calc wrote values. The totals
        /// for tuples added and compaction time are added as statistics only in that case; per-calc
        /// statistics are always added.
        /// </summary>
        private bool DoCalculationPass(bool postRollupPass, IEnumerable<CalculatedMember> calcOrder, List<IResultStatistic> calcStatistics)
        {
            bool valuesInCalculations = false;
            int tuplesAddedCount = 0;
            TimeSpan tupleCompactionTime = new TimeSpan();

            List<Dimension> downAxisDims = spec.DownAxisDimensions;
            List<Dimension> acrossAxisDims = spec.AcrossAxisDimensions;
            // Union removes duplicates, so a dimension on both axes is counted once.
            IEnumerable<Dimension> reportDims = downAxisDims.Union(acrossAxisDims);

            var calcOrderList = calcOrder.ToList();
            
            for (int calcOrderIdx = 0; calcOrderIdx < calcOrderList.Count; calcOrderIdx++)
            {
                CalculatedMember calcMember = calcOrderList[calcOrderIdx];
                // A calc whose dimension is on the down axis is a row calc. This widens its
                // excluded dimensions and marks its tuples as aggregate rows.
                bool isRowCalc = downAxisDims.Contains(calcMember.Dimension);

                logger.LogDebug("Starting calc: " + calcMember.UniqueName);

                Stopwatch timer = Stopwatch.StartNew();
                // The cache is readied for retrieval before each calc, because the previous calc
                // may have added tuples or rebuilt the cache.
                tupleCache.PrepareForRetrieval();
                ValidateCanExecuteCalculation(calcMember, postRollupPass);
                CellCalculations cellCalcs = CreateCellCalculations(calcMember, reportDims, isRowCalc, postRollupPass);
                // CreateCellCalculations returns null when cancelled. This throw comes before
                // cellCalcs.Any(), so a null set is never used.
                cancellationToken.ThrowIfCancellationRequested();
                int tuplesAddedByCalc = 0;

                if (cellCalcs.Any())
                {
                    // Only calcs that produced cells are evaluated. A calc with no cells still
                    // gets a statistic, with zero tuples added.
                    valuesInCalculations = ExecuteCalculations(calcMember, cellCalcs, downAxisDims, isRowCalc, postRollupPass, calcStatistics, out tuplesAddedByCalc);
                }
                cancellationToken.ThrowIfCancellationRequested();

                // The statistic records whether this is the pre-rollup (first) or post-rollup
                // (second) pass.
                CalculationStatistic.CalculationPass pass = postRollupPass ? CalculationStatistic.CalculationPass.Second : CalculationStatistic.CalculationPass.First;
                calcStatistics.Add(
                    new CalculationStatistic
                    {
                        CalculationUniqueName = calcMember.UniqueName,
                        Elapsed = timer.Elapsed,
                        TuplesAddedCount = tuplesAddedByCalc,
                        ExecutionPass = pass
                    });
                logger.LogDebug($"Completed calc: {calcMember.UniqueName} in {timer.Elapsed} adding {tuplesAddedByCalc}. Pass = {postRollupPass}");
                tuplesAddedCount += tuplesAddedByCalc;

                // Thin down tuple cache to stripped back data (whilst downaxses will disappear as consolidation occurs in RandomAccessTupleCache.PrepareForRetrieval, once a calculation
                //  has been performed on a member in an AXIS this member can be removed from the selectable members on that axis)
                TryRemoveUnrequiredDataFromTupleCache(calcOrderIdx, calcOrderList, ref tupleCompactionTime);
            }

            if (valuesInCalculations)
            {
                // The stage names tell the two passes apart in the statistics list.
                calcStatistics.Add(new CountStatistic
                {
                    Stage = postRollupPass ? "Calc Tuples Added (Post Rollup)" : "Calc Tuples Added (Pre Rollup)",
                    Count = tuplesAddedCount
                });
                calcStatistics.Add(new Statistic
                {
                    Stage = postRollupPass ? "Data Compaction (Post Rollup)" : "Data Compaction (Pre Rollup)",
                    Elapsed = tupleCompactionTime
                });
            }

            return valuesInCalculations;
        }

        /// <summary>
        /// Time spent purging is added to the caller's running total through the ref parameter, so
        /// compaction across all calcs in a pass is reported once.
        /// </summary>
        private void TryRemoveUnrequiredDataFromTupleCache(Int32 calcIndex, List<CalculatedMember> calcOrderList, ref TimeSpan tupleCompactionTime)
        {
            // No need to do any data purge on the last calculation
            if (calcIndex == calcOrderList.Count - 1)
            {
                return;
            }

            CalculatedMember calcMember = calcOrderList[calcIndex];
            
            // We only thin out the tuple cache if we've calculated a member on an across axis - each calc on an across axis only needs to be executed once
            if (! spec.AcrossAxisDimensions.Contains(calcMember.Dimension))
            {
                return;
            }
            
            // If there are any remaining calcs of the same dimension on the across axis, don't purge
            if (calcOrderList.Skip(calcIndex + 1).Select(c => c.Dimension).Contains(calcMember.Dimension))
            {
                return;
            }
            
            Stopwatch timer = Stopwatch.StartNew();
            // Reached only after the last across-axis calc on this dimension, when more calcs
            // still follow.
            RemoveUnrequiredDataFromTupleCache(calcMember.Dimension, calcOrderList, calcIndex);
            tupleCompactionTime += timer.Elapsed;
        }
        
        /// <summary>
        /// Builds a cell set keyed on the cache's stored dimensions minus the calc's own dimension.
        /// Operands are then filled in expression by expression, single-member dependencies first
        /// and then cross-dimensional ones. Returns null if cancelled part way.
        /// </summary>
        private CellCalculations CreateCellCalculations(CalculatedMember calcMember, IEnumerable<Dimension> reportDims, bool isRowCalc, bool postRollupPass)
        {
            // We must specifically exclude the calc's dimension from the cell calcs, since we're going to be adding the calc member to the injected tuples.
            // The calc member must be removed, otherwise the query will be returning data from any tuples the calc member is already in (no calc data exists there yet) rather than
            // the tuples they are being injected into.
            CellCalculations cellCalcs = new CellCalculations(tupleCache.StoredDimensions.Except(new[] { calcMember.Dimension }), 1000);

            // Process the default expression as well
            List<ConditionalExpression> calcExpressions = new List<ConditionalExpression>(calcMember.ConditionalCalculations);
            // Prepending puts the default expression at index 0, ahead of the conditional
            // expressions.
            calcExpressions = calcExpressions.Prepend(calcMember.DefaultExpression).ToList();

            for (int i = 0; i < calcExpressions.Count; i++)
            {
                // Reset for each expression and overwritten by each single-member dependency, so
                // it holds the result of the last one processed. It decides whether cross-dim
                // cells must first be created empty.
                bool anyRows = false;
                ConditionalExpression expr = calcExpressions[i];
                List<TypedOlapTuple<Member>> dependentTuples = TuplesToCreateCellCalcsFor(expr);

                // Process all of the single dimension tuples first
                for (var tupleIdx = 0; tupleIdx < dependentTuples.Count; tupleIdx++)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        logger.LogDebug("CalculationEngine execution cancelled at request of the user.");
                        return null;
                    }

                    TypedOlapTuple<Member> dependentTuple = dependentTuples[tupleIdx];
                    if (dependentTuple.Count == 1)
                    {
                        // Tuples with one members are actually in the right dimension
                        Member sourceMember = dependentTuple.First();

                        // no cell calc data yet for this source, just inject the calc dim member 
                        anyRows = InjectMemberCalcData(sourceMember, cellCalcs, expr, calcMember, reportDims, isRowCalc, postRollupPass, cancellationToken);
                    }
                }
                
                // Process all of the cross dimensional calcs next..
                for (var tupleIdx = 0; tupleIdx < dependentTuples.Count; tupleIdx++)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        logger.LogDebug("CalculationEngine execution cancelled at request of the user.");
                        return null;
                    }

                    TypedOlapTuple<Member> dependentTuple = dependentTuples[tupleIdx];

                    if (dependentTuple.Count > 1)
                    {
                        // cross dim calc, if there weren't any single dim tuples for the condition, initialize cell calc data for the tuple
                        if (!anyRows)
                        {
                            // Without rows from single-member dependencies, no cells may exist for
                            // this expression yet, so they are created from the cross-dim tuple's
                            // own member rows.
                            CreateEmptyCellCalcDataForCrossDims(dependentTuple, cellCalcs, expr, calcMember, reportDims);
                        }

                        // Indexes are flushed after any empty cells are added and before
                        // InjectCrossDimensionalCalcData looks cells up by tuple.
                        cellCalcs.FlushIndexesAndReoptimise();

                        InjectCrossDimensionalCalcData(dependentTuple, cellCalcs, expr, calcMember, cancellationToken);
                    }
                }
            }

            // Constant and tuple-value operands are added last, once every cell exists, because
            // they go into cells that already exist.
            AddTupleValueAndConstantVariableMemberOperands(calcMember, cellCalcs);

            return cellCalcs;
        }
        
        /// <summary>
        /// Evaluates each cell that has at least one operand. Evaluation errors are recorded as
        /// statistics and do not stop the loop. In the first pass only results with a value are
        /// written; in the post-rollup pass a missing result is written as zero. tuplesAddedByCalc
        /// counts only first-pass writes, because AddValueToTupleCache returns false for updates.
        /// </summary>
        private bool ExecuteCalculations(CalculatedMember calcMember, CellCalculations cellCalcs, IEnumerable<Dimension> downAxisDims, bool isRowCalc, bool postRollupPass,
            List<IResultStatistic> calcStatistics, out int tuplesAddedByCalc)
        {
            bool valuesInCalculations = false;
            tuplesAddedByCalc = 0;
            if (postRollupPass)
            {
                tupleCache.PrepareForRetrieval();
            }

            CalculationProcessor processor = new CalculationProcessor();
            processor.Initialise(calcMember, spec);

            CalculationError error = null;
            foreach (CalculationContext cellCalc in cellCalcs)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    logger.LogDebug("CalculationEngine execution cancelled at request of the user.");
                    // Returns the flag as it stands without throwing; DoCalculationPass throws on
                    // its next check.
                    return valuesInCalculations;
                }

                if (cellCalc.ValueOperands.Any())
                {
                    // error is reassigned on each cell, so every failing cell adds its own
                    // statistic.
                    Variant calcResult = processor.Evaluate(cellCalc, out error);
                    if (error != null)
                    {
                        calcStatistics.Add(new CalculationErrorStatistic
                        {
                            ExecutionPass = postRollupPass ? CalculationErrorStatistic.CalculationPass.Second : CalculationErrorStatistic.CalculationPass.First,
                            CalculationUniqueName = calcMember.UniqueName,
                            Error = error
                        });
                    }

                    // All tuples created during a calculation are added to the tuple cache -
                    //  e.g. If you're calculating A1 = B1 + C1 for every tuple in Dim2 then you want to create a tuple for every result in Dim2 - not just the set of non-null Dim1 and non-null Dim2 tuples
                    if (calcResult.HasValue || postRollupPass)
                    {
                        // A zero result still sets the flag, so a post-rollup pass with any
                        // evaluated cell reports values.
                        Variant r = calcResult.HasValue ? calcResult : new Variant(decimal.Zero);
                        valuesInCalculations = true;
                        if (AddValueToTupleCache(postRollupPass, isRowCalc, cellCalc, ref r))
                        {
                            tuplesAddedByCalc++;
                        }
                    }
                }
            }

            return valuesInCalculations;
        }
        
        /// <summary>
        /// Drops cache rows for members of an across-axis dimension that no across column selects
        /// and no remaining calc depends on. It then consolidates away grouping dimensions that
        /// remaining calcs neither depend on nor condition on.
        /// </summary>
        private void RemoveUnrequiredDataFromTupleCache(Dimension dimensionToThinDown, List<CalculatedMember> calcOrderList, int calcIndex)
        {
            // Stored members are compared as selection members, and Distinct merges stored members
            // that share one.
            var uniqueMembers = tupleCache.UniqueMembers(dimensionToThinDown).Select(m => m.SelectionMember()).Distinct();

            // Ensure data remains for dimension members required by selections
            var selectionMembersToKeep = spec.AcrossColumnDefinitions.Select(c => c.Tuple.Elements.FirstOrDefault(e => ((Member)e).Dimension == dimensionToThinDown)).Distinct().OfType<Member>();

            var membersToDelete = new List<Member>();
            foreach (Member storedMember in uniqueMembers)
            {
                if (! selectionMembersToKeep.Any(sel => sel.Contains(storedMember, RelatedMemberVariableComparison.Exact)))
                {
                    membersToDelete.Add(storedMember);
                }
            }
            
            // Take's count is larger than what remains, so this yields every calc after the
            // current one. For example, with five calcs at index 1, Skip(2) leaves three and
            // Take(4) keeps all three.
            var remainingCalcOrders = calcOrderList.Skip(calcIndex + 1).Take(calcOrderList.Count() - calcIndex);
            var dimensionMemberTuplesToRemove = new UniqueList<Member>();
            UniqueList<TypedOlapTuple<Member>> fullTupleToRemove = new UniqueList<TypedOlapTuple<Member>>();
            
            foreach (Member member in membersToDelete)
            {
                Member selectionMem = member.SelectionMember();
                // A member still needed by any later calc keeps its rows, even though no column
                // selects it.
                if (!remainingCalcOrders.Any(rc => rc.DependsOn(member)))
                {
                    dimensionMemberTuplesToRemove.Add(selectionMem);
                    fullTupleToRemove.Add(new TypedOlapTuple<Member> {selectionMem});
                }
            }
            
            if (dimensionMemberTuplesToRemove.Any())
            {
                // Small purges remove rows in place, and larger ones rebuild the cache from the
                // rows to keep. For example, with 100 unique members, removing 10 or fewer uses
                // RemoveRowsIncludingTuples, while removing 11 rebuilds. Integer division means
                // that fewer than 10 unique members always leads to a rebuild.
                if(dimensionMemberTuplesToRemove.Count <= uniqueMembers.Count() / 10)
                {
                    logger.LogDebug($"Purging {dimensionMemberTuplesToRemove.Count()} members of {uniqueMembers.Count()} from {dimensionToThinDown.UniqueName}");
                    tupleCache.RemoveRowsIncludingTuples(fullTupleToRemove);
                }
                else
                {
                    logger.LogDebug($"Purging {dimensionMemberTuplesToRemove.Count()} members of {uniqueMembers.Count()} from {dimensionToThinDown.UniqueName} by rebuild");
                    // Rows for each kept member are gathered before Initialise, so they are read
                    // from the cache as it stood. The cache is then re-created with the same
                    // stored dimensions and refilled.
                    List<TupleValue> tupleValuesToKeep = new List<TupleValue>();
                    foreach (Member member in uniqueMembers.Except(dimensionMemberTuplesToRemove))
                    {
                        var tupleDataToKeep = tupleCache.RetrieveRowsIncludingMember(member);
                        tupleValuesToKeep.AddRange(tupleDataToKeep);
                    }
                    tupleCache.Initialise(tupleCache.StoredDimensions, spec.DownAxisDimensions);
                    tupleCache.BulkAdd(tupleValuesToKeep.ToList());
                    tupleCache.PrepareForRetrieval();
                }
            }

            // NOTE - we can't do any of these additional thinning bits if there are any calcs left to do that may require the individual tuple values and a consolidated dim
            // Any complex calcs definition we can't tell - we'd need to explore the nodes for infix expressions and work out what each symbol refers to
            var selectedDimensionsThatAreGrouping = spec.Selections.OfType<SingleDimensionSelection>().Select(s => s.Dimension).Except(spec.DimensionsInGrid);
            var tupleCacheDimensions = tupleCache.StoredDimensions;
            var intersection = selectedDimensionsThatAreGrouping.Intersect(tupleCacheDimensions);

            // Each candidate dimension is checked against every remaining calc. When none of them
            // blocks it, that dimension alone is consolidated out, and the cache is rebuilt
            // without it.
            foreach (Dimension dim in intersection)
            {
                bool canConsolidateDim = true;
                foreach (CalculatedMember remainingCalcMember in remainingCalcOrders)
                {
                    // Can't consolidate down on a dim any of the remaining calcs are dependent on
                    canConsolidateDim = canConsolidateDim && !remainingCalcMember.DependentOn.SelectMany(m => m).Select(m => m.Dimension).Contains(dim);

                    // Can't consolidate down on a dim that is used directly for conditions as it would lose the original members being selected for
                    canConsolidateDim = canConsolidateDim && !remainingCalcMember.ConditionalCalculations.SelectMany(cc => cc.Conditions).OfType<SingleDimensionSelection>().SelectMany(s => s.Dimensions).Contains(dim);
                }

                if (canConsolidateDim)
                {
                    logger.LogDebug("Purge / Consolidate entire dim " + dim.UniqueName);
                    // The consolidated rows are taken before Initialise re-creates the cache
                    // without this dimension.
                    List<TupleValue> tupleValuesToKeep = tupleCache.DatasetConsolidatedOn(dim);
                    var dimsToKeep = tupleCache.StoredDimensions.Except(new[] { dim });
                    tupleCache.Initialise(dimsToKeep, spec.DownAxisDimensions);
                    tupleCache.BulkAdd(tupleValuesToKeep);
                    tupleCache.PrepareForRetrieval();
                }
            }

            logger.LogDebug("End purge");
        }
        
        /// <summary>
        /// Every pass requires the calc to have a dimension. The post-rollup pass also checks that:
        /// the calc's dependency dimensions are stored in the cache (constant variables excepted);
        /// it depends on no injected measure; referenced calcs appear in the grid, under the rule
        /// below; and its condition dimensions are stored. Problems are collected first and thrown
        /// by kind, dimensions before measures before calcs.
        /// </summary>
        private void ValidateCanExecuteCalculation(CalculatedMember calcMember, bool postRollupPass)
        {
            if (calcMember.Dimension == null)
            {
                throw new CalculationException("Unable to determine the dimension for calculation '" + calcMember.Caption + "'.  Please check the expression is correct.  Calculation name: "
                                               + calcMember.UniqueName);
            }

            if (postRollupPass)
            {
                UniqueList<Dimension> missingDimensions = new UniqueList<Dimension>();
                UniqueList<MeasureMember> missingMeasures = new UniqueList<MeasureMember>();
                UniqueList<CalculatedMember> missingCalcMembers = new UniqueList<CalculatedMember>();

                List<MeasureMember> measuresInGrid = spec.Selections.MeasuresSelection()?.SelectedMembers.OfType<MeasureMember>().ToList();

                ParentChildHierarchy parentChildHierarchy = spec.ActiveHierarchy as ParentChildHierarchy;
                bool isParentChild = parentChildHierarchy != null;
                // A dictionary keyed on the stored dimensions serves for membership checks.
                Dictionary<Dimension, Dimension> reportDims = tupleCache.StoredDimensions.ToDictionary(d => d, d => d);

                foreach (TypedOlapTuple<Member> tuple in calcMember.ExpressionsDependentOn)
                {
                    foreach (Member tupleMem in tuple)
                    {
                        // Dimensions not on the pivot table axis - if its an injected dimension thats OK since we can redefine the missing dimensions
                        if (! reportDims.ContainsKey(tupleMem.Dimension) && ! (tupleMem is ConstantVariableMember))
                        {
                            missingDimensions.Add(tupleMem.Dimension);
                        }

                        // Any dependency on a measure in the spec's injected measures fails the
                        // post-rollup pass.
                        if (tupleMem is MeasureMember measure && spec.InjectedMeasures.Contains(measure))
                        {
                            missingMeasures.Add(measure);
                        }

                        // If the calc is present in an expression, its also possible that its NOT present in the grid
                        if (tupleMem is CalculatedMember calc && ! spec.ColumnDefinitions.Any(c => c.Tuple.Contains(calc)))
                        {
                            // Flag it as missing from the grid if...
                            bool inParentChildHierarchyAndIsntAnOrgMember = isParentChild && !parentChildHierarchy.HasMember(calc);
                            if (inParentChildHierarchyAndIsntAnOrgMember)
                            {
                                missingCalcMembers.Add(calc);
                            }
                        }
                    }
                }

                foreach (ConditionalExpression condition in calcMember.ConditionalCalculations)
                {
                    // Cast requires every condition to be a SingleDimensionSelection; any other
                    // type throws InvalidCastException.
                    foreach (SingleDimensionSelection s in condition.Conditions.Cast<SingleDimensionSelection>())
                    {
                        if (!reportDims.ContainsKey(s.Dimension))
                        {
                            missingDimensions.Add(s.Dimension);
                        }
                    }
                }

                // Only the first non-empty category is thrown, so the exception lists only that
                // kind of missing item.
                if (missingDimensions.Any())
                {
                    throw new RequiredDimensionsNotAvailableException(calcMember, missingDimensions);
                }

                if (missingMeasures.Any())
                {
                    throw new RequiredMeasuresNotAvailableException(calcMember, missingMeasures);
                }

                if (missingCalcMembers.Any())
                {
                    throw new RequiredCalculationsNotAvailableException(calcMember, missingCalcMembers);
                }
            }
        }
    
        /// <summary>
        /// Adds operands whose values come from members rather than cache rows. For a
        /// TupleValueMember, each cell gets the decimal form of the code value of its injected
        /// member on that dimension; the cell is skipped when that member is absent, a NullMember,
        /// or not convertible. A ConstantVariableMember's value is converted once and given to
        /// every cell under the member's unique name.
        /// </summary>
        private void AddTupleValueAndConstantVariableMemberOperands(CalculatedMember calcMember, CellCalculations cellCalcs)
        {
            foreach (TypedOlapTuple<Member> tuple in calcMember.ExpressionsDependentOn)
            {
                foreach (Member tupleMem in tuple)
                {
                    if (tupleMem is TupleValueMember tupleValueMember)
                    {
                        foreach (CalculationContext cellCalc in cellCalcs)
                        {
                            Member injectedMember = cellCalc.InjectionTuple.FirstOrDefault(m => m.Dimension == tupleValueMember.Dimension);
                            if (injectedMember != null && ! (injectedMember is NullMember))
                            {
                                Variant codeValue = injectedMember.CodeValue;
                                if (codeValue.TryConvert(typeof(decimal), out object codeValueAsDecimal))
                                {
                                    // The operand is stored under the member's OperandKey, so the
                                    // processor can find it next to the row-based operands.
                                    cellCalc.ValueOperands.Add(tupleValueMember.OperandKey, (decimal) codeValueAsDecimal);
                                }
                            }
                        }
                    }
                    // Simple values
                    else if (tupleMem is ConstantVariableMember constantVariableMember)
                    {
                        Variant value = constantVariableMember.Value;
                        // A constant that cannot be converted to decimal adds nothing to any cell.
                        if (value.TryConvert(typeof(decimal), out object valueAsDecimal))
                        {
                            foreach (CalculationContext cellCalc in cellCalcs)
                            {
                                cellCalc.ValueOperands.Add(constantVariableMember.UniqueName, (decimal) valueAsDecimal);
                            }
                        }
                    }
                }
            }
        }

        private bool AddValueToTupleCache(bool postRollupPass, bool isRowCalc, CalculationContext calcContext, ref Variant calcResult)
        {
            bool tupleAdded = false;

            // The result is written against the injection tuple, which carries the calc member in
            // place of the source member.
            TupleValue tupleData = new TupleValue(calcContext.InjectionTuple, calcResult);
            // A row calc, or any rollup member in the injection tuple, marks the new tuple as an
            // aggregate row.
            bool isAggregateRow = isRowCalc || calcContext.InjectionTuple.OfType<RollupMember>().Any();

            // The post-rollup pass updates the cache instead of adding to it and returns false, so
            // its tuples are not counted as added.
            if (postRollupPass)
            {
                tupleCache.Update(tupleData, isAggregateRow);
            }
            else
            {
                tupleCache.Add(tupleData, isAggregateRow);
                tupleAdded = true;
            }

            return tupleAdded;
        }
    }
}

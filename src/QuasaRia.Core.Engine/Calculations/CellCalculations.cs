/*
 * Keeps one calculation context per distinct set of members and indexes each context by its member
 * tuple, so the contexts for a queried tuple can be found. Get creates or reuses a context. A new
 * one is appended to a list, and its list position is stored as the value against the tuple in a
 * consolidating tuple cache. A key string built from sorted unique names stops duplicates. Lookups
 * ask the cache for rows including a tuple and turn each stored position back into a context. The
 * list, key dictionary and cache only grow, so stored positions stay valid.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Data;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Caching;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Calculations;

namespace QuasaRia.Core.Engine.Calculations
{
    /// <summary>
    ///     List of all cell calculations in a report, and methods for retrieving relevant cell calculations for a tuple.
    /// </summary>
    internal class CellCalculations : IEnumerable<CalculationContext>
    {
        /// <summary>
        /// Maps each registered member tuple to its context's position in cellCalcs, stored as a
        /// Variant.
        /// </summary>
        private readonly ITupleCache cellCalcIndexLookupByTuple;
        private readonly List<CalculationContext> cellCalcs;
        /// <summary>
        /// Makes Get idempotent: two member sets with the same unique names, in any order, share
        /// one context.
        /// </summary>
        private readonly Dictionary<string, CalculationContext> cellCalcsByKey = new Dictionary<string, CalculationContext>();

        /// <summary>
        ///     Creates a consolidating tuple cache over the given dimensions to index the cell calcs.
        /// </summary>
        public CellCalculations
        (
            IEnumerable<Dimension> dimensionsToStore,
            int anticipatedCalcCount = 1000
        )
        {
            // create a cache to store all cell calcs
            var tupleCache = new ConsolidatingTupleCache();
            // The same dimensions are passed as both arguments to Initialise. anticipatedCalcCount
            // below only sets the list's starting capacity; it is not a limit.
            tupleCache.Initialise(dimensionsToStore, dimensionsToStore);
            cellCalcIndexLookupByTuple = tupleCache;
            cellCalcs = new List<CalculationContext>(anticipatedCalcCount);
        }

        public CalculationContext Get (IEnumerable<Member> members)
        {
            // Stays null when members is empty, so callers get null rather than a context for an
            // empty set. members is enumerated several times, by Any, Select and the tuple
            // constructor.
            CalculationContext calcContext = null;
            if (members.Any())
            {
                // Sorting makes the key independent of member order. Selection members named "[B]"
                // then "[A]" give the key "[A][B]", the same as "[A]" then "[B]".
                var key = string.Concat(members.Select(m => m.SelectionMember().UniqueName).OrderBy(s => s));
                if (!cellCalcsByKey.TryGetValue(key, out calcContext))
                {
                    calcContext = new CalculationContext();
                    cellCalcs.Add(calcContext);
                    // Position is read after the Add, so the first context gets 0 and the second
                    // gets 1; the cache later returns this number. The tuple is built from the
                    // members as passed, while the key uses their selection members.
                    var position = cellCalcs.Count - 1;
                    var tuple = new TypedOlapTuple<Member>(members);
                    cellCalcIndexLookupByTuple.Add(new TupleValue(tuple, new Variant(position)), false);
                    cellCalcsByKey[key] = calcContext;
                }
            }

            return calcContext;
        }

        public List<CalculationContext> CellCalculationsForTuple(TypedOlapTuple<Member> tuple)
        {
            List<TupleValue> relevantCellCalcIndexes = cellCalcIndexLookupByTuple.RetrieveRowsIncludingTuple(tuple);
            var count = relevantCellCalcIndexes.Count;
            var results = new List<CalculationContext>(count + 1);
            for (var i = 0; i < count; i++)
            {
                // Each cache row's value is turned back into an index into cellCalcs. Results
                // follow the order in which the cache returns rows.
                var index = (int) relevantCellCalcIndexes[i].Value.GetValueAsInteger();
                results.Add(cellCalcs[index]);
            }

            return results;
        }

        public bool HasCellCalculationsForTuple (TypedOlapTuple<Member> tuple)
        {
            // Runs the same cache query as CellCalculationsForTuple without building the context
            // list.
            return cellCalcIndexLookupByTuple.RetrieveRowsIncludingTuple(tuple).Any();
        }

        public void FlushIndexesAndReoptimise()
        {
            // Delegates entirely to the cache; no state of this class changes here.
            cellCalcIndexLookupByTuple.PrepareForRetrieval();
        }

        public IEnumerator<CalculationContext> GetEnumerator()
        {
            // Yields contexts in the order Get created them.
            return cellCalcs.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return cellCalcs.GetEnumerator();
        }
    }
}

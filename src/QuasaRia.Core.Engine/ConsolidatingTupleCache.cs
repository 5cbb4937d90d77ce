/*
 * Wraps an inner TupleCache so that callers work with their own members, while rows are stored
 * under storage members and looked up under selection members. Initialise must run first: it
 * records the stored dimensions and builds the inner cache over their storage dimensions. The
 * two-argument form also sets the down dimensions that Add and Update require. StorageTupleValue
 * rewrites every written row, and the row's down-dimension projection is recorded in
 * DistinctDownTuples. On reads, SelectionTuple translates queries, and TranslateRows cuts returned
 * rows back to the stored dimensions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Engine.InMemory;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Caching;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Elements.Members.Hierarchies;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Sorting;

namespace QuasaRia.Core.Engine
{
    /// <summary>
    /// Clone gives the copy its own inner cache from TupleCache.Clone and its own copies of each
    /// collection field, so writing to a clone leaves this instance's collections unchanged.
    /// </summary>
    public class ConsolidatingTupleCache : ITupleCache, ICloneable

    {
        /// <summary>
        /// Incoming values are rounded half away from zero to this many places, e.g. 1.000000005
        /// becomes 1.00000001.
        /// </summary>
        public const int MaximumDecimalPlaces = 8;
        protected TupleCache tupleCache;
        /// <summary>
        /// Dimensions projected into each distinct down tuple; empty until the two-argument
        /// Initialise runs, and Add and Update throw while it is empty.
        /// </summary>
        protected HashSet<Dimension> downDimensions = new HashSet<Dimension>();
        /// <summary>
        /// The caller's dimensions in the order given; the inner cache holds their expanded storage
        /// dimensions instead.
        /// </summary>
        private List<Dimension> storedDimensions;

        /// <summary>
        /// the condition where multiple members of the same dimension are mentioned more than once casues a problem because when users
        /// enter a value they tend to enter it into the first of the multiple locations so we need to remove duplicates
        /// </summary>
        public UniqueList<TypedOlapTuple<Member>> DistinctDownTuples { get; private set; } = new UniqueList<TypedOlapTuple<Member>>();

        /// <summary>
        /// Memoises StorageMembers per incoming member, because StorageTupleValue runs for every
        /// written row.
        /// </summary>
        private Dictionary<Member, Member[]> storageMembersForMember = new Dictionary<Member, Member[]>();
        /// <summary>
        /// Set form of storedDimensions for quick membership checks in TranslateRows.
        /// </summary>
        private HashSet<Dimension> storedDimensionsSet;

        public IEnumerable<Dimension> StoredDimensions
        {
            get { return storedDimensions; }
        }

        /// <summary>
        /// Becomes false again if RemoveRowsIncludingTuples removes every recorded down tuple.
        /// </summary>
        public bool HasData => DistinctDownTuples.Any();

        /// <summary>
        /// sort down tuples for reporting
        /// </summary>
        /// <param name="comparer"></param>
        public void SortDownTuples(TupleComparer comparer)
        {
            // Only the order of DistinctDownTuples changes; stored rows are untouched.
            DistinctDownTuples.Sort(comparer);
        }

        public void Add(TupleValue tupleValue, bool aggregated)
        {
            Contract.RequiresNotNull(tupleValue, nameof(tupleValue));
            // With no down dimensions, the down tuple recorded below would contain no members.
            Contract.Requires<InvalidOperationException>(downDimensions.Any(), "The list of down dimensions have not been provided.");
            var newTuple = StorageTupleValue(tupleValue);
            tupleCache.Add(newTuple, aggregated);
            // The down tuple is taken from the converted row, so it holds storage members rather
            // than the caller's members.
            StoreDistinctDownTuple(newTuple);
        }

        /// <summary>
        /// Every row is converted and its down tuple recorded first, then the whole list goes to
        /// the inner cache in one call.
        /// </summary>
        public void BulkAdd(List<TupleValue> tupleValues)
        {
            Contract.RequiresNotNull(tupleValues, nameof(tupleValues));
            var newTupleValues = new List<TupleValue>(tupleValues.Count);
            foreach (var tupleValue in tupleValues)
            {
                var newTuple = StorageTupleValue(tupleValue);
                newTupleValues.Add(newTuple);
                StoreDistinctDownTuple(newTuple);
            }
            tupleCache.BulkAdd(newTupleValues);
        }


        public void Update(TupleValue tupleValue, bool aggregated)
        {
            Contract.RequiresNotNull(tupleValue, nameof(tupleValue));
            Contract.Requires<InvalidOperationException>(downDimensions.Any(), "The list of down dimensions have not been provided.");
            var newTuple = StorageTupleValue(tupleValue);
            tupleCache.Update(newTuple, aggregated);
            StoreDistinctDownTuple(newTuple);
        }
        
        public List<TupleValue> RetrieveRowsIncludingMember(Member member)
        {
            Contract.RequiresNotNull(member, nameof(member));
            // The inner cache is searched by selection member, and the rows it returns are
            // stripped back to the stored dimensions.
            var storageRows = tupleCache.RetrieveRowsIncludingMember(member.SelectionMember());
            return TranslateRows(storageRows);
        }

        public void RemoveRowsIncludingTuples(IEnumerable<TypedOlapTuple<Member>> tuples)
        {
            Contract.RequiresNotNull(tuples, nameof(tuples));
            // The tuples go to the inner cache as given, without selection translation.
            tupleCache.RemoveRowsIncludingTuples(tuples);
            // remove distinct down tuples
            var storedDownTuples = DistinctDownTuples.Except(tuples).ToList();
            DistinctDownTuples.Clear();
            DistinctDownTuples.AddRange(storedDownTuples);
        }

        public List<TupleValue> RetrieveRowsIncludingTuple(TypedOlapTuple<Member> tuple)
        {
            Contract.RequiresNotNull(tuple, nameof(tuple));
            // Each member is swapped for its selection member, because the inner cache is searched
            // by those.
            var searchTuple = SelectionTuple(tuple);
            var rows = tupleCache.RetrieveRowsIncludingTuple(searchTuple);
            return TranslateRows(rows);
        }

        public IEnumerable<Member> UniqueMembers(Dimension dimension)
        {
            // Passed straight through, so the members come back as the inner cache holds them,
            // untranslated.
            return tupleCache.UniqueMembers(dimension);
        }

        private void StoreDistinctDownTuple(TupleValue tupleValue)
        {
            // For each down dimension, takes the first member of the stored tuple in that
            // dimension. OfType drops the nulls left by dimensions with no member, so the tuple
            // can be shorter than the down dimension set.
            var distinctTuple = new TypedOlapTuple<Member>(
                downDimensions.Select(d => tupleValue.Tuple.FirstOrDefault(m => m.Dimension == d)).OfType<Member>());
            DistinctDownTuples.Add(distinctTuple);
        }

        public decimal? ValueForTuple(TypedOlapTuple<Member> tuple, bool includeAggregates)
        {
            // The query is translated to selection members; includeAggregates is passed on
            // unchanged.
            return tupleCache.ValueForTuple(SelectionTuple(tuple),includeAggregates);
        }

        public DataTable FullCacheDump()
        {
            DataTable storageDump = tupleCache.FullCacheDump();
            Dictionary<string, Dimension> storageDimensions =
                StoredDimensions.ToDictionary(d => d.UniqueName.RemoveSquareBrackets());

            List<int> columnsToRemove = new List<int>();
            // The last two columns are never considered for removal. Any other column whose name
            // is not a stored dimension's bracket-free unique name is removed.
            for (int i = 0; i < storageDump.Columns.Count - 2; i++)
            {
                var column = storageDump.Columns[i];
                if (!storageDimensions.ContainsKey(column.ColumnName))
                    columnsToRemove.Add(i);
            }

            // Columns are removed from the highest index down so that each removal does not shift
            // the indexes still pending. Removing 1 and then 3 in ascending order would delete
            // what was originally column 4.
            columnsToRemove.Reverse();
            foreach (var i in columnsToRemove)
            {
                storageDump.Columns.RemoveAt(i);
            }

            return storageDump;
        }

        public void Initialise(IEnumerable<Dimension> dimensionsToStore, IEnumerable<Dimension> downDimensions)
        {
            Initialise(dimensionsToStore);
            // Runs after the inner cache is built and replaces any earlier set of down dimensions.
            this.downDimensions = new HashSet<Dimension>(downDimensions);
        }

        /// <summary>
        /// Initialise the tuple cache with the dimensions and measures used to store data
        /// </summary>
        public void Initialise(IEnumerable<Dimension> dimensionsToStore)
        {
            Contract.RequiresNotNull(dimensionsToStore, nameof(dimensionsToStore));
            Contract.Requires<ArgumentException>(dimensionsToStore.Any(), "There must be at least one Dimension to store.");
            // Calling again replaces the inner cache and its rows. DistinctDownTuples and the
            // storage-member memo are kept.
            storedDimensions = dimensionsToStore.ToList();
            storedDimensionsSet = new HashSet<Dimension>(storedDimensions);
            UniqueList<Dimension> storageDimensions = new UniqueList<Dimension>();
            foreach (var dimension in dimensionsToStore)
            {
                // The storage dimensions of all stored dimensions are gathered in order to define
                // the inner cache's layout.
                storageDimensions.AddRange(dimension.StorageDimensions());
            }
            tupleCache = new TupleCache(storageDimensions);
        }

        public void PrepareForRetrieval()
        {
            tupleCache.PrepareForRetrieval();
        }

        public List<TupleValue> DatasetConsolidatedOn(Dimension consolidationDimension)
        {
            // The consolidation dimension is passed untranslated; the resulting rows are cut back
            // to the stored dimensions.
            var storageRows = tupleCache.DatasetConsolidatedOn(consolidationDimension);
            return TranslateRows(storageRows);
        }

        /// <summary>
        /// down tuples can be duplicated sometimes, so this is a mechanism for removing duplicates and returning a subset of the
        /// distinct down tuples list. 
        /// </summary>
        /// <param name="tuples"></param>
        /// <returns></returns>
        public static UniqueList<TypedOlapTuple<Member>> GenerateConsolidationDistinctDownTuplesList(IEnumerable<TypedOlapTuple<Member>> tuples)
        {
            // Each tuple's key is the comma-joined distinct selection-member unique names. For
            // example, selection names [P].[A], [P].[A], [R].[N] give the key "[P].[A], [R].[N]".
            return new UniqueList<TypedOlapTuple<Member>>(
                tuple =>
                    tuple.Select(m => m.SelectionMember().UniqueName)
                        .Distinct()
                        .JoinNonNullOrWhitespace(", "), tuples);
        }

        public object Clone()
        {
            // MemberwiseClone copies references only, so each mutable field is replaced below.
            var clone = (ConsolidatingTupleCache) MemberwiseClone();
            clone.tupleCache = (TupleCache) tupleCache.Clone();
            clone.downDimensions = new HashSet<Dimension>(downDimensions);
            clone.storageMembersForMember = new Dictionary<Member, Member[]>(storageMembersForMember);
            clone.storedDimensions = new List<Dimension>(storedDimensions);
            // Rebuilt from storedDimensions rather than copied from the existing set.
            clone.storedDimensionsSet = new HashSet<Dimension>(storedDimensions);
            clone.DistinctDownTuples = new UniqueList<TypedOlapTuple<Member>>(DistinctDownTuples);
            return clone;
        }

        private TupleValue StorageTupleValue(TupleValue tupleValue)
        {
            var newTuple = new TypedOlapTuple<Member>();
            //  some precalculations on the incoming tuple to save time. Note that these are all arrays
            // because LINQ is painfully slow sometimes! This is quite an extreme case but it is right on the critical path
            var calcMembers = tupleValue.Tuple.OfType<CalculatedMember>().ToArray();
            var rollups = tupleValue.Tuple.OfType<RollupMember>().ToArray();
            var normalMembers = tupleValue.Tuple.Except(calcMembers).Except(rollups).ToArray();

            // The first storage member seen in a dimension is kept. A rollup's storage member
            // therefore wins over a calculated or ordinary member's storage member in the same
            // dimension.
            Member[][] allMembers = {rollups, calcMembers, normalMembers};

            // Tracks the dimensions already filled in this tuple; it shadows the field of the same
            // name.
            Dictionary<Dimension, bool> storedDimensions = new Dictionary<Dimension, bool>();

            foreach (var members in allMembers)
            {
                foreach (var member in members)
                {
                    Member[] storageMembers;

                    if (!storageMembersForMember.TryGetValue(member, out storageMembers))
                    {
                        // Computed once per distinct member; later rows reuse the memoised array.
                        storageMembers = member.StorageMembers().ToArray();    // LINQ is expensive, this is executed a LOT so leave it as an array, not enumerable
                        storageMembersForMember[member] = storageMembers;
                    }

                    for (int i = 0; i < storageMembers.Length; i++)
                    {
                        Member m = storageMembers[i];
                        var dimension = m.Dimension;
                        if (!storedDimensions.ContainsKey(dimension))
                        {
                            newTuple.Add(m);
                            storedDimensions[dimension] = true;
                        }
                    }
                }
            }

            Variant value;
            if (tupleValue.Value.HasValue)
            {
                decimal initialValue = tupleValue.Value.GetValueAsDecimal();
                var roundedValue = Math.Round(initialValue, MaximumDecimalPlaces, MidpointRounding.AwayFromZero);
                value = new Variant(roundedValue);
            }
            else
            {
                // A value without HasValue is passed through unrounded.
                value = tupleValue.Value;
            }

            return new TupleValue(newTuple, value);
        }

        private TypedOlapTuple<Member> SelectionTuple(TypedOlapTuple<Member> tuple)
        {
            // Keeps the tuple's length and order, replacing each member with its selection member.
            var newTuple = new TypedOlapTuple<Member>();
            foreach (var member in tuple)
            {
                newTuple.Add(member.SelectionMember());
            }
            return newTuple;
        }


        private List<TupleValue> TranslateRows(List<TupleValue> rows)
        {

            List<TupleValue> translatedRows = new List<TupleValue>(rows.Count);
            for (int i = 0; i < rows.Count; i++)
            {
                var row = rows[i];
                var finalRow = new TupleValue(
                new TypedOlapTuple<Member>(row.Tuple.Where(m => storedDimensionsSet.Contains(m.Dimension))), row.Value);
                translatedRows.Add(finalRow);
            }
            return translatedRows;
        }
    }
}

/*
 * Stores decimal cells keyed by arrays of per-dimension integer IDs in a 1-based row list. Each
 * dimension has an inverted index that maps every positive ID to the row numbers holding it.
 * Initialise must run first, and InitialiseForIndexes must run after storing and before any
 * lookup. RetrieveRows, used by Update, Retrieve, the row queries and RemoveRows, throws on keys
 * whose length differs from the cardinality order. Removal writes markers over rows and index
 * entries instead of shrinking lists, so row numbers stay stable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using QuasaRia.Core.Data;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Tuples;

namespace QuasaRia.Core.Engine.InMemory
{
    /// <summary>
    /// A very simple storage engine which applies minor indexing to improve performance.
    /// Good for general purpose storage needs
    /// </summary>
    internal class HashingStorageEngine : ICacheStorageEngine, ICloneable
    {
        private readonly IOldLogger logger = IocContainer.Instance.Get<IOldLogger>();

        //DeletedStorageValue is a non-tuple, non-null member that is different to both the null-element that goes with a default struct value
        //as well as the NullStorageValue used throughout the system to indicate the absence of a value
        private static readonly StorageValue DeletedStorageValue = new StorageValue(null, DeletedDataIndicator, false);


        private List<string> orderedDimensionList = null;
        /// <summary>
        /// Dimension positions sorted by index list count, largest first. It stays empty until
        /// InitialiseForIndexes runs, so every lookup throws before then.
        /// </summary>
        private int[] orderedCardinality = null;
        private int columnCount;

        // Index is key = colNo, value = list of positions in the List<StorageValue> for this value
        private List<List<int>>[] index = null;
        /// <summary>
        /// Row number N (1-based) is valueData[N - 1]. Rows are only appended or overwritten, never
        /// taken out, so the numbers held in the index stay valid.
        /// </summary>
        private List<StorageValue> valueData = null;

        public const int UnspecifiedIndicator = -1;
        public const int ScopedMemberIndicator = -2;
        public const int SubtotalMemberIndicator = -3;
        /// <summary>
        /// RemoveRows writes this over row numbers in index lists, and lookups skip it because they
        /// only follow non-negative entries.
        /// </summary>
        public const int DeletedDataIndicator = -4;

        /// <summary>
        /// Resets all state: it copies the dimension names, empties the rows and builds one empty
        /// index per dimension. The cardinality array is emptied, so InitialiseForIndexes is needed
        /// again before any retrieval.
        /// </summary>
        public void Initialise(IEnumerable<string> orderedDimensionList)
        {
            logger.Debug<HashingStorageEngine>("Initialized for dimensions: " + orderedDimensionList.JoinNonNullOrWhitespace(", "));

            this.orderedDimensionList = new List<string>(orderedDimensionList);

            columnCount = this.orderedDimensionList.Count;
            orderedCardinality = new int[0];

            valueData = new List<StorageValue>();

            index = new List<List<int>>[columnCount];
            for (var d = 0; d < columnCount; d++)
            {
                index[d] = new List<List<int>>();
            }
        }

        public void Store(StorageValue value)
        {
            valueData.Add(value);
            // Read after Add, so the first row stored is row 1. Example with three dimensions and
            // an empty engine: key [2, -1, 1] becomes row 1. index[0] grows to two lists and
            // index[0][1] gets 1, position 1 is skipped, and index[2][0] gets 1.
            var rowNo = valueData.Count;
            for (var d = 0; d < columnCount; d++)
            {
                var idx = index[d];
                var cellVal = value.StorageKey[d];
                // Negative indicator values (-1, -2, -3) are not indexed. Each member ID N lives in
                // index[d][N-1]; IDs that skip ahead (an ID given out but never stored) get the
                // missing lists added first.
                if (cellVal >= 0)
                {
                    while (idx.Count < cellVal)
                    {
                        idx.Add(new List<int>());
                    }

                    idx[cellVal - 1].Add(rowNo);
                }
            }
        }

        public void Store(IEnumerable<StorageValue> values)
        {
            foreach (var value in values)
            {
                Store(value);
            }
        }

        /// <summary>
        /// Looks up rows by the value's own key. No match appends the value, one match replaces
        /// that row in place without changing the index, and more than one throws. Negative key
        /// entries act as wildcards in the lookup, which is how several rows can match.
        /// </summary>
        public void Update(StorageValue value)
        {
            var existingRows = RetrieveRows(value.StorageKey);
            if (existingRows.Count == 0)
            {
                Store(value);
            }
            else if (existingRows.Count == 1)
            {
                valueData[existingRows[0] - 1] = value;
            }
            else
            {
                throw new TupleCacheException("Update value hit multiple rows");
            }
        }

        /// <summary>
        /// Returns the sum of the matching rows' values. It returns null, not zero, when nothing
        /// matches, including when every match is aggregated and aggregates are excluded.
        /// </summary>
        public decimal? Retrieve(int[] retrievalKey, bool includeAggregates)
        {
            IEnumerable<int> results = RetrieveRows(retrievalKey);
            if (!includeAggregates)
            {
                results = results.Where(r => !valueData[r - 1].Aggregated);
            }

            decimal? retVal = null;
            if (results.Any())
            {
                retVal = results.Sum(rr => valueData[rr - 1].Value);
            }

            return retVal;
        }

        public List<T> RetrieveRowsIncluding<T>(int[] retrievalKey, Func<StorageValue, T> translationFunction)
        {
            var rowIDs = RetrieveRows(retrievalKey);
            var results = new List<T>(rowIDs.Count);
            for (var i = 0; i < rowIDs.Count; i++)
            {
                results.Add(translationFunction(valueData[rowIDs[i] - 1]));
            }

            return results;
        }

        /// <summary>
        /// Keeps a key-matched row only if, for every dimension position in keyListByDimIndex, the
        /// row's key value is in that position's list. An empty dictionary keeps every match, and
        /// an empty list for a position keeps none.
        /// </summary>
        public List<T> RetrieveRowsInScope<T>(
            int[] retrievalKey,
            Dictionary<int, List<int>> keyListByDimIndex,
            Func<StorageValue, T> translationFunction)
        {
            var rowIDs = RetrieveRows(retrievalKey);
            var indexes = keyListByDimIndex.Keys.ToArray();
            var results = new List<T>(rowIDs.Count);
            for (var i = 0; i < rowIDs.Count; i++)
            {
                var useValue = true;
                var ksval = valueData[rowIDs[i] - 1].StorageKey;
                for (var j = 0; j < indexes.Length && useValue; j++)
                {
                    useValue = keyListByDimIndex[indexes[j]].Contains(ksval[indexes[j]]);
                }

                if (useValue)
                {
                    results.Add(translationFunction(valueData[rowIDs[i] - 1]));
                }
            }

            return results;
        }

        /// <summary>
        /// Builds a string table with one column per dimension (square brackets removed), then
        /// Aggregated and Value. Each live row's translation must be a TupleValue whose member
        /// dimensions name existing columns, or a KeyNotFoundException is thrown. Dimensions a
        /// tuple lacks are left DBNull.
        /// </summary>
        public DataTable FullCacheDump<T>(Func<StorageValue, T> translationFunction)
        {
            var result = new DataTable("TupleCacheContents");
            var columnIndexes = new Dictionary<string, int>();
            for (var i = 0; i < orderedDimensionList.Count; i++)
            {
                var fieldName = NameUtils.RemoveSquareBrackets(orderedDimensionList[i]);
                columnIndexes[fieldName] = i;
                result.Columns.Add(fieldName, typeof (string));
            }

            result.Columns.Add("Aggregated", typeof (string));
            result.Columns.Add("Value", typeof (string));

            var columnCount = result.Columns.Count;
            //create and call anonymous function now to add each entry
            Func<StorageValue, T> f = sv =>
            {
                var tuple = translationFunction(sv);
                var tv = tuple as TupleValue;
                var tupleCount = tv.Tuple.Count;
                var row = result.NewRow();
                for (var i = 0; i < tupleCount; i++)
                {
                    var m = tv.Tuple[i];
                    var memberDimension = NameUtils.RemoveSquareBrackets(m.Dimension.UniqueName);
                    int colNum;
                    if (columnIndexes.TryGetValue(memberDimension, out colNum))
                    {
                        row[colNum] = m.UniqueName;
                    }
                    else
                    {
                        throw new KeyNotFoundException(
                            "Cannot find dimension '" + memberDimension
                            + "' in the columnIndexes dictionary.  Available Values: "
                            + columnIndexes.Keys.JoinNonNullOrWhitespace(", "));
                    }
                }

                row[columnCount - 2] = new Variant(sv.Aggregated).ToString();
                row[columnCount - 1] = sv.Value.ToString();

                result.Rows.Add(row);
                return tuple;
            };

            // Deleted rows share DeletedStorageValue's null key and are left out, as RetrieveRows
            // leaves them out.
            foreach (var value in valueData.Where(v => v.StorageKey != DeletedStorageValue.StorageKey))
            {
                f(value);
            }
            return result;
        }

        /// <summary>
        /// Example: index list counts [3, 10, 1] give the order [1, 0, 2]. OrderByDescending is
        /// stable, so ties keep dimension order. The counts are taken at call time and are not
        /// refreshed by later stores.
        /// </summary>
        public void InitialiseForIndexes()
        {
            //the resulting cardinality array is used in retrieval to speed up processing by the dimensions which have
            //the most index remaining

            var indexCounts = new List<KeyValuePair<int, int>>(index.Length);
            for (var d = 0; d < index.Length; d++)
            {
                var c = index[d].Count;
                indexCounts.Add(new KeyValuePair<int, int>(d, c));
            }

            orderedCardinality = indexCounts.OrderByDescending(d => d.Value).Select(d => d.Key).ToArray();
        }

        /// <summary>
        /// A key may match several rows, since negative entries are wildcards. Each matched row's
        /// number is overwritten with the deleted marker in every index list holding it, and the
        /// row becomes DeletedStorageValue. Lookups and dumps then skip it while other row numbers
        /// stay unchanged.
        /// </summary>
        public void RemoveRows(IEnumerable<int[]> rowKeysToRemove)
        {
            foreach (var key in rowKeysToRemove)
            {
                var rows = RetrieveRows(key);
                foreach (var row in rows)
                {
                    //remove the values from the relevant indexes as well
                    var storageKey = valueData[row - 1].StorageKey;
                    for (var i = 0; i < storageKey.Length; i++)
                    {
                        var colValueIdx = storageKey[i];
                        if (colValueIdx >= 0)
                        {
                            var list = index[i][colValueIdx - 1];
                            list[list.IndexOf(row)] = DeletedDataIndicator;
                        }
                    }

                    valueData[row - 1] = DeletedStorageValue;
                }
            }
        }

        /// <summary>
        /// Returns 1-based row numbers. The first dimension in cardinality order with a positive
        /// key ID supplies one index list as candidates, and each candidate is checked against the
        /// whole key. If no entry is positive, every row not deleted is returned without checking
        /// the key.
        /// </summary>
        private List<int> RetrieveRows(int[] retrievalKey)
        {
            var results = new List<int>();
            var indexedSearch = false;
            if (orderedCardinality.Length != retrievalKey.Length)
                throw new TupleCacheException(
                    $"Retrieval Key length {retrievalKey.Length} doesn't match cardinality {orderedCardinality.Length}. Call InitialiseForIndexes.");

            for (var ocNo = 0; !indexedSearch && ocNo < orderedCardinality.Length; ocNo++)
            {
                var columnNumber = orderedCardinality[ocNo];
                var targetValueID = retrievalKey[columnNumber];
                if (targetValueID > 0)
                {
                    indexedSearch = true;
                    var targetValue = targetValueID - 1;
                    var cols = index[columnNumber];
                    // An ID past the end of this index was never stored in that position, so the
                    // result stays empty.
                    if (targetValue < cols.Count)
                    {
                        var matchingRows = cols[targetValue];
                        for (var valuesIdx = 0; valuesIdx < matchingRows.Count; valuesIdx++)
                        {
                            var mr = matchingRows[valuesIdx];
                            if (mr >= 0)
                            {
                                //test all explicit members throughout this list
                                var valueKey = valueData[mr - 1].StorageKey;
                                var satisfiesAll = true;
                                for (var i = 0; i < retrievalKey.Length && satisfiesAll; i++)
                                {
                                    var rv = retrievalKey[i];
                                    var isValueID = valueKey[i];
                                    // Example: key [-1, 3] matches row keys [5, 3] and [7, 3] but
                                    // not [5, 4].
                                    satisfiesAll = rv < 0 || rv == isValueID;
                                }

                                if (satisfiesAll)
                                {
                                    results.Add(mr);
                                }
                            }
                        }
                    }
                }
            }

            if (!indexedSearch)
            {
                results = new List<int>(valueData.Count);
                for (var i = 1; i <= valueData.Count; i++)
                {
                    if (valueData[i - 1].StorageKey != DeletedStorageValue.StorageKey)
                    {
                        results.Add(i);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Rebuilds the row list and every index list, so stores and removals on the clone leave
        /// the original untouched. Key arrays, the dimension list and the cardinality array are
        /// still shared with the original.
        /// </summary>
        public object Clone()
        {
            var retVal = (HashingStorageEngine) MemberwiseClone();
            //deep copy of collections
            retVal.valueData =
                new List<StorageValue>(valueData.Select(vd =>
                    new StorageValue(vd.StorageKey, vd.Value, vd.Aggregated)));

            retVal.index = index.Select(outerList => outerList.Select(innerList => new List<int>(innerList)).ToList())
                .ToArray();

            return retVal;
        }
    }
}

using System.Collections.Generic;
using System.Data;

using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Tuples;

namespace QuasaRia.Core.Olap.Caching
{
    /// <summary>
    /// Cached tuple values across stored dimensions; clones must be usable independently.
    /// </summary>
    public interface ITupleCache: System.ICloneable
    {
        IEnumerable<Dimension> StoredDimensions { get; }
        /// <summary>
        /// The aggregated flag marks rows that ValueForTuple can leave out when includeAggregates
        /// is false.
        /// </summary>
        void Add(TupleValue tupleValue, bool aggregated);
        void BulkAdd(List<TupleValue> tupleValues);

        /// <summary>
        ///     Prepares the tuple cache for having tuple values retrieved. There is an expensive step which
        ///     is logically part of the filling of the cache, but this method is made public
        ///     for times when we want to avoid rechecking the required pre-fill logic for known
        ///     fills industrious developers.
        /// </summary>
        /// <remarks>
        ///     Since all call sites either call it implicitly through a Retrieve method or call it explicitly
        ///     this is described as part of the specification, but alternative implementations to the ValueForTuple
        ///     method is not meant to satisfy the contract here.
        /// </remarks>
        void PrepareForRetrieval();

        List<TupleValue> RetrieveRowsIncludingMember(Member member);
        List<TupleValue> RetrieveRowsIncludingTuple(TypedOlapTuple<Member> tuple);
        IEnumerable<Member> UniqueMembers(Dimension dimension);

        void Update(TupleValue tupleValue, bool aggregated);
        /// <summary>
        /// Returns null when no value is cached for the tuple.
        /// </summary>
        decimal? ValueForTuple(TypedOlapTuple<Member> tuple, bool includeAggregates);

        /// <summary>
        /// Removes every row that contains any of the given tuples.
        /// </summary>
        void RemoveRowsIncludingTuples(IEnumerable<TypedOlapTuple<Member>> tuples);

        /// <summary>
        ///     Stateless method to return all rows in the cache, no decoding etc
        /// </summary>
        System.Data.DataTable FullCacheDump();
    }
}

/*
 * Stores decimal values for OLAP member tuples and reads them back, including rollups and scoped
 * selections. Each member gets an integer ID, and each tuple becomes an int key with one slot per
 * stored dimension, in construction order; that key is what the storage engine sees. memberToID
 * and idToMember translate in both directions, and membersByDimension records members that have
 * stored values, so scoped and rollup members can be expanded into lists of concrete IDs. IDs are
 * only created when values are added or updated, so lookups involving members never stored return
 * null or an empty list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using QuasaRia.Core.Collections.Dictionaries;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap.Caching;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members.Scoped;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Elements.Tuples;
using Microsoft.Extensions.Logging;

namespace QuasaRia.Core.Engine.InMemory
{
    public class TupleCache : ITupleCache, ICloneable
	{
		public IEnumerable<Dimension> StoredDimensions { get; private set; }
		/// <summary>
		/// The three negative markers are not member IDs: MemberFromRow treats any negative slot as
		/// having no member.
		/// </summary>
		public const int UnspecifiedIndicator = -1;
		public const int ScopedMemberIndicator = -2;
		public const int SubtotalMemberIndicator = -3;

		/// <summary>
		/// Slot order follows the enumeration order of dimensionsToStore, and the engine is
		/// initialised with the same order. Two dimensions sharing a UniqueName make Dictionary.Add
		/// throw ArgumentException.
		/// </summary>
		public TupleCache(IEnumerable<Dimension> dimensionsToStore)
		{
			Contract.RequiresNotNull(dimensionsToStore, nameof(dimensionsToStore));
			Contract.Requires<ArgumentException>(dimensionsToStore.Any(), "The tuple cache must have at least one dimension to store.");

			logger.LogTraceOnly("Storing dimensions: {dimensions}", () => dimensionsToStore.Select(d => d.Name).JoinNonNullOrWhitespace(", "));

			this.StoredDimensions = dimensionsToStore;
			this.memberToID = new Dictionary<Member, int>();
			this.idToMember = new Dictionary<Tuple<int, int>, Member>();
			this.idGenerator = new IDGenerator();
			this.membersByDimension = new MultiValueDictionary<Dimension, Member>();
			this.orderedDimKeys = new List<Dimension>();

			var i = 0;
			var dimToKeyIndex = new Dictionary<string, int>();
			foreach (var d in this.StoredDimensions)
			{
				dimToKeyIndex.Add(d.UniqueName, i);
				this.orderedDimKeys.Add(d);
				i++;
			}

			this.dimToKeyIndex = new ReadOnlyDictionary<string, int>(dimToKeyIndex);
			this.cacheStoreEngine = new HashingStorageEngine();
			this.cacheStoreEngine.Initialise(this.orderedDimKeys.Select(d => d.UniqueName));
		}

		/// <summary>
		/// Values without HasValue are silently ignored, so they neither get stored nor register
		/// their members in membersByDimension.
		/// </summary>
		public void Add(TupleValue tupleValue, bool aggregated)
		{
			var value = tupleValue.Value;
			if (value.HasValue)
			{
				var dv = value.GetValueAsDecimal();
				var storeValue = new StorageValue(CreateStorageEngineKey(tupleValue.Tuple), dv, aggregated);
				logger.LogTraceOnly("Storing Members: ({MemberList}), Value: {DecimalValue}, Aggregated: {Aggregated}.", () => tupleValue.Tuple.Select(t => t.UniqueName).JoinNonNullOrWhitespace(", "), () => dv, () => aggregated);
				cacheStoreEngine.Store(storeValue);
				foreach (var m in tupleValue.Tuple)
				{
					membersByDimension.Add(
						m.Dimension,
						m);
				}
			}
		}

		/// <summary>
		/// Builds all storage values first and hands them to the engine in one Store call; unlike
		/// Add, every row is stored as not aggregated.
		/// </summary>
		public void BulkAdd(List<TupleValue> tupleValues)
		{
			var storeValues = new List<StorageValue>(tupleValues.Count);
			foreach (var tupleValue in tupleValues)
			{
				var value = tupleValue.Value;
				if (value.HasValue)
				{
					var dv = value.GetValueAsDecimal();
					var storeValue = new StorageValue(CreateStorageEngineKey(tupleValue.Tuple), dv, false);
					storeValues.Add(storeValue);
					foreach (var m in tupleValue.Tuple)
					{
						membersByDimension.Add(
							m.Dimension,
							m);
					}
				}
			}
			cacheStoreEngine.Store(storeValues);
		}

		/// <summary>
		/// Can still assign new member IDs through CreateStorageEngineKey, even though it passes
		/// the row to the engine's Update rather than Store.
		/// </summary>
		public void Update(TupleValue tupleValue, bool aggregated)
		{
			var value = tupleValue.Value;
			if (value.HasValue)
			{
				var dv = value.GetValueAsDecimal();
				var storeValue = new StorageValue(CreateStorageEngineKey(tupleValue.Tuple), dv, aggregated);
				cacheStoreEngine.Update(storeValue);
			}
		}

		/// <summary>
		/// Slots for dimensions missing from the tuple stay -1. A member that never got an ID makes
		/// the result null straight away; a member whose dimension is not stored makes the
		/// dimToKeyIndex indexer throw KeyNotFoundException.
		/// </summary>
		public decimal? ValueForTuple(TypedOlapTuple<Member> tuple, bool includeAggregates)
		{
			var retrievalKey = CreateBlankStorageEngineKey();
			foreach (var m in tuple)
			{
				int memberKey;
				if (!this.memberToID.TryGetValue(m, out memberKey))
				{
					return null;
				}

				var colname = m.Dimension.UniqueName;
				retrievalKey[this.dimToKeyIndex[colname]] = memberKey;
			}
			return cacheStoreEngine.Retrieve(retrievalKey, includeAggregates);
		}

        public void PrepareForRetrieval()
        {
			this.cacheStoreEngine.InitialiseForIndexes();
        }

		/// <summary>
		/// Every storage dimension of consolidationDimension must be a stored dimension, otherwise
		/// IndexOf gives -1 and RemoveAt throws.
		/// </summary>
		public List<TupleValue> DatasetConsolidatedOn(Dimension consolidationDimension)
		{
			var dimensionKeysToRemove = consolidationDimension.StorageDimensions();
			var dimensionsToRemoveIndexes = new List<int>(dimensionKeysToRemove.Count());
			foreach (var d in dimensionKeysToRemove)
			{
				dimensionsToRemoveIndexes.Add(this.orderedDimKeys.IndexOf(d));
			}
			// Indexes are removed from highest to lowest so earlier removals do not shift later
			// ones. With indexes [1, 3], removing 3 then 1 works; removing 1 first would move the
			// old slot 3 to 2.
			dimensionsToRemoveIndexes.Sort();
			dimensionsToRemoveIndexes.Reverse();

			var rollupDictionary = new Dictionary<TypedOlapTuple<Member>, Variant>();

			var blankMemberKey = CreateBlankStorageEngineKey();

			// FixedWidthTranslateRow keeps one tuple entry per stored dimension, filling empty
			// slots with label members, so the positional RemoveAt indexes line up in every row.
			var rows = cacheStoreEngine.RetrieveRowsIncluding(blankMemberKey, FixedWidthTranslateRow);
			foreach (var row in rows)
			{
				foreach (var i in dimensionsToRemoveIndexes)
				{
					// This is a List, so this is an O(n) operation, meaning this entire
					// algorithm is a top candidate for optimisation.
					row.Tuple.RemoveAt(i);
				}
				Variant currentValue;
				// Rows whose remaining members are equal collapse into one entry, and their values
				// are summed with Variant addition.
				if (rollupDictionary.TryGetValue(row.Tuple, out currentValue))
				{
					rollupDictionary[row.Tuple] = currentValue + row.Value;
				}
				else
				{
					rollupDictionary[row.Tuple] = row.Value; // remember that the dictionary holds mutable objects
				}
			}

			var rollupRows = new List<TupleValue>(rollupDictionary.Keys.Count);
			foreach (var tupleKey in rollupDictionary.Keys)
			{
				// we exclude labels
				var columnMembers = new TypedOlapTuple<Member>(tupleKey.Where(e => !(e is LabelMember)));
				rollupRows.Add(new TupleValue(columnMembers, rollupDictionary[tupleKey]));
			}

			return rollupRows;
		}

		/// <summary>
		/// Scoped members go through the tuple path, which expands them into matching member IDs.
		/// Plain members that never got an ID give an empty list.
		/// </summary>
		public List<TupleValue> RetrieveRowsIncludingMember(Member member)
        {
			var results = new List<TupleValue>();

			var sm = member as ScopedMember;
			if (sm != null)
			{
				var sTuple = new TypedOlapTuple<Member>{sm};
				results = RetrieveRowsIncludingTuple(sTuple);
			}
			else
			{
				var colname = member.Dimension.UniqueName;
				var idx = this.dimToKeyIndex[colname];

				int memberId;
				if (this.memberToID.TryGetValue(member, out memberId))
				{
					var retrievalKey = CreateBlankStorageEngineKey();
					retrievalKey[idx] = memberId;
					results = this.cacheStoreEngine.RetrieveRowsIncluding(retrievalKey, TranslateRow);
				}
			}

			return results;
		}

		public List<TupleValue> RetrieveRowsIncludingTuple(TypedOlapTuple<Member> tuple)
		{
			var results = new List<TupleValue>();

			// A lone plain member takes the single-slot path. Scoped and row-rollup members need
			// the marker handling below.
			if (tuple.Count() == 1 && !(tuple.First() is ScopedMember || tuple.First() is RowRollupMember))
			{
				results = RetrieveRowsIncludingMember(tuple.First());
			}
			else
			{
				var retrievalKey = this.CreateBlankStorageEngineKey();
				var fetchedKeys = FillStorageEngineKey(tuple, retrievalKey);

				// If any plain member has no ID, no row can match, so the empty list is returned.
				if (fetchedKeys)
				{
					// A key with no markers can be matched directly. Otherwise the scoped path
					// expands each marker slot into a list of allowed IDs.
					if (retrievalKey.All(k => k != ScopedMemberIndicator && k != SubtotalMemberIndicator))
					{
						results = cacheStoreEngine.RetrieveRowsIncluding(retrievalKey, TranslateRow);
					}
					else
					{
						results = RetrieveScopedTupleRows(tuple, retrievalKey);
					}
				}
			}

			return results;
		}

		/// <summary>
		/// Tuples with an unknown plain member are skipped. The rest are passed on together in one
		/// RemoveRows call, and scoped or rollup markers stay in their keys.
		/// </summary>
		public void RemoveRowsIncludingTuples(IEnumerable<TypedOlapTuple<Member>> tuples)
		{
			var keysToRemove = new List<int[]>();
			foreach (var tuple in tuples)
			{
				var retrievalKey = CreateBlankStorageEngineKey();
				var keys = FillStorageEngineKey(tuple, retrievalKey);

				if (keys)
				{
					keysToRemove.Add(retrievalKey);
				}
			}

			this.cacheStoreEngine.RemoveRows(keysToRemove);
		}

		/// <summary>
		/// Only includes members that have been assigned an ID.
		/// </summary>
		public IEnumerable<Member> UniqueMembers(Dimension dimension)
        {
			return this.memberToID.Keys.Where(m => m.Dimension == dimension);
		}

		public DataTable FullCacheDump()
		{
			return cacheStoreEngine.FullCacheDump(TranslateRow);
		}

		/// <summary>
		/// The dictionaries, lists, ID generator and engine are copied so that adding to the clone
		/// does not change this cache. The Member and Dimension objects themselves, and the logger,
		/// stay shared.
		/// </summary>
		public object Clone()
		{
			var clone = (TupleCache)MemberwiseClone();

			clone.memberToID = new Dictionary<Member, int>(this.memberToID);
			clone.idToMember = new Dictionary<Tuple<int, int>, Member>(this.idToMember);
			clone.cacheStoreEngine = (ICacheStorageEngine)cacheStoreEngine.Clone();
			clone.idGenerator = (IDGenerator)this.idGenerator.Clone();
			clone.dimToKeyIndex = new ReadOnlyDictionary<string, int>(this.dimToKeyIndex);
			clone.orderedDimKeys = new List<Dimension>(this.orderedDimKeys);
			clone.membersByDimension = new MultiValueDictionary<Dimension, Member>(this.membersByDimension);
			clone.StoredDimensions = new List<Dimension>(StoredDimensions);
			return clone;
		}

		/// <summary>
		/// Returns an empty list when the member's dimension is not stored.
		/// </summary>
		private List<int> RetrieveScopedMemberKeys(ScopedMember member)
		{
			var retrievalKeys = new List<int>();
			var colname = member.Dimension.UniqueName;
			if (this.dimToKeyIndex.ContainsKey(colname))
			{
				// Keeps the stored members of this dimension that the scoped member contains,
				// comparing the member itself, then its effective member.
				foreach (var cacheMember in this.membersByDimension[member.Dimension].Where(k => member.Contains(k, RelatedMemberVariableComparison.Both)))
				{
					retrievalKeys.Add(this.memberToID[cacheMember]);
				}
			}
			return retrievalKeys;
		}

		/// <summary>
		/// Splits the unique name at its last '['. For "[D].[X]" the prefix is "[D]." and the
		/// suffix is "[X]", so "[D].[A].[X]" matches. A name containing "&lt;Asterisk&gt;" keeps
		/// every member of the dimension. Only RollupMember instances contribute IDs.
		/// </summary>
		private List<int> RetrieveRowRollupMemberKeys(RowRollupMember member)
		{
			var retrievalKeys = new List<int>();
			var uniqueName = member.UniqueName;
			var index = uniqueName.LastIndexOf('[');
			var colname = member.Dimension.UniqueName;
			if (this.dimToKeyIndex.ContainsKey(colname))
			{
				var uniqueMembers = this.membersByDimension[member.Dimension];

				var filteredMembers = uniqueMembers;
				if (!member.UniqueName.Contains("<Asterisk>"))
				{
					filteredMembers = uniqueMembers.Where(k => k.UniqueName.StartsWith(uniqueName.Substring(0, index)) && k.UniqueName.EndsWith(uniqueName.Substring(index)));
				}

				foreach (var cacheMember in filteredMembers)
				{
					var rollupMember = cacheMember as RollupMember;
					if (rollupMember != null)
					{
						retrievalKeys.Add(this.memberToID[cacheMember]);
					}
				}
			}
			return retrievalKeys;
		}

		/// <summary>
		/// Maps each marker slot's dimension index to its allowed IDs. If a dimension holds both a
		/// scoped and a row-rollup member, the rollup list assigned later overwrites the scoped
		/// one.
		/// </summary>
		private List<TupleValue> RetrieveScopedTupleRows(TypedOlapTuple<Member> tuple, int[] initialStorageKey)
		{
			var scopedMembers = tuple.OfType<ScopedMember>();
			var keylistByDimIndex = new Dictionary<int, List<int>>();
			foreach (var member in scopedMembers)
			{
				int key;
				if (this.dimToKeyIndex.TryGetValue(member.Dimension.UniqueName, out key))
				{
					keylistByDimIndex[key] = RetrieveScopedMemberKeys(member);
				}
				else
				{
					throw new TupleCacheException("Cannot find dimension " + member.Dimension.UniqueName + " in the report results. There may be an active calculation based on a dimension which has been removed or hidden.");
				}
			}

			var members = tuple.OfType<RowRollupMember>();
			foreach (var member in members)
			{
				int key;
				if (this.dimToKeyIndex.TryGetValue(member.Dimension.UniqueName, out key))
				{
					keylistByDimIndex[key] = RetrieveRowRollupMemberKeys(member);
				}
				else
				{
					throw new TupleCacheException("Cannot find dimension " + member.Dimension.UniqueName + " in the report results. There may be an active calculation based on a dimension which has been removed or hidden.");
				}
			}

			return this.cacheStoreEngine.RetrieveRowsInScope(initialStorageKey, keylistByDimIndex, this.TranslateRow);
		}

		/// <summary>
		/// For three stored dimensions this returns [-1, -1, -1].
		/// </summary>
		private int[] CreateBlankStorageEngineKey()
		{
			var retrievalKey = new int[this.dimToKeyIndex.Count];
			for (int i = 0; i < this.dimToKeyIndex.Count; i++)
			{
				retrievalKey[i] = UnspecifiedIndicator;
			}
			return retrievalKey;
		}

		/// <summary>
		/// New members receive an ID from idGenerator. idToMember is keyed by (ID, dimension
		/// index), so MemberFromRow resolves an ID in the context of its slot. With dimensions A
		/// and B, a tuple holding only a B member yields [-1, id].
		/// </summary>
		private int[] CreateStorageEngineKey(TypedOlapTuple<Member> tuple)
		{
			var retrievalKey = this.CreateBlankStorageEngineKey();
			foreach (var m in tuple)
			{
				var colname = m.Dimension.UniqueName;
				int memberKey;
				if (!this.memberToID.TryGetValue(m, out memberKey))
				{
					memberKey = this.idGenerator.IDFor(m);
					this.memberToID[m] = memberKey;
					if (!this.dimToKeyIndex.ContainsKey(colname))
					{
						throw new TupleCacheException("The dimension " + colname + " is not included in the report either across or as a column");
					}
					var k = Tuple.Create(memberKey, this.dimToKeyIndex[colname]);
					this.idToMember[k] = m;
				}
				retrievalKey[this.dimToKeyIndex[colname]] = memberKey;
			}
			return retrievalKey;
		}

		/// <summary>
		/// Keeps going after an unknown member so that every other slot is still filled. Only the
		/// returned flag reports the failure.
		/// </summary>
		private bool FillStorageEngineKey(TypedOlapTuple<Member> tuple, int[] retrievalKey)
		{
			var fetchedKeys = true;
			foreach (var m in tuple)
			{
				var colname = m.Dimension.UniqueName;
				var index = this.dimToKeyIndex[colname];
				if (m is ScopedMember)
				{
					retrievalKey[index] = ScopedMemberIndicator;
				}
				else if (m is RowRollupMember)
				{
					retrievalKey[index] = SubtotalMemberIndicator;
				}
				else
				{
					int memberKey;
					if (this.memberToID.TryGetValue(m, out memberKey))
					{
						retrievalKey[index] = memberKey;
					}
					else
					{
						fetchedKeys = false;
					}
				}
			}
			return fetchedKeys;
		}

		/// <summary>
		/// A negative slot, either unspecified or a marker, yields null.
		/// </summary>
		private Member MemberFromRow(int[] row, int dimIndex)
		{
			Member result = null;
			var id = row[dimIndex];
			if (id >= 0)
			{
				var key = Tuple.Create(id, dimIndex);
				result = this.idToMember[key];
			}
			return result;
		}

		/// <summary>
		/// Empty slots are dropped, so the resulting tuple can be shorter than the number of stored
		/// dimensions.
		/// </summary>
		private TupleValue TranslateRow(QuasaRia.Core.Engine.InMemory.StorageValue row)
		{
			var newTV = new TupleValue();
			var members = new List<Member>(row.StorageKey.Length);
			for (int i = 0; i < row.StorageKey.Length; i++)
			{
				var m = MemberFromRow(row.StorageKey, i);
				if (m != null)
				{
					members.Add(m);
				}
			}
			newTV.Tuple.AddRange(members);
			newTV.Value = new Variant(row.Value);
			return newTV;
		}

		/// <summary>
		/// Empty slots get a placeholder label member, so the tuple has one entry per stored
		/// dimension in slot order.
		/// </summary>
		private TupleValue FixedWidthTranslateRow(QuasaRia.Core.Engine.InMemory.StorageValue row)
		{
			var newTV = new TupleValue();
			for (int i = 0; i < row.StorageKey.Length; i++)
			{
				var m = MemberFromRow(row.StorageKey, i);
				if (m == null)
				{
					m = MemberUtils.CreateLabelMember(this.orderedDimKeys[i], "_fc_cachepurgenullitem");
				}
				newTV.Tuple.Add(m);
			}
			newTV.Value = new Variant(row.Value);
			return newTV;
		}

		/// <summary>
		/// Each instance resolves its logger from the IoC container when it is constructed.
		/// </summary>
		protected ILogger<TupleCache> logger = IocContainer.Instance.Get<ILogger<TupleCache>>();
		private Dictionary<Member, int> memberToID;
		private Dictionary<Tuple<int, int>, Member> idToMember;
		private ICacheStorageEngine cacheStoreEngine;
		private IDGenerator idGenerator;
		private ReadOnlyDictionary<string, int> dimToKeyIndex;
		private List<Dimension> orderedDimKeys;
		private MultiValueDictionary<Dimension, Member> membersByDimension;
    }
}

/*
 * Declares the contract TupleCache uses for its backing row store: rows are StorageValue items
 * keyed by an int array with one slot per dimension, in the order passed to Initialise, and
 * retrievals map matching rows through a caller-supplied translation function.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace QuasaRia.Core.Engine.InMemory
{
	interface ICacheStorageEngine : ICloneable
	{
		void Initialise(IEnumerable<string> orderedDimensionList);
		void Store(StorageValue value);
		void Store(IEnumerable<StorageValue> values);
		void Update(StorageValue value);
		decimal? Retrieve(int[] retrievalKey, bool includeAggregates);
		List<T> RetrieveRowsIncluding<T>(int[] retrievalKey, Func<StorageValue, T> translationFunction);
		List<T> RetrieveRowsInScope<T>(int[] retrievalKey, Dictionary<int, List<int>> keyListByDimIndex, Func<StorageValue, T> translationFunction);
		DataTable FullCacheDump<T>(Func<StorageValue, T> translationFunction);

		void InitialiseForIndexes();
		void RemoveRows(IEnumerable<int[]> rowsToRemove);
	}
}

namespace QuasaRia.Core.Extensions
{
	using QuasaRia.Core.Contracts;
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public static class IEnumerable
	{
		/// <summary>
		/// A null action throws only once the collection yields its first item.
		/// </summary>
		public static void ForEach<T>(this IEnumerable<T> collection, Action<T> action)
		{
			Contract.RequiresNotNull(collection, nameof(collection));

			foreach (var item in collection)
			{
				action.Invoke(item);
			}
		}

		/// <summary>
		/// Check if an IEnumerable is equal to eachother on each item in the list,
		/// regardless of the order of the item in the list.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="first"></param>
		/// <param name="second"></param>
		/// <returns></returns>
		public static bool AreEquivalentRegardlessOfOrder<T>(this IEnumerable<T> first, IEnumerable<T> second) where T : IComparable
		{
			// Duplicates count: {1,1,2} is not equivalent to {1,2,2}. Both sequences are fully
			// sorted, and a null input throws.
			return first.OrderBy(f => f).SequenceEqual(second.OrderBy(s => s));
		}

		/// <summary>
		/// Converts a IEnumerable to a dictionary using the give keySelector. If the key already exists then it will be overwritten.
		/// </summary>
		/// <typeparam name="TSource"></typeparam>
		/// <typeparam name="TKey"></typeparam>
		/// <param name="source"></param>
		/// <param name="keySelector"></param>
		/// <returns></returns>
		public static Dictionary<TKey, TSource> ToUniqueDictionary<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
		{
			// On duplicate keys the later item wins, where ToDictionary would throw. A null key
			// still throws.
			var dictionary = new Dictionary<TKey, TSource>();
			foreach (var item in source)
			{
				dictionary[keySelector.Invoke(item)] = item;
			}
			return dictionary;
		}

		/// <summary>
		/// Converts a IEnumerable to a dictionary using the give keySelector. If the key already exists then it will be overwritten.
		/// </summary>
		/// <typeparam name="TSource"></typeparam>
		/// <typeparam name="TKey"></typeparam>
		/// <param name="source"></param>
		/// <param name="keySelector"></param>
		/// <returns></returns>
		public static Dictionary<TKey, TSource> ToUniqueDictionary<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, IEqualityComparer<TKey> equalityComparer)
		{
			var dictionary = new Dictionary<TKey, TSource>(equalityComparer);
			foreach (var item in source)
			{
				dictionary[keySelector.Invoke(item)] = item;
			}
			return dictionary;
		}

		/// <summary>
		/// Retrieves the cloned elements of a list.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="collection"></param>
		/// <returns></returns>
		public static IEnumerable<T> Clone<T>(this IEnumerable<T> collection) where T : ICloneable
		{
			// Lazy, so each enumeration clones again. Cast throws if Clone returns a different
			// type.
			return collection.Select(item => item.Clone()).Cast<T>();
		}

		public static IEnumerable<IEnumerable<T>> Batch<T>(this IEnumerable<T> collection, int maxItems)
		{
			// Example: 5 items with maxItems 3 give [0,1,2] and [3,4]. GroupBy buffers the whole
			// source, and a maxItems of zero throws on the first item.
			return collection.Select((item, index) => new { item, index })
							 .GroupBy(x => x.index / maxItems)
							 .Select(g => g.Select(x => x.item));
		}

		public static bool IsNullOrEmpty<T>(this IEnumerable<T> collection) => collection == null || !collection.Any();

		public static bool IsNotNullOrEmpty<T>(this IEnumerable<T> collection)
		{
			if (collection == null)
			{
				return false;
			}
			return collection.Any();
		}

		/// <summary>
		/// Encapulates the add range logic for an IList. If the IList is not a list, then this will simply call add for all items.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="list"></param>
		/// <param name="collection"></param>
		public static void AddRange<T>(this IList<T> list, IEnumerable<T> collection)
		{
			Contract.RequiresNotNull(list, nameof(list));
			Contract.RequiresNotNull(collection, nameof(collection));

			// List<T> uses its own AddRange. Other IList types get item-by-item Add, which arrays
			// reject with NotSupportedException.
			if (list is List<T> objList)
			{
				objList.AddRange(collection);
				return;
			}

			collection.ForEach(x => list.Add(x));
		}

		/// <summary>
		/// Returns the first non default result of the function invoked on the IEnumerable.
		/// If all results are default(U), then default(U) is returned.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <typeparam name="U"></typeparam>
		/// <param name="collection"></param>
		/// <param name="func"></param>
		/// <returns></returns>
		public static U FirstNonDefaultResult<T, U>(this IEnumerable<T> collection, Func<T, U> func)
		{
			Contract.RequiresNotNull(collection, nameof(collection));

			var result = default(U);
			using (var enumerator = collection.GetEnumerator())
			{
				// Later items are never evaluated after the first non-default result. For value
				// types, a real 0 or false counts as default and is skipped.
				while (Equals(result, default(U)) && enumerator.MoveNext())
				{
					result = func(enumerator.Current);
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the item as a single element IEnumerable. 
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public static IEnumerable<T> Yield<T>(this T item)
		{
			// A null item still yields a one-element sequence containing null.
			yield return item;
		}
	}
}

/*
 * A JSON-serializable list in which Add and Insert keep one element per key, the key being the
 * element itself or the result of a supplied key function. Each item's key hash is kept at the
 * same index in hashList, and the distinct hashes are kept in hashSet. hashSet rejects absent keys
 * quickly; otherwise a linear scan compares hashes, then keys. Every change to items updates both,
 * and Sort and deserialization rebuild them.
 */
namespace QuasaRia.Core.Collections
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;
	using System.Runtime.Serialization;
	using System.Security;

	using QuasaRia.Core.Contracts;

	using Newtonsoft.Json;

	/// <summary>
	/// A list of elements that were unqiue by property value and are JSON serializable
	/// </summary>
	/// <typeparam name="T">The type of the element</typeparam>
	[JsonObject(MemberSerialization.OptIn)]
	[SuppressMessage(
		"Microsoft.Security",
		"CA3053:UWPCodeAnalyzers",
		Justification = "I'm not worried about the performance issues here")]

	public class UniqueList<T> : IList<T>
	{
		/// <summary>
		/// Only this field goes to JSON, because of MemberSerialization.OptIn.
		/// </summary>
		[JsonProperty]
		private readonly List<T> items;

		private List<int> hashList;

		/// <summary>
		/// A hash can belong to several items whose keys collide, so removals drop it only once
		/// hashList no longer holds it.
		/// </summary>
		private HashSet<int> hashSet;

		private readonly Func<T, object> uniqueKeyFunction;

		public T this[int index]
		{
			get
			{
				return items[index];
			}

			set
			{
				throw new NotImplementedException("Call Add() instead.");
			}
		}

		public int Count
		{
			get
			{
				return items.Count;
			}
		}

		public bool IsReadOnly { get { return false; } }

		public UniqueList()
		{
			items = new List<T>();
			hashList = new List<int>();
			hashSet = new HashSet<int>();
		}

		public UniqueList(int capacity)
		{
			items = new List<T>(capacity);
			hashList = new List<int>(capacity);
			hashSet = new HashSet<int>();
		}

		public UniqueList(Func<T, object> uniqueKeyFunction)
			: this()
		{
			this.uniqueKeyFunction = uniqueKeyFunction;
		}

		public UniqueList(Func<T, object> uniqueKeyFunction, int capacity)
			: this(capacity)
		{
			this.uniqueKeyFunction = uniqueKeyFunction;
		}

		public UniqueList(IEnumerable<T> other)
			: this(other.Count())
		{

			// Count() and AddRange each enumerate other, so it is walked twice. Items with the
			// same key collapse to the later one, placed at the earlier one's position.
			AddRange(other);
		}

		public UniqueList(Func<T, object> uniqueKeyFunction, IEnumerable<T> other)
			: this(uniqueKeyFunction, other.Count())
		{
			AddRange(other);
		}

		public void Add(T item)
		{
			// A null item is ignored silently, while Remove, Contains, IndexOf and Insert reject
			// null with ArgumentNullException.
			if (item != null)
			{
				object key = GetItemKey(item);
				int keyHashCode = key.GetHashCode();
				bool appendItem = true;

				if (hashSet.Contains(keyHashCode))
				{
					// An existing item is replaced in place: with key x => x.Id, adding A2(1) to
					// [A(1), B(2)] gives [A2(1), B(2)], and its hash entry stays valid.
					int existingIndex = ExistingIndex(key, keyHashCode);
					if (existingIndex >= 0)
					{
						items[existingIndex] = item;
						appendItem = false;
					}
				}

				if (appendItem)
				{
					items.Add(item);
					hashList.Add(keyHashCode);
					hashSet.Add(keyHashCode);
				}
			}
		}

		public void AddRange(IEnumerable<T> newItems)
		{
			Contract.RequiresNotNull(newItems, "newItems");
			foreach (var newItem in newItems)
			{
				Add(newItem);
			}
		}

		public bool Remove(T item)
		{
			Contract.RequiresNotNull(item, "item");
			var result = false;
			var key = GetItemKey(item);
			int keyHashCode = key.GetHashCode();
			if (hashSet.Contains(keyHashCode))
			{
				int index = ExistingIndex(key, keyHashCode);

				if (index >= 0)
				{
					result = true;
					items.RemoveAt(index);
					hashList.RemoveAt(index);
					if (!hashList.Any(h => h == keyHashCode))
					{
						hashSet.Remove(keyHashCode);
					}
				}
			}

			return result;
		}

		public bool Contains(T item)
		{
			Contract.RequiresNotNull(item, "item");
			var key = GetItemKey(item);
			int keyHashCode = key.GetHashCode();
			// The hashSet test skips the scan entirely for keys whose hash was never added.
			return hashSet.Contains(keyHashCode) && ExistingIndex(key, keyHashCode) >= 0;
		}

		public void Clear()
		{
			items.Clear();
			hashList.Clear();
			hashSet.Clear();
		}

		public IEnumerator<T> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return items.GetEnumerator();
		}

		public int IndexOf(T item)
		{

			Contract.RequiresNotNull(item, "item");
			var key = GetItemKey(item);
			int keyHashCode = key.GetHashCode();
			// Scans without the hashSet test and returns -1 when no item has the key.
			return ExistingIndex(key, keyHashCode);
		}

		public void Insert(int index, T item)
		{
			Contract.RequiresNotNull(item, "item");
			Contract.Requires<ArgumentOutOfRangeException>(index >= 0 && index <= items.Count, $"Index {index} is out of range: must be >= 0 and <= {items.Count}.");
			var key = GetItemKey(item);
			int keyHashCode = key.GetHashCode();
			// Any item with the same key is removed first, which shifts later items down. The
			// index is moved down with them when the removed item was before it.
			int existingIndex = ExistingIndex(key, keyHashCode);
			if (existingIndex >= 0)
			{
				RemoveAt(existingIndex);
				// Example: inserting b2, which has b's key, into [a, b, c] at index 3 removes b,
				// lowers the index to 2 and gives [a, c, b2].
				if (existingIndex < index)
				{
					index--;
				}
			}
			items.Insert(index, item);
			hashList.Insert(index, keyHashCode);
			hashSet.Add(keyHashCode);
		}

		public void RemoveAt(int index)
		{
			Contract.Requires<ArgumentOutOfRangeException>(index >= 0 && index < items.Count, $"Index {index} is out of range: must be >= 0 and < {items.Count}.");
			int hash = hashList[index];
			items.RemoveAt(index);
			hashList.RemoveAt(index);
			if (!hashList.Contains(hash))
			{
				hashSet.Remove(hash);
			}
		}

		void ICollection<T>.Add(T item)
		{
			Add(item);
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			this.items.CopyTo(array, arrayIndex);
		}

		public void Sort(IComparer<T> comparer)
		{
			this.items.Sort(comparer);
			// Sorting moves items, so hashList is rebuilt to line up with them index by index
			// again.
			RehashItems();
		}

		private object GetItemKey(T item)
		{
			if (uniqueKeyFunction == null)
			{
				return item;
			}

			return uniqueKeyFunction(item);
		}

		private int ExistingIndex(object key, int keyHashCode)
		{
			int existingIndex = -1;
			for (int i = 0; (existingIndex == -1) && (i < hashList.Count); i++)
			{
				// The cheap hash compare runs first, so key Equals is called only on same-hash
				// candidates, and the loop stops at the first match.
				if (hashList[i] == keyHashCode && GetItemKey(items[i]).Equals(key))
				{
					existingIndex = i;
				}
			}

			return existingIndex;
		}

		[OnSerializing]
		private void OnSerializing(StreamingContext context)
		{
			if (uniqueKeyFunction != null)
			{
				// The key delegate cannot be written to JSON, so a list with a key function throws
				// instead of serializing.
				throw new InvalidOperationException("UniqueList cannot be serialized if the uniqueKeyFunction is set.  The uniqueness function is not serializable to Json.");
			}
		}

		[OnDeserialized]
		private void OnDeserialized(StreamingContext context)
		{
			// JSON fills only items, so the hash structures are rebuilt before the list is used.
			this.RehashItems();
		}

		private void RehashItems()
		{
			this.hashList = this.items.Select(item => this.GetItemKey(item).GetHashCode()).ToList();
			this.hashSet = new HashSet<int>(this.hashList);
		}
	}
}

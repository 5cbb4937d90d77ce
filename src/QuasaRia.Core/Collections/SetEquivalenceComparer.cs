/*
 * Compares two sequences as multisets: they are equal when each element occurs equally often, in
 * any order, using the given comparer or the default one. Equals settles nulls, same references
 * and differing ICollection counts cheaply before tallying both sequences. GetHashCode XORs
 * element hashes, so order doesn't change it.
 */
namespace QuasaRia.Core.Collections
{
	using System.Collections.Generic;
	using System.Linq;

	using QuasaRia.Core.Contracts;

	public class SetEquivalenceComparer<T> : IEqualityComparer<IEnumerable<T>>
	{
		private readonly IEqualityComparer<T> comparer;

		public SetEquivalenceComparer(IEqualityComparer<T> comparer = null)
		{
			this.comparer = comparer ?? EqualityComparer<T>.Default;
		}

		public bool Equals(IEnumerable<T> first, IEnumerable<T> second)
		{
			if (first == null)
			{
				return second == null;
			}

			if (second == null)
			{
				return false;
			}

			if ((first == second))
			{
				return true;
			}

			// If the types have counts, then we can fast check to see if they
			// are the same size.
			var firstCollection = first as ICollection<T>;
			if (firstCollection != null)
			{
				var secondCollection = second as ICollection<T>;
				if (secondCollection != null)
				{
					if (firstCollection.Count != secondCollection.Count)
					{
						return false;
					}

					if (firstCollection.Count == 0)
					{
						return true;
					}
				}
			}

			return !HaveMismatchedElement(first, second);
		}

		public int GetHashCode(IEnumerable<T> enumerable)
		{
			Contract.RequiresNotNull(enumerable, "enumerable");
			int hash = 17;
			foreach (T val in enumerable)
			{
				// Nulls contribute 42. A pair of equal elements cancels out, so [x, x] hashes to
				// 17, the same as an empty sequence.
				hash = hash ^ ((val == null) ? 42 : this.comparer.GetHashCode(val));
			}

			return hash;
		}

		private bool HaveMismatchedElement(IEnumerable<T> first, IEnumerable<T> second)
		{
			var firstElementCounts = this.GetElementCounts(first, out int firstNullCount);
			var secondElementCounts = this.GetElementCounts(second, out int secondNullCount);

			// Nulls are tallied apart because Dictionary keys can't be null. With equal distinct
			// counts, checking first's keys suffices, since a key missing from second reads 0.
			// Example: [a, a, b] against [a, b, b] fails on a, 2 versus 1.
			if (firstNullCount != secondNullCount || firstElementCounts.Count != secondElementCounts.Count)
			{
				return true;
			}

			return firstElementCounts.Any(pair =>
			{
				int secondCount;
				secondElementCounts.TryGetValue(pair.Key, out secondCount);
				return pair.Value != secondCount;
			});
		}

		private Dictionary<T, int> GetElementCounts(IEnumerable<T> enumerable, out int nullCount)
		{
			Dictionary<T, int> dictionary = new Dictionary<T, int>(this.comparer);
			nullCount = 0;
			foreach (T key in enumerable)
			{
				if (key == null)
				{
					nullCount++;
				}
				else
				{
					int num;
					dictionary.TryGetValue(key, out num);
					num++;
					dictionary[key] = num;
				}
			}

			return dictionary;
		}
	}
}

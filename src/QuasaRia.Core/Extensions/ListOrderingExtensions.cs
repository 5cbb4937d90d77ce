/*
 * Shifts a selection of list items one slot up or down. It either edits the list directly or
 * reports each from/to index pair to a caller's callback. The Can checks refuse the move when the
 * selection already holds the end the items would move toward.
 */
namespace QuasaRia.Core.Extensions
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public static class ListOrderingExtensions
	{
		public static bool CanMoveUp<T>(this IList<T> collection, IEnumerable<T> objectsToMove) =>
			collection.Count() > 0 && !HasExpectedIndex(0, collection, objectsToMove);

		public static bool CanMoveDown<T>(this IList<T> collection, IEnumerable<T> objectsToMove)
		{
			var collectionCount = collection.Count();
			return collectionCount > 0 && !HasExpectedIndex(collectionCount - 1, collection, objectsToMove);
		}

		public static void MoveUp<T>(this IList<T> collection, IEnumerable<T> objectsToMove, Action<int, int> moveFunction = null)
		{
			if (CanMoveUp(collection, objectsToMove))
			{
				Move(-1, collection, objectsToMove, moveFunction);
			}
		}
		public static void MoveDown<T>(this IList<T> collection, IEnumerable<T> objectsToMove, Action<int, int> moveFunction = null)
		{
			if (CanMoveDown(collection, objectsToMove))
			{
				Move(1, collection, objectsToMove, moveFunction);
			}
		}

		/// <summary>
		/// Holds one selected item, its index before the move, and the caller's matching instance.
		/// </summary>
		class ToBeMoved<T>
		{
			public T OriginalItem { get; set; }
			public T NewItem { get; set; }
			public int Ordinal { get; set; }
			public override int GetHashCode()
			{
				if (OriginalItem != null)
				{
					return OriginalItem.GetHashCode();
				}
				return 0;
			}
		}

		private static void Move<T>(int numSpaces, IList<T> collection, IEnumerable<T> objectsToMove, Action<int, int> moveFunction)
		{
			var indexedCollection = collection.Select((item, i) => new { Item = item, Ordinal = i });
			var toBeMoved = new List<ToBeMoved<T>>();
			foreach (var index in indexedCollection)
			{
				var objectToMove = objectsToMove.FirstOrDefault(o => index.Item.Equals(o));
				// Any decides membership because FirstOrDefault cannot tell "no match" apart from
				// a match equal to default(T).
				if (objectsToMove.Any(o => index.Item.Equals(o)))
				{
					toBeMoved.Add(new ToBeMoved<T> { OriginalItem = index.Item, NewItem = objectToMove, Ordinal = index.Ordinal });
				}
			}
			if (numSpaces > 0)
			{
				// Moving down starts from the last selected item so items don't overtake each
				// other. For example, moving b and c down in [a,b,c,d] sends c to index 3, then b
				// to index 2, giving [a,d,b,c].
				toBeMoved.Reverse();
			}
			foreach (var move in toBeMoved)
			{
				if (moveFunction == null)
				{
					collection.Remove(move.OriginalItem);
					// Moving up works front to back: moving b and c up in [a,b,c,d] gives
					// [b,a,c,d], then [b,c,a,d]. The caller's instance is the object inserted.
					collection.Insert(move.Ordinal + numSpaces, move.NewItem);
				}
				else
				{
					moveFunction(move.Ordinal, move.Ordinal + numSpaces);
				}
			}
		}

		/// <summary>
		/// True when the element at the given index equals, by default equality, one of
		/// objectsToMove; a null selection gives false.
		/// </summary>
		private static bool HasExpectedIndex<T>(int index, IList<T> collection, IEnumerable<T> objectsToMove)
		{
			var hasExpectedIndex = false;
			if (collection.Count() >= index && objectsToMove != null)
			{
				var expectedItem = collection.ElementAt(index);
				hasExpectedIndex = objectsToMove.Intersect(new[] { expectedItem }).Any();
			}
			return hasExpectedIndex;
		}
	}
}

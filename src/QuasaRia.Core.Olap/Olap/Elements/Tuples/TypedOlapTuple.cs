/*
 * Provides a typed list of OLAP elements for one tuple, where every element is a T such as Member.
 * Unlike OlapTuple, equality and hashing ignore element order by sorting on UniqueName, and the
 * class carries no JSON serialization attributes. Assignment by index is refused, so elements
 * change through Add, AddRange, Insert and the remove methods. ToString builds a caption with one
 * line per element.
 */
namespace QuasaRia.Core.Olap.Elements.Tuples
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;

	using Collections;

	using Contracts;

	using Core.Extensions;

	using Dimensions;

	using Members;
	using Members.Calculations;

	using Utilities;

	[DebuggerDisplay("{ElementUniqueNames}")]
	public class TypedOlapTuple<T>: IList<T>, IEquatable<TypedOlapTuple<T>> where T: OlapElement
	{
		#region Private Fields

		// need a custom backing collection to enable a property OlapMemberCollection.AddFromDeserialization(),
		//    see the comments there and in ReportDefinition.AdjustTemporalRelativeMemberReferences()
		private UniqueList<T> elements;

		#endregion


		#region Public Properties

		/// <summary>
		/// Shows the unique names in stored order inside parentheses, for debugger display.
		/// </summary>
		public string ElementUniqueNames => "(" + elements.Select(e => e.UniqueName).JoinNonNullOrWhitespace(", ") + ")";

		#endregion


		#region IList Implementation

		/// <summary>
		/// Both this indexer and the explicit IList&lt;T&gt; indexer refuse assignment.
		/// </summary>
		public T this[int index]
		{
			get => elements[index];
			set => throw new InvalidOperationException("Call Add() instead.");
		}

		T IList<T>.this[int index]
		{
			get => elements[index];
			set => throw new InvalidOperationException("Call Add() instead.");
		}

		public int Count => elements.Count;

		public bool IsReadOnly => false;

		#endregion


		#region Init

		/// <summary>
		/// Starts the backing list with capacity for ten elements.
		/// </summary>
		public TypedOlapTuple()
		{
			elements = new UniqueList<T>(10);
		}

		public TypedOlapTuple(T element)
		{
			elements = new UniqueList<T>(10);
			Add(element);
		}

		public TypedOlapTuple(IEnumerable<T> elements)
		{
			this.elements = new UniqueList<T>(elements);
		}

		public void Add(T item)
		{
			elements.Add(item);
		}

		public void AddRange(IEnumerable<T> toAdd)
		{
			Contract.RequiresNotNull(toAdd, nameof(toAdd));

			elements.AddRange(toAdd);
		}
		#endregion

		public void Clear()
		{
			elements.Clear();
		}

		public bool Contains(T item) => elements.Contains(item);

		public void CopyTo(T[] array, int arrayIndex)
		{
			elements.CopyTo(array, arrayIndex);
		}

		#region Equality Implementation

		/// <summary>
		/// Order-insensitive: both sides are sorted by UniqueName and compared pairwise, so (A, B)
		/// equals (B, A); a null argument compares unequal.
		/// </summary>
		public bool Equals(TypedOlapTuple<T> other)
		{
			return ReferenceEquals(this, other)
				   || other != null && elements.OrderBy(e => e.UniqueName).SequenceEqual(other.elements.OrderBy(e => e.UniqueName));
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as TypedOlapTuple<T>);
		}

		/// <summary>
		/// Reference checks first, so two nulls are equal and a single null is unequal without
		/// calling Equals on null.
		/// </summary>
		public static bool operator ==(TypedOlapTuple<T> first, TypedOlapTuple<T> second)
		{
			if (ReferenceEquals(first, second))
			{
				return true;
			}

			if (ReferenceEquals(first, null) || ReferenceEquals(second, null))
			{
				return false;
			}

			return first.Equals(second);
		}

		public static bool operator !=(TypedOlapTuple<T> first, TypedOlapTuple<T> second)
		{
			return !(first == second);
		}

		public override int GetHashCode()
		{
			// Hashes the name-sorted sequence, so tuples that Equals treats as equal in any order
			// get the same hash.
			return HashCodeGenerator.Generate(elements.OrderBy(e => e.UniqueName), 1);
		}
		#endregion

		public string ToUniqueNames()
		{
			// An empty separator, so unique names are concatenated back to back.
			var sb = "";
			return string.Join(sb, elements.Select(e => e.UniqueName));
		}

		public override string ToString()
		{
			return this.GenerateCaption();
		}

		#region TypedOlapTuple<T> Implementation of IList<T> / ICollection<T> / IEnumerable<T>

		public IEnumerator<T> GetEnumerator()
		{
			return elements.GetEnumerator();
		}

		public int IndexOf(T item)
		{
			return elements.IndexOf(item);
		}

		public void Insert(int index, T item)
		{
			elements.Insert(index, item);
		}

		public bool Remove(T item) => elements.Remove(item);

		public void RemoveAt(int index)
		{
			elements.RemoveAt(index);
		}

		#endregion


		#region TypedOlapTuple<T> Implementation of IEnumerable

		IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return elements.GetEnumerator();
		}

		#endregion

		/// <summary>
		/// Dimensions give their caption and members their evaluated caption, one per line. There
		/// is no WhitespaceDimension check here, unlike OlapTuple.ToString, and an element that is
		/// neither a dimension nor a member throws.
		/// </summary>
		private string GenerateCaption()
		{
			var items = new List<string>();

			foreach (T element in elements)
			{
				bool handled = false;

				var dimension = element as Dimension;

				if (dimension != null)
				{
					items.Add(dimension.Caption);
					handled = true;
				}

				var member = element as Member;

				if (member != null)
				{
					items.Add(member.EvaluateMemberCaption().GetValueAsString());
					handled = true;
				}

				if (!handled)
				{
					throw new NotImplementedException("Unknown element type: " + element.GetType().Name);
				}
			}
			return items.JoinNonNullOrWhitespace(Environment.NewLine);
		}
	}
}

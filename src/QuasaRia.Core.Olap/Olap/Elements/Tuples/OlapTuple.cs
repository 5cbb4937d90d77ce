/*
 * Holds an ordered group of OLAP elements (dimensions and members) that together address a
 * position in a report, exposed as a list whose indexer can only be read. Equality and hashing
 * follow element order, while ContainsSameElements ignores order. ResetNonPersistables walks a
 * snapshot of the elements and rebinds each one through the reset arguments. It swaps in
 * replacement members at the same position and records validation messages for anything it cannot
 * resolve. The companion extension class flattens tuples by element type, finds members by
 * dimension, detects rollup tuples and pushes variable values into matching members.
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
	using Dimensions.Attributes;

	using Members;
	using Members.Calculations;
	using Members.Hierarchies;
	using Members.Variables;

	using Newtonsoft.Json;

	using Reports.Serialization;

	using Utilities;

	[JsonObject(MemberSerialization.OptIn)]
	[DebuggerDisplay("{ElementUniqueNames}")]
	public class OlapTuple: IList<OlapElement>, IEquatable<OlapTuple>
	{
		#region JSON Serialized Properties

		/// <summary>
		/// Backing store for every list operation; with opt-in serialization this is the only state
		/// written to JSON.
		/// </summary>
		[JsonProperty]
		private readonly UniqueList<OlapElement> elements = new UniqueList<OlapElement>();

		#endregion


		#region Public Properties

		public string ElementUniqueNames => "(" + elements.Select(e => e.UniqueName).JoinNonNullOrWhitespace(", ") + ")";

		public IEnumerable<OlapElement> Elements => elements;

		#endregion


		#region IList Implementation

		public int Count => elements.Count;

		public bool IsReadOnly => false;

		public OlapElement this[int index]
		{
			get => elements[index];
			// Assignment by index is refused, so changes must go through Add, Insert or the remove
			// methods.
			set => throw new InvalidOperationException("Call Add() instead.");
		}

		#endregion


		public OlapTuple() { }

		public OlapTuple(IEnumerable<OlapElement> elements)
		{
			AddRange(elements);
		}

		public OlapTuple(OlapElement element)
		{
			Add(element);
		}

		public void Add(OlapElement element)
		{
			Contract.RequiresNotNull(element, nameof(element));

			elements.Add(element);
		}

		public void AddRange(IEnumerable<OlapElement> toAdd)
		{
			Contract.RequiresNotNull(toAdd, nameof(toAdd));

			elements.AddRange(toAdd);
		}

		/// <summary>
		/// Both sides are sorted by UniqueName before a pairwise comparison, so (A, B) matches (B,
		/// A) even though Equals would call them different.
		/// </summary>
		public bool ContainsSameElements(OlapTuple other)
		{
			Contract.RequiresNotNull(other, nameof(other));

			return Elements.OrderBy(e => e.UniqueName)
						   .SequenceEqual(other.OrderBy(e => e.UniqueName));
		}

		#region Equality Implementation

		/// <summary>
		/// Order-sensitive: equal only when both lists hold equal elements in the same sequence; a
		/// null argument compares unequal.
		/// </summary>
		public bool Equals(OlapTuple other)
		{
			return ReferenceEquals(this, other)
				   || (other != null && elements.SequenceEqual(other.elements));
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as OlapTuple);
		}

		/// <summary>
		/// Reference checks come first, so two nulls are equal and a single null is unequal without
		/// calling Equals on a null instance.
		/// </summary>
		public static bool operator ==(OlapTuple first, OlapTuple second)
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

		public static bool operator !=(OlapTuple first, OlapTuple second)
		{
			return !(first == second);
		}

		/// <summary>
		/// Hashes the elements in stored order, matching the order-sensitive Equals.
		/// </summary>
		public override int GetHashCode()
		{
			return HashCodeGenerator.Generate(elements, 1);
		}
		#endregion

		/// <summary>
		/// Concatenates unique names with no separator; for example, "[A].[X]" and "[B].[Y]" give
		/// "[A].[X][B].[Y]".
		/// </summary>
		public string ToUniqueNames()
		{
			return string.Join("", Elements.Select(e => e.UniqueName));
		}

		/// <summary>
		/// Builds one line per element: whitespace dimensions are left out, other dimensions give
		/// their caption and members their evaluated caption. Any other element type throws.
		/// </summary>
		public override string ToString()
		{
			var items = new List<string>();

			foreach (OlapElement e in elements)
			{
				if (e is WhitespaceDimension)
				{
					continue;
				}

				var dimension = e as Dimension;

				if (dimension != null)
				{
					items.Add(dimension.Caption);
					continue;
				}

				var member = e as Member;

				if (member != null)
				{
					items.Add(member.EvaluateMemberCaption().GetValueAsString());
					continue;
				}

				throw new NotImplementedException("Unknown element type: " + e.GetType().Name);
			}
			return items.JoinNonNullOrWhitespace(Environment.NewLine);
		}

		#region OlapTuple Implementation of IList

		public IEnumerator<OlapElement> GetEnumerator()
		{
			return elements.GetEnumerator();
		}

		IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return elements.GetEnumerator();
		}

		public int IndexOf(OlapElement item)
		{
			return elements.IndexOf(item);
		}

		public void Insert(int index, OlapElement item)
		{
			elements.Insert(index, item);
		}

		public void RemoveAt(int index)
		{
			elements.RemoveAt(index);
		}

		public void Clear() => elements.Clear();

		public bool Contains(OlapElement item) => elements.Contains(item);

		public void CopyTo(OlapElement[] array, int arrayIndex)
		{
			elements.CopyTo(array, arrayIndex);
		}

		public bool Remove(OlapElement item) => elements.Remove(item);

		#endregion

		/// <summary>
		/// Returns true only if every member reset and every dimension was found. A member that
		/// fails its own reset is looked up again by code value in the resolved dimension and
		/// replaced in place. When addValidationMessage is set, unresolved items produce a message
		/// from validationMessageFormat, where {0} is the tuple's unique names and {1} the
		/// unresolved name.
		/// </summary>
		public bool ResetNonPersistables(OlapResetNonPersistablesEventArgs olapArgs, bool addValidationMessage, string validationMessageFormat)
		{
			// NOTE: Uses list copy of elements because we modify the original.
			bool fullyReset = true;

			// Iterates a copy because members may be removed and reinserted, and dimensions
			// appended, during the loop.
			foreach (OlapElement olapElement in elements.ToList())
			{
				var member = olapElement as Member;

				if (member != null)
				{
					bool memberReset = member.ResetNonPersistables(olapArgs);

					if (!memberReset)
					{
						// Lists the tuple's current elements, including any replacements made
						// earlier in this loop.
						string memberUniqueNames = Elements.Select(e => e.UniqueName).JoinNonNullOrWhitespace(", ");

						Dimension dimension = olapArgs.GetDimension(member.Dimension);

						if (dimension is null)
						{
							if (addValidationMessage)
							{
								string message = string.Format(validationMessageFormat, memberUniqueNames, member.Dimension?.UniqueName);
								olapArgs.AddValidationMessage(message);
							}
						}
						else
						{
							// The dimension's default decides whether the lookup may create a
							// member for a code the data source lacks.
							bool canCreateMember = dimension.CanCreateNonDataSourceMemberByDefault();
							Member createdMember = olapArgs.GetMemberByCode(dimension, member.CodeValue, canCreateMember);

							if (createdMember is null)
							{
								if (addValidationMessage)
								{
									string message = string.Format(validationMessageFormat, memberUniqueNames, member.UniqueName);
									olapArgs.AddValidationMessage(message);
								}
							}
							else
							{
								// Removing and then inserting at the captured index keeps the
								// replacement in the failed member's position, and the member then
								// counts as reset.
								int index = IndexOf(member);

								Remove(member);

								Insert(index, createdMember);
								memberReset = true;
							}
						}
					}

					// One unresolved member makes the result false, but the loop goes on so every
					// element is tried and all messages are gathered.
					fullyReset &= memberReset;
				}
				else
				{
					var dimension = olapElement as Dimension;

					if (dimension != null)
					{
						Dimension newDimension = olapArgs.GetDimension(dimension);

						if (newDimension is null)
						{
							if (addValidationMessage)
							{
								string memberUniqueName = Elements.Select(e => e.UniqueName).JoinNonNullOrWhitespace(", ");
								olapArgs.AddValidationMessage(string.Format(validationMessageFormat, memberUniqueName, olapElement.UniqueName));
							}
							// An unresolved dimension stays in the tuple but marks the reset as
							// incomplete.
							fullyReset = false;
						}
						else if (newDimension.GetType() != olapElement.GetType())
						{
							// Fails CanBeReplacedBy, Ex: Replace prompt with all attribute.
							elements.Add(newDimension);
						}
						else
						{
							// Reset everything else in dimension.
							if (!ReferenceEquals(olapElement, newDimension))
							{
								// The element object already in the tuple is kept and takes its
								// state from the resolved dimension.
								olapElement.CopyFrom(newDimension);
							}
						}
					}
					else
					{
						// Elements that are neither members nor dimensions are not handled and
						// stop the reset.
						throw new NotImplementedException($"OlapElement {olapElement.GetType().Name} has not been implemented.");
					}
				}
			}

			return fullyReset;
		}

		/// <summary>
		/// QuasaRia created dimensions can be created when one does not exist in the source report.
		/// </summary>
		public void UpdateQuasaRiaCreatedDimensions<T>(IEnumerable<T> dimensions) where T: IQuasaRiaCreatedDimension
		{
			// The dimension and each of its members are passed to Add only when the tuple already
			// holds an equal element, so no call is made for elements the tuple lacks.
			foreach (T quasaRiaCreatedDimension in dimensions)
			{
				// Update to instance that is actually added to the grid/chart.
				var dimension = quasaRiaCreatedDimension as Dimension;

				if (Contains(dimension))
				{
					Add(dimension);
				}

				foreach (Member member in quasaRiaCreatedDimension.Members.OfType<Member>())
				{
					if (Contains(member))
					{
						Add(member);
					}
				}
			}
		}
	}

	public static class OlapTupleExtensions
	{
		/// <summary>
		/// Gathers matching elements from each tuple in turn into a new list, so the result is
		/// fully evaluated and duplicates across tuples are kept.
		/// </summary>
		public static IEnumerable<T> ElementsOfType<T>(this IEnumerable<OlapTuple> tuples) where T : OlapElement
		{
			var elements = new List<T>();

			foreach (OlapTuple tuple in tuples)
			{
				elements.AddRange(tuple.OfType<T>());
			}

			return elements;
		}

		public static IEnumerable<T> ElementsOfType<T>(this IEnumerable<TypedOlapTuple<Member>> tuples) where T : OlapElement
		{
			var elements = new List<T>();

			foreach (TypedOlapTuple<Member> tuple in tuples)
			{
				elements.AddRange(tuple.OfType<T>());
			}

			return elements;
		}

		public static bool IsRollupRowTuple(this OlapTuple tuple)
		{
			return HasRowRollupMembers(tuple.OfType<Member>());
		}

		public static bool IsRollupRowTuple(this TypedOlapTuple<Member> tuple)
		{
			return HasRowRollupMembers(tuple);
		}

		public static bool IsRollupColumnTuple(this OlapTuple tuple)
		{
			return HasColumnRollupMembers(tuple.OfType<Member>());
		}

		public static bool IsRollupColumnTuple(this TypedOlapTuple<Member> tuple)
		{
			return HasColumnRollupMembers(tuple);
		}

		/// <summary>
		/// Returns the first member whose Dimension equals the given one, or null when none
		/// matches.
		/// </summary>
		public static Member Member(this TypedOlapTuple<Member> tuple, Dimension dimension)
		{
			return tuple.FirstOrDefault(m => m.Dimension == dimension);
		}

		/// <summary>
		/// Gives the position of the first member on the given dimension, or -1; the loop condition
		/// stops scanning after the first match.
		/// </summary>
		public static int IndexOf(this TypedOlapTuple<Member> tuple, Dimension dimension)
		{
			int index = -1;
			for (int i = 0; index == -1 && i < tuple.Count; i++)
			{
				if (tuple[i].Dimension == dimension)
				{
					index = i;
				}
			}
			return index;
		}

	   	/// <summary>
	   	/// A row rollup is an explicit RowRollupMember or a calculated member whose owner reports
	   	/// being owned by a hierarchy.
	   	/// </summary>
	   	private static bool HasRowRollupMembers(IEnumerable<Member> members)
	   	{
			return members.Any(m => m is RowRollupMember || (m is CalculatedMember member && member.Owner.IsOwnedByHierarchy()));
	   	}

		/// <summary>
		/// Only ColumnRollupMember counts here; calculated members are not considered for columns.
		/// </summary>
		private static bool HasColumnRollupMembers(IEnumerable<Member> members)
		{
			return members.OfType<ColumnRollupMember>().Any();
		}

	   	/// <summary>
	   	/// Skips non-member elements such as dimensions before matching on dimension.
	   	/// </summary>
	   	public static Member Member(this OlapTuple tuple, Dimension dimension)
	   	{
	   		return tuple.OfType<Member>().FirstOrDefault(m => m.Dimension == dimension);
	   	}

		/// <summary>
		/// Members are matched to variables by UniqueName. ToDictionary throws if two variables
		/// share a unique name, and members without a match are left as they are.
		/// </summary>
		public static void UpdateVariableValues(this OlapTuple tuple, IEnumerable<IVariableMember> variables)
		{
			// Pulling in variable value after pple has been created in app.
			var variablesLookup = variables.ToDictionary(v => v.UniqueName);

			foreach (Member member in tuple.OfType<Member>())
			{
				if (variablesLookup.TryGetValue(member.UniqueName, out IVariableMember variableMember))
				{
					member.UpdateVariableValue(variableMember);
				}
			}
		}
	}
}

/*
 * Filters the members of a lookup dimension, or of one of its attributes, against report
 * selections. Every constructor resolves to the owning LookupDimension. Constructors that take
 * selections keep only the non-empty selections that touch that dimension or its attributes.
 * GetFilteredMembers tests each lookup member against those selections, then maps the survivors to
 * the requested dimension. IsAllowed applies the same tests to a single tuple.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Dimensions.Lookups;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Data;
using QuasaRia.Core.Olap.Elements.Members.Data.Values;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Selections;

namespace QuasaRia.Core.Engine.Schema.Lookups
{
	public class LookupDimensionHelper
	{
		private readonly LookupDimension lookupDimension;
		/// <summary>
		/// This list is filled only by the constructors that accept selections. If it stays empty,
		/// both filtering methods let everything through.
		/// </summary>
		private readonly List<ISelection> selections = new List<ISelection>();

		public bool HasRelevantLookupSelections => selections.Any();

		public LookupDimensionHelper(LookupDimension lookupDimension, IEnumerable<ISelection> selections)
			: this(lookupDimension)
		{
			GetRelevantSelections(lookupDimension, selections);
		}

		public LookupDimensionHelper(Dimension dimension, IEnumerable<ISelection> selections)
			: this(dimension)
		{
			// This passes the resolved field, not the parameter. An attribute dimension is
			// therefore replaced by its parent lookup dimension before selections are gathered.
			GetRelevantSelections(lookupDimension, selections);
		}

		public LookupDimensionHelper(LookupDimension lookupDimension)
		{
			Contract.RequiresNotNull(lookupDimension, nameof(lookupDimension));
			this.lookupDimension = lookupDimension;
		}

		/// <summary>
		/// If the parent is not a LookupDimension, the cast gives null and the chained
		/// constructor's null check rejects it.
		/// </summary>
		public LookupDimensionHelper(LookupAttributeDimension lookupAttributeDimension)
			: this(lookupAttributeDimension.ParentDimension as LookupDimension)
		{
		}

		public LookupDimensionHelper(Dimension dimension)
		{
			Contract.RequiresNotNull(dimension, nameof(dimension));
			var lookupDimension = dimension as LookupDimension;
			var lookupAttribute = dimension as LookupAttributeDimension;
			Contract.Requires<ArgumentException>(lookupDimension != null || lookupAttribute != null, "Dimension '" + dimension.Name + " is not a lookup dimension or lookup attribute dimension.  Type: " + dimension.GetType().Name + "'");
			this.lookupDimension = lookupDimension ?? (LookupDimension)lookupAttribute?.ParentDimension;
		}

		public IEnumerable<Member> GetFilteredMembers(Dimension dimension)
		{
			var members = new UniqueList<Member>();
			if (selections.Any())
			{
				var membersList = new List<Member>();
				// Every selection touching the lookup dimension itself tests member codes; every
				// other relevant selection is treated as an attribute filter.
				IEnumerable<ISelection> dimensionMemberSelections = selections.Where(s => s.Dimensions.Contains(lookupDimension));
				IEnumerable<ISelection> attributeSelections = selections.Where(s => !s.Dimensions.Contains(lookupDimension));
				IEnumerable<AttributeDimension> attributes = lookupDimension.Attributes;
				// The null member is always a candidate, and the empty-string member is added for
				// string lookups. This lets selections that include null or empty codes keep them.
				var nonDefaultGroupMembers = new List<Member>(lookupDimension.Members);
				nonDefaultGroupMembers.Add(NullMember.Get(lookupDimension));
				if (lookupDimension.VariantType == Data.VariantType.String)
				{
					nonDefaultGroupMembers.Add(EmptyStringMember.Get(lookupDimension));
				}
				foreach (Member lookupDimensionMember in nonDefaultGroupMembers)
				{
					// check the dimension member
					// A member must pass every dimension selection and every attribute
					// selection; the checks stop at the first failure.
					bool isAllowed = dimensionMemberSelections.All(s => s.ContainsMembers(new TypedOlapTuple<Member>(lookupDimensionMember), RelatedMemberVariableComparison.Exact, MissingDimensionHandling.Optional));
					// check the attribute values
					for (int selectionIndex = 0; isAllowed && selectionIndex < attributeSelections.Count(); selectionIndex++)
					{
						ISelection selection = attributeSelections.ElementAt(selectionIndex);
						for (int attributeIndex = 0; isAllowed && attributeIndex < attributes.Count(); attributeIndex++)
						{
							AttributeDimension attributeDimension = attributes.ElementAt(attributeIndex);
							if (selection.ContainsDimension(attributeDimension))
							{
								Member attributeMember = GetAttributeMember(lookupDimensionMember, attributeDimension);
								isAllowed = selection.ContainsMembers(new TypedOlapTuple<Member>(attributeMember), RelatedMemberVariableComparison.Exact, MissingDimensionHandling.Optional);
							}
						}
					}
					if (isAllowed)
					{
						membersList.Add(lookupDimensionMember);
					}
				}
				// Survivors are mapped to the requested dimension. A lookup member maps to itself,
				// and an attribute dimension gets each survivor's attribute value.
				members.AddRange(GetMembersInDimension(dimension, membersList));
			}
			else
			{
				IEnumerable<Member> membersInDimension = GetAllMembersInDimension(dimension);
				members.AddRange(membersInDimension);
			}
			return members;
		}

		public bool IsAllowed(TypedOlapTuple<Member> tuple)
		{
			bool allowed = true;
			if (selections.Any())
			{
				// The tuple's member for the lookup dimension must be a DimensionMember; any other
				// member type makes this cast throw.
				DimensionMember lookupMember = (DimensionMember)tuple.Member(lookupDimension);
				for (var index = 0; allowed && index < selections.Count; index++)
				{
					ISelection selection = selections[index];
					// Selections on the lookup dimension test the member itself. Any other
					// selection tests each attribute value whose dimension it names, and stops at
					// the first failure.
					if (selection.ContainsDimension(lookupDimension))
					{
						allowed = selection.ContainsMembers(new TypedOlapTuple<Member>(lookupMember), RelatedMemberVariableComparison.Exact, MissingDimensionHandling.Optional);
					}
					else
					{
						IEnumerable<AttributeMember> attributes = lookupMember.AllAttributes;
						for (var attributeIndex = 0; allowed && attributeIndex < attributes.Count(); attributeIndex++)
						{
							AttributeMember a = attributes.ElementAt(attributeIndex);
							if (selection.ContainsDimension(a.Dimension))
							{
								allowed = selection.ContainsMembers(new TypedOlapTuple<Member>(a), RelatedMemberVariableComparison.Exact, MissingDimensionHandling.Optional);
							}
						}
					}
				}
			}
			return allowed;
		}

		private IEnumerable<Member> GetAllMembersInDimension(Dimension dimension)
		{
			// Unlike the filtered path, this uses only the stored members and adds no null or
			// empty-string members.
			return GetMembersInDimension(dimension, lookupDimension.Members);
		}

		private IEnumerable<Member> GetMembersInDimension(Dimension dimension, IEnumerable<Member> lookupDimensionMembers)
		{
			var members = new List<Member>();
			if (dimension == lookupDimension)
			{
				members.AddRange(lookupDimensionMembers);
			}
			else
			{
				// Any dimension other than the lookup dimension is cast to AttributeDimension, so
				// an unrelated dimension type throws here.
				var attributeDimension = (AttributeDimension)dimension;
				foreach (Member member in lookupDimensionMembers)
				{
					Member attributeValueMember = GetAttributeMember(member, attributeDimension);
					if (attributeValueMember != null)
					{
						members.Add(attributeValueMember);
					}
				}
			}
			return members;
		}

		private void GetRelevantSelections(LookupDimension lookupDimension, IEnumerable<ISelection> selections)
		{
			Contract.RequiresNotNull(selections, nameof(selections));
			Contract.RequiresNotNull(lookupDimension, nameof(lookupDimension));
			// Empty selections are dropped first, so they neither filter members nor count toward
			// HasRelevantLookupSelections.
			IEnumerable<ISelection> nonEmptySelections = selections.Where(s => !s.IsEmpty);
			this.selections.AddRange(nonEmptySelections.Where(s => s.ContainsDimension(lookupDimension)));
			// A selection that names both the lookup dimension and one of its attributes is
			// matched by both lines and stored twice. Re-testing the duplicate gives the same
			// answer.
			this.selections.AddRange(nonEmptySelections.Where(s => s.Dimensions.OfType<AttributeDimension>().Any(d => d.ParentDimension == lookupDimension)));
		}

		private Member GetAttributeMember(Member lookupMember, AttributeDimension attributeDimension)
		{
			Member member;
			// Special members map to the same kind of member in the attribute dimension. A real
			// member with no value for the attribute maps to the attribute's null member, so
			// selections can still test it.
			if (lookupMember is DimensionMember dimensionMember)
			{
				AttributeMember attributeValueMember = dimensionMember.AttributeValue(attributeDimension);
				if (attributeValueMember == null)
				{
					attributeValueMember = NullMember.Get(attributeDimension);
				}
				member = attributeValueMember;
			}
			else if (lookupMember is NullMember)
			{
				member = NullMember.Get(attributeDimension);
			}
			else if (lookupMember is EmptyStringMember)
			{
				member = EmptyStringMember.Get(attributeDimension);
			}
			else if (lookupMember is AsteriskMember)
			{
				member = AsteriskMember.Get(attributeDimension);
			}
			else
			{
				throw new NotImplementedException("Unknown member type: " + lookupMember.GetType().FullName);
			}
			return member;
		}
	}
}

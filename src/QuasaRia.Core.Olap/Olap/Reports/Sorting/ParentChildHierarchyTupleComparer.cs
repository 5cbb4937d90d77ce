/*
 * Orders members of a parent-child hierarchy by where they sit in the hierarchy's ordered node
 * list, and falls back to comparing by name or caption. The constructor clones the hierarchy and
 * builds a lookup from each member's code value, as a string, to its position in that list, filed
 * under the hierarchy's dimension. CompareMembers first settles nulls, then checks that both
 * members share a dimension. Next it finds both positions, using the cloned hierarchy's RequiredBy
 * for any member missing from the lookup. Equal positions are broken by name or caption.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;

using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Reports.Olap.Columns;
using QuasaRia.Core.Reports.Olap.Captions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Elements.Dimensions;


namespace QuasaRia.Core.Olap.Reports.Sorting
{
    public class ParentChildHierarchyTupleComparer : TupleComparer
    {
        private ParentChildHierarchy hierarchy;
        /// <summary>
        /// Holds a single entry, for the hierarchy's dimension; the inner map goes from code value
        /// string to position in the ordered node list.
        /// </summary>
        private Dictionary<Dimension, Dictionary<string, int>> memberOrderByDimension = new Dictionary<Dimension, Dictionary<string, int>>();

        public ParentChildHierarchyTupleComparer(IEnumerable<ColumnDefinition> downColumnDefinitions, ParentChildHierarchy hierarchy, Dictionary<OlapTuple, MemberCaption> memberCaptions, CancellationToken cancellationToken)
            : base(downColumnDefinitions, memberCaptions, cancellationToken)
        {
            // The clone is kept only for RequiredBy lookups during comparison; positions below are
            // taken from the hierarchy passed in.
            this.hierarchy = (ParentChildHierarchy)hierarchy.Clone();
            List<Member> members = hierarchy.OrderedNodeList().Select(n => n.Member).ToList();
            Dictionary<String, int> memberPositions = new Dictionary<string, int>();
            for (int i = 0; i < members.Count; i = i + 1)
            {
                // For members A, B and C in order, this gives A→0, B→1 and C→2. If two members
                // share a code value string, the later position overwrites the earlier one.
                memberPositions[members[i].CodeValue.ToString()] = i;
            }

            this.memberOrderByDimension[hierarchy.GetDimension()] = memberPositions;
        }

        protected override int CompareMembers(Member firstMember, Member secondMember, ColumnDefinition columnDefinition) 
        {
            // A non-null result here ends the comparison before the dimension check runs.
            int? potential = CompareForNulls(firstMember, secondMember);

            if (potential.HasValue)
            {
                return potential.Value;
            }
            AssertMembersHaveSameDimension(firstMember, secondMember);
            int result;
            if (firstMember == secondMember)
            {
                result = 0;
            }

            else
            {
                Dictionary<String, int> memberOrder;
                // Members of any dimension other than the hierarchy's have no position map, so
                // they are ordered by name or caption alone.
                if (memberOrderByDimension.TryGetValue(firstMember.Dimension, out memberOrder))
                {
                    int firstMemberIndex;
                    bool firstMemberIndexFound = memberOrder.TryGetValue(firstMember.CodeValue.ToString(), out firstMemberIndex);
                    int secondMemberIndex;
                    bool secondMemberIndexFound = memberOrder.TryGetValue(secondMember.CodeValue.ToString(), out secondMemberIndex);
                    // A member not in the ordered list borrows the position of the member
                    // RequiredBy returns for it. If that member's code is also absent, the
                    // dictionary indexer throws KeyNotFoundException.
                    if (!firstMemberIndexFound)
                    {
                        Member requiredMember = hierarchy.RequiredBy(firstMember);
                        firstMemberIndex = memberOrder[requiredMember.CodeValue.ToString()];
                    }
                    if (!secondMemberIndexFound)
                    {
                        Member requiredMember = hierarchy.RequiredBy(secondMember);
                        secondMemberIndex = memberOrder[requiredMember.CodeValue.ToString()];
                    }

                    // Example: unknown X is required by B, at position 1. Comparing X with B gives
                    // 1 against 1, so their names or captions decide.
                    if (firstMemberIndex == secondMemberIndex)
                    {
                        result = CompareMembersByNameOrCaption(firstMember, secondMember, columnDefinition);
                    }
                    else
                    {
                        // Only the sign counts: positions 3 and 1 give 1, and positions 0 and 4
                        // give -1.
                        result = firstMemberIndex > secondMemberIndex ? 1 : -1;
                    }
                }
                else
                {
                    result = CompareMembersByNameOrCaption(firstMember, secondMember, columnDefinition);
                }
            }
            return result;
        }

    }
}

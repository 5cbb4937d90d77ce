/*
 * Orders down-axis tuples for a subtotal hierarchy so that grand-total tuples land at one end and
 * subtotals sort next to the members they total. Compare first separates grand totals, which it
 * recognises by a RowRollupMember whose related member is an AllMember. It then falls back to the
 * base column-by-column comparison, which calls the overridden CompareMembers. That override
 * compares rollup members through their related members and breaks ties by depth. The hierarchy's
 * ParentFirst flag sets the direction for both grand totals and depth ties.
 */
namespace QuasaRia.Core.Olap.Reports.Sorting
{
    using System.Collections.Generic;
    using System.Linq;
    using QuasaRia.Core.Olap.Elements.Hierarchies;
    using QuasaRia.Core.Olap.Elements.Members.Hierarchies;
    using QuasaRia.Core.Olap.Elements.Tuples;
    using QuasaRia.Core.Reports.Olap.Captions;
    using QuasaRia.Core.Reports.Olap.Columns;
    using System.Threading;

    public class SubtotalHierarchyTupleComparer : TupleComparer
    {
        /// <summary>
        /// May be null; LevelForDimension then finds no level and depth tie-breaking is skipped.
        /// </summary>
        private SubtotalHierarchy hierarchy;

        public SubtotalHierarchyTupleComparer(
            IEnumerable<ColumnDefinition> downColumnDefinitions,
            SubtotalHierarchy hierarchy,
            Dictionary<QuasaRia.Core.Olap.Elements.Tuples.OlapTuple, MemberCaption> memberCaptions,
            CancellationToken cancellationToken)
            : base(downColumnDefinitions, memberCaptions, cancellationToken)
        {
            this.hierarchy = hierarchy;
        }

        public override int Compare(TypedOlapTuple<QuasaRia.Core.Olap.Elements.Members.Member> first, TypedOlapTuple<QuasaRia.Core.Olap.Elements.Members.Member> second)
        {
            // A cancelled sort treats every pair as equal.
            if (this.cancellationToken.IsCancellationRequested)
            {
                return 0;
            }

            int? constantCompareResult = this.CompareForNulls(first, second);
            if (constantCompareResult.HasValue)
            {
                return constantCompareResult.Value;
            }

            // Only the first RowRollupMember in each tuple is checked.
            var firstRowRollupSubtotal = first.OfType<RowRollupMember>().FirstOrDefault();
            var secondRowRollupSubtotal = second.OfType<RowRollupMember>().FirstOrDefault();
            // If both tuples are grand totals, they are ordered by the ordinary column-by-column
            // comparison.
            if (firstRowRollupSubtotal != null && firstRowRollupSubtotal.RelatedMember is AllMember)
            {
                if (secondRowRollupSubtotal != null && secondRowRollupSubtotal.RelatedMember is AllMember)
                {
                    return this.CompareAllDownDimensions(first, second);
                }

                // This is the first set of tuples returned by a subtotal hierarchy.  These are the grand totals.
                return this.ParentFirstMultiplier(this.hierarchy.ParentFirst);
            }

            // Example: with ParentFirst true the multiplier is -1, so a grand total in the first
            // tuple gives -1 and sorts first, and a grand total in the second tuple gives 1. With
            // ParentFirst false, grand totals go last.
            if (secondRowRollupSubtotal != null && secondRowRollupSubtotal.RelatedMember is AllMember)
            {
                // This is the first set of tuples returned by a subtotal hierarchy.  These are the grand totals.
                return this.ParentFirstMultiplier(this.hierarchy.ParentFirst) * -1;
            }

            return this.CompareAllDownDimensions(first, second);
        }

        protected override int CompareMembers(QuasaRia.Core.Olap.Elements.Members.Member firstMember, QuasaRia.Core.Olap.Elements.Members.Member secondMember, ColumnDefinition columnDefinition)
        {
            int? constantCompareResult = this.CompareForNulls(firstMember, secondMember);
            if (constantCompareResult.HasValue)
            {
                return constantCompareResult.Value;
            }

            this.AssertMembersHaveSameDimension(firstMember, secondMember);

            QuasaRia.Core.Olap.Elements.Members.Member memberToCompareFirst = firstMember;
            QuasaRia.Core.Olap.Elements.Members.Member memberToCompareSecond = secondMember;

            // A rollup member is compared through the member it totals, so it sorts alongside that
            // member.
            if (firstMember is RowRollupMember)
            {
                memberToCompareFirst = ((RowRollupMember)firstMember).RelatedMember;
            }

            if (secondMember is RowRollupMember)
            {
                memberToCompareSecond = ((RowRollupMember)secondMember).RelatedMember;
            }

            int result = this.CompareMembersByNameOrCaption(memberToCompareFirst, memberToCompareSecond, columnDefinition);

            // Ties are broken by depth only when the dimension has a level in the hierarchy, using
            // the original members' depths. Example: depths 1 and 2 give -1, or 1 when ParentFirst
            // is true. The Descending flip in CompareMembersByNameOrCaption does not apply to this
            // step.
            if (result == 0 && this.LevelForDimension(firstMember.Dimension) != null)
            {
                result = firstMember.Depth.CompareTo(secondMember.Depth) * this.ParentFirstMultiplier(this.hierarchy.ParentFirst);
            }

            return result;
        }

        /// <summary>
        /// Matches by == on Dimension and returns the first level found, or null.
        /// </summary>
        protected Level LevelForDimension(QuasaRia.Core.Olap.Elements.Dimensions.Dimension dimension)
        {
            Level level = null;

            if (this.hierarchy != null)
            {
                level = this.hierarchy.DownAxisLevels.FirstOrDefault(l => l.Dimension == dimension);
            }

            return level;
        }
    }
}

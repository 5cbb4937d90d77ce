/*
 * Compares down-axis tuples for sorting report rows, one dimension at a time, following the down
 * column definitions. Columns with an explicit sort order are compared first, in ordinal order,
 * and columns left Unspecified only break the remaining ties. For each column, the member of that
 * column's dimension is taken from both tuples. The two members are compared by caption, by code,
 * by code then caption, or by the member's own ordering, as the dimension's caption setting
 * chooses, and the result is negated for descending columns. Subclasses override Compare or
 * CompareMembers and reuse the protected helpers.
 */
namespace QuasaRia.Core.Olap.Reports.Sorting
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using QuasaRia.Core.Contracts;
    using QuasaRia.Core.Olap.Elements.Dimensions;
    using QuasaRia.Core.Olap.Elements.Members;
    using QuasaRia.Core.Olap.Elements.Members.Data.Values;
    using QuasaRia.Core.Olap.Elements.Tuples;
    using QuasaRia.Core.Reports.Olap.Captions;
    using QuasaRia.Core.Reports.Olap.Columns;
    using System.Threading;
    using QuasaRia.Core.Olap.Elements.Members.Data;

    public class TupleComparer : IComparer<TypedOlapTuple<QuasaRia.Core.Olap.Elements.Members.Member>>
    {
        protected IEnumerable<ColumnDefinition> downColumnDefinitions;
        /// <summary>
        /// Keyed by dimension and built once in the constructor from the caption map.
        /// </summary>
        protected Dictionary<Dimension, MemberCaption> memberCaptionsByDimension;
        /// <summary>
        /// Once this token is cancelled, Compare returns 0 for every pair.
        /// </summary>
        protected CancellationToken cancellationToken;

        public TupleComparer(IEnumerable<ColumnDefinition> downColumnDefinitions, Dictionary<QuasaRia.Core.Olap.Elements.Tuples.OlapTuple, MemberCaption> memberCaptions, CancellationToken cancellationToken)
        {
            Contract.RequiresNotNull(downColumnDefinitions, "downColumnDefinitions");
            Contract.RequiresNotNull(memberCaptions, "memberCaptions");

            this.downColumnDefinitions = downColumnDefinitions;
            this.memberCaptionsByDimension = new Dictionary<Dimension, MemberCaption>();

            // Only single-element tuple keys that hold a Dimension are kept. Other keys are
            // ignored, and a later key for the same dimension overwrites an earlier one.
            foreach (var kvp in memberCaptions)
            {
                if (kvp.Key.Count == 1 && kvp.Key.First() is Dimension dimension)
                {
                    this.memberCaptionsByDimension[dimension] = kvp.Value;
                }
            }

            this.cancellationToken = cancellationToken;
        }

        public virtual int Compare(TypedOlapTuple<QuasaRia.Core.Olap.Elements.Members.Member> first, TypedOlapTuple<QuasaRia.Core.Olap.Elements.Members.Member> second)
        {
            if (this.cancellationToken.IsCancellationRequested)
            {
                return 0;
            }

            int? constantCompareResult = this.CompareForNulls(first, second);
            if (constantCompareResult.HasValue)
            {
                return constantCompareResult.Value;
            }

            return this.CompareAllDownDimensions(first, second);
        }

        /// <summary>
        /// Example: with column A at ordinal 0 left Unspecified and column B at ordinal 1 set
        /// Ascending, B decides first and A is compared only when B ties.
        /// </summary>
        protected int CompareAllDownDimensions(TypedOlapTuple<QuasaRia.Core.Olap.Elements.Members.Member> first, TypedOlapTuple<QuasaRia.Core.Olap.Elements.Members.Member> second)
        {
            // Compare only by the columns with set sort orders before comparing by the columns with unspecified sortorders
            var sortedDownColumnDefinitions = this.downColumnDefinitions.Where(c => c.SortOrder != SortOrder.Unspecified);
            int result = this.CompareDownDimensionsBySortType(first, second, sortedDownColumnDefinitions);
            if (result == 0)
            {
                var unsortedDownColumnDefinitions = this.downColumnDefinitions.Where(c => c.SortOrder == SortOrder.Unspecified);
                result = this.CompareDownDimensionsBySortType(first, second, unsortedDownColumnDefinitions);
            }
        
            return result;
        }

        /// <summary>
        /// Returns the first non-zero member comparison, or 0 when every column ties or there are
        /// no columns.
        /// </summary>
        protected virtual int CompareDownDimensionsBySortType(
            TypedOlapTuple<QuasaRia.Core.Olap.Elements.Members.Member> first,
            TypedOlapTuple<QuasaRia.Core.Olap.Elements.Members.Member> second,
            IEnumerable<ColumnDefinition> columnsToSort)
        {
            int count = 0;
            foreach (var columnDefinition in columnsToSort.OrderBy(c => c.Ordinal))       
            {
                // The column's tuple must contain a Dimension, since First throws otherwise. A
                // tuple with no member of that dimension yields null, which CompareMembers sorts
                // first.
                Dimension dimensionToCompare = columnDefinition.Tuple.OfType<Dimension>().First();
                Member firstMemberToCompare = first.FirstOrDefault(m => m.Dimension == dimensionToCompare);
                Member secondMemberToCompare = second.FirstOrDefault(m => m.Dimension == dimensionToCompare);
                count = this.CompareMembers(firstMemberToCompare, secondMemberToCompare, columnDefinition);
                if (count != 0)
                {
                    return count;
                }
            }
                
            return count;
        }

        /// <summary>
        /// Null sorts before non-null. A null return tells the caller that both values exist and
        /// comparison must go on.
        /// </summary>
        protected int? CompareForNulls(object firstMember, object secondMember)
        {
            if (firstMember == null && secondMember == null)
            {
                return 0;
            }         

            if (firstMember == null)
            {
                return -1;
            }

            if (secondMember == null)
            {
                return 1;
            }

            return null;
        }

        /// <summary>
        /// Null members are ordered by CompareForNulls, and a Descending column does not reverse
        /// that order. Only non-null members reach the name or caption comparison.
        /// </summary>
        protected virtual int CompareMembers(QuasaRia.Core.Olap.Elements.Members.Member firstMember, QuasaRia.Core.Olap.Elements.Members.Member secondMember, ColumnDefinition columnDefinition)
        {
            int? constantCompareResult = this.CompareForNulls(firstMember, secondMember);
            if (constantCompareResult.HasValue)
            {
                return constantCompareResult.Value;
            }

            this.AssertMembersHaveSameDimension(firstMember, secondMember);

            return this.CompareMembersByNameOrCaption(firstMember, secondMember, columnDefinition);
        }

        protected int CompareMembersByNameOrCaption(QuasaRia.Core.Olap.Elements.Members.Member firstMember, QuasaRia.Core.Olap.Elements.Members.Member secondMember, ColumnDefinition columnDefinition)
        {
            int compareValue = 0;
           
            // Retrieve the correct MemberCaption for the member being compared. Default to
            // MemberCaption.Caption when the member has already been sorted and no captions
            // were returned.
            MemberCaption memberCaption;
            if (!this.memberCaptionsByDimension.TryGetValue(firstMember.Dimension, out memberCaption))
            {
                // We haven't sorted this field by caption before, so we don't have a member caption 
                // already loaded.  Member.CompareTo sorts by name which is effectively the same as sorting by caption, 
                // so we'll default to MemberCaption.Caption which will be the closest match to reality.
                memberCaption = MemberCaption.Caption;
            }

            // NullMember instances sort before other members here. Unlike real nulls, this result
            // is negated for Descending columns, so they move last.
            if (firstMember is NullMember)
            {
                compareValue = secondMember is NullMember ? 0 : -1;
            }
            else if (secondMember is NullMember)
            {
                // At this point the first member is not a NullMember, so this branch gives 1.
                compareValue = (firstMember as NullMember) == null ? 1 : 0;
            }
            else if (memberCaption.CaptionType == CaptionType.Caption)
            {                
                var firstDimensionMember = firstMember as DimensionMember;
                var secondDimensionMember = secondMember as DimensionMember;

                // Comparing by caption needs both members to be DimensionMembers; otherwise the
                // code values decide.
                if (firstDimensionMember != null && secondDimensionMember != null)
                {
                    compareValue = firstDimensionMember.CaptionMember.CompareTo(secondDimensionMember.CaptionMember);
                }
                else
                {
                    compareValue = firstMember.CodeValue.CompareTo(secondMember.CodeValue);
                }
            }
            else if (memberCaption.CaptionType == CaptionType.CodeAndCaption)
            {
                // Code values decide first; captions break ties only when both members are
                // DimensionMembers.
                compareValue = firstMember.CodeValue.CompareTo(secondMember.CodeValue);

                if (compareValue == 0)
                {
                    var firstDimensionMember = firstMember as DimensionMember;
                    var secondDimensionMember = secondMember as DimensionMember;

                    if (firstDimensionMember != null && secondDimensionMember != null)
                    {
                        compareValue = firstDimensionMember.CaptionMember.CompareTo(secondDimensionMember.CaptionMember);
                    }
                }
                
            }
            else
            {                
                // Other caption types fall back to the member's own CompareTo.
                compareValue = firstMember.CompareTo(secondMember);
            }

            if (columnDefinition.SortOrder == SortOrder.Descending)
            {
                compareValue *= -1;
            }

            return compareValue;
        }

        /// <summary>
        /// Maps ParentFirst true to -1 and false to 1, for multiplying comparison results.
        /// </summary>
        protected int ParentFirstMultiplier(bool parentFirst)
        {
            if (!parentFirst)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }

        protected void AssertMembersHaveSameDimension(
            QuasaRia.Core.Olap.Elements.Members.Member firstMember,
            QuasaRia.Core.Olap.Elements.Members.Member secondMember)
        {
            // Dimensions are compared with !=, and the message names both dimensions.
            if (firstMember.Dimension != secondMember.Dimension)
            {
                throw new InvalidOperationException(string.Format("Members do not share the same dimension, they cannot be compared.  firstMember.Dimension: {0}, secondMember.Dimension: {1}", firstMember.Dimension.Name, secondMember.Dimension.Name));
            }
        }
    }
}

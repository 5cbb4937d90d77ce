/*
 * Declares the shape shared by date bucketing dimensions: a starting date, a related dimension,
 * bucket members that can be added, removed (reporting success) and reordered singly or all at
 * once, creation of child unique names, and a CalculateRanges step.
 */
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Bucketing;

using System.Collections.Generic;

namespace QuasaRia.Core.Olap.Elements.Dimensions.Bucketing.Dates
{
    public interface ICommonDateBucketingDimension
    {
        Member StartingDate { get; set; }
        Dimension RelatedDimension { get; set; }

        IEnumerable<BucketMember> BucketMembers { get; }
        string UniqueName { get; }

        bool FixedDateEditableInSelections { get; set; }
        bool IsFixedDate { get; }
        string Caption { get; }

        void MoveMemberUp(BucketMember member);
        void MoveMemberDown(BucketMember member);
        void ReorderMembers(IEnumerable<BucketMember> orderedMembers);
        string CreateChildUniqueName(object childName);
        bool RemoveMember(BucketMember member);
        void AddMember(BucketMember member);
        void CalculateRanges();
    }
}

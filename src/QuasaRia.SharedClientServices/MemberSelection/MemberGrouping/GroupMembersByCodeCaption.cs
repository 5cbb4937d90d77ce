/*
 * Builds the member list shown for a dimension and can collapse members that share both code
 * member and caption member into one entry with a group count. Group groups only when the request
 * allows it and the dimension is a DataDimension. It returns the list plus flags for the grouping
 * option, key columns and captions. The GroupedMemberInterim objects from the request are reused
 * and updated in place, not copied. DetermineIfCaptionsExist sets the caption flag from the
 * dimension and the final list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Lookups;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Data;
using System.Collections;
using Microsoft.Extensions.Logging;
using QuasaRia.Core.Logging;

namespace QuasaRia.SharedClientServices.MemberSelection.MemberGrouping
{
    public static class GroupMembersByCodeCaption
    {
        public static GroupMembersResult Group(GroupMembersRequest request)
        {
            // These are the defaults kept when no grouping happens, except HasCaptions, which is
            // always recomputed before returning.
            var result = new GroupMembersResult
            {
                GroupedMembers = new List<GroupedMemberInterim>(),
                DisplayKeyColumns = false,
                HasCaptions = true,
                ShowGroupByCodeOption = false
            };

            bool wasGrouped = false;
            if (request.CanGroupByCodeandCaption)
            {
                // Cast to check for a DataDimension
                if (request.Dimension is DataDimension dataDim)
                {
                    // These queries are deferred, so AllMembers is enumerated again on each use
                    // below. It must yield the same members on every pass for the unique-name
                    // lookups to find them.
                    IEnumerable<Member> nonInterimMembers = request.AllMembers.Select(m => m.Member);
                    IEnumerable<DimensionMember> filteredMembers = nonInterimMembers.OfType<DimensionMember>();
                    // Members are keyed by the tuple of code member and caption member. For
                    // example, three members where two share both parts give two groups, one of
                    // size two and one of size one.
                    IEnumerable<IGrouping<(AttributeMember, AttributeMember), DimensionMember>>
                        groupedRawMemberList = filteredMembers.GroupBy(m => (m.CodeMember, m.CaptionMember));

                    bool anyItemsGrouped = groupedRawMemberList.Any(g => g.Count() > 1);
                    // The grouping option is offered only when the dimension has captions and at
                    // least one group really merges members.
                    result.ShowGroupByCodeOption = dataDim.HasCaptions && anyItemsGrouped;

                    // Key columns are turned on only when merging is possible but the caller asked
                    // for ungrouped display.
                    if (anyItemsGrouped)
                    {
                        // grouped members with more than one item mean there was a caption member, which is grounds to show keys
                        result.DisplayKeyColumns = !request.DisplayInGroups;
                    }

                    if (anyItemsGrouped && request.DisplayInGroups)
                    {
                        wasGrouped = true;

                        // Checked state travels by code value: an output entry is checked when its
                        // CodeValue equals the CodeValue of any member checked in the request.
                        var checkedCodeValues = new HashSet<Variant>(request.AllMembers.Where(m => m.IsChecked)
                            .Select(m => m.Member.CodeValue));

                        Dictionary<string, GroupedMemberInterim> membersByUniqueName;

                        // ToDictionary throws ArgumentException when two unique names match
                        // exactly or differ only by case, and the catch below handles that.
                        try
                        {
                            membersByUniqueName =
                                request.AllMembers.ToDictionary(m => m.Member.UniqueName, StringComparer.InvariantCultureIgnoreCase);
                        }
                        catch (ArgumentException ex)
                        {
                            ILogger logger = IocContainer.Instance.Get<ILoggerFactory>().CreateLogger(nameof(GroupMembersByCodeCaption));
                            logger.LogError(ex, "Exception in GroupMembersByCodeCaption.Group: " + ex.Message);

                            // Log information to go after it in the database
                            IEnumerable<IGrouping<string, GroupedMemberInterim>> duplicateOnUniqueNames =
                                request.AllMembers.GroupBy(m => m.Member.UniqueName.ToLowerInvariant())
                                .Where(g => g.Count() > 1);
                            // Only the first ten duplicate names are listed, while the logged
                            // count covers all of them.
                            string uniqueNames = duplicateOnUniqueNames.Take(10).Select(gmi => gmi.Key)
                                .JoinNonNullOrWhitespace(", ");

                            logger.LogWarning("FC-1420: {Count} duplicate member unique names found in GroupMembersByCodeCaption.Group. First ten: {UniqueNames}", duplicateOnUniqueNames.Count(), uniqueNames);

                            // Use the last one as a last resort
                            membersByUniqueName =
                                new Dictionary<string, GroupedMemberInterim>(StringComparer.InvariantCultureIgnoreCase);
                            // Filling through the indexer lets a later member replace an earlier
                            // one with the same case-insensitive unique name, so every name
                            // resolves to one entry.
                            request.AllMembers.ForEach(gmi =>
                            {
                                membersByUniqueName[gmi.Member.UniqueName] =
                                    gmi; // set to latest
                            });
                        }

                        // first non-aggregated members
                        foreach (Member member in nonInterimMembers.Except(filteredMembers))
                        {
                            // Members that are not DimensionMembers go first and are not
                            // aggregated. Except also drops repeats, so each is added once, in
                            // first-seen order.
                            var gmi = membersByUniqueName[member.UniqueName];
                            gmi.IsChecked = checkedCodeValues.Contains(member.CodeValue);
                            result.GroupedMembers.Add(gmi);
                        }

                        // Then aggregated members
                        foreach (IGrouping<(AttributeMember, AttributeMember), DimensionMember> groupingByCodeCaption in
                            groupedRawMemberList)
                        {
                            // The first member of each group stands for the whole group. Its entry
                            // is reused, checked by code value, and given the group size, for
                            // example 2 for a pair sharing code and caption.
                            DimensionMember representativeMember = groupingByCodeCaption.First();

                            GroupedMemberInterim gmi = membersByUniqueName[representativeMember.UniqueName];
                            gmi.IsChecked = checkedCodeValues.Contains(representativeMember.CodeValue);
                            gmi.GroupCount = groupingByCodeCaption.Count();
                            result.GroupedMembers.Add(gmi);
                        }
                    }
                }
            }

            // AllMembers didn't get added to result.GroupedMembers yet if we did not do any grouping
            if (!wasGrouped)
            {
                // Without grouping, every request entry is passed through in order, with IsChecked
                // and GroupCount left as they were.
                foreach (GroupedMemberInterim gmi in request.AllMembers)
                {
                    result.GroupedMembers.Add(gmi);
                }
            }

            // Determine if it has captions (does member list has any that do not match code value
            result.HasCaptions =
                DetermineIfCaptionsExist(request.Dimension, result.GroupedMembers.Select(x => x.Member));

            return result;
        }

        /// <summary>
        /// Starts from true and takes the HasCaptions flag of a DataDimension or LookupDimension.
        /// Any other dimension type keeps true.
        /// </summary>
        private static bool DetermineIfCaptionsExist(Dimension dimension, IEnumerable<Member> membersInDimension)
        {
            var dataDim = dimension as DataDimension;
            bool hasCaptions = true;
            if (dataDim != null)
            {
                hasCaptions = dataDim.HasCaptions;
            }
            else
            {
                var lookupDimension = dimension as LookupDimension;
                if (lookupDimension != null)
                {
                    hasCaptions = lookupDimension.HasCaptions;
                }
            }

            // When the flag is false, one member with a caption override is enough to report
            // captions. An empty member list then gives false.
            if (hasCaptions == false)
            {
                // NOTE: Some members may have captions even if the dimension says otherwise
                //          An example of this is: Doing a relationship extract for ledger data gets you an 
                //          ELIM_SOURCE dimension that does not have captions, but the members have captions 
                //          based on ToString() of each member.
                //          Another example is extracting chart of account data. Dimensions are listed that do not 
                //          have captions, yet, the members do have captions.
                hasCaptions = membersInDimension.Any(x => x.HasCaptionOverride);
            }

            return hasCaptions;
        }
    }


    /// <summary>
    /// Read-only inputs for Group: the entries to list, their dimension, whether grouping is
    /// permitted, and whether grouped display is requested.
    /// </summary>
    public class GroupMembersRequest
    {
        public GroupMembersRequest(IEnumerable<GroupedMemberInterim> allMembers, Dimension dimension, bool canGroupByCodeandCaption, bool displayInGroups)
        {
            AllMembers = allMembers;
            Dimension = dimension;
            CanGroupByCodeandCaption = canGroupByCodeandCaption;
            DisplayInGroups = displayInGroups;
        }

        public IEnumerable<GroupedMemberInterim> AllMembers { get; }
        public Dimension Dimension { get; }
        public bool CanGroupByCodeandCaption { get; }
        public bool DisplayInGroups { get; }
    }

    /// <summary>
    /// Output of Group. GroupedMembers is a List created by Group and holds the same
    /// GroupedMemberInterim objects passed in the request.
    /// </summary>
    public class GroupMembersResult
    {
        public ICollection<GroupedMemberInterim> GroupedMembers { get; set; }
        public bool ShowGroupByCodeOption { get; set; }
        public bool DisplayKeyColumns { get; set; }
        public bool HasCaptions { get; set; }
    }
}

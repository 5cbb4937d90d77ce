/*
 * Loads the members of one dimension for an OLAP report by querying the report's schema with the
 * report's selections on other dimensions. GetMembersFromDimensionForReport then adds calculated
 * members and inserts constant members through HandleConstantMembers. It also applies an optional
 * filter and sorting and keeps only visible members. GetMembersFromRelatedMemberDimensionForReport
 * runs the same query but returns only visible plain members.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using QuasaRia.Core;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Bucketing;
using QuasaRia.Core.Olap.Elements.Dimensions.Connections;
using QuasaRia.Core.Olap.Elements.Dimensions.Planning;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Elements.Members.Data.Values;
using QuasaRia.Core.Olap.Elements.Members.Data.Values.Dates;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Plugins;

namespace QuasaRia.SharedClientServices.MemberSelection
{
    public static class MemberHelper
    {
        public static IEnumerable<Member> GetMembersFromDimensionForReport(OlapReport report, Dimension dimension, bool excludeInactiveMembers, bool allowReadCache, CancellationToken cancellationToken, Func<Member, bool> optionalMemberFilter)
        {
            IEnumerable<Member> returnMemberList = Enumerable.Empty<Member>();

            var filteredSelections = report.Selections.SelectionsInOrder()
                .ToList();
            // Selections involving the target dimension are dropped, so its own current selection
            // does not narrow the members offered for it.
            filteredSelections.RemoveAll(s => s.ContainsDimension(dimension));

            var getMembersArgs = new GetMembersArgs(report.CubeUniqueName, dimension, filteredSelections, cancellationToken)
            {
                ExcludeInactiveMembers = excludeInactiveMembers,
                AllowReadCache = allowReadCache
            };
            var memberList = new UniqueList<Member>(report.Schema.GetMembers(getMembersArgs));
			// Cancellation yields an empty sequence, not an exception. It is checked after the
			// schema call and again after calculated members are added.
			if (cancellationToken.IsCancellationRequested)
			{
				return returnMemberList;
			}
            if (report.PluginManager.Exists<CalculationPlugin>())
            {
                var calcMembers = report.PluginManager.Get<CalculationPlugin>().CalculatedMembers.Where(c => c.Dimension == dimension);
                memberList.AddRange(calcMembers);
            }
			if (cancellationToken.IsCancellationRequested)
			{
				return returnMemberList;
			}
            HandleConstantMembers(memberList, dimension);

            IEnumerable<Member> filteredMemberList;
            if (optionalMemberFilter != null)
            {
                // The filter, sorting and visibility test are deferred: they run each time the
                // returned sequence is enumerated, over the list built above.
                filteredMemberList = memberList.Where(c => optionalMemberFilter(c));
            }
            else
            {
                filteredMemberList = memberList;
            }

            if (dimension is BucketingDimension)
            {
                returnMemberList = filteredMemberList;
            }
            else
            {
                // Bucketing dimensions keep the schema and plugin order. Every other dimension is
                // sorted by CodeValue, including the constant members inserted at the front.
                returnMemberList = filteredMemberList.OrderBy(m => m.CodeValue);
            }

            return returnMemberList.Where(m => m.Visible);
        }

        /// <summary>
        /// Edits the list in place, with insertions at index 0 reversing call order. For a string
        /// dimension whose data held "*", this gives Null, Empty, Asterisk, then the data. Date
        /// dimensions of any kind then get Today and AsOfDate in front of that.
        /// </summary>
        public static void HandleConstantMembers(IList<Member> members, Dimension dimension)
        {
            if (dimension is ConnectionDimension == false
                && dimension is MeasuresDimension == false
                && dimension is BucketingDimension == false
                && dimension is WhitespaceDimension == false
                && dimension is PlanningScenarioDimension == false)
            {
                if (dimension.DataSourceDataType == typeof(string))
                {
                    // Matches are copied to a new list first, so removal does not alter the list
                    // while it is being scanned.
                    List<Member> existingAsteriskMembers = new List<Member>(members.Where(m => m.CodeValue.GetValueAsString() == "*"));
                    // Remove any * that is present in our data-based list because we do not want it there
                    foreach (Member current in existingAsteriskMembers)
                    {
                        members.Remove(current);
                    }

                    // Asterisk, empty-string and null members are each added only when no member
                    // of that type is already present.
                    if (existingAsteriskMembers.Any() && !members.OfType<AsteriskMember>().Any())
                    {
                        members.Insert(0, AsteriskMember.Get(dimension));
                    }

                    if (!members.OfType<EmptyStringMember>().Any())
                    {
                        members.Insert(0, EmptyStringMember.Get(dimension));
                    }
                }

                if (!members.OfType<NullMember>().Any())
                {
                    members.Insert(0, NullMember.Get(dimension));
                }
            }

            // These two are inserted on every call without a presence check, giving Today,
            // AsOfDate, then whatever followed.
            if (dimension.DataSourceDataType == typeof(DateTime))
            {
                members.Insert(0, DateVariableMember.Get<AsOfDateMember>(dimension));
                members.Insert(0, DateVariableMember.Get<TodayMember>(dimension));
            }
        }

        public static IEnumerable<Member> GetMembersFromRelatedMemberDimensionForReport(OlapReport report, Dimension dimension, bool allowReadCache, CancellationToken cancellationToken)
        {
            var filteredSelections = report.Selections.SelectionsInOrder()
                .ToList();
            filteredSelections.RemoveAll(s => s.ContainsDimension(dimension));

            var getMembersArgs = new GetMembersArgs(report.CubeUniqueName, dimension, filteredSelections, cancellationToken)
            {
                AllowReadCache = allowReadCache
            };
            var members = report.Schema.GetMembers(getMembersArgs);

            // Returns a materialized list in schema order. ExcludeInactiveMembers is not set here,
            // and there is no cancellation check after the query.
            return members.Where(m => m.Visible
                    && (m is CalculatedMember) == false && (m is IVariableMember) == false).ToList();
        }
    }
}

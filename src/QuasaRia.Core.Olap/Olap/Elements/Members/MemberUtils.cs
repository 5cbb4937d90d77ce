/*
 * Helpers that build and reshape members. Cross-joining walks the ordered elements recursively,
 * producing one tuple per combination of their members and keeping only those the allowable
 * selection accepts. Other helpers create wildcard and label members on a dimension, widen date
 * members into whole-day ranges, and look up the measure behind an attribute dimension whose
 * parent is a measures dimension. The end-of-day helper is shared by both date-widening paths.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Members.Data;
using QuasaRia.Core.Olap.Elements.Members.Scoped.Ranges;
using QuasaRia.Core.Olap.Elements.Members.Scoped.WildCards;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Selections;
using System;
using System.Collections.Generic;
using System.Linq;
using Environment = System.Environment;

namespace QuasaRia.Core.Olap.Elements.Members
{
    public static class MemberUtils
    {
        public static List<TypedOlapTuple<Member>> CrossJoinMembers(IEnumerable<OlapElement> elementsInOrder, Collections.Dictionaries.MultiValueDictionary<OlapElement, Member> members, CompoundSelection allowableColumnsSelection)
        {
            List<OlapElement> orderedElements;
            int totalMemberCount;
            int rowCount;

            // The list capacity is the product of the per-element member counts, with an empty
            // element counted as 1 so the product cannot drop to zero; counts 2, 3 and 0 give
            // capacity 6.
            var memberDimensions = members.Keys.Count();
            totalMemberCount = 0;
            rowCount = 1;

            members.Values.ForEach(v =>
                                   {
                                       var count = v.Count();
                                       totalMemberCount += count;
                                       rowCount = (Math.Max(1, count)) * rowCount;
                                   });

            var result = new List<TypedOlapTuple<Member>>(rowCount);

            // With no ordered elements no recursion starts and the result stays empty.
            if (elementsInOrder.Any())
            {
                orderedElements = elementsInOrder.ToList();
                GenerateTuples(result, orderedElements, members, 0, new List<Member>(), allowableColumnsSelection);
            }

            return result;
        }

        public static WildCardMember CreateWildCardMember(this Dimension dimension, Variant codeValue)
        {
            return new WildCardMember()
                         {
                             Dimension = dimension,
                             CodeValue = codeValue,
                             UniqueName = dimension.CreateChildUniqueName(codeValue.GetValueAsString())
                         };
        }

        public static LabelMember CreateLabelMember(this Dimension dimension, string caption)
        {
            // The id is a fixed prefix plus the current tick count. It serves both as the code
            // value and as the child part of the unique name, while the visible text comes from
            // the caption argument.
            var id = "_fc_wlX" + Environment.TickCount;

            return new LabelMember()
                         {
                             Dimension = dimension,
                             UniqueName = dimension.CreateChildUniqueName(id),
                             CodeValue = new Variant(id),
                             Caption = caption
                         };
        }
        
        /// <summary>
        /// Transforms date valued members into ranges that encompass the entire day, so that they match
        /// cell values containing a time of day.
        /// </summary>
        /// <param name="member"></param>
        /// <returns></returns>
        public static Member NormalizeMemberDateTimeValues(this Member member)
        {
            Member returnMember;

            returnMember = member;

            // Only members of DateTime-typed dimensions are reshaped; every other member,
            // including null, is returned as given.
            if (member != null && member.Dimension.VariantType == VariantType.DateTime)
            {
                var rangeMember = member as RangeMember;

                if (rangeMember == null)
                {
                    if (member.CodeValue.DataType.HasDates())
                    {
                        var startValue = new Variant(member.CodeValue.GetValueAsDateTime().Date);
                        var endValue = EndOfDayValue(member);

                        Member startMember;
                        Member endMember;

                        startMember = member.Dimension.CreateNonDatabaseMember(startValue, startValue);
                        endMember = member.Dimension.CreateNonDatabaseMember(endValue, endValue);

                        // A single date becomes a range from midnight to the last millisecond of
                        // that day, so a member at day D 14:30 yields D 00:00 to D 23:59:59.999
                        // and matches any time-of-day cell on D.
                        returnMember = new RangeMember(startMember, endMember);
                    }
                }
                else if (rangeMember.EndMember.CodeValue.DataType == VariantType.Date)
                {
                    // An existing range is changed in place, and only when its end holds a pure
                    // Date: the end moves to 23:59:59.999 of that day.
                    var endValue = EndOfDayValue(rangeMember.EndMember);

                    rangeMember.EndMember = rangeMember.Dimension.CreateNonDatabaseMember(endValue, endValue);

                    // The start is rebuilt from the selection member's value, so a variable start
                    // member is replaced by its mapped value. Its time of day is kept, not
                    // truncated.
                    var startValue = new Variant(rangeMember.StartMember.SelectionMember().CodeValue.GetValueAsDateTime());

                    rangeMember.StartMember = rangeMember.Dimension.CreateNonDatabaseMember(startValue, startValue);
                }
            }

            return returnMember;
        }

        public static Member CheckForMeasureAsAttibuteDim(Dimension dimension)
        {
            Member member = null;
            var ad = dimension as AttributeDimension;
            if (ad != null)
            {
                var d = ad.ParentDimension as MeasuresDimension;
                if (d != null)
                {
                    // Matches by column name and returns the first match, or null when there is no
                    // match or the dimension is not an attribute dimension under a measures
                    // dimension.
                    member = d.Members.FirstOrDefault(m => m.ColumnName == ad.ColumnName);
                }
            }
            return member;
        }

        /// <summary>
        /// Depth-first recursion over the element list: each level appends one member of its
        /// element to the prefix, and the last element completes and filters tuples. The first
        /// element varies slowest, so A={a1,a2} and B={b1,b2} give a1b1, a1b2, a2b1, a2b2. An
        /// element with no members produces no tuples below it.
        /// </summary>
        private static void GenerateTuples(List<TypedOlapTuple<Member>> result, List<OlapElement> elementsInOrder,
                                           Collections.Dictionaries.MultiValueDictionary<OlapElement, Member> members, int columnIdx, List<Member> membersForInjection,
                                           CompoundSelection allowableColumnsSelection)
        {
            OlapElement olapElement;
            var isLastColumn = false;

            olapElement = elementsInOrder[columnIdx];

            if (olapElement == elementsInOrder.Last())
            {
                isLastColumn = true;
            }

            foreach (var member in members[olapElement])
            {
                if (isLastColumn)
                {
                    var tuple = new TypedOlapTuple<Member>(membersForInjection);
                    tuple.Add(member);

                    // A completed tuple is kept only if the selection contains it. Dimensions the
                    // selection lacks are treated as optional, and variables are compared both
                    // directly and by their effective members.
                    if (allowableColumnsSelection.ContainsMembers(tuple, RelatedMemberVariableComparison.Both, MissingDimensionHandling.Optional))
                    {
                        result.Add(tuple);
                    }
                }
                else
                {
                    // Each branch gets its own copy of the prefix, so sibling iterations never see
                    // each other's members.
                    var newMembers = new List<Member>(membersForInjection);
                    newMembers.Add(member);

                    GenerateTuples(result, elementsInOrder, members, columnIdx + 1, newMembers, allowableColumnsSelection);
                }
            }
        }

        private static Variant EndOfDayValue(Member member)
        {
            Contract.Requires<ArgumentException>(member.CodeValue.DataType.HasDates(), "DateTime must have a value.");

            DateTime value;

            value = member.CodeValue.GetValueAsDateTime();

            var date = value;

            // On the last representable day, adding a day would overflow DateTime, so the value is
            // returned unchanged. Otherwise the next midnight minus 1 ms gives 23:59:59.999 of the
            // same day.
            if (value.Date != DateTime.MaxValue.Date)
            {
                date = (value.Date).AddDays(1).AddMilliseconds(-1);
            }

            return new Variant(date);
        }
    }
}

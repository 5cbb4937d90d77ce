/*
 * Represents a span of members in one dimension, bounded by StartMember and EndMember, and tests
 * membership by comparing code values. The constructor checks both ends and then calls Initialize.
 * Initialize builds the range's unique name from the two codes joined by "_FC_To_" and its code
 * value from the codes joined by ':'. The static helpers IsRange, SplitToUniqueNames and
 * MemberNameFromCodes recognise, split and build these text forms. SelectionMember, Clone,
 * ResetNonPersistables and the variable-update methods pass their work on to both ends. Validate
 * reports missing ends, mismatched dimensions and reversed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Helpers;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Elements.Members.Data.Values.Dates;
using QuasaRia.Core.Olap.Elements.Members.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members.Scoped.WildCards;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Serialization.Reports;
using QuasaRia.Core.Utilities;
using QuasaRia.Core.Validation;
using Newtonsoft.Json;

namespace QuasaRia.Core.Olap.Elements.Members.Scoped.Ranges
{
    [JsonObject(MemberSerialization.OptIn)]
    public class RangeMember : ScopedMember
    {
        /// <summary>
        /// Joins the start and end codes inside the unique name; codes 2016 and 2017 give
        /// 2016_FC_To_2017.
        /// </summary>
        private const string UniqueNameSeparator = "_FC_To_";
        /// <summary>
        /// Joins the two ends in the code value, ToString and ToExpression forms, such as
        /// 2016:2017; IsRange treats a name with exactly one of these as a range.
        /// </summary>
        private const char NameSeparator = ':';

        [JsonProperty]
        public Member StartMember { get; set; }

        [JsonProperty]
        public Member EndMember { get; set; }

        /// <summary>
        /// Null ends, ends from different dimensions and wildcard ends are rejected with exceptions
        /// before anything is stored. Initialize must run after both properties are set, because it
        /// reads their codes and the start's dimension.
        /// </summary>
        public RangeMember(Member startMember, Member endMember)
        {
            Contract.RequiresNotNull(startMember, nameof(startMember));
            Contract.RequiresNotNull(endMember, nameof(endMember));

            Contract.Requires<ArgumentException>(endMember.Dimension == startMember.Dimension,
                $"Both members must share the same dimension: {startMember.UniqueName} and {endMember.UniqueName}");

            Contract.Requires<ArgumentException>(!(startMember is WildCardMember), "Wild card members are not allowed in ranges, the start of the range is invalid.");
            Contract.Requires<ArgumentException>(!(endMember is WildCardMember), "Wild card members are not allowed in ranges, the end of the range is invalid.");

            StartMember = startMember;
            EndMember = endMember;

            Initialize();
        }

        /// <summary>
        /// With Exact, each code value is read from the member as given; otherwise it is read from
        /// its SelectionMember, so variables are compared by what they resolve to. Both bounds are
        /// inclusive.
        /// </summary>
        public override bool Contains(Member member, RelatedMemberVariableComparison comparison = RelatedMemberVariableComparison.EffectiveMember)
        {
            Func<Member, Variant> getCodeValue = (m) =>
            {
                return comparison == RelatedMemberVariableComparison.Exact ? m.CodeValue : m.SelectionMember().CodeValue;
            };

            // A range contains another range only if it fully covers it: 2016:2020 contains
            // 2017:2018, but not 2015:2018, because its start 2016 is above 2015.
            if (member is RangeMember range)
            {
                return getCodeValue(StartMember).CompareTo(getCodeValue(range.StartMember)) <= 0 &&
                       getCodeValue(EndMember).CompareTo(getCodeValue(range.EndMember)) >= 0;
            }
            else
            {
                // A single member is inside when start <= value <= end; 2017 against 2016:2017
                // passes both checks.
                Variant value = getCodeValue(member);
                return value.CompareTo(getCodeValue(StartMember)) >= 0 && value.CompareTo(getCodeValue(EndMember)) <= 0;
            }
        }

        /// <summary>
        /// Resets the base and then both ends, and returns true whatever the ends report.
        /// </summary>
        public override bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            base.ResetNonPersistables(args);

            StartMember.ResetNonPersistables(args);
            EndMember.ResetNonPersistables(args);

            return true;
        }

        public override string ToString()
        {
            // Display form made from the names of both ends, separated by ':'.
            return string.Format("{0}{1}{2}", NameUtils.ToName(StartMember.UniqueName), NameSeparator, NameUtils.ToName(EndMember.UniqueName));
        }

        public override object Clone()
        {
            // Both ends are cloned as well, so the copy does not share its start or end objects
            // with this range.
            RangeMember cloned = (RangeMember)base.Clone();
            cloned.StartMember = (Member)StartMember.Clone();
            cloned.EndMember = (Member)EndMember.Clone();

            return cloned;
        }

        public override int GetHashCode()
        {
            // Hashes only the two ends, which matches Equals, since Equals also looks only at
            // StartMember and EndMember.
            return HashCodeGenerator.Generate(new object[] { StartMember, EndMember }, 1);
        }

        /// <summary>
        /// Two ranges are equal when their starts and their ends compare equal with the Member ==
        /// operator; unique name and code value are not compared directly.
        /// </summary>
        public bool Equals(RangeMember other)
        {
            // Return true if the fields match:
            return !ReferenceEquals(other, null)
                && StartMember == other.StartMember
                && EndMember == other.EndMember;
        }

        public override bool Equals(object obj)
        {
            return obj is RangeMember range && Equals(range);
        }

        /// <summary>
        /// Checks if the member name is a range expression, for example: {6222:8888}
        /// </summary>
        public static bool IsRange(string memberName)
        {
            // Throws for null or empty input instead of returning false.
            Contract.RequiresNotNullOrEmpty(memberName, nameof(memberName));

            //formatted as dimension_FC_From_member_FC_To_member format, without date parse
            if (memberName.Contains(UniqueNameSeparator))
            {
                return true;
            }

            //8888:999 without date parse
            return (memberName.Count(c => c == NameSeparator) == 1);
        }

        /// <summary>
        /// Splits given range member expression into members that are seperated with FC_To tag.
        /// It removes dimension names if attached to member tags individually and adds it once to the front.
        /// </summary>
        public static string[] SplitToUniqueNames(string rangeMemberExpression)
        {
            // The length of the returned array depends on the input: a well-formed _FC_To_
            // expression gives two dimension-qualified unique names, and anything else gives the
            // raw non-blank parts, which may number more or fewer than two.
            string[] members = new string[] { };
            // The _FC_To_ form may carry the dimension prefix on one or both sides. The prefix is
            // therefore removed everywhere, the text is split, and the prefix is added back once
            // to each part.
            if (rangeMemberExpression.Contains(UniqueNameSeparator))
            {
                //this logic is meant for hierarchy where we need to remove dimension name from member names to just return member names

                //get dimension unique name
                string dimensionName = NameUtils.ToDimensionUniqueName(rangeMemberExpression);

                //remove dimension name if found on the left section of the separator
                rangeMemberExpression = rangeMemberExpression.Replace(dimensionName + ".", string.Empty);

                //remove braces
                //split by separator
                //filter out empty strings
                members = NameUtils.RemoveSquareBrackets(rangeMemberExpression).Split(new[] { UniqueNameSeparator }, StringSplitOptions.RemoveEmptyEntries).Where(s => !string.IsNullOrWhiteSpace(s)).ToArray();

                // Only a clean two-part split is rebuilt into bracketed, dimension-qualified
                // unique names; any other count is returned without the prefix.
                if (members.Length == 2)
                {
                    //replace back
                    members[0] = dimensionName + "." + NameUtils.EnsureSquareBrackets(members[0]);
                    members[1] = dimensionName + "." + NameUtils.EnsureSquareBrackets(members[1]);
                }
            }
            else
            {
                //manual date range expression parsing for dates
                //return given members
                members = rangeMemberExpression.Trim().Split(new[] { NameSeparator }, StringSplitOptions.RemoveEmptyEntries);
            }

            //filter out white spaces
            members = members.Where(s => !string.IsNullOrWhiteSpace(s)).ToArray();

            return members;
        }

        /// <summary>
        /// Returns member name that holds two members' code for the purposes of a range or filter
        /// e.g. 2016_FC_To_2017
        /// </summary>
        public static string MemberNameFromCodes(string startCode, string endCode)
        {
            // Builds the form that the _FC_To_ branch of SplitToUniqueNames splits, provided
            // neither code itself contains the separator.
            return startCode + UniqueNameSeparator + endCode;
        }

        public override void SetCaptionOverride(string caption)
        {
            // Ranges accept no caption override; callers get NotSupportedException.
            throw new NotSupportedException();
        }

        public override Member SelectionMember()
        {
            // For a dimension that is not a DataDimension, the range itself is returned unchanged.
            var member = this;

            // For a data dimension, a new range is built from the selection members of both ends.
            // This runs the constructor's checks again, including the check that both resolved
            // ends share one dimension.
            if (Dimension is DataDimension dataDimension)
            {
                var rangeStartMember = StartMember.SelectionMember();
                var rangeEndMember = EndMember.SelectionMember();

                // When one end is a system-hierarchy calculated member and the other end is not a
                // database member, the other end is kept as originally given and not mapped
                // through SelectionMember. The calculated end is still mapped.
                if (StartMember is CalculatedMember calculatedMember &&
                    calculatedMember.Owner == CalculationOwner.SystemHierarchy &&
                    !EndMember.IsDatabaseMember)
                {
                    rangeEndMember = this.EndMember;
                }
                else if (EndMember is CalculatedMember calculatedMember1 &&
                    calculatedMember1.Owner == CalculationOwner.SystemHierarchy &&
                    !StartMember.IsDatabaseMember)
                {
                    rangeStartMember = this.StartMember;
                }

                member = new RangeMember(rangeStartMember, rangeEndMember);
            }

            return member;
        }

        public override string ToExpression()
        {
            // Tolerates null ends: a missing end contributes an empty string, so the result still
            // contains the ':' separator.
            return StartMember?.ToExpression() + NameSeparator + EndMember?.ToExpression();
        }

        public void Initialize()
        {
            // only initialize if we're not a temporary hierarchy member (aka unknown member)
            if (!(StartMember is TemporaryHierarchyConstructionMember))
            {
                // Codes 2016 and 2017 give a unique name built from 2016_FC_To_2017 under the
                // start's dimension and the code value 2016:2017. The dimension is always taken
                // from the start.
                string startCode = StartMember.CodeValue.GetValueAsString();
                string endCode = EndMember.CodeValue.GetValueAsString();

                // make sure member point to the same dimension, otherwise they are not related
                UniqueName = StartMember.Dimension.CreateChildUniqueName(MemberNameFromCodes(startCode, endCode));
                Dimension = StartMember.Dimension;
                CodeValue = new Variant(startCode + NameSeparator + endCode);
            }
        }

        public override bool UpdateVariableValue(IVariableMember variable)
        {
            // Both the start and the end are always offered the update.
            return StartMember.UpdateVariableValue(variable) | EndMember.UpdateVariableValue(variable);
        }

        public override bool UpdateQuasaRiaCreatedDimension(IQuasaRiaCreatedDimension updatedDimension)
        {
            // Because this uses &&, the end is offered the update only when the start returns
            // true, and the result is true only if both do.
            return StartMember.UpdateQuasaRiaCreatedDimension(updatedDimension) && EndMember.UpdateQuasaRiaCreatedDimension(updatedDimension);
        }

        public override IEnumerable<ValidationMessage> Validate()
        {
            // Range-specific errors are appended to whatever the base validation reports.
            var messages = base.Validate().ToList();

            if (object.ReferenceEquals(this.StartMember, null))
            {
                messages.Add(new ValidationMessage
                {
                    Level = ValidationLevel.Error,
                    Message = "Start of the range is required."
                });
            }

            if (object.ReferenceEquals(EndMember, null))
            {
                messages.Add(new ValidationMessage
                {
                    Level = ValidationLevel.Error,
                    Message = "End of the range is required."
                });
            }

            // The three checks below form an else-if chain, so at most one of them is reported.
            // The order check runs only when both ends share the same non-null dimension.
            if (!object.ReferenceEquals(StartMember, null) && !object.ReferenceEquals(EndMember, null))
            {
                if (object.ReferenceEquals(StartMember.Dimension, null) || object.ReferenceEquals(EndMember.Dimension, null))
                {
                    messages.Add(new ValidationMessage
                    {
                        Level = ValidationLevel.Error,
                        Message = "Range member has got into an unexpected state. Please reset the Start and End members."
                    });
                }
                else if (StartMember.Dimension != EndMember.Dimension)
                {
                    messages.Add(new ValidationMessage
                    {
                        Level = ValidationLevel.Error,
                        Message = $"Range member '{this.ToExpression()}' has Start and End members from different dimensions."
                    });
                }
                else if (this.ValidationValue(StartMember).CompareTo(this.ValidationValue(EndMember)) > 0)
                {
                    messages.Add(new ValidationMessage
                    {
                        Level = ValidationLevel.Error,
                        Message = $"'{this.CodeValue}': The start of the range must be lower than the end of the range"
                    });
                }
            }

            return messages;
        }

        /// <summary>
        /// Picks the code value used for the order check. A related member variable uses its
        /// effective member's code, which falls back to its related member. A TodayMember uses the
        /// code of the member it selects. Any other member uses its own code.
        /// </summary>
        private Variant ValidationValue(Member member)
        {
            Contract.RequiresNotNull(member, nameof(member));

            Variant value = member.CodeValue;
            if (member is RelatedMemberVariableMember && ((RelatedMemberVariableMember)member).EffectiveMember != null)
            {
                value = ((RelatedMemberVariableMember)member).EffectiveMember.CodeValue;
            }

            if (member is TodayMember)
            {
                value = ((TodayMember)member).SelectionMember().CodeValue;
            }

            return value;
        }
    }
}

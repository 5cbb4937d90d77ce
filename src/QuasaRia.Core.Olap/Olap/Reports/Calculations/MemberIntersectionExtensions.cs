/*
 * Decides whether two members of the same dimension overlap when either of them may be a range or
 * a wildcard. IntersectsWith dispatches on the member types, checking the first argument before
 * the second. The private helpers test overlap by containment with effective-member comparison,
 * and plain members fall back to equality.
 */
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Scoped.Ranges;
using QuasaRia.Core.Olap.Elements.Members.Scoped.WildCards;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using System;

namespace QuasaRia.Core.Olap.Reports.Calculations
{
    public static class MemberIntersectionExtensions
    {
        /// <summary>
        /// WildCards and Member intersection when both are the same dimension.  Normal single dimension selection handles the non-wildcard cases.
        /// Range with range, wildcard, and member.
        /// Wildcard with range wildcard or member.
        /// Member with member is just normal equals.
        /// </summary>
        public static bool IntersectsWith(this Member mem1, Member mem2)
        {
            bool result = false;

            // A range on the left is checked before a wildcard, and the wildcard helper delegates
            // ranges back, so range with wildcard always goes through RangeIntersectsWith whatever
            // the argument order.
            if (mem1 is RangeMember rangeMember)
            {
                result = rangeMember.RangeIntersectsWith(mem2);
            }
            else if (mem1 is WildCardMember mem)
            {
                result = mem.WildIntersectsWith(mem2);
            }
            else if (mem2 is RangeMember rangeMem2)
            {
                result = rangeMem2.RangeIntersectsWith(mem1);
            }
            else if (mem2 is WildCardMember wcMem)
            {
                result = wcMem.WildIntersectsWith(mem1);
            }
            else
            {
                // Neither side is scoped, so the equality operator alone decides.
                result = mem1 == mem2;
            }

            return result;
        }


        private static bool RangeIntersectsWith(this RangeMember rangeMember, Member mem2)
        {
            var result = false;

            // Overlap is detected when either end of the other range lies inside this one,
            // or when this range starts inside the other one.
            if (mem2 is RangeMember rangeMember1)
            {
                // Example: this range covers members ordered 3 to 7 and the other covers 5 to 9; 5
                // lies inside this range, so the result is true. With 5 to 6 against 3 to 9,
                // neither 3 nor 9 lies inside, but the other range contains 5, so the result is
                // still true.
                result = rangeMember.Contains(rangeMember1.StartMember, RelatedMemberVariableComparison.EffectiveMember) || rangeMember.Contains(rangeMember1.EndMember, RelatedMemberVariableComparison.EffectiveMember)
                    || rangeMember1.Contains(rangeMember.StartMember, RelatedMemberVariableComparison.EffectiveMember);
            }
            else if (mem2 is WildCardMember wildCardMember)
            {
                // True when the wildcard covers either end of the range, or the range covers the
                // wildcard.
                result = wildCardMember.Contains(rangeMember.StartMember, RelatedMemberVariableComparison.EffectiveMember)
                    || wildCardMember.Contains(rangeMember.EndMember, RelatedMemberVariableComparison.EffectiveMember) || rangeMember.Contains(wildCardMember, RelatedMemberVariableComparison.EffectiveMember);
            }
            else
            {
                result = rangeMember.Contains(mem2, RelatedMemberVariableComparison.EffectiveMember);
            }

            return result;
        }




        private static bool WildIntersectsWith(this WildCardMember wildCardMember, Member mem2)
        {
            var result = false;

            if (mem2 is RangeMember rangeMember1)
            {
                // Delegates so that wildcard with range uses the same test as range with wildcard.
                result = rangeMember1.RangeIntersectsWith(wildCardMember);
            }
            else if (mem2 is WildCardMember wc)
            {
                // Containment in either direction counts as an intersection.
                result = wildCardMember.Contains(wc, RelatedMemberVariableComparison.EffectiveMember) || wc.Contains(wildCardMember, RelatedMemberVariableComparison.EffectiveMember);
            }
            else
            {
                result = wildCardMember.Contains(mem2, RelatedMemberVariableComparison.EffectiveMember);
            }

            return result;
        }
    }
}

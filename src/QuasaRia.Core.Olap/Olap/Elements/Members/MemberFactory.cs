/*
 * Turns a raw value into a member of the given attribute dimension: null and DBNull map to the
 * dimension's null member, a zero-length string to its empty-string member, and anything else to a
 * new attribute member.
 */
using QuasaRia.Core.Data;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Members.Data.Values;
using System;

namespace QuasaRia.Core.Olap.Elements.Members
{
    public class MemberFactory
    {
        public static Member Create(AttributeDimension attribute, object memberValue)
        {
            Member member = null;

            if (memberValue == null || memberValue == DBNull.Value)
            {
                member = NullMember.Get(attribute);
            }
            else if (memberValue is string && string.IsNullOrEmpty(memberValue.ToString()))
            {
                // Only a zero-length string reaches this branch; a whitespace-only string falls
                // through to an ordinary attribute member.
                member = EmptyStringMember.Get(attribute);
            }
            else
            {
                member = attribute.CreateMember<AttributeMember>(new Variant(memberValue));
            }

            return member;
        }
    }
}

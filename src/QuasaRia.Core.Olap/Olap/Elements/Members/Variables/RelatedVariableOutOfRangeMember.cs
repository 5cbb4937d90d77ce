/*
 * Placeholder attribute member, one per dimension, identified by a fixed name and caption. Get
 * hands out an instance cached by dimension, and IsRelatedVariableOutOfRangeMember recognises the
 * name in text.
 */
using System;
using System.Collections.Generic;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Reports.Olap.Captions;
using Newtonsoft.Json;

namespace QuasaRia.Core.Olap.Elements.Members.Variables
{
    public class RelatedVariableOutOfRangeMember : AttributeMember, IHasCaption
    {
        /// <summary>
        /// Used both as the code value and as the child name inside the unique name;
        /// IsRelatedVariableOutOfRangeMember matches it ignoring case.
        /// </summary>
        public const string MemberName = "<RelatedMemberOutOfRange>";
        /// <summary>
        /// Static and never cleared, so instances live for the process; Get locks it, so threads
        /// share a single instance.
        /// </summary>
        private static Dictionary<Dimension, RelatedVariableOutOfRangeMember> memberCache = new Dictionary<Dimension, RelatedVariableOutOfRangeMember>();

        public string Caption => "Related Member Out of Range";

        public override bool CanOverrideCaptionInMemberCaptionsScreen => false;
    
        [JsonConstructor]
        protected RelatedVariableOutOfRangeMember(Dimension dimension)
        {
            Dimension = dimension;
            UniqueName = dimension.CreateChildUniqueName(MemberName);
            codeValue = new Variant(MemberName);
        }
    
        public override Variant EvaluateMemberCaption(MemberCaption memberCaption)
        {
            return new Variant("Related Member Out of Range");
        }
    
        public static bool IsRelatedVariableOutOfRangeMember(string name)
        {
            Contract.RequiresNotNullOrEmpty(name, nameof(name));
            return string.Equals(name, MemberName, StringComparison.OrdinalIgnoreCase);
        }

        public override int CompareTo(object obj)
        {
            // Ties in the base comparison are broken by caption; obj must be a Member, or the cast
            // throws.
            int result = base.CompareTo(obj);

            if (result == 0) 
            { 
                result = EvaluateMemberCaption().CompareTo(((Member)obj).EvaluateMemberCaption()); 
            }

            return result;
        }

        public static RelatedVariableOutOfRangeMember Get(Dimension dimension)
        {
            Contract.RequiresNotNull(dimension, nameof(dimension));

            lock (memberCache)
            {
                // Keys use the Dimension's own equality, so dimensions that compare equal share
                // one placeholder.
                if (!memberCache.TryGetValue(dimension, out var attributeMember))
                {
                    attributeMember = new RelatedVariableOutOfRangeMember(dimension);
                    memberCache[dimension] = attributeMember;
                }

                return attributeMember;
            }
        }
    }
}

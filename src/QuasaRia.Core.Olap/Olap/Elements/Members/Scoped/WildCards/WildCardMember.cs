/*
 * Matches members of its own dimension against a wildcard expression stored in its code value,
 * using WildCardHelper.IsMatch with the member's code as the value and this code as the pattern.
 */
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Data;
using QuasaRia.Core.Helpers;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Reports.Olap.Captions;
using QuasaRia.Core.Validation;
using Newtonsoft.Json;

namespace QuasaRia.Core.Olap.Elements.Members.Scoped.WildCards
{
    [JsonObject(MemberSerialization.OptIn)]
    public class WildCardMember : ScopedMember
    {
        public override bool Contains(Member member, RelatedMemberVariableComparison comparison = RelatedMemberVariableComparison.EffectiveMember)
        {
            bool isMatch = false;

            // Members of another dimension never match, whatever their code.
            if (Dimension == member.Dimension)
            {
                string value = member.CodeValue.GetValueAsString();
                string expression = CodeValue.GetValueAsString();

                isMatch = WildCardHelper.IsMatch(value, expression);
            }

            return isMatch;
        }

        /// <summary>
        /// The caption is the expression text itself.
        /// </summary>
        public override Variant EvaluateMemberCaption(MemberCaption memberCaption)
        {
            return new Variant(CodeValue.GetValueAsString());
        }

        public override Member SelectionMember()
        {
            var member = this;

            // On a data dimension, the expression is rebuilt as a wildcard member of the code
            // attribute dimension with the same code value; otherwise the member itself is
            // returned.
            if (Dimension is DataDimension dimension)
            {
                var attributeDimension = dimension.CodeAttributeDimension;
                member = MemberUtils.CreateWildCardMember(attributeDimension, CodeValue);
            }

            return member;
        }

        public override IEnumerable<ValidationMessage> Validate()
        {
            List<ValidationMessage> messages = base.Validate().ToList();

            // A blank or whitespace-only expression is an error.
            if (string.IsNullOrWhiteSpace(CodeValue.GetValueAsString()))
            {
                messages.Add(new ValidationMessage
                {
                    Level = ValidationLevel.Error,
                    Message = "A wildcard member is missing its expression."
                });
            }

            return messages;
        }
    }
}

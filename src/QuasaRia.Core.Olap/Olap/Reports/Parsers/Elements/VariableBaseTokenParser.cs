using System.Linq.Expressions;
using QuasaRia.Core.DSLs;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Reports.Olap.Captions;

namespace QuasaRia.Core.Olap.Reports.Parsers.Elements
{
    /// <summary>
    /// The base class for parsing variable caption expressions found in the Reports DSL
    /// </summary>
    public class VariableBaseTokenParser<T>
        : OlapElementPropertyTokenParser<T>
        where T : System.Enum
    {
        public VariableBaseTokenParser(T openSquareBracketToken, T closeSquareBracketToken)
            : base(openSquareBracketToken, closeSquareBracketToken)
        {
        }

        /// <summary>
        /// Both variable description types map to code and caption, and other types go to the base
        /// mapping.
        /// </summary>
        protected override CaptionType DescriptionTypeToCaptionType(DescriptionType descriptionType)
        {
            CaptionType captionType;
            if (descriptionType == DescriptionType.VariableCaption ||
               descriptionType == DescriptionType.VariableCaptionAndValue)
            {
                // In this instance, return CaptionType.CodeAndCaption which presents the code before the caption:
                // e.g. 0.1 650 Home Loans Value
                captionType = CaptionType.CodeAndCaption;
            }
            else
            {
                // Not variable-specific, so just use the default
                captionType = base.DescriptionTypeToCaptionType(descriptionType);
            }

            return captionType;
        }

        protected override string MemberDescription(Member member, DescriptionType descriptionType)
        {
            string caption = string.Empty;
            // A related-member variable member renders itself from the description type. Any other
            // member is always shown by caption, whatever type was asked.
            if (member is RelatedMemberVariableMember relatedMemberVariableMember)
            {
                // In this case, let the member's Description method decide how the
                // caption will be shown
                caption = relatedMemberVariableMember.Description(descriptionType);
            }
            else
            {
                caption = base.MemberDescription(member, DescriptionType.Caption);
            }

            return caption;
        }
    }
}

using System.Linq.Expressions;
using QuasaRia.Core.DSLs;

namespace QuasaRia.Core.Olap.Reports.Parsers.Elements
{
    /// <summary>
    /// The class which can parse expressions found in the Reports DSL that
    /// return the code and caption of an element
    /// </summary>
    public class NameAndCaptionTokenParser<T>
        : OlapElementPropertyTokenParser<T>
        where T : System.Enum
    {
        public NameAndCaptionTokenParser(T openSquareBracketToken, T closeSquareBracketToken)
            : base(openSquareBracketToken, closeSquareBracketToken)
        {
        }

        public override Expression Parse(DslParser<T> parser)
        {
            // Code and caption both come through CaptionType.CodeAndCaption in the base mapping.
            this.descriptionType = DescriptionType.CodeAndCaption;
            return base.Parse(parser);
        }
    }
}

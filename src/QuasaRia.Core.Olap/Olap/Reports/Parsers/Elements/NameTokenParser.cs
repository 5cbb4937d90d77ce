using System.Linq.Expressions;
using QuasaRia.Core.DSLs;

namespace QuasaRia.Core.Olap.Reports.Parsers.Elements
{
    /// <summary>
    /// The class which can parse expressions found in the Reports DSL that
    /// return the code of an element
    /// </summary>
    public class NameTokenParser<T>
        : OlapElementPropertyTokenParser<T>
        where T : System.Enum
    {
        public NameTokenParser(T openSquareBracketToken, T closeSquareBracketToken)
            : base(openSquareBracketToken, closeSquareBracketToken)
        {
        }

        public override Expression Parse(DslParser<T> parser)
        {
            // Maps to CaptionType.Code, so only element codes are shown.
            descriptionType = DescriptionType.Code;
            return base.Parse(parser);
        }
    }
}

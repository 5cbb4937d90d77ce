using System.Linq.Expressions;
using QuasaRia.Core.DSLs;

namespace QuasaRia.Core.Olap.Reports.Parsers.Elements
{
    /// <summary>
    /// The class which can parse expressions found in the Reports DSL that
    /// return the dimension and member captions of an element
    /// </summary>
    public class DimensionAndMemberCaptionsTokenParser<T>
        : OlapElementPropertyTokenParser<T>
        where T : System.Enum
    {
        public DimensionAndMemberCaptionsTokenParser(T openParenthesisToken, T closeParenthesisToken)
            : base(openParenthesisToken, closeParenthesisToken)
        {
        }

        public override Expression Parse(DslParser<T> parser)
        {
            // Set before the base parse. It makes each member render as "dimension caption member
            // caption"; a bare dimension argument is rejected.
            this.descriptionType = DescriptionType.DimensionAndMemberCaptions;
            return base.Parse(parser);
        }
    }
}

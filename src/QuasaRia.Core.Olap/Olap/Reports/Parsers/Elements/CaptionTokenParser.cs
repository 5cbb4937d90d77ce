/*
 * Parses the Caption form of an element description expression by fixing the description type to
 * Caption before handing all token handling to the shared base parser.
 */
using System;
using System.Linq.Expressions;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.DSLs;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Reports.Olap.Captions;
using Humanizer;


namespace QuasaRia.Core.Olap.Reports.Parsers.Elements
{
    /// <summary>
    /// The class which can parse Caption(...) expressions found in the Reports DSL
    /// </summary>
    public class CaptionTokenParser<T>
        : OlapElementPropertyTokenParser<T>
        where T : Enum
    {

        public CaptionTokenParser(T openParenthesisToken, T closeParenthesisToken)
            : base(openParenthesisToken, closeParenthesisToken)
        {
        }

        public override Expression Parse(DslParser<T> parser)
        {
            // This is set on every call before delegating because the base parser reads the field
            // while parsing and again when the built expression runs a dimension description.
            descriptionType = DescriptionType.Caption;
            return base.Parse(parser);
        }
    }
}

/*
 * Fixes the description type to VariableCaption and leaves parsing and the caption mapping to the
 * variable base parser.
 */
using QuasaRia.Core.DSLs;

namespace QuasaRia.Core.Olap.Reports.Parsers.Elements
{
    /// <summary>
    /// Parses a Variable Caption
    /// </summary>
    public class VariableCaptionTokenParser<T>
        : VariableBaseTokenParser<T>
        where T : System.Enum
    {
        public VariableCaptionTokenParser(T openSquareBracketToken, T closeSquareBracketToken)
            : base(openSquareBracketToken, closeSquareBracketToken)
        {
            // This is set once at construction; Parse is inherited unchanged.
            this.descriptionType = DescriptionType.VariableCaption;
        }
    }
}

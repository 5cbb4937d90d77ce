/*
 * Fixes the description type to VariableCaptionAndValue and leaves parsing and the variable
 * caption mapping to the variable base parser.
 */
using QuasaRia.Core.DSLs;

namespace QuasaRia.Core.Olap.Reports.Parsers.Elements
{
    /// <summary>
    /// Parses a Variable Caption and Value
    /// </summary>
    public class VariableCaptionAndValueTokenParser<T>
        : VariableBaseTokenParser<T>
        where T : System.Enum
    {
        public VariableCaptionAndValueTokenParser(T openSquareBracketToken, T closeSquareBracketToken)
                   : base(openSquareBracketToken, closeSquareBracketToken)
        {
            // This is set once in the constructor because this subclass does not override Parse.
            this.descriptionType = DescriptionType.VariableCaptionAndValue;
        }
    }
}

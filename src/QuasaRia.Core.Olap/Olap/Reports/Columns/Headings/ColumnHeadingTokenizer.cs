/*
 * Defines the regular expressions that split a column heading expression into the token types the
 * heading parser handles. Keywords come from each token's GetValueAsText, and element identifiers
 * come from the element parser's shared pattern. Quoted text, integers, punctuation and whitespace
 * come from literal patterns.
 */
using QuasaRia.Core.DSLs;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Reports.Parsers.Elements;

namespace QuasaRia.Core.Olap.Reports.Columns.Headings;

public class ColumnHeadingTokenizer : DslTokenizer<ColumnHeadingToken>
{
    public ColumnHeadingTokenizer() : base(ColumnHeadingToken.SequenceTerminator)
    {
        // Each keyword is wrapped in \b word boundaries, so it matches only as a whole word and
        // not inside a longer identifier.
        this.AddTokenDefinition(ColumnHeadingToken.ColumnItem, "\\b" + ColumnHeadingToken.ColumnItem.GetValueAsText() + "\\b", 1);

        this.AddTokenDefinition(ColumnHeadingToken.Concat, "\\b" + ColumnHeadingToken.Concat.GetValueAsText() + "\\b", 1);
        this.AddTokenDefinition(ColumnHeadingToken.Coalesce, "\\b" + ColumnHeadingToken.Coalesce.GetValueAsText() + "\\b", 1);
        this.AddTokenDefinition(ColumnHeadingToken.Substring, "\\b" + ColumnHeadingToken.Substring.GetValueAsText() + "\\b", 1);

        // Reusing the element parser's pattern keeps the tokenizer and that parser on one
        // definition of an identifier.
        this.AddTokenDefinition(ColumnHeadingToken.FieldOrItemIdentifier, OlapElementTokenParser<ColumnHeadingToken>.RegexPattern, 1);
        this.AddTokenDefinition(ColumnHeadingToken.Name, "\\b" + ColumnHeadingToken.Name.GetValueAsText() + "\\b", 1);
        this.AddTokenDefinition(ColumnHeadingToken.Caption, "\\b" + ColumnHeadingToken.Caption.GetValueAsText() + "\\b", 1);
        this.AddTokenDefinition(ColumnHeadingToken.NameAndCaption, "\\b" + ColumnHeadingToken.NameAndCaption.GetValueAsText() + "\\b", 1);
        this.AddTokenDefinition(ColumnHeadingToken.FieldAndItemCaptions, "\\b" + ColumnHeadingToken.FieldAndItemCaptions.GetValueAsText() + "\\b", 1);
        this.AddTokenDefinition(ColumnHeadingToken.VariableCaption, "\\b" + ColumnHeadingToken.VariableCaption.GetValueAsText() + "\\b", 1);
        this.AddTokenDefinition(ColumnHeadingToken.VariableCaptionAndValue, "\\b" + ColumnHeadingToken.VariableCaptionAndValue.GetValueAsText() + "\\b", 1);

        this.AddTokenDefinition(ColumnHeadingToken.OpenParenthesis, "\\(", 1);
        this.AddTokenDefinition(ColumnHeadingToken.CloseParenthesis, "\\)", 1);
        this.AddTokenDefinition(ColumnHeadingToken.Comma, ",", 1);

        // This is a lazy match between double quotes with the content captured, so "a" "b" becomes
        // two tokens and a quote cannot appear inside text.
        this.AddTokenDefinition(ColumnHeadingToken.Text, "\\\"(.*?)\\\"", 2);
        this.AddTokenDefinition(ColumnHeadingToken.Integer, "\\d+", 2);
        this.AddTokenDefinition(ColumnHeadingToken.Whitespace, "\\s+", 3);

    }
}

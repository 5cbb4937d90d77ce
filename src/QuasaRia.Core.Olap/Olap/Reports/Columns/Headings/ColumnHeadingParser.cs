/*
 * Configures a DSL parser for column heading expressions by mapping each token type to the routine
 * that consumes it. Literal text, whitespace and integers become constants, and grouping
 * punctuation is discarded. Element references, caption functions and the concat, coalesce and
 * substring functions go to dedicated sub-parsers. Each sub-parser gets the token types it needs
 * for its arguments and is handed this parser each time its token is met.
 */
using QuasaRia.Core.DSLs;
using QuasaRia.Core.DSLs.BuiltInFunctions.Conditional;
using QuasaRia.Core.DSLs.BuiltInFunctions.String;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Parsers.Elements;
using QuasaRia.Core.Olap.Reports.Parsers.Elements.Members;
using QuasaRia.Core.Reports.Olap;
using System.Linq.Expressions;

namespace QuasaRia.Core.Olap.Reports.Columns.Headings;

public class ColumnHeadingParser : DslParser<ColumnHeadingToken>
{
    /// <summary>
    /// Holds one sub-parser per construct, created once per heading parser and reused for every
    /// occurrence of its token.
    /// </summary>
    private OlapElementTokenParser<ColumnHeadingToken> olapElementTokenParser;
    private ColumnMemberTokenParser<ColumnHeadingToken> columnMemberTokenParser;
    private ConcatenateTokenParser<ColumnHeadingToken> concatTokenParser;
    private SubstringTokenParser<ColumnHeadingToken> substringTokenParser;
    private CoalesceTokenParser<ColumnHeadingToken> coalesceTokenParser;
    private NameTokenParser<ColumnHeadingToken> nameTokenParser;
    private CaptionTokenParser<ColumnHeadingToken> captionTokenParser;
    private NameAndCaptionTokenParser<ColumnHeadingToken> nameAndCaptionTokenParser;
    private VariableCaptionTokenParser<ColumnHeadingToken> variableCaptionTokenParser;
    private VariableCaptionAndValueTokenParser<ColumnHeadingToken> variableCaptionAndValueTokenParser;
    private DimensionAndMemberCaptionsTokenParser<ColumnHeadingToken> dimensionAndMemberCaptionsTokenParser;

    public ColumnHeadingParser(OlapTuple tuple, OlapReport report) :
            base(ColumnHeadingToken.SequenceTerminator, ColumnHeadingToken.Whitespace)
    {
        // The function parsers share the parenthesis and comma tokens, while the name and caption
        // parsers receive only the parentheses.
        this.concatTokenParser = new ConcatenateTokenParser<ColumnHeadingToken>(ColumnHeadingToken.OpenParenthesis, ColumnHeadingToken.CloseParenthesis, ColumnHeadingToken.Comma);
        this.substringTokenParser = new SubstringTokenParser<ColumnHeadingToken>(ColumnHeadingToken.OpenParenthesis, ColumnHeadingToken.CloseParenthesis, ColumnHeadingToken.Comma);
        this.coalesceTokenParser = new CoalesceTokenParser<ColumnHeadingToken>(ColumnHeadingToken.OpenParenthesis, ColumnHeadingToken.CloseParenthesis, ColumnHeadingToken.Comma);
        this.nameTokenParser = new NameTokenParser<ColumnHeadingToken>(ColumnHeadingToken.OpenParenthesis, ColumnHeadingToken.CloseParenthesis);
        this.captionTokenParser = new CaptionTokenParser<ColumnHeadingToken>(ColumnHeadingToken.OpenParenthesis, ColumnHeadingToken.CloseParenthesis);
        this.nameAndCaptionTokenParser = new NameAndCaptionTokenParser<ColumnHeadingToken>(ColumnHeadingToken.OpenParenthesis, ColumnHeadingToken.CloseParenthesis);
        this.variableCaptionTokenParser = new VariableCaptionTokenParser<ColumnHeadingToken>(ColumnHeadingToken.OpenParenthesis, ColumnHeadingToken.CloseParenthesis);
        this.variableCaptionAndValueTokenParser = new VariableCaptionAndValueTokenParser<ColumnHeadingToken>(ColumnHeadingToken.OpenParenthesis, ColumnHeadingToken.CloseParenthesis);
        this.dimensionAndMemberCaptionsTokenParser = new DimensionAndMemberCaptionsTokenParser<ColumnHeadingToken>(ColumnHeadingToken.OpenParenthesis, ColumnHeadingToken.CloseParenthesis);
        // Only the element parser and the column member parser depend on the report, and only the
        // column member parser is bound to the heading's tuple.
        this.olapElementTokenParser = new OlapElementTokenParser<ColumnHeadingToken>(report);
        this.columnMemberTokenParser = new ColumnMemberTokenParser<ColumnHeadingToken>(
            ColumnHeadingToken.OpenParenthesis, ColumnHeadingToken.CloseParenthesis, ColumnHeadingToken.Comma, tuple, report);

        // Each lambda runs only when its token is met.
        this.AddParser(ColumnHeadingToken.Text, () => this.StringConstantParser());
        // Integer tokens become decimal constants.
        this.AddParser(ColumnHeadingToken.Integer, () => this.DecimalConstantParser());
        // Whitespace is parsed as a string constant, like quoted text, rather than skipped.
        this.AddParser(ColumnHeadingToken.Whitespace, () => this.StringConstantParser());

        // Parentheses and square brackets met on their own are consumed and discarded.
        this.AddParser(ColumnHeadingToken.OpenParenthesis, () => this.DiscardTokenParser());
        this.AddParser(ColumnHeadingToken.CloseParenthesis, () => this.DiscardTokenParser());
        this.AddParser(ColumnHeadingToken.OpenSquareBracket, () => this.DiscardTokenParser());
        this.AddParser(ColumnHeadingToken.CloseSquareBracket, () => this.DiscardTokenParser());

        // Element identifiers resolve through the report, and column item references also use the
        // heading's tuple.
        this.AddParser(ColumnHeadingToken.FieldOrItemIdentifier, () => this.olapElementTokenParser.Parse(this));
        this.AddParser(ColumnHeadingToken.ColumnItem, () => this.columnMemberTokenParser.Parse(this));
        this.AddParser(ColumnHeadingToken.Name, () => this.nameTokenParser.Parse(this));
        this.AddParser(ColumnHeadingToken.Caption, () => this.captionTokenParser.Parse(this));
        this.AddParser(ColumnHeadingToken.NameAndCaption, () => this.nameAndCaptionTokenParser.Parse(this));
        this.AddParser(ColumnHeadingToken.VariableCaption, () => this.variableCaptionTokenParser.Parse(this));
        this.AddParser(ColumnHeadingToken.VariableCaptionAndValue, () => this.variableCaptionAndValueTokenParser.Parse(this));
        this.AddParser(ColumnHeadingToken.FieldAndItemCaptions, () => this.dimensionAndMemberCaptionsTokenParser.Parse(this));

        // Comma gets no entry here, but the concat, substring, coalesce and column member parsers
        // are given it in their constructors.
        this.AddParser(ColumnHeadingToken.Concat, () => this.concatTokenParser.Parse(this));
        this.AddParser(ColumnHeadingToken.Coalesce, () => this.coalesceTokenParser.Parse(this));
        this.AddParser(ColumnHeadingToken.Substring, () => this.substringTokenParser.Parse(this));

        // The sequence terminator yields null rather than a node.
        this.AddParser(ColumnHeadingToken.SequenceTerminator, () => null);
    }
}

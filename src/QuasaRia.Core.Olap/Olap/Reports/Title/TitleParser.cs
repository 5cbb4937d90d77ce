/*
 * Builds the parser for report title expressions by binding each TitleToken kind to a handler with
 * AddParser. The constructor first creates one helper parser per placeholder or function. Most
 * helpers are configured only with the parenthesis tokens around their arguments, and the rest
 * also receive the report, one of its axes or its security info. It then registers lambdas that
 * pass this parser to a helper, so the helper can read the tokens that follow. Literal text,
 * integers and whitespace go to the base constant parsers, delimiter tokens to the discard parser,
 * and the sequence terminator yields null.
 */
using System.Linq;
using System.Linq.Expressions;

using QuasaRia.Core.Olap.Reports.Parsers.Elements;
using QuasaRia.Core.Olap.Reports.Parsers.Elements.Other;
using QuasaRia.Core.Olap.Reports.Parsers.Report;
using QuasaRia.Core.Olap.Reports.Parsers.Selections;
using QuasaRia.Core.Olap.Reports.Parsers.User;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.DSLs;
using QuasaRia.Core.DSLs.BuiltInFunctions.Conditional;
using QuasaRia.Core.DSLs.BuiltInFunctions.DateAndTime;
using QuasaRia.Core.DSLs.BuiltInFunctions.String;
using QuasaRia.Core.Exceptions;
using QuasaRia.Core.Extensions;


namespace QuasaRia.Core.Olap.Reports.Title
{
    /// <summary>
    /// The base class receives the sequence terminator and whitespace token kinds; all
    /// token-to-handler bindings are made in the constructor.
    /// </summary>
    public class TitleParser : DslParser<TitleToken>
    {
        /// <summary>
        /// Each field holds one helper parser created in the constructor. The registered lambdas
        /// read these fields when a token is parsed, not when it is registered, so every field must
        /// be assigned before parsing starts.
        /// </summary>
        private OlapElementTokenParser<TitleToken> olapElementTokenParser;
        private FilterTokenParser<TitleToken> selectionTokenParser;
        private AxisTokenParser<TitleToken> downAxisTokenParser;
        private AxisTokenParser<TitleToken> acrossAxisTokenParser;
        private OffGridTokenParser<TitleToken> offGridTokenParser;
        private OnGridTokenParser<TitleToken> onGridTokenParser;
        private AnyFilteredTokenParser<TitleToken> anyFilteredTokenParser;
        private AsOfDateTokenParser<TitleToken> asOfDateTokenParser;
        private BucketingDateTokenParser<TitleToken> bucketingDateTokenParser;
        private ReportNameTokenParser<TitleToken> reportNameTokenParser;
        private CurrentUserTokenParser<TitleToken> currentUserTokenParser;
        private CurrentDateTokenParser<TitleToken> currentDateTokenParser;
        private NowTokenParser<TitleToken> nowTokenParser;
        private ConcatenateTokenParser<TitleToken> concatTokenParser;
        private SubstringTokenParser<TitleToken> substringTokenParser;
        private CoalesceTokenParser<TitleToken> coalesceTokenParser;
        private NameTokenParser<TitleToken> nameTokenParser;
        private CaptionTokenParser<TitleToken> captionTokenParser;
        private NameAndCaptionTokenParser<TitleToken> nameAndCaptionTokenParser;
        private VariableCaptionTokenParser<TitleToken> variableCaptionTokenParser;
        private VariableCaptionAndValueTokenParser<TitleToken> variableCaptionAndValueTokenParser;
        private DimensionAndMemberCaptionsTokenParser<TitleToken> dimensionAndMemberCaptionsTokenParser;

        /// <summary>
        /// The report is read only here, to configure the helpers that need report data, its down
        /// and across axes, or its security info.
        /// </summary>
        public TitleParser(OlapReport report) : base(TitleToken.SequenceTerminator, TitleToken.Whitespace)
        {
            // Current date and now take no comma token, so they are configured with only the
            // parentheses around their argument list.
            this.currentDateTokenParser = new CurrentDateTokenParser<TitleToken>(
                openParenthesisToken  : TitleToken.OpenParenthesis,
                closeParenthesisToken : TitleToken.CloseParenthesis
            );
            this.nowTokenParser = new NowTokenParser<TitleToken>(
                openParenthesisToken  : TitleToken.OpenParenthesis,
                closeParenthesisToken : TitleToken.CloseParenthesis
            );
            // Concatenate, substring and coalesce are each given the comma token as well, to
            // separate their arguments.
            this.concatTokenParser = new ConcatenateTokenParser<TitleToken>(
                openParenthesisToken  : TitleToken.OpenParenthesis,
                closeParenthesisToken : TitleToken.CloseParenthesis,
                commaToken            : TitleToken.Comma
            );
            this.substringTokenParser = new SubstringTokenParser<TitleToken>(
                openParenthesisToken  : TitleToken.OpenParenthesis,
                closeParenthesisToken : TitleToken.CloseParenthesis,
                commaToken            : TitleToken.Comma
            );
            this.coalesceTokenParser = new CoalesceTokenParser<TitleToken>(
                openParenthesisToken  : TitleToken.OpenParenthesis,
                closeParenthesisToken : TitleToken.CloseParenthesis,
                commaToken            : TitleToken.Comma
            );
            // Name, name-and-caption and both variable-caption helpers get the parenthesis tokens
            // for their square-bracket parameters. In titles, their arguments are therefore
            // delimited by parentheses.
            this.nameTokenParser = new NameTokenParser<TitleToken>(
                openSquareBracketToken : TitleToken.OpenParenthesis,
                closeSquareBracketToken: TitleToken.CloseParenthesis
            );
            // Caption and field-and-item-captions helpers take parenthesis parameters directly,
            // with the same tokens as the bracket-style helpers above.
            this.captionTokenParser = new CaptionTokenParser<TitleToken>(
                openParenthesisToken  : TitleToken.OpenParenthesis,
                closeParenthesisToken : TitleToken.CloseParenthesis
            );
            this.nameAndCaptionTokenParser = new NameAndCaptionTokenParser<TitleToken>(
                openSquareBracketToken : TitleToken.OpenParenthesis,
                closeSquareBracketToken: TitleToken.CloseParenthesis
            );
            this.variableCaptionTokenParser = new VariableCaptionTokenParser<TitleToken>(
                openSquareBracketToken : TitleToken.OpenParenthesis,
                closeSquareBracketToken: TitleToken.CloseParenthesis
            );
            this.variableCaptionAndValueTokenParser = new VariableCaptionAndValueTokenParser<TitleToken>(
                openSquareBracketToken : TitleToken.OpenParenthesis,
                closeSquareBracketToken: TitleToken.CloseParenthesis
            );
            this.dimensionAndMemberCaptionsTokenParser = new DimensionAndMemberCaptionsTokenParser<TitleToken>(
                openParenthesisToken  : TitleToken.OpenParenthesis,
                closeParenthesisToken : TitleToken.CloseParenthesis
            );

            // Handles FieldOrItemIdentifier tokens, as registered further down. It needs only the
            // report and no delimiter tokens.
            this.olapElementTokenParser = new OlapElementTokenParser<TitleToken>(
                report                : report
            );

            // A filter placeholder takes a field or item identifier inside its parentheses, or an
            // axis, grid or any-filtered placeholder standing for a list of dimensions.
            this.selectionTokenParser = new FilterTokenParser<TitleToken>(
                openParenthesisToken  : TitleToken.OpenParenthesis,
                closeParenthesisToken : TitleToken.CloseParenthesis,
                dimensionTokens       : new TitleToken[] { TitleToken.FieldOrItemIdentifier },
                otherListTokens       : new TitleToken[] { TitleToken.DownAxis, TitleToken.AcrossAxis, TitleToken.OnGrid, TitleToken.OffGrid, TitleToken.AnyFiltered },
                report                : report
            );

            // Report name is resolved from the report passed to this constructor.
            this.reportNameTokenParser = new ReportNameTokenParser<TitleToken>(
                openParenthesisToken  : TitleToken.OpenParenthesis,
                closeParenthesisToken : TitleToken.CloseParenthesis,
                report                : report
            );

            // The two axis helpers are the same type and differ only in which report axis they
            // read: the down axis here, the across axis next.
            this.downAxisTokenParser = new AxisTokenParser<TitleToken>(
                openParenthesisToken  : TitleToken.OpenParenthesis,
                closeParenthesisToken : TitleToken.CloseParenthesis,
                axis                  : report.DownAxis
            );
            this.acrossAxisTokenParser = new AxisTokenParser<TitleToken>(
                openParenthesisToken  : TitleToken.OpenParenthesis,
                closeParenthesisToken : TitleToken.CloseParenthesis,
                axis                  : report.AcrossAxis
            );
            // Off-grid, on-grid and any-filtered helpers each take the whole report.
            this.offGridTokenParser = new OffGridTokenParser<TitleToken>(
                openParenthesisToken  : TitleToken.OpenParenthesis,
                closeParenthesisToken : TitleToken.CloseParenthesis,
                report                : report
            );
            this.onGridTokenParser = new OnGridTokenParser<TitleToken>(
                openParenthesisToken  : TitleToken.OpenParenthesis,
                closeParenthesisToken : TitleToken.CloseParenthesis,
                report                : report
            );
            this.anyFilteredTokenParser = new AnyFilteredTokenParser<TitleToken>(
                openParenthesisToken  : TitleToken.OpenParenthesis,
                closeParenthesisToken : TitleToken.CloseParenthesis,
                report                : report
            );
            // Both date helpers are configured with their Member return type. The as-of-date
            // helper also gets the report, while the bucketing-date helper does not.
            this.asOfDateTokenParser = new AsOfDateTokenParser<TitleToken>(
                openParenthesisToken  : TitleToken.OpenParenthesis,
                closeParenthesisToken : TitleToken.CloseParenthesis,
                returnType            : AsOfDateTokenParser<TitleToken>.ReturnType.Member,
                report                : report
            );
            this.bucketingDateTokenParser = new BucketingDateTokenParser<TitleToken>(
                openParenthesisToken  : TitleToken.OpenParenthesis,
                closeParenthesisToken : TitleToken.CloseParenthesis,
                returnType            : BucketingDateTokenParser<TitleToken>.ReturnType.Member
            );
            // The current user comes from the report's security info, captured once when the
            // parser is built.
            this.currentUserTokenParser = new CurrentUserTokenParser<TitleToken>(
                openParenthesisToken  : TitleToken.OpenParenthesis,
                closeParenthesisToken : TitleToken.CloseParenthesis,
                securityInfo          : report.SecurityInfo
            );

            // Set up the parsers for the tokens

            this.AddParser(
                TitleToken.Date,
                () => currentDateTokenParser.Parse(this)
            );

            // The filter helper may in turn meet axis, grid or any-filtered tokens inside its
            // parentheses, which it was configured with above.
            this.AddParser(
                TitleToken.Filter,
                () => this.selectionTokenParser.Parse(this)
            );
            this.AddParser(
                TitleToken.DownAxis,
                () => this.downAxisTokenParser.Parse(this)
            );
            this.AddParser(
                TitleToken.AcrossAxis,
                () => this.acrossAxisTokenParser.Parse(this)
            );
            this.AddParser(
                TitleToken.OffGrid,
                () => this.offGridTokenParser.Parse(this)
            );
            this.AddParser(
                TitleToken.OnGrid,
                () => this.onGridTokenParser.Parse(this)
            );
            this.AddParser(
                TitleToken.AnyFiltered,
                () => this.anyFilteredTokenParser.Parse(this)
            );
            this.AddParser(
                TitleToken.AsOfDate,
                () => this.asOfDateTokenParser.Parse(this)
            );
            this.AddParser(
                TitleToken.BucketingDate,
                () => this.bucketingDateTokenParser.Parse(this)
            );
            this.AddParser(
                TitleToken.Now,
                () => this.nowTokenParser.Parse(this)
            );
            this.AddParser(
                TitleToken.CurrentUser,
                () => this.currentUserTokenParser.Parse(this)
            );
            this.AddParser(
                TitleToken.ReportName,
                () => this.reportNameTokenParser.Parse(this)
            );
            // Quoted text is parsed as a string constant.
            this.AddParser(
                TitleToken.Text, this.StringConstantParser
            );
            // Digit runs are parsed by the decimal constant parser, so a title number becomes a
            // decimal rather than an integer value.
            this.AddParser(
                TitleToken.Integer, this.DecimalConstantParser
            );
            // Whitespace uses the same string-constant handler as quoted text.
            this.AddParser(
                TitleToken.Whitespace, this.StringConstantParser
            );

            // Delimiter tokens that reach dispatch on their own, rather than being consumed by a
            // helper, are passed to the discard parser.
            this.AddParser(
                TitleToken.OpenParenthesis, this.DiscardTokenParser
            );
            this.AddParser(
                TitleToken.CloseParenthesis, this.DiscardTokenParser
            );
            this.AddParser(
                TitleToken.OpenSquareBracket, this.DiscardTokenParser
            );
            this.AddParser(
                TitleToken.CloseSquareBracket, this.DiscardTokenParser
            );

            // Field and item identifiers, matched by the pattern OlapElementTokenParser supplies
            // to the tokenizer, are parsed by the report-aware element parser.
            this.AddParser(TitleToken.FieldOrItemIdentifier, () => this.olapElementTokenParser.Parse(this));

            // The name and caption family of functions each forward to their own helper.
            this.AddParser(TitleToken.Name, () => { return nameTokenParser.Parse(this); });
            this.AddParser(TitleToken.Caption, () => { return captionTokenParser.Parse(this); });
            this.AddParser(TitleToken.NameAndCaption, () => { return nameAndCaptionTokenParser.Parse(this); });
            this.AddParser(TitleToken.VariableCaption, () => { return variableCaptionTokenParser.Parse(this); });
            this.AddParser(TitleToken.VariableCaptionAndValue, () => { return variableCaptionAndValueTokenParser.Parse(this); });
            this.AddParser(TitleToken.FieldAndItemCaptions, () => { return dimensionAndMemberCaptionsTokenParser.Parse(this); });


            // Function tokens forward to helpers that read the bracketed, comma-separated
            // arguments that follow.
            this.AddParser(TitleToken.Concat, () => this.concatTokenParser.Parse(this));
            this.AddParser(TitleToken.Coalesce, () => this.coalesceTokenParser.Parse(this));
            this.AddParser(TitleToken.Substring, () => this.substringTokenParser.Parse(this));


            // The terminator's handler is the only one here that returns null.
            this.AddParser(TitleToken.SequenceTerminator, () => null);
        }
    }
}

/*
 * Builds the parser for the drill-through-to-URL expression language by registering one handler
 * per token kind. Each keyword handler hands off to a sub-parser built here, passing this parser
 * so the sub-parser can consume its own keyword, parentheses and arguments, and can recurse
 * through ParseNextToken for nested expressions. The report given to the constructor is shared by
 * the sub-parsers that resolve OLAP elements, filters and as-of dates, so each parser instance is
 * tied to one report. Literal tokens become constants, and bracket tokens are dropped.
 */
#region

using QuasaRia.Core.DSLs;
using QuasaRia.Core.DSLs.BuiltInFunctions.Conditional;
using QuasaRia.Core.DSLs.BuiltInFunctions.String;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Reports.Parsers.Elements;
using QuasaRia.Core.Olap.Reports.Parsers.Elements.Other;
using QuasaRia.Core.Olap.Reports.Parsers.Selections;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap;

#endregion

namespace QuasaRia.Core.Olap.Reports.DrillThroughs.Urls
{
    /// <summary>
    ///     See <see cref="DrillThroughToUrlLanguage" />
    /// </summary>
    public class DrillThroughToUrlParser : DslParser<DrillThroughToUrlToken>
    {
        /// <summary>
        /// Resolves identifiers matched by its RegexPattern, the same pattern the tokenizer uses
        /// for FieldOrItemIdentifier, against the report passed to the constructor.
        /// </summary>
        private readonly OlapElementTokenParser<DrillThroughToUrlToken> olapElementTokenParser;

        private readonly FilterTokenParser<DrillThroughToUrlToken> selectionTokenParser;
        private readonly DrillToUrlTupleValueTokenParser tupleTokenParser;

        private readonly AsOfDateTokenParser<DrillThroughToUrlToken> asOfDateTokenParser;
        private readonly BucketingDateTokenParser<DrillThroughToUrlToken> bucketingDateTokenParser;

        private readonly ConcatenateTokenParser<DrillThroughToUrlToken> concatTokenParser;
        private readonly SubstringTokenParser<DrillThroughToUrlToken> substringTokenParser;

        private readonly CoalesceTokenParser<DrillThroughToUrlToken> coalesceTokenParser;

        private readonly NameTokenParser<DrillThroughToUrlToken> nameTokenParser;
        private readonly CaptionTokenParser<DrillThroughToUrlToken> captionTokenParser;

        private readonly DrillToUrlEncodeTokenParser<DrillThroughToUrlToken> encodeTokenParser;

        /// <summary>
        /// </summary>
        /// <param name="report"></param>
        public DrillThroughToUrlParser(OlapReport report) : base(DrillThroughToUrlToken.SequenceTerminator,
                                                                 DrillThroughToUrlToken.Whitespace)
        {
            // Concat, Substring and Coalesce take several arguments, so they are given the Comma
            // token along with the parentheses; the single-argument functions below get only the
            // parentheses.
            concatTokenParser = new ConcatenateTokenParser<DrillThroughToUrlToken>(DrillThroughToUrlToken.OpenParenthesis,
                                                           DrillThroughToUrlToken.CloseParenthesis,
                                                           DrillThroughToUrlToken.Comma);
            substringTokenParser = new SubstringTokenParser<DrillThroughToUrlToken>(DrillThroughToUrlToken.OpenParenthesis,
                                                            DrillThroughToUrlToken.CloseParenthesis,
                                                            DrillThroughToUrlToken.Comma);
            coalesceTokenParser = new CoalesceTokenParser<DrillThroughToUrlToken>(DrillThroughToUrlToken.OpenParenthesis,
                                                          DrillThroughToUrlToken.CloseParenthesis,
                                                          DrillThroughToUrlToken.Comma);
            nameTokenParser = new NameTokenParser<DrillThroughToUrlToken>(DrillThroughToUrlToken.OpenParenthesis,
                                                  DrillThroughToUrlToken.CloseParenthesis);
            captionTokenParser = new CaptionTokenParser<DrillThroughToUrlToken>(DrillThroughToUrlToken.OpenParenthesis,
                                                        DrillThroughToUrlToken.CloseParenthesis);
            encodeTokenParser = new DrillToUrlEncodeTokenParser<DrillThroughToUrlToken>(DrillThroughToUrlToken.OpenParenthesis,
                                                                DrillThroughToUrlToken.CloseParenthesis);
            olapElementTokenParser = new OlapElementTokenParser<DrillThroughToUrlToken>(report);
            // Receives the FieldOrItemIdentifier token kind and the report, so the filter can
            // resolve the identifiers it is given itself.
            selectionTokenParser =
                    new FilterTokenParser<DrillThroughToUrlToken>(DrillThroughToUrlToken.OpenParenthesis, DrillThroughToUrlToken.CloseParenthesis,
                                          new[] {DrillThroughToUrlToken.FieldOrItemIdentifier}, null, report);

            // Unlike the other sub-parsers, this one is bound to this language's token enum,
            // because the call it builds reads a member from the drill-through tuple.
            tupleTokenParser = new DrillToUrlTupleValueTokenParser(DrillThroughToUrlToken.OpenParenthesis,
                                                                   DrillThroughToUrlToken.CloseParenthesis);

            // Both date sub-parsers are configured with ReturnType.Member, so they yield members;
            // only the as-of variant needs the report.
            asOfDateTokenParser =
                    new AsOfDateTokenParser<DrillThroughToUrlToken>(DrillThroughToUrlToken.OpenParenthesis,
                                            DrillThroughToUrlToken.CloseParenthesis,
                                            AsOfDateTokenParser<DrillThroughToUrlToken>.ReturnType.Member, report);

            bucketingDateTokenParser =
                    new BucketingDateTokenParser<DrillThroughToUrlToken>(DrillThroughToUrlToken.OpenParenthesis,
                                                 DrillThroughToUrlToken.CloseParenthesis,
                                                 BucketingDateTokenParser<DrillThroughToUrlToken>.ReturnType.Member);

            // Handlers are looked up by the token kind the tokenizer produced; each lambda defers
            // to its sub-parser with this parser as the source of further tokens.
            AddParser(DrillThroughToUrlToken.Filter, () => selectionTokenParser.Parse(this));
            AddParser(DrillThroughToUrlToken.Value, () => tupleTokenParser.Parse(this));

            // Quoted text and digit runs become constants; Integer tokens go through
            // DecimalConstantParser.
            AddParser(DrillThroughToUrlToken.Text, StringConstantParser);
            AddParser(DrillThroughToUrlToken.Integer, DecimalConstantParser);

            // Whitespace is kept as a string constant rather than dropped like the bracket tokens
            // below.
            AddParser(DrillThroughToUrlToken.Whitespace, StringConstantParser);

            // Parentheses and square brackets that reach the main loop carry no value and are
            // discarded; the Encode and Value sub-parsers consume their own parentheses directly.
            AddParser(DrillThroughToUrlToken.OpenParenthesis, DiscardTokenParser);
            AddParser(DrillThroughToUrlToken.CloseParenthesis, DiscardTokenParser);
            AddParser(DrillThroughToUrlToken.OpenSquareBracket, DiscardTokenParser);
            AddParser(DrillThroughToUrlToken.CloseSquareBracket, DiscardTokenParser);

            // A bare identifier resolves to an OLAP element of the report; Value( ) relies on this
            // to receive a Dimension constant.
            AddParser(DrillThroughToUrlToken.FieldOrItemIdentifier, () => olapElementTokenParser.Parse(this));

            AddParser(DrillThroughToUrlToken.Name, () => nameTokenParser.Parse(this));
            AddParser(DrillThroughToUrlToken.Caption, () => captionTokenParser.Parse(this));

            AddParser(DrillThroughToUrlToken.AsOfDate, () => asOfDateTokenParser.Parse(this));

            AddParser(DrillThroughToUrlToken.BucketingDate, () => bucketingDateTokenParser.Parse(this));

            AddParser(DrillThroughToUrlToken.Concat, () => concatTokenParser.Parse(this));
            AddParser(DrillThroughToUrlToken.Coalesce, () => coalesceTokenParser.Parse(this));
            AddParser(DrillThroughToUrlToken.Substring, () => substringTokenParser.Parse(this));

            AddParser(DrillThroughToUrlToken.Encode, () => encodeTokenParser.Parse(this));

            // The terminator produces no expression.
            AddParser(DrillThroughToUrlToken.SequenceTerminator, () => null);
        }
    }
}

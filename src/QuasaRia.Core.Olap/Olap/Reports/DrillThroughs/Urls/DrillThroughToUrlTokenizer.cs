/*
 * Defines the regular expressions that split a drill-through-to-URL expression into the tokens
 * DrillThroughToUrlParser consumes. Keyword patterns take their text from each enum value through
 * EnumExtensions.GetValueAsText, so the words recognised here follow the enum. The last argument
 * sorts the definitions into groups: identifiers, keywords and punctuation at 1, quoted text and
 * integers at 2, whitespace at 3.
 */
#region

using QuasaRia.Core.DSLs;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Reports.Parsers.Elements;

#endregion

namespace QuasaRia.Core.Olap.Reports.DrillThroughs.Urls
{
    /// <summary>
    ///     See <see cref="DrillThroughToUrlLanguage" />
    /// </summary>
    public class DrillThroughToUrlTokenizer : DslTokenizer<DrillThroughToUrlToken>
    {
        /// <summary>
        /// </summary>
        public DrillThroughToUrlTokenizer() : base(DrillThroughToUrlToken.SequenceTerminator)
        {
            AddTokenDefinition(DrillThroughToUrlToken.FieldOrItemIdentifier, OlapElementTokenParser<DrillThroughToUrlToken>.RegexPattern,
                               1);
            // The \b anchors match a keyword only as a whole word, so \bValue\b does not match
            // inside Values.
            AddTokenDefinition(DrillThroughToUrlToken.Filter,
                               @"\b" + EnumExtensions.GetValueAsText(DrillThroughToUrlToken.Filter) + @"\b", 1);
            AddTokenDefinition(DrillThroughToUrlToken.Value,
                               @"\b" + EnumExtensions.GetValueAsText(DrillThroughToUrlToken.Value) + @"\b", 1);
            AddTokenDefinition(DrillThroughToUrlToken.Concat,
                               @"\b" + EnumExtensions.GetValueAsText(DrillThroughToUrlToken.Concat) + @"\b", 1);
            AddTokenDefinition(DrillThroughToUrlToken.Coalesce,
                               @"\b" + EnumExtensions.GetValueAsText(DrillThroughToUrlToken.Coalesce) + @"\b", 1);
            AddTokenDefinition(DrillThroughToUrlToken.Substring,
                               @"\b" + EnumExtensions.GetValueAsText(DrillThroughToUrlToken.Substring) + @"\b", 1);
            AddTokenDefinition(DrillThroughToUrlToken.Encode,
                               @"\b" + EnumExtensions.GetValueAsText(DrillThroughToUrlToken.Encode) + @"\b", 1);
            AddTokenDefinition(DrillThroughToUrlToken.Name,
                               @"\b" + EnumExtensions.GetValueAsText(DrillThroughToUrlToken.Name) + @"\b", 1);
            AddTokenDefinition(DrillThroughToUrlToken.Caption,
                               @"\b" + EnumExtensions.GetValueAsText(DrillThroughToUrlToken.Caption) + @"\b", 1);
            AddTokenDefinition(DrillThroughToUrlToken.AsOfDate,
                               @"\b" + EnumExtensions.GetValueAsText(DrillThroughToUrlToken.AsOfDate) + @"\b", 1);
            AddTokenDefinition(DrillThroughToUrlToken.BucketingDate,
                               @"\b" +
                               EnumExtensions.GetValueAsText(DrillThroughToUrlToken.BucketingDate) +
                               @"\b", 1);
            AddTokenDefinition(DrillThroughToUrlToken.OpenParenthesis, @"\(", 1);
            AddTokenDefinition(DrillThroughToUrlToken.CloseParenthesis, @"\)", 1);
            AddTokenDefinition(DrillThroughToUrlToken.Comma, @",", 1);

            // The lazy quantifier stops at the next quote, so "a","b" yields two Text tokens
            // instead of one spanning both; the group captures the text without its quotes.
            AddTokenDefinition(DrillThroughToUrlToken.Text, @"\""(.*?)\""", 2);
            // Matches digits only, so neither a sign nor a decimal point is part of an Integer
            // token.
            AddTokenDefinition(DrillThroughToUrlToken.Integer, @"\d+", 2);

            // A run of whitespace becomes one token, which the parser keeps as a string constant.
            AddTokenDefinition(DrillThroughToUrlToken.Whitespace, @"\s+", 3);
        }
    }
}

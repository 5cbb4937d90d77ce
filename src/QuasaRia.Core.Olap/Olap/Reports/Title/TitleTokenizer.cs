/*
 * Defines the regular expressions that split title text into TitleToken kinds, which TitleParser
 * then dispatches on. Keyword tokens use the text of their own enum value, read with
 * GetValueAsText and wrapped in \b word boundaries. A keyword therefore matches only as a whole
 * word. The identifier pattern is taken from OlapElementTokenParser, so the tokenizer and that
 * parser agree on identifier syntax.
 */
using System.Linq;


using QuasaRia.Core.Olap.Reports.Parsers.Elements;
using QuasaRia.Core.DSLs;
using QuasaRia.Core.Extensions;


namespace QuasaRia.Core.Olap.Reports.Title
{
    public class TitleTokenizer : DslTokenizer<TitleToken>
    {
        public TitleTokenizer() : base(TitleToken.SequenceTerminator)
        {
            // Sharing the parser's own pattern keeps what is tokenized as an identifier in line
            // with what OlapElementTokenParser accepts.
            AddTokenDefinition(TitleToken.FieldOrItemIdentifier, OlapElementTokenParser<TitleToken>.RegexPattern, 1);

            // With \b on both sides, a keyword followed directly by a letter, digit or underscore
            // does not match. A keyword followed by "(" or a space does.
            AddTokenDefinition(TitleToken.Date,       @"\b" + TitleToken.Date.GetValueAsText() + @"\b", 1);

            AddTokenDefinition(TitleToken.Now, @"\b" + TitleToken.Now.GetValueAsText() + @"\b", 1);
            AddTokenDefinition(TitleToken.CurrentUser, @"\b" + TitleToken.CurrentUser.GetValueAsText() + @"\b", 1);
            AddTokenDefinition(TitleToken.ReportName, @"\b" + TitleToken.ReportName.GetValueAsText() + @"\b", 1);
            AddTokenDefinition(TitleToken.ReportPath, @"\b" + TitleToken.ReportPath.GetValueAsText() + @"\b", 1);

            // Filter, axis and grid keywords also appear inside a filter's parentheses, where the
            // filter helper reads them as list tokens.
            AddTokenDefinition(TitleToken.Filter,       @"\b" + TitleToken.Filter.GetValueAsText() + @"\b", 1);
            AddTokenDefinition(TitleToken.DownAxis,     @"\b" + TitleToken.DownAxis.GetValueAsText() + @"\b", 1);
            AddTokenDefinition(TitleToken.AcrossAxis,   @"\b" + TitleToken.AcrossAxis.GetValueAsText() + @"\b", 1);
            AddTokenDefinition(TitleToken.OnGrid,       @"\b" + TitleToken.OnGrid.GetValueAsText() + @"\b", 1);
            AddTokenDefinition(TitleToken.OffGrid,      @"\b" + TitleToken.OffGrid.GetValueAsText() + @"\b", 1);
            AddTokenDefinition(TitleToken.AnyFiltered,  @"\b" + TitleToken.AnyFiltered.GetValueAsText() + @"\b", 1);
            
            AddTokenDefinition(TitleToken.Concat,       @"\b" + TitleToken.Concat.GetValueAsText() + @"\b", 1);
            AddTokenDefinition(TitleToken.Coalesce,     @"\b" + TitleToken.Coalesce.GetValueAsText() + @"\b", 1);
            AddTokenDefinition(TitleToken.Substring,     @"\b" + TitleToken.Substring.GetValueAsText() + @"\b", 1);
            
            AddTokenDefinition(TitleToken.Name,       @"\b" + TitleToken.Name.GetValueAsText() + @"\b", 1);
            AddTokenDefinition(TitleToken.Caption,    @"\b" + TitleToken.Caption.GetValueAsText() + @"\b", 1);
            AddTokenDefinition(TitleToken.NameAndCaption,    @"\b" + TitleToken.NameAndCaption.GetValueAsText() + @"\b", 1);
            AddTokenDefinition(TitleToken.VariableCaption,    @"\b" + TitleToken.VariableCaption.GetValueAsText() + @"\b", 1);
            AddTokenDefinition(TitleToken.VariableCaptionAndValue,    @"\b" + TitleToken.VariableCaptionAndValue.GetValueAsText() + @"\b", 1);
            AddTokenDefinition(TitleToken.FieldAndItemCaptions, @"\b" + TitleToken.FieldAndItemCaptions.GetValueAsText() + @"\b", 1);
            
            AddTokenDefinition(TitleToken.AsOfDate,   @"\b" + TitleToken.AsOfDate.GetValueAsText() + @"\b", 1);
            AddTokenDefinition(TitleToken.BucketingDate, @"\b" + TitleToken.BucketingDate.GetValueAsText() + @"\b", 1);


            // Parentheses are escaped because they are regex grouping characters.
            AddTokenDefinition(TitleToken.OpenParenthesis,    @"\(", 1);
            AddTokenDefinition(TitleToken.CloseParenthesis,   @"\)", 1);
            AddTokenDefinition(TitleToken.Comma,   @",", 1);

            // The lazy .*? stops at the first closing quote, so "a" "b" gives two Text tokens and
            // not one spanning both. A quoted value cannot contain a double quote.
            AddTokenDefinition(TitleToken.Text, @"\""(.*?)\""", 2);

            // Only unsigned digit runs match, so "12.5" yields Integer 12 with the rest left to
            // other patterns.
            AddTokenDefinition(TitleToken.Integer, @"\d+" , 2);
            // A run of spaces, tabs or line breaks becomes one Whitespace token.
            AddTokenDefinition(TitleToken.Whitespace, @"\s+" , 3);
        }
    }
}

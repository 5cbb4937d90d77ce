/*
 * Lists the token kinds for drill-through URL expressions. Entries with Display and Description
 * attributes are pickable functions with a name and help text; Text, Integer, Whitespace, the
 * brackets, FieldOrItemIdentifier, Comma and SequenceTerminator have neither.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace QuasaRia.Core.Olap.Reports.DrillThroughs.Urls
{
    public enum DrillThroughToUrlToken
    {
        /// <summary>
        /// Zero, the value of an unset field of this type.
        /// </summary>
        NotDefined = 0,
        [Display(Name = "Filter")]
        [Description("Get the filter items for one or more fields")]
        Filter,
        [Display(Name = "Value")]
        [Description("Get the code value of the member of the given dimension at the selected intersection.")]
        Value,
        Text,
        Integer,
        Whitespace,
        OpenParenthesis,
        CloseParenthesis,
        OpenSquareBracket,
        CloseSquareBracket,
        FieldOrItemIdentifier,
        Comma,
        /// <summary>
        /// Name is 12 here but ColumnHeadingToken.Name is 10, since the entries before them differ,
        /// so casting the integer from one enum to the other yields a different token.
        /// </summary>
        [Display(Name = "Name")]
        [Description("Display the names/codes of one or more fields, items or filters")]
        Name,
        [Display(Name = "Caption")]
        [Description("Display the captions of one or more fields, items or filters")]
        Caption,
        [Display(Name = "As Of Date")]
        [Description("The date 'as of which' the report is being run")]
        AsOfDate,
        [Display(Name = "Bucketing Date")]
        [Description("The start date of the first bucket")]
        BucketingDate,
        [Display(Name = "Concat")]
        [Description("Concat(x, y, etc...) - concatenate a comma separated list of text items")]
        Concat,
        [Display(Name = "Coalesce")]
        [Description("Coalesce(x, y, etc...) - return frst non-null item in a comma separated list of text items")]
        Coalesce,
        [Display(Name = "Substring")]
        [Description("Substring(text, start, len) - Return a substring of the text item. The length is optional")]
        Substring,
        [Display(Name = "Encode")]
        [Description("Encode any special characters in the text, to be suitable for passing in a URL.")]
        Encode,
        SequenceTerminator
    }
}

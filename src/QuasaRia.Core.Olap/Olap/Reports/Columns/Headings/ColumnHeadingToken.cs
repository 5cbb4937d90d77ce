/*
 * Lists the token kinds for column heading expressions. Entries with Display and Description
 * attributes are the functions a user can pick, each with a shown name and help text; the bare
 * entries such as Text, Integer, the brackets and Comma have neither. Values are implicit and run
 * from zero in declaration order, so inserting an entry renumbers every later one.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace QuasaRia.Core.Olap.Reports.Columns.Headings
{
    public enum ColumnHeadingToken
    {
        /// <summary>
        /// Zero, so a field of this type that was never set reads as NotDefined.
        /// </summary>
        NotDefined = 0,
        [Display(Name = "Column Item")]
        [Description("For this column, get the displayed item in the field specified")]
        ColumnItem,
        /// <summary>
        /// From here to FieldOrItemIdentifier no entry carries a display name or description.
        /// </summary>
        Text,
        Integer,
        Whitespace,
        OpenParenthesis,
        CloseParenthesis,
        OpenSquareBracket,
        CloseSquareBracket,
        FieldOrItemIdentifier,
        [Display(Name = "Name")]
        [Description("Display the names/codes of one or more fields, items or filters")]
        Name,
        [Display(Name = "Caption")]
        [Description("Display the captions of one or more fields, items or filters")]
        Caption,
        [Display(Name = "Name And Caption")]
        [Description("Display names/codes and captions of one or more fields, items or filters")]
        NameAndCaption,
        [Display(Name = "Field And Item Captions")]
        [Description("Display the field name and item captions for one or more items or filters")]
        FieldAndItemCaptions,
        [Display(Name = "Variable Caption")]
        [Description("Display the variable caption")]
        VariableCaption,
        [Display(Name = "Variable Caption And Value")]
        [Description("Display the variable caption and the caption of the item it currently points to")]
        VariableCaptionAndValue,
        /// <summary>
        /// Comma sits among the function entries but, like the other bare entries, has no
        /// attributes.
        /// </summary>
        Comma,
        [Display(Name = "Concat")]
        [Description("Concat(x, y, etc...) - concatenate a comma separated list of text items")]
        Concat,
        [Display(Name = "Coalesce")]
        [Description("Coalesce(x, y, etc...) - return frst non-null item in a comma separated list of text items")]
        Coalesce,
        [Display(Name = "Substring")]
        [Description("Substring(text, start, len) - Return a substring of the text item. The length is optional")]
        Substring,
        SequenceTerminator
    }
}

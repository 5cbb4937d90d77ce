/*
 * Lists the token kinds for report title expressions. Entries with Display and Description
 * attributes are the functions a user can pick, each with a shown name and help text; the bare
 * entries Text, Integer, Whitespace, the brackets, FieldOrItemIdentifier, Comma and
 * SequenceTerminator have neither. Values run from zero in declaration order, so adding an entry
 * anywhere but the end renumbers the ones after it.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace QuasaRia.Core.Olap.Reports.Title
{
    public enum TitleToken
    {
        /// <summary>
        /// Zero, so an unset field of this type reads as NotDefined.
        /// </summary>
        NotDefined = 0,
        [Display(Name = "Date")]
        [Description("The date now")]
        Date,
        [Display(Name = "Now")]
        [Description("The date and time now")]
        Now,
        /// <summary>
        /// The Display name is User while the entry is CurrentUser, so a shown name need not match
        /// the entry name.
        /// </summary>
        [Display(Name = "User")]
        [Description("The current logged in user")]
        CurrentUser,
        [Display(Name = "Report Name")]
        [Description("The name of this report")]
        ReportName,
        [Display(Name = "Report Path")]
        [Description("The path to this report in the repository")]
        ReportPath,
        [Display(Name = "Filter")]
        [Description("Get the filter items for one or more fields")]
        Filter,
        [Display(Name = "Down Axis")]
        [Description("List fields in the down axis")]
        DownAxis,
        [Display(Name = "Across Axis")]
        [Description("List fields in the across axis")]
        AcrossAxis,
        [Display(Name = "On Grid")]
        [Description("List all fields in the across and down axes")]
        OnGrid,
        [Display(Name = "Off Grid")]
        [Description("List the fields not in the across or down axes that have a filter setting")]
        OffGrid,
        [Display(Name = "Any Filtered")]
        [Description("List any fields that have a filter setting")]
        AnyFiltered,
        [Display(Name = "As Of Date")]
        [Description("The date 'as of which' the report is being run")]
        AsOfDate,
        [Display(Name = "Bucketing Date")]
        [Description("The start date of the first bucket")]
        BucketingDate,
        /// <summary>
        /// Text is 14 here but 2 in ColumnHeadingToken and 3 in DrillThroughToUrlToken, so token
        /// values cannot be passed between these enums by integer.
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
        [Description("Display the field name and member captions for one or more items or filters")]
        FieldAndItemCaptions,
        [Display(Name = "Variable Caption")]
        [Description("Display the captions of one or more variables, fields, items or filters. Where an item is a variable use the variables caption, not the item it points to")]
        VariableCaption,
        [Display(Name = "Variable Caption And Value")]
        [Description("Display the captions of one or more variables, fields, items or filters. Where an item is a variable use the variables caption and that of the item it points to")]
        VariableCaptionAndValue,
        /// <summary>
        /// Comma follows the Variable entries, as in ColumnHeadingToken, whereas
        /// DrillThroughToUrlToken places it before Name.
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

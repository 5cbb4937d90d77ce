/*
 * Ways an element can be described as text, each with a Description label;
 * DimensionAndMemberCaptions is labelled Field and Item Captions, so labels need not match names.
 */
using System.ComponentModel;

namespace QuasaRia.Core.Olap.Reports.Parsers.Elements
{
    public enum DescriptionType
    {
        [Description("Caption")] Caption,
        [Description("Code")] Code,
        [Description("Code and Caption")] CodeAndCaption,
        [Description("Field and Item Captions")] DimensionAndMemberCaptions,
        [Description("Caption of the Variable")] VariableCaption,
        [Description("Caption and Value of the Variable")] VariableCaptionAndValue
    }
}

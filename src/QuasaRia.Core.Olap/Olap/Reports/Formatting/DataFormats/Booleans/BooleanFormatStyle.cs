/*
 * Ways to render a boolean as text, each Description showing the output pair; YesNo is zero, so an
 * unset field reads as YesNo.
 */
using System.ComponentModel;

namespace QuasaRia.Core.Olap.Reports.Formatting.DataFormats.Booleans
{
    public enum BooleanFormatStyle
    {
        [Description("\"Yes\" or \"No\"")] YesNo,
        [Description("\"YES\" or \"NO\"")] YesNoUpperCase,
        [Description("\"yes\" or \"no\"")] YesNoLowerCase,
        [Description("\"True\" or \"False\"")] TrueFalse,
        [Description("\"TRUE\" or \"FALSE\"")] TrueFalseUpperCase,
        [Description("\"true\" or \"false\"")] TrueFalseLowerCase,
        [Description("1 or 0")] OneZero
    }
}

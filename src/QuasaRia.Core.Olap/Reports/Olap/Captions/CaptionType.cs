/*
 * How a caption is shown, with Description labels; None is last, value 3.
 */
using System.ComponentModel;

namespace QuasaRia.Core.Reports.Olap.Captions
{
    public enum CaptionType
    {
        [Description("Caption")] Caption,
        [Description("Code")] Code,
        [Description("Code and Caption")] CodeAndCaption,
        [Description("None")] None
    }
}

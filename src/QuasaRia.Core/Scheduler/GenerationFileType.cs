/*
 * Output formats for generated files. Excel is pinned to 0, so it is the enum's default value.
 */
using System.ComponentModel;

namespace QuasaRia.Core.Scheduler
{
    public enum GenerationFileType
    {
        [Description("Excel")]
        Excel = 0,
        [Description("Json")]
        Json,
        [Description("Xml")]
        Xml,
    }
}

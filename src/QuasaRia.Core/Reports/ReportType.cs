using System.ComponentModel;

namespace QuasaRia.Core.Reports
{
    /// <summary>
    /// The kind of report; its description (the name where none is given) is shown to users and
    /// written in run logs.
    /// </summary>
    public enum ReportType
    {
        [Description("Report")]
        Normal = 0,
        Solution,
        Template,
        Performance,
        Grid,
        Ibm,
        SelfPopulatingDrillThrough
    }
}

namespace QuasaRia.Web.Core.Reports.EmbeddedReport;

/// <summary>
/// Unknown is the default value, before the mode has been determined.
/// </summary>
public enum ViewReportMode
{
    Unknown,
    Normal,
    Embedded
}

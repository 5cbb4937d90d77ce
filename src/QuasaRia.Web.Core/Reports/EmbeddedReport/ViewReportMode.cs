namespace QuasaRia.Web.Core.Reports.EmbeddedReport;

/// <summary>
/// Unknown is the default value, before the mode has been determined. Normal: the reader is
/// used on its own (browsing reports); Embedded: it shows a single report inside another page's
/// iframe.
/// </summary>
public enum ViewReportMode
{
    Unknown,
    Normal,
    Embedded
}

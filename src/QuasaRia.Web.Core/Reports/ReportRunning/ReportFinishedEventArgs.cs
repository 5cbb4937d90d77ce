using QuasaRia.Core.Reports.Olap.Results;

namespace QuasaRia.Web.Core.Reports.ReportRunning;

/// <summary>
/// Holds data for a finished report run.
/// </summary>
public class ReportFinishedEventArgs
{
    public string OperationId { get; }

    public OlapQueryResult OlapQueryResult { get; }

    /// <summary>
    /// Set when building or checking the result failed; OlapQueryResult may then be null.
    /// </summary>
    public Exception? ReportRunException { get; set; }

    /// <summary>
    /// Indicates whether the current ReportFinishedEventArgs is for the initial build blank report run when opening a report.
    /// </summary>
    public bool IsInitialBlankReportRun { get; set; }

    /// <summary>
    /// Indicates whether the current ReportFinishedEventArgs is for any blank report run for the report.
    /// </summary>
    public bool IsBlankReportRun => OlapQueryResult is BlankOlapQueryResult;

    /// <summary>
    /// The null check on olapQueryResult is not enforced, and ReportRunService passes null when no
    /// run took place.
    /// </summary>
    public ReportFinishedEventArgs(string operationId, OlapQueryResult olapQueryResult)
    {
        OperationId = operationId;
        OlapQueryResult = olapQueryResult;
    }
}

using QuasaRia.Web.Core.Reports.EmbeddedReport;

namespace QuasaRia.WebReader.Components.EmbeddedReports;

/// <summary>
/// Exposes the user's embedded report access once DetermineViewReportModeAndSet has completed.
/// </summary>
public interface IEmbeddedModeService
{
    /// <inheritdoc cref="ViewReportMode"/>
    public ViewReportMode ViewReportMode { get; }

    /// <summary>
    /// Whether the user has access to browse embedded reports
    /// </summary>
    public bool CanBrowseReports { get; }

    /// <summary>
    /// Determines the users's embedded view access by calling the Repository Server.
    /// </summary>
    /// <returns>Task to await</returns>
    public Task DetermineViewReportModeAndSet();

    /// <summary>
    /// Set whether the user has access to browse embedded reports
    /// </summary>
    /// <remarks>
    /// This method does not check whether the user can browse embedded reports and assumes that the calling code has already verified they have access.
    /// </remarks>
    public void AllowBrowseReports();
}

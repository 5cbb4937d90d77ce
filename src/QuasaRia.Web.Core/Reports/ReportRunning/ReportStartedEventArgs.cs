/*
 * Identifies a started report run by its operation id and report id.
 */
namespace QuasaRia.Web.Core.Reports.ReportRunning;
public class ReportStartedEventArgs
{
    public string OperationId { get; init; }
    public Guid ReportId { get; init; }
}

/*
 * Holds constant event names for telemetry; each begins with the QuasaRia.WebReader prefix, and
 * ReportRun.Waiting adds a further dotted level.
 */
namespace QuasaRia.Web.Core.ApplicationInsights;

public static class TelemetryEventNames
{
    public const string Authentication = "QuasaRia.WebReader.Authentication";
    public const string UserLogin = "QuasaRia.WebReader.UserLogin";
    public const string ReportRunWaiting = "QuasaRia.WebReader.ReportRun.Waiting";
    public const string ExportToExcel = "QuasaRia.WebReader.ExportToExcel";
    public const string CircuitCount = "QuasaRia.WebReader.CircuitCount";
}

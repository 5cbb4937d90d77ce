/*
 * Holds constant names for telemetry operations; Type is the bare QuasaRia.WebReader prefix, and
 * every operation name extends it with an Operation segment.
 */
namespace QuasaRia.Web.Core.ApplicationInsights;

public static class TelemetryOperationNames
{
    public const string Type = "QuasaRia.WebReader";
    public const string OpenReportOperation = "QuasaRia.WebReader.Operation.OpenReport";
    public const string ReportRunOperation = "QuasaRia.WebReader.Operation.ReportRun";
    public const string InitializeAuthenticatedUser = "QuasaRia.WebReader.Operation.InitializeAuthenticatedUser";
    public const string InitializeNewUser = "QuasaRia.WebReader.Operation.InitializeNewUser";
}

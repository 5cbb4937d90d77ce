/*
 * Holds constant keys for custom telemetry properties; each key's value equals its field name,
 * unlike the prefixed event and operation names.
 */
namespace QuasaRia.Web.Core.ApplicationInsights;

public static class TelemetryPropertyNames
{
    public const string BrowserIdentifier = "BrowserIdentifier";
    public const string EmbeddedMode = "EmbeddedMode";
    public const string CircuitId = "CircuitId";
    public const string ReportRunWaitType = "ReportRunWaitType";
    public const string ClientAuthenticationType = "ClientAuthenticationType";
    public const string UserAgent = "UserAgent";
}

namespace QuasaRia.Web.Core.Middleware;

/// <summary>
/// The answer of a program's root page while it runs.
/// </summary>
public class HealthCheckResponse
{
    public string Status { get; set; } = "Healthy";
}

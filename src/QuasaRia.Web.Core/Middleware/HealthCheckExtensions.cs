using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace QuasaRia.Web.Core.Middleware;

public static class HealthCheckExtensions
{
    public const string HealthPath = "/health";

    /// <summary>
    /// Answers "Healthy" on <see cref="HealthPath"/> while the program runs.
    /// </summary>
    public static IApplicationBuilder UseQuasaRiaHealthChecks(this IApplicationBuilder app)
    {
        return app.Map(HealthPath, health => health.Run(context => context.Response.WriteAsync("Healthy")));
    }
}

using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace QuasaRia.Web.Core.Middleware;

/// <summary>
/// Logs an exception thrown further down the pipeline and lets it go on.
/// </summary>
public class ErrorLoggerMiddleware
{
    private readonly RequestDelegate next;
    private readonly ILogger<ErrorLoggerMiddleware> logger;

    public ErrorLoggerMiddleware(RequestDelegate next, ILogger<ErrorLoggerMiddleware> logger)
    {
        this.next = next;
        this.logger = logger;
    }

    public async Task Invoke(HttpContext context)
    {
        try
        {
            await next(context);
        }
        catch (Exception e)
        {
            logger.LogError(e, "Request {Method} {Path} failed", context.Request.Method, context.Request.Path);
            throw;
        }
    }
}

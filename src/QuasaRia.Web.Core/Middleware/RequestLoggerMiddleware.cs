using System.Diagnostics;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace QuasaRia.Web.Core.Middleware;

/// <summary>
/// Logs each request with its response status and duration.
/// </summary>
public class RequestLoggerMiddleware
{
    private readonly RequestDelegate next;
    private readonly ILogger<RequestLoggerMiddleware> logger;

    public RequestLoggerMiddleware(RequestDelegate next, ILogger<RequestLoggerMiddleware> logger)
    {
        this.next = next;
        this.logger = logger;
    }

    public async Task Invoke(HttpContext context)
    {
        var stopwatch = Stopwatch.StartNew();
        logger.LogDebug("Request {Method} {Path} started", context.Request.Method, context.Request.Path);
        await next(context);
        logger.LogInformation("Request {Method} {Path} answered {StatusCode} in {ElapsedMilliseconds} ms",
            context.Request.Method, context.Request.Path, context.Response.StatusCode, stopwatch.ElapsedMilliseconds);
    }
}

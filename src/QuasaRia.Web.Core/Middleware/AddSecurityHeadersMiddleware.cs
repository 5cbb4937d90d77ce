using Microsoft.AspNetCore.Http;

namespace QuasaRia.Web.Core.Middleware;

/// <summary>
/// Adds the security headers to every response. No frame restriction: reports are embedded in
/// other sites.
/// </summary>
public class AddSecurityHeadersMiddleware
{
    private readonly RequestDelegate next;

    public AddSecurityHeadersMiddleware(RequestDelegate next)
    {
        this.next = next;
    }

    public Task Invoke(HttpContext context)
    {
        var headers = context.Response.Headers;
        headers["X-Content-Type-Options"] = "nosniff";
        headers["Referrer-Policy"] = "strict-origin-when-cross-origin";
        return next(context);
    }
}

using Microsoft.AspNetCore.Builder;

namespace QuasaRia.Web.Core.Middleware;

/// <summary>
/// Serves the API description and the Swagger UI of the services registered with AddSwaggerGen.
/// </summary>
public static class AddSwaggerMiddleware
{
    public static void ConfigureSwagger(this WebApplication app)
    {
        app.UseSwagger();
        app.UseSwaggerUI();
    }
}

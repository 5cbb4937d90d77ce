using QuasaRia.WebReader.Components.Security.ActiveSessions;
using QuasaRia.WebReader.Components.Security.Licencing;
using QuasaRia.WebReader.Components.Security.SavedAuthInfo;
using Microsoft.Extensions.DependencyInjection;

namespace QuasaRia.WebReader.Components.Security.Authentication;

public static class AuthenticationServiceCollectionExtensions
{
    /// <summary>
    /// The session trackers are shared by every circuit (a refreshed page opens a new circuit of the
    /// same browser); the rest belongs to one circuit.
    /// </summary>
    public static IServiceCollection AddQuasaRiaAuthentication(this IServiceCollection services)
    {
        services.AddAuthentication();
        services.AddSingleton<ActiveSessionStore>();
        services.AddSingleton<AuthenticatedSessionTracker>();
        services.AddScoped<ActiveSessionTracker>();
        services.AddScoped<BrowserIdentifierProvider>();
        services.AddScoped<SavedAuthInfoService>();
        services.AddScoped<UserSessionService>();
        services.AddScoped<AuthenticatedSessionDataValidator>();
        return services;
    }
}

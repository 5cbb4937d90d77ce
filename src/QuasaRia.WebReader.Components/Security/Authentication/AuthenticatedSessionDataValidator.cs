using QuasaRia.WebReader.Components.Security.ActiveSessions;
using QuasaRia.WebReader.Components.Security.Licencing;

namespace QuasaRia.WebReader.Components.Security.Authentication;

/// <summary>
/// A session is valid when this browser holds an unexpired authenticated session and its user is
/// signed in on no other device.
/// </summary>
public class AuthenticatedSessionDataValidator(AuthenticatedSessionTracker authenticatedSessionTracker,
                                               ActiveSessionTracker activeSessionTracker,
                                               BrowserIdentifierProvider browserIdentifierProvider)
{
    public bool IsValidSession()
    {
        return browserIdentifierProvider.HasBrowserIdentifier
               && authenticatedSessionTracker.TryGetAuthenticatedSessionDataForBrowserIdentifier(browserIdentifierProvider.BrowserIdentifier, out var sessionData)
               && activeSessionTracker.IsSessionValidForDevice(sessionData.QuasaRiaUserId);
    }
}

using System.Collections.Concurrent;
using QuasaRia.Core.Contracts;
using QuasaRia.WebReader.Components.Security.Authentication;

namespace QuasaRia.WebReader.Components.Security.ActiveSessions;

/// <summary>
/// This class is used to track the last time a user interacted with the website for a browser. 
/// Since it is only tracking for the current browser window, 
/// force log out events will not occur when the user signs out from a different browser or window.
/// </summary>
public class AuthenticatedSessionTracker
{

    /// <summary>
    /// Keyed by browser device id. Registering again for the same browser replaces the earlier
    /// entry instead of adding one.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, AuthenticatedSessionDataWithExpiry> authenticatedSessionsByBrowser = new();

    /// <summary>
    /// This is run after the user has authenticated. This will set it's
    /// last used date to now.
    /// </summary>
    /// <param name="sessionData"></param>
    public void RegisterAuthenticatedSessionForBrowser(AuthenticatedSessionData sessionData)
    {
        Contract.RequiresNotNull(sessionData, nameof(sessionData));

        var session = new AuthenticatedSessionDataWithExpiry
        {
            AuthenticatedSessionData = sessionData,
            IdleSessionTime = sessionData.IdleSessionTime
        };
        // The expiry is absolute UTC. For example, registering at 10:00 with a 20-minute idle time
        // gives 10:20.
        session.Expiry = DateTime.UtcNow.Add(session.IdleSessionTime);

        // The indexer assignment overwrites any session already stored for this browser.
        authenticatedSessionsByBrowser[sessionData.BrowserDeviceId] = session;
    }

    public bool TryGetAuthenticatedSessionDataForBrowserIdentifier(Guid browserDeviceId, out AuthenticatedSessionData sessionData)
    {

        sessionData = null;

        // If it returns false, then sessionData will be null.

        if (authenticatedSessionsByBrowser.TryGetValue(browserDeviceId, out var session) && DateTime.UtcNow < session.Expiry)
        {
            sessionData = session.AuthenticatedSessionData;
        }

        return sessionData is not null;
    }

    public void ClearAuthenticatedSessionForBrowser(Guid browserDeviceId)
    {
        // Removing a browser that isn't present does nothing.
        authenticatedSessionsByBrowser.Remove(browserDeviceId, out _);
    }

    public void KeepSessionAlive(Guid browserDeviceId)
    {
        // An unknown browser id does nothing.
        if (authenticatedSessionsByBrowser.TryGetValue(browserDeviceId, out var session))
        {
            // The check is inclusive, so a session can still be renewed at exactly its expiry
            // moment, while the lookup above already treats that moment as expired.
            Contract.Requires(DateTime.UtcNow <= session.Expiry, "Cannot keep an expired session alive.");

            // Just renew the idle expiry window MAKE SURE IT IS AN ABSOLUTE SYSTEM datetime.
            session.Expiry = DateTime.UtcNow.Add(session.IdleSessionTime);
        }

    }

    /// <summary>
    /// Entries are mutable so KeepSessionAlive can move the expiry in place.
    /// </summary>
    private class AuthenticatedSessionDataWithExpiry
    {
        public AuthenticatedSessionData AuthenticatedSessionData { get; set; }
        public TimeSpan IdleSessionTime { get; set; }
        public DateTime Expiry { get; set; }
    }

}

using QuasaRia.Core.Contracts;
using QuasaRia.WebReader.Components.EmbeddedReports;
using QuasaRia.WebReader.Components.Security.Authentication;
using QuasaRia.Web.Core.DependencyInjection;
using QuasaRia.Web.Core.Reports.EmbeddedReport;
using QuasaRia.WebReader.Components.Security.Licencing;

namespace QuasaRia.WebReader.Components.Security.ActiveSessions;

/// <summary>
/// Keeps a shared list of signed-in sessions, one entry per circuit, so a user can be held to one
/// browser device at a time. In embedded report mode nothing is added and no device conflict is
/// reported.
/// </summary>
public class ActiveSessionTracker(ActiveSessionStore store,
                                  CircuitInfoProvider circuitInfoProvider,
                                  BrowserIdentifierProvider browserIdentifierProvider,
                                  IEmbeddedModeService embeddedModeService)
{
    // Use lock during non-thread safe index operations
    private static readonly object locker = new();

    public void RegisterNewActiveSession(AuthenticatedSessionData sessionData)
    {
        if (embeddedModeService.ViewReportMode == ViewReportMode.Embedded)
        {
            return;
        }

        // Each session is tied to the current circuit so that RemoveActiveSession can later drop
        // just this circuit's entries.
        var session = new ActiveSession(sessionData, circuitInfoProvider.CircuitId);
        lock (locker)
        {
            store.ActiveSessions.Add(session);

            // Runs after the add, so the new session counts in the check. It throws if any tracked
            // session for the same user has a different browser device id.
            Contract.Requires<InvalidOperationException>(store.ActiveSessions.Where(x => x.AuthenticatedSessionData.QuasaRiaUserId == sessionData.QuasaRiaUserId).All(x => x.AuthenticatedSessionData.BrowserDeviceId == sessionData.BrowserDeviceId), "Attempting to track sessions across different browsers. Users should only login to 1 browser at a time.");
        }
    }

    public void RemoveActiveSession()
    {
        lock (locker)
        {
            // Drops every entry for the current circuit. If none match, nothing changes.
            store.ActiveSessions.RemoveAll(x => x.CircuitId == circuitInfoProvider.CircuitId);
        }
    }

    public bool AnySessionsForUserOnDifferentDevice(Guid userId)
    {
        // Embedded mode never reports a conflict, so IsSessionValidForDevice is always true there.
        if (embeddedModeService.ViewReportMode == ViewReportMode.Embedded)
        {
            return false;
        }

        lock (locker)
        {
            // Matches sessions for this user whose browser device differs from the current
            // browser's identifier.
            return store.ActiveSessions.Any(x => x.AuthenticatedSessionData.QuasaRiaUserId == userId && x.AuthenticatedSessionData.BrowserDeviceId != browserIdentifierProvider.BrowserIdentifier);
        }
    }

    /// <summary>
    /// If we detect that there is an existing active session for the same user on a different device, we need to clear that session before allowing the new session to proceed.
    /// </summary>
    /// <param name="userId"></param>
    public void ClearSessionForUserOnDifferentDevice(Guid userId)
    {
        lock (locker)
        {
            // Sessions for this user on the current browser are kept. Only the other devices'
            // entries are removed.
            store.ActiveSessions.RemoveAll(x => x.AuthenticatedSessionData.QuasaRiaUserId == userId && x.AuthenticatedSessionData.BrowserDeviceId != browserIdentifierProvider.BrowserIdentifier);
        }
    }

    /// <summary>
    /// If the user signs out, we call this method to clear any active sessions for this tab.
    /// </summary>
    public void ClearAllSessionsForBrowser()
    {
        lock (locker)
        {
            // Removes every user's entries for this browser device, not only those of one user.
            store.ActiveSessions.RemoveAll(x => x.AuthenticatedSessionData.BrowserDeviceId == browserIdentifierProvider.BrowserIdentifier);
        }
    }

    /// <summary>
    /// If a user signs out on device A, then signs in on device B, but then returns to device A within the clear session time frame, we need to prompt the user on device A to sign back in.
    /// </summary>
    /// <param name="userId"></param>
    /// <returns></returns>
    public bool AnyActiveSessionsForUser(Guid userId)
    {
        lock (locker)
        {
            // Ignores the device, so a session held anywhere for this user counts.
            return store.ActiveSessions.Any(x => x.AuthenticatedSessionData.QuasaRiaUserId == userId);
        }
    }

    /// <summary>
    /// This Method will determine if the browser the user is attempting to login from is valid.
    /// </summary>
    /// <param name="quasaRiaUserId"></param>
    /// <returns></returns>
    public bool IsSessionValidForDevice(Guid quasaRiaUserId)
    {
        // The inverse of the different-device check, so it inherits the embedded-mode rule and
        // always returns true there.
        return !AnySessionsForUserOnDifferentDevice(quasaRiaUserId);
    }
}

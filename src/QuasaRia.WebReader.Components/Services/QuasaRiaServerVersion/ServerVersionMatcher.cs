using QuasaRia.Core.ApiClient.Models.ServerVersion;
using System;

namespace QuasaRia.WebReader.Components.Services.QuasaRiaServerVersion;

/// <summary>
/// Wraps a predicate over the server info so callers can test server version ranges without
/// repeating the comparison code.
/// </summary>
public class ServerVersionMatcher
{
    private readonly Func<QuasaRiaServerInfo, bool> isServerVersionMatchFunc;

    private ServerVersionMatcher(Func<QuasaRiaServerInfo, bool> serverVersionMatchFunc)
    {
        isServerVersionMatchFunc = serverVersionMatchFunc;
    }

    /// <summary>
    /// Determines if the given QuasaRiaServerInfo is a match for this instance.
    /// </summary>
    public bool IsVersionMatch(QuasaRiaServerInfo quasaRiaServerInfo)
    {
        return isServerVersionMatchFunc.Invoke(quasaRiaServerInfo);
    }

    /// <summary>
    /// Creates a ServerVersionMatcher to handle any version of 3.1 or above.
    /// </summary>
    public static ServerVersionMatcher CreateVersion31ServerVersionOrAboveMatcher()
    {
        return new ServerVersionMatcher(serverInfo =>
        {
            // The server version string must parse as a System.Version; a null or malformed value
            // throws here rather than returning false.
            var serverVersion = new Version(serverInfo.ServerVersion);
            var waypoint = new Version(3, 1);
            var versionComparer = new QuasaRiaServerVersionComparer();
            // A server at exactly 3.1 matches because the comparison is inclusive, and anything
            // later, such as 4.0, matches as well.
            return versionComparer.Compare(serverVersion, waypoint) >= 0;
        });
    }

    /// <summary>
    /// Creates a ServerVersionMatcher to handle any version between 3.1 and 3.2.
    /// </summary>
    public static ServerVersionMatcher CreateVersion31ServerVersionMatcher()
    {
        // The range is half-open, so 3.1 and 3.1.5 match while 3.2 itself does not.
        return new ServerVersionMatcher(serverInfo =>
        {
            var serverVersion = new Version(serverInfo.ServerVersion);
            var lastWaypoint = new Version(3, 1);
            var nextWaypoint = new Version(3, 2);
            var versionComparer = new QuasaRiaServerVersionComparer();
            return versionComparer.Compare(serverVersion, lastWaypoint) >= 0 &&
                   versionComparer.Compare(serverVersion, nextWaypoint) < 0;
        });
    }
}

using System.Security.Claims;

namespace QuasaRia.WebReader.Components.Security.Authentication;

/// <summary>
/// The signed-in user of one browser: kept by the session trackers so a new circuit of the same
/// browser (a page refresh) can sign in again without the server.
/// </summary>
public class AuthenticatedSessionData
{
    public ClaimsPrincipal ClaimsPrincipal { get; set; }
    public Guid QuasaRiaUserId { get; set; }
    public Guid BrowserDeviceId { get; set; }
    public TimeSpan IdleSessionTime { get; set; }
}

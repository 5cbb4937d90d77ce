namespace QuasaRia.WebReader.Components.Security.ActiveSessions;

/// <summary>
/// The signed-in sessions of every circuit in the process (a singleton).
/// </summary>
public class ActiveSessionStore
{
    public List<ActiveSession> ActiveSessions { get; } = new();
}

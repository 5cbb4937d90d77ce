using QuasaRia.WebReader.Components.Security.Authentication;

namespace QuasaRia.WebReader.Components.Security.ActiveSessions;

/// <summary>
/// A signed-in session of one circuit.
/// </summary>
public record ActiveSession(AuthenticatedSessionData AuthenticatedSessionData, string CircuitId);

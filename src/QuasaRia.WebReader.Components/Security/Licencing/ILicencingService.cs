namespace QuasaRia.WebReader.Components.Security.Licencing;

/// <summary>
/// Frees the licence held by the current user on the repository server.
/// </summary>
public interface ILicencingService
{
    /// <summary>
    /// Release a licence on the repository server
    /// </summary>
    /// <returns>bool of if the release was successfull or not</returns>
    Task<bool> ReleaseLicence();
}

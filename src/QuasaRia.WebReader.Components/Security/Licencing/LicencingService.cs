using QuasaRia.Core.ApiClient.Licencing;
using System.Threading.Tasks;

namespace QuasaRia.WebReader.Components.Security.Licencing;

public class LicencingService : ILicencingService
{
    private readonly LicencingApi licencingApi;

    public LicencingService(LicencingApi licencingApi)
    {
        this.licencingApi = licencingApi;
    }
    
    /// <summary>
    /// Posts a request to the Repository Service, to release a user's licence.
    /// </summary>
    public async Task<bool> ReleaseLicence()
    {
        // Returns the API's result as is; exceptions from the call are not caught here.
        return await licencingApi.ReleaseLicenceAsync();
    }
}

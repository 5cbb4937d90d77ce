/*
 * Reads and writes the user's display preferences under one fixed browser-storage key, and falls
 * back to the defaults when nothing comes back.
 */
using QuasaRia.Web.Core.BrowserStorage;
using System.Text.Json;
using System.Threading.Tasks;

namespace QuasaRia.WebReader.Components.Preferences;

public class UserPreferencesService
{
    private readonly IBrowserStorage browserStorage;

    public UserPreferencesService(IBrowserStorage browserStorage)
    {
        this.browserStorage = browserStorage;
    }

    public async Task<UserDisplayPreferencesDto> GetUserPreferences()
    {
        // When storage yields null, the shared default is serialized to JSON and read back, so
        // each caller gets a new instance that it can change without altering the static default.
        return await browserStorage.GetAsync<UserDisplayPreferencesDto>(UserDisplayPreferencesDto.BrowserStorageUserDisplayPreferencesKey)
               ?? JsonSerializer.Deserialize<UserDisplayPreferencesDto>(JsonSerializer.Serialize(UserDisplayPreferencesDto.DefaultReportDisplayPreferences));
    }

    public async Task SaveUserPreferences(UserDisplayPreferencesDto dto)
    {
        await browserStorage.SetAsync(UserDisplayPreferencesDto.BrowserStorageUserDisplayPreferencesKey, dto);
    }
}

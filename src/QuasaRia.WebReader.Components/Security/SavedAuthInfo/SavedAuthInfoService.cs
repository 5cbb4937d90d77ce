/*
 * Keeps the repository URL and the refresh token together in one browser-storage record under a
 * single key. Each save reads the record, changes one field and writes the whole record back, so
 * the other field is kept. Reads return null until storage is ready.
 */
using QuasaRia.Web.Core.BrowserStorage;
using System.Threading.Tasks;

namespace QuasaRia.WebReader.Components.Security.SavedAuthInfo;

public class SavedAuthInfoService
{
    private readonly IBrowserStorage browserStorage;

    public SavedAuthInfoService(IBrowserStorage browserStorage)
    {
        this.browserStorage = browserStorage;
    }

    /// <returns>Returns null if the browser storage is not ready or no value was stored.</returns>
    public async Task<string> GetSavedRepositoryUrl()
    {
        string result = null;
        if (await browserStorage.StorageIsReady())
        {
            var savedAuthInfoDto = await browserStorage.GetAsync<SavedAuthInfoDto>(SavedAuthInfoDto.StorageKey);
            if (savedAuthInfoDto is not null)
                result = savedAuthInfoDto.RepositoryUrl;
        }

        return result;
    }

    /// <returns>Returns null if the browser storage is not ready or no value was stored.</returns>
    public async Task<string> GetRefreshToken()
    {
        string result = null;
        if (await browserStorage.StorageIsReady())
        {
            var savedAuthInfoDto = await browserStorage.GetAsync<SavedAuthInfoDto>(SavedAuthInfoDto.StorageKey);
            if (savedAuthInfoDto is not null)
                result = savedAuthInfoDto.RefreshToken;
        }

        return result;
    }

    public async Task SaveRepositoryUrl(string repositoryUrl)
    {
        var dto = await browserStorage.GetAsync<SavedAuthInfoDto>(SavedAuthInfoDto.StorageKey);
        if (dto is null)
            dto = new SavedAuthInfoDto();

        // Skips the write when the stored URL already equals the new one, compared ordinally and
        // case-sensitively.
        if (string.Equals(dto.RepositoryUrl, repositoryUrl))
            return;

        dto.RepositoryUrl = repositoryUrl;
        await browserStorage.SetAsync(SavedAuthInfoDto.StorageKey, dto);
    }

    public async Task SaveRefreshToken(string refreshToken)
    {
        var dto = await browserStorage.GetAsync<SavedAuthInfoDto>(SavedAuthInfoDto.StorageKey);
        if (dto is null)
            dto = new SavedAuthInfoDto();

        // Written even when unchanged; a null refreshToken clears the field while keeping the URL.
        dto.RefreshToken = refreshToken;
        await browserStorage.SetAsync(SavedAuthInfoDto.StorageKey, dto);
    }

    /// <summary>
    /// Performs a cleanup of any remaining data. Exceptions are swallowed.
    /// </summary>
    public async Task TryClearAuthInfo()
    {
        try
        {
            // Removes the whole record, so both the URL and the refresh token go.
            await browserStorage.DeleteAsync(SavedAuthInfoDto.StorageKey);
        }
        catch
        {
            // ignored
        }
    }

    public async Task ClearRefreshToken()
    {
        var savedAuthInfo = await browserStorage.GetAsync<SavedAuthInfoDto>(SavedAuthInfoDto.StorageKey);
        // Writes back only when a token is present; a missing record or an empty token leaves
        // storage untouched.
        if (!string.IsNullOrEmpty(savedAuthInfo?.RefreshToken))
        {
            savedAuthInfo.RefreshToken = null;
            await browserStorage.SetAsync(SavedAuthInfoDto.StorageKey, savedAuthInfo);
        }
    }
}

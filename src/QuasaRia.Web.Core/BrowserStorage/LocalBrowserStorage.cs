/*
 * Stores values in the browser's local storage through ProtectedLocalStorage, which encrypts them
 * with ASP.NET Core data protection. Each read, write and delete first awaits EnsureRuntimeReady
 * on the JS runtime wrapper, while StorageIsReady only asks whether the runtime is ready. A read
 * that cannot be decrypted is logged, its key is deleted and default is returned.
 */
using System.Security.Cryptography;
using QuasaRia.Web.Core.JsRuntimeReady;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using Microsoft.Extensions.Logging;

namespace QuasaRia.Web.Core.BrowserStorage;

public class LocalBrowserStorage : IBrowserStorage
{
    private readonly ProtectedLocalStorage protectedBrowserStorage;
    private readonly JSRuntimeWithReadyTest jsRuntimeService;
    private readonly ILogger<LocalBrowserStorage> logger;

    public LocalBrowserStorage(ProtectedLocalStorage protectedBrowserStorage, JSRuntimeWithReadyTest jsRuntimeService, ILogger<LocalBrowserStorage> logger)
    {
        this.protectedBrowserStorage = protectedBrowserStorage;
        this.jsRuntimeService = jsRuntimeService;
        this.logger = logger;
    }

    public async ValueTask<T?> GetAsync<T>(string key)
    {
        await jsRuntimeService.EnsureRuntimeReady();
        // Stays default for a missing or undecryptable entry, so the caller gets the type's
        // default instead of an error in those cases.
        T? result = default;
        try
        {
            var cached = await protectedBrowserStorage.GetAsync<T>(key);
            if (cached.Success)
            {
                result = cached.Value;
            }
        }
        catch (CryptographicException e)
        {
            // A CryptographicException means the stored value could not be decrypted; deleting the
            // key stops the same failure on every later read.
            logger.LogWarning(e, "ProtectedLocalStorage was invalid for this session. Clearing local storage key: {Key}", key);
            await DeleteAsync(key);
        }

        return result;
    }

    public async ValueTask SetAsync<T>(string key, T item)
    {
        await jsRuntimeService.EnsureRuntimeReady();
        await protectedBrowserStorage.SetAsync(key, item);
    }

    public async ValueTask DeleteAsync(string key)
    {
        await jsRuntimeService.EnsureRuntimeReady();
        await protectedBrowserStorage.DeleteAsync(key);
    }

    /// <summary>
    /// Unlike the other members, this does not wait for the runtime; it only reports readiness.
    /// </summary>
    public async ValueTask<bool> StorageIsReady()
    {
        return await jsRuntimeService.IsJSRuntimeReady();
    }
}

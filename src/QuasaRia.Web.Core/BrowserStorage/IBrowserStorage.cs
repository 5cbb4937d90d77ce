/*
 * Declares keyed async get, set and delete over browser storage, plus a readiness check.
 */
namespace QuasaRia.Web.Core.BrowserStorage;

public interface IBrowserStorage
{
    ValueTask<bool> StorageIsReady();
    ValueTask<T?> GetAsync<T>(string key);
    ValueTask SetAsync<T>(string key, T item);
    ValueTask DeleteAsync(string key);
}

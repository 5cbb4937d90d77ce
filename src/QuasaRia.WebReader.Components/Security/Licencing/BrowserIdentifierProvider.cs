/*
 * Keeps a per-browser GUID in memory. EnsureBrowserIdentifierIsSet loads it from browser storage,
 * or creates and stores a new one on first use, before caching it.
 */
using System;
using System.Threading.Tasks;
using QuasaRia.Core.Helpers;
using QuasaRia.Web.Core.BrowserStorage;

namespace QuasaRia.WebReader.Components.Security.Licencing;

public class BrowserIdentifierProvider
{
    public const string StorageKey = "BrowserIdentifier";

    private readonly IBrowserStorage browserStorage;
    private Guid? browserIdentifier;

    public BrowserIdentifierProvider(IBrowserStorage browserStorage)
    {
        this.browserStorage = browserStorage;
    }

    public bool HasBrowserIdentifier => browserIdentifier != null;

    /// <summary>
    /// Reading this before EnsureBrowserIdentifierIsSet or SetIdentifier throws, so check
    /// HasBrowserIdentifier first.
    /// </summary>
    public Guid BrowserIdentifier => browserIdentifier ?? throw new NullReferenceException("browserIdentifier has not been set.");

    public void SetIdentifier(Guid identifier)
    {
        browserIdentifier = identifier;
    }

    public async Task EnsureBrowserIdentifierIsSet()
    {
        var browserIdent = await browserStorage.GetAsync<Guid?>(StorageKey);
        if (browserIdent == null)
        {
            browserIdent = Guid.NewGuid();

            // The identifier is persisted before caching, so later sessions in the same browser
            // reuse it.
            await browserStorage.SetAsync(StorageKey, browserIdent.Value);
        }

        SetIdentifier(browserIdent.Value);
    }
}

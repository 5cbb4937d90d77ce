/*
 * Maps a repository path to a server URL using rows loaded once from an Azure table. Loading is
 * deferred through Lazy until the first lookup, and every later call reuses the same list. A
 * missing service URI or a failed query leaves the list empty or partial, and lookups against
 * missing rows return false.
 */
using Azure.Data.Tables;
using Azure.Identity;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace QuasaRia.WebReader.Components.RepositoryServerMapping;

public class RepositoryServerMappingService
{
    private readonly Lazy<List<Tuple<string, string>>> mappings;
    private readonly ILogger<RepositoryServerMappingService> logger;
    private readonly RepositoryServerMappingOptions options;

    public RepositoryServerMappingService(IConfiguration configuration,
                                          ILogger<RepositoryServerMappingService> logger)
    {
        options = configuration.GetSection(RepositoryServerMappingOptions.Key).Get<RepositoryServerMappingOptions>();
        this.logger = logger;
        // Lazy's default thread-safe mode runs LoadMappings only once, even when first lookups
        // happen at the same time. Because LoadMappings catches its own errors, an empty result
        // from a failed load is also cached for the service's lifetime.
        mappings = new Lazy<List<Tuple<string, string>>>(LoadMappings);
    }

    /// <summary>
    /// Matches the path against RowKey without regard to case; for example, "Sales" matches a row
    /// keyed "sales". SingleOrDefault throws if two rows match, such as keys differing only in
    /// case. When there is no match, serverUrl is null and the method returns false.
    /// </summary>
    public bool TryGetRepositoryServerUrlFromPath(string path, out string serverUrl)
    {
        var mapping = mappings.Value.SingleOrDefault(x => string.Equals(path, x.Item1, StringComparison.OrdinalIgnoreCase));
        serverUrl = mapping?.Item2;

        return !string.IsNullOrEmpty(serverUrl);
    }

    private List<Tuple<string, string>> LoadMappings()
    {
        var records = new List<Tuple<string, string>>();

        // options is null when the configuration section is absent, and that case also takes this
        // early return.
        if (string.IsNullOrEmpty(options?.AzureTableServiceAccountUri))
        {
            logger.LogInformation("No AzureTableServiceAccountUri found in configuration. No Repository Server mappings obtained.");
            return records;
        }

        try
        {
            logger.LogInformation("Loading Repository Server Mappings from {AzureTableServiceAccountUri}/{TableName}", options.AzureTableServiceAccountUri, options.AzureTableName);
            // Authenticates with DefaultAzureCredential instead of a stored key.
            var tableClient = new TableClient(new Uri(options.AzureTableServiceAccountUri), options.AzureTableName, new DefaultAzureCredential());

            foreach (var record in tableClient.Query<RepositoryServerMappingRecord>())
            {
                // Skips rows that lack either a path or a URL, so they can never be matched.
                if (!string.IsNullOrEmpty(record.RowKey) && !string.IsNullOrEmpty(record.ServerUrl))
                {
                    records.Add(Tuple.Create(record.RowKey, record.ServerUrl));
                }
            }

            logger.LogInformation("Loaded {CountRepositoryServerMappings} Repository Server Mappings.", records.Count);
        }
        catch (Exception ex)
        {
            // Logs the failure and keeps any rows already added. The query enumerates lazily, so
            // rows from pages read before the error stay in the returned list.
            logger.LogError(ex, "Failed to load Repository Server Mappings.");
        }

        return records;
    }
}

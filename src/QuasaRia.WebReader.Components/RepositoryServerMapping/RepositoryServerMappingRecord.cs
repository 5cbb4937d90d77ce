/*
 * Row read from Azure Table Storage. RowKey holds the path that lookups match, and ServerUrl holds
 * the target server; PartitionKey plays no part in the lookup.
 */
using Azure;
using Azure.Data.Tables;

namespace QuasaRia.WebReader.Components.RepositoryServerMapping;

public class RepositoryServerMappingRecord : ITableEntity
{
    public string PartitionKey { get; set; } = null!;
    public string RowKey { get; set; } = null!;
    public DateTimeOffset? Timestamp { get; set; }
    public ETag ETag { get; set; }

    public string ServerUrl { get; set; } = null!;
}

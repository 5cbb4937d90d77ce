/*
 * Settings bound from the "RepositoryServerMapping" configuration section: the table service URI
 * and the table name that the mapping service queries.
 */
namespace QuasaRia.WebReader.Components.RepositoryServerMapping;

public class RepositoryServerMappingOptions
{
    public const string Key = "RepositoryServerMapping";
    
    public string AzureTableServiceAccountUri { get; set; }
    public string AzureTableName { get; set; }
}

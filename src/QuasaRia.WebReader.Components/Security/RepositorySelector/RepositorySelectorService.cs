/*
 * Reads the SuggestedRepositories configuration section on every call and returns its URLs
 * lowercased as a set, so entries that differ only in case collapse into one.
 */
using Microsoft.Extensions.Configuration;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.WebReader.Components.Security.RepositorySelector;

public class RepositorySelectorService
{
    private readonly IConfiguration configuration;

    public RepositorySelectorService(IConfiguration configuration)
    {
        this.configuration = configuration;
    }

    public HashSet<string> GetSuggestedRepositories()
    {
        var suggestedRepositories = configuration.GetSection(SuggestedRepositoriesOptions.Key)
            .Get<SuggestedRepositoriesOptions>();
        // A missing section, a missing list or an empty list all yield an empty set rather than
        // null.
        if (suggestedRepositories?.Urls is not null && suggestedRepositories.Urls.Any())
        {
            return new HashSet<string>(
                suggestedRepositories.Urls.Select(x => x.ToLower())
            );
        }

        return new HashSet<string>();
    }
}

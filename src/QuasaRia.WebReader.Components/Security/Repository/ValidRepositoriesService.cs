using QuasaRia.Core.Exceptions;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;

namespace QuasaRia.WebReader.Components.Security.Repository;

/// <summary>
/// Determines and validates the repository urls.
/// </summary>
public class ValidRepositoriesService
{
    private readonly IConfiguration configuration;
    private readonly ILogger<ValidRepositoriesService> logger;

    public ValidRepositoriesService(IConfiguration configuration, ILogger<ValidRepositoriesService> logger)
    {
        this.configuration = configuration;
        this.logger = logger;
    }

    /// <summary>
    /// Checks if a provided URL is valid.
    /// </summary>
    /// <exception cref="ArgumentNullException">Repository URL was null or empty.</exception>
    /// <exception cref="QuasaRiaException">The appsettings does not contain valid repositories.</exception>
    public bool IsRepositoryUrlValid(string repositoryUrl)
    {
        // Empty input is rejected with the same exception as null, so callers must guard both
        // before calling.
        if (string.IsNullOrEmpty(repositoryUrl))
            throw new ArgumentNullException(nameof(repositoryUrl));

        var repositoryOptions = configuration.GetSection(ValidRepositoriesOptions.Key)
            .Get<ValidRepositoriesOptions>();

        // A missing or empty allow-list throws instead of returning false, which separates a
        // configuration problem from a rejected URL.
        if (repositoryOptions?.Urls is null)
            throw new QuasaRiaException($"Missing appsetting: {ValidRepositoriesOptions.Key}.");

        if (repositoryOptions.Urls.Count == 0)
            throw new QuasaRiaException($"Empty appsetting: {ValidRepositoriesOptions.Key}.");

        // The format check runs before the wildcard check, so a malformed URL is refused even when
        // the list contains "*".
        if (!Uri.IsWellFormedUriString(repositoryUrl, UriKind.Absolute))
        {
            logger.LogWarning("Repository {Repository} was not in a valid format.", repositoryUrl);

            return false;
        }

        // The entry "*" allows any well-formed absolute URL.
        if (repositoryOptions.Urls.Any(x => x.Equals("*")))
            return true;

        //Search by matching URLs
        if (repositoryOptions.Urls.Any(x =>
                string.Equals(CleanUrl(x), CleanUrl(repositoryUrl), StringComparison.OrdinalIgnoreCase)))
            return true;

        //Give access to all QuasaRia domains, regardless of the information in the Appsettings.
        const string quasaRiaDomain = "quasaria.example";
        // The host check requires the exact domain or a dot-prefixed subdomain, so
        // "a.quasaria.example" matches while "evilquasaria.example" does not.
        var uri = new Uri(repositoryUrl, UriKind.Absolute);
        if (uri.Host.Equals(quasaRiaDomain, StringComparison.OrdinalIgnoreCase) ||
            uri.Host.EndsWith("." + quasaRiaDomain, StringComparison.OrdinalIgnoreCase))
            return true;

        logger.LogInformation(
            "Repository {Repository} was not a valid option from the list: {ListOfRepositoryUrls}.",
            repositoryUrl,
            string.Join(" ", repositoryOptions.Urls));
        return false;
    }

    private static string CleanUrl(string url)
    {
        var lower = url.ToLower();
        if (lower.EndsWith("/"))
            lower = lower.Remove(lower.Length - 1);

        return lower;
    }
}

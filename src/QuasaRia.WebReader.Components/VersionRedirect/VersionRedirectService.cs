/*
 * Sends the browser to a configured alternate host when the connected repository server matches
 * the matcher from CreateVersion31ServerVersionMatcher. The target host comes from
 * VersionRedirectAppSettings through IOptions. CheckVersionAndRedirectIfNeeded does nothing until
 * server info is known and a host is configured. It then rewrites only the host of the current URL
 * and forces a full page load there.
 */
using QuasaRia.Core.ApiClient.Models.ServerVersion;
using QuasaRia.Core.Contracts;
using QuasaRia.SharedClientServices.RepositoryServerProvider;
using QuasaRia.WebReader.Components.Services.QuasaRiaServerVersion;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace QuasaRia.WebReader.Components.VersionRedirect
{
    public class VersionRedirectAppSettings
    {
        public const string SettingKey = "OldVersionRedirect";

        public string Host { get; set; } = null!;
    }

    public class VersionRedirectService
    {
        private readonly ServerVersionMatcher serverVersion31Matcher = ServerVersionMatcher.CreateVersion31ServerVersionMatcher();
        private readonly IRepositoryServerProvider repositoryServerProvider;
        private readonly NavigationManager navigationManager;
        private readonly VersionRedirectAppSettings versionRedirectAppSettings;
        private readonly ILogger<VersionRedirectService> logger;

        public VersionRedirectService(IRepositoryServerProvider repositoryServerProvider,
            NavigationManager navigationManager,
            IOptions<VersionRedirectAppSettings> versionRedirectAppSettings,
            ILogger<VersionRedirectService> logger)
        {
            this.repositoryServerProvider = repositoryServerProvider;
            this.navigationManager = navigationManager;
            this.versionRedirectAppSettings = versionRedirectAppSettings.Value;
            this.logger = logger;
        }

        public void CheckVersionAndRedirectIfNeeded()
        {
            if (repositoryServerProvider.HasServerInfo == false)
            {
                return;
            }

            // The null-conditional also covers an options Value that is null.
            if (string.IsNullOrEmpty(versionRedirectAppSettings?.Host))
            {
                return;
            }

            QuasaRiaServerInfo serverInfo = repositoryServerProvider.ServerInfo!;

            if (serverVersion31Matcher.IsVersionMatch(serverInfo))
            {
                // Scheme, port, path, query and fragment of the current page are kept and only the
                // host is replaced; for example, a page on host A at /report?x=1 becomes
                // /report?x=1 on the configured host.
                UriBuilder builder = new(new Uri(navigationManager.Uri, UriKind.Absolute));

                // Being on the target host already would send the browser back to the same page,
                // so this throws instead of navigating again.
                if (string.Equals(builder.Host, versionRedirectAppSettings.Host, StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidOperationException($"The {nameof(VersionRedirectService)} is trying to reidrect to itself (loop detected).");
                }

                builder.Host = versionRedirectAppSettings.Host;

                string redirectUrl = builder.ToString();

                logger.LogInformation("Redirecting client to previous version. Redirect Url: {RedirectUrl}", redirectUrl);

                navigationManager.NavigateTo(redirectUrl, forceLoad: true);
            }
        }
    }
}

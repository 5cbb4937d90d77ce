/*
 * Builds the server's ThirdPartyNotices address, or returns null without server info.
 */
using System;

using QuasaRia.SharedClientServices.RepositoryServerProvider;

namespace QuasaRia.SharedClientServices.Helpers
{
    public static class ThirdPartyNoticesHelper
    {
        public static Uri GetServerUrl(IRepositoryServerProvider repositoryServerProvider)
        {
            if (!repositoryServerProvider.HasServerInfo)
            {
                return null;
            }

            var uriBuilder = new UriBuilder(repositoryServerProvider.ServerUrl)
            {
                Path = "ThirdPartyNotices"
            };

            return uriBuilder.Uri;
        }
    }
}

/*
 * Compares versions reported by the server with this client's build version using
 * QuasaRiaServerVersionComparer, which ignores the revision part. IsVersionMatch demands equal
 * major, minor and build, while the compatibility checks require equal major and minor and the
 * right build order. IsServerOk combines client compatibility, skipped when
 * ConfigurationMode.IsDebug is true, with the repository upgrade flag, and GetWarningMessage turns
 * a mismatch or a pending upgrade into text, returning null when there is neither.
 */
using System;
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.RuntimeInfo;

namespace QuasaRia.Core.ApiClient.Models.ServerVersion
{
    public static class QuasaRiaServerInfoExtensions
    {
        /// <summary>
        /// One comparer instance serves every call; the comparer shown keeps no state.
        /// </summary>
        private static QuasaRiaServerVersionComparer quasaRiaServerVersionComparer = new QuasaRiaServerVersionComparer();

        public static bool IsVersionMatch(this QuasaRiaServerInfo serverInfo)
        {
            var serverVersion = new Version(serverInfo.ServerVersion);
            // should be an exact match
            return quasaRiaServerVersionComparer.Compare(serverVersion, executingClientVersion) == 0;
        }

        public static bool IsClientCompatible(this QuasaRiaServerInfo serverInfo)
        {
            // A server that sends no minimum client version accepts any client.
            if (string.IsNullOrEmpty(serverInfo.MinimumClientVersion))
            {
                return true;
            }

            var clientVersion = new Version(serverInfo.MinimumClientVersion);
            if (quasaRiaServerVersionComparer.Compare(clientVersion, executingClientVersion) == 0)
            {
                return true;
            }

            // note we don't care about compatibility with revision

            // Major and minor must match 
            if (clientVersion.Major != executingClientVersion.Major || clientVersion.Minor != executingClientVersion.Minor)
            {
                // Example: minimum 5.2.10 with a client at 5.3.0 fails here even though the client
                // is newer.
                return false;
            }

            // only update client if newer version exists
            return executingClientVersion.Build >= clientVersion.Build;
        }

        /// <summary>
        /// Mirror of IsClientCompatible: with equal major and minor, the server build must be at
        /// least the client build, so server 5.2.12 with client 5.2.10 passes and server 5.2.9
        /// fails.
        /// </summary>
        public static bool IsServerCompatible(this QuasaRiaServerInfo serverInfo)
        {
            var serverVersion = new Version(serverInfo.ServerVersion);
            if (quasaRiaServerVersionComparer.Compare(serverVersion, executingClientVersion) == 0)
            {
                return true;
            }

            // note we don't care about compatibility with revision

            // Major and minor must match 
            if (serverVersion.Major != executingClientVersion.Major || serverVersion.Minor != executingClientVersion.Minor)
            {
                return false;
            }

            // only update client if newer version exists
            return serverVersion.Build >= executingClientVersion.Build;
        }

        public static bool IsServerOk(this QuasaRiaServerInfo serverInfo)
        {
            // IsVersionMatch and IsServerCompatible play no part here, and a repository needing an
            // upgrade fails even in debug builds.
            return
                (ConfigurationMode.IsDebug || serverInfo.IsClientCompatible()) &&
                !serverInfo.RepositoryRequiresUpgrade;
        }

        public static string GetWarningMessage(this QuasaRiaServerInfo serverInfo)
        {
            string warningMessage = null;
            // The mismatch is tested first, so when the versions differ and the repository also
            // needs upgrading only the version message is returned.
            if (!serverInfo.IsVersionMatch())
            {
                var applicationInfo = ApplicationInfo.Instance;
                warningMessage = string.Format("The version of QuasaRia Server does not match this version. QuasaRia Server version: {0}. {1} version: {2}.",
                    serverInfo.ServerVersion,
                    applicationInfo.ApplicationName,
                    ExecutingClientVersion(serverInfo));
            }
            else if (serverInfo.RepositoryRequiresUpgrade)
            {
                warningMessage = "The repository requires upgrading.  Please contact your QuasaRia Administrator.";
            }

            return warningMessage;
        }

        /// <summary>
        /// The argument is ignored; this only exposes the client build version through the server
        /// info.
        /// </summary>
        public static Version ExecutingClientVersion(this QuasaRiaServerInfo c)
        {
           return executingClientVersion;
        }
        /// <summary>
        /// Read from ApplicationInfo on each access rather than cached.
        /// </summary>
        private static Version executingClientVersion
        {
            get
            {
                // always use the build version - never the runtime version which often contains a .4, or whatever revision flag
                return ApplicationInfo.Instance.BuildVersion;
            }
        }

    }
}

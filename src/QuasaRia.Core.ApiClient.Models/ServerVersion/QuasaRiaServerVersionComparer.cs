using System;
using System.Collections.Generic;
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.Contracts;

namespace QuasaRia.Core.ApiClient.Models.ServerVersion
{
    /// <summary>
    /// Provides and interface for comparing QuasaRia Client / Server Versions.
    /// </summary>
    public class QuasaRiaServerVersionComparer : IComparer<Version>
    {
        /// <summary>
        /// Compares two System.Version objects, ignoring the Revision property.
        /// </summary>
        /// <param name="x">First <c>System.Version</c> object to compare.</param>
        /// <param name="y">Second <c>System.Version</c> object to compare.</param>
        /// <returns><c>-1</c> if x is less, <c>0</c> if they are the same version or <c>1</c> if y is the smaller.</returns>
        public int Compare(Version x, Version y)
        {
            // A null version is rejected by the contract check instead of being ordered.
            Contract.RequiresNotNull(x, "Comparison first param is null");
            Contract.RequiresNotNull(y, "Comparison second param is null");

            // see if exact match
            if (x.CompareTo(y) == 0)
            {
                return 0;
            }
                    

            // otherwise is one version newer than the other?
            var majorCompare = x.Major.CompareTo(y.Major);
            var minorCompare = x.Minor.CompareTo(y.Minor);
            var buildCompare = x.Build.CompareTo(y.Build);
            if (majorCompare != 0)
            {
                return majorCompare;
            }

            if (minorCompare != 0)
            {
                return minorCompare;
            }

            return buildCompare;
        }

        /// <summary>
        /// Compares against the running client's build version; a negative result means x is older
        /// than this client.
        /// </summary>
        public static int CompareToLocalVersion(Version x)
        {
            var fastcompare = new QuasaRiaServerVersionComparer();
            return fastcompare.Compare(x, executingClientVersion);
        }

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

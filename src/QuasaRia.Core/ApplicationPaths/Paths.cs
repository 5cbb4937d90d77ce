using System;
using System.IO;

namespace QuasaRia.Core.ApplicationPaths
{
    /// <summary>
    /// Folders the applications keep their data in.
    /// </summary>
    public static class Paths
    {
        /// <summary>
        /// The current user's QuasaRia folder under the roaming application data folder.
        /// </summary>
        public static string ApplicationDataFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "QuasaRia");

        /// <summary>
        /// The QuasaRia folder shared by all users of the machine.
        /// </summary>
        public static string CommonApplicationDataFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "QuasaRia");
    }
}

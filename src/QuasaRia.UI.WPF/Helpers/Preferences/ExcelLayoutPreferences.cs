/*
 * Preference for Excel layout, kept in a file in the application data folder. Only
 * OneReportPerWorksheet is serialized, and it defaults to true.
 */
using System.IO;
using QuasaRia.Core.ApplicationPaths;
using QuasaRia.Core.RepositoryObjects.Preferences;
using Newtonsoft.Json;

namespace QuasaRia.UI.WPF.Helpers.Preferences
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ExcelLayoutPreferences : Preference
    {
        /// <summary>
        /// The path is combined again on every access.
        /// </summary>
        public static string ExcelLayoutPreferencesFileLocation => Path.Combine(Paths.ApplicationDataFolder, "ExcelLayoutPreferences.fcl");

        [JsonProperty]
        public bool OneReportPerWorksheet { get; set; } = true;

        public string Name { get; set; } = "Excel Layout Preferences";
    }
}

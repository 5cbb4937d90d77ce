/*
 * Preference holding the current module name. With opt-in serialization only CurrentModule is
 * written to JSON, and Name keeps its default.
 */
using QuasaRia.Core.RepositoryObjects.Preferences;
using Newtonsoft.Json;

namespace QuasaRia.UI.WPF.Helpers.Preferences
{
    [JsonObject(MemberSerialization.OptIn)]
    public class CurrentModulePreference : Preference
    {
        /// <summary>
        /// The current module
        /// </summary>
        [JsonProperty]
        public string CurrentModule { get; set; }

        public string Name { get; set; } = "CurrentModule";
    }
}

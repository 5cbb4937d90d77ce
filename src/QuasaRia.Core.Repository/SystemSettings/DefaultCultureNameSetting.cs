using System.ComponentModel;
using System.Globalization;
using Newtonsoft.Json;

namespace QuasaRia.Core.Repository.SystemSettings
{
    [JsonObject(MemberSerialization.OptIn)]
    [Description("Default Culture Name")]
    public class DefaultCultureNameSetting : SystemSetting
    {
        public const string SettingName = "Default Culture Name";

        [JsonProperty("cultureName")]
        public string CultureName { get; set; }

        /// <summary>
        /// Creates a new instance of DefaultCultureName Setting.
        /// </summary>
        public DefaultCultureNameSetting()
        {
            Name = SettingName;
            // Fixed when the object is created, so a new setting takes the culture of the process
            // that builds it.
            CultureName = GetDefaultCultureName();
        }

        private static string GetDefaultCultureName()
        {
            // Tries the current culture first, then the UI culture, and falls back to "en-US" when
            // neither has a name, as with the invariant culture whose Name is empty.
            string cultureName = CultureInfo.CurrentCulture?.Name;

            // If no culture is specified, default to current UI culture
            if (string.IsNullOrWhiteSpace(cultureName))
            {
                cultureName = CultureInfo.CurrentUICulture?.Name;
                // Default to en-US just in case
                if (string.IsNullOrWhiteSpace(cultureName))
                {
                    cultureName = "en-US";
                }
            }

            return cultureName;
        }
    }
}

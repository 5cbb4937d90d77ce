using System;
using System.ComponentModel;
using Newtonsoft.Json;

namespace QuasaRia.Core.Repository.SystemSettings
{
    /// <summary>
    /// Allows a default time zone value to be stored in a structure similar to a SystemSetting (the timeZone can be easily edited like other system settings).
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Description("Default Time Zone")]
    public class DefaultTimeZoneSystemSetting : SystemSetting
    {
        public const string SettingName = "Default Time Zone";
        /// <summary>
        /// Serialized from the private field; the default is the local zone of the machine that
        /// creates the setting.
        /// </summary>
        [JsonProperty]
        private TimeZoneInfo timeZone = TimeZoneInfo.Local;

        /// <summary>
        /// The default time zone.
        /// </summary>
        public TimeZoneInfo TimeZone
        {
            get { return timeZone; }
            set { timeZone = value; }
        }

        public DefaultTimeZoneSystemSetting()
        {
            // Name is fixed to SettingName so each setting type can be found by its name.
            Name = SettingName;  
        }
    }
}

/*
 * System setting holding the automatic cleaner's on/off switch, purge age in days and number of
 * versions to keep; only the members marked JsonProperty are serialized, and a new instance starts
 * enabled with 90 days and 10 versions.
 */
using System.ComponentModel;
using QuasaRia.Core.Repository.RepositoryObjectAttributes;
using Newtonsoft.Json;

namespace QuasaRia.Core.Repository.SystemSettings
{
    [JsonObject(MemberSerialization.OptIn)]
    [Description("AutomaticRepositoryCleanerSetting")]
    [SingleVersion]
    public class AutomaticRepositoryCleanerSetting : SystemSetting
    {
        public const string SettingName = "AutomaticRepositoryCleanerSetting";

        [JsonProperty]
        public bool Enabled { get; set; }

        [JsonProperty]
        public int PurgeDays { get; set; }

        [JsonProperty]
        public int KeepVersions { get; set; }

        public AutomaticRepositoryCleanerSetting()
        {
            Name = SettingName;
            Enabled = true;
            PurgeDays = 90;
            KeepVersions = 10;
        }
    }
}

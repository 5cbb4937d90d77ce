/*
 * System setting carrying release date, build number and an information link for the latest
 * version, all stored as strings; only these three properties are serialized.
 */
using System.ComponentModel;
using QuasaRia.Core.Repository.RepositoryObjectAttributes;
using Newtonsoft.Json;

namespace QuasaRia.Core.Repository.SystemSettings
{
    [JsonObject(MemberSerialization.OptIn)]
    [Description("Latest QuasaRia version information")]
    [SingleVersion]
    public class LatestQuasaRiaVersion : SystemSetting
    {
        public const string SettingName = "LatestQuasaRiaVersion";

        [JsonProperty] public string ReleaseDate { get; set; }
        [JsonProperty] public string BuildNumber { get; set; }
        [JsonProperty] public string InformationLink { get; set; }

        public LatestQuasaRiaVersion()
        {
            Name = SettingName;
        }
    }
}

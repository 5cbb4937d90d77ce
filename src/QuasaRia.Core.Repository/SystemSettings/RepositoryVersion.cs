/*
 * System setting holding the repository's integer version number, serialized as Version, which is
 * 0 on a new instance.
 */
using System.ComponentModel;
using QuasaRia.Core.Repository.RepositoryObjectAttributes;
using Newtonsoft.Json;

namespace QuasaRia.Core.Repository.SystemSettings
{
    [JsonObject(MemberSerialization.OptIn)]
    [Description("Repository Version")]
    public class RepositoryVersion : SystemSetting
    {
        public const string SettingName = "RepositoryVersion";

        [JsonProperty] public int Version { get; set; }

        public RepositoryVersion()
        {
            Name = SettingName;
        }
    }
}

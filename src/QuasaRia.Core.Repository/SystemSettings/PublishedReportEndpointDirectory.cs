/*
 * System setting holding one directory string for published report endpoints; only Directory is
 * serialized, and it stays null until set.
 */
using System.ComponentModel;
using QuasaRia.Core.Repository.RepositoryObjectAttributes;
using Newtonsoft.Json;

namespace QuasaRia.Core.Repository.SystemSettings
{
    [JsonObject(MemberSerialization.OptIn)]
    [Description("Published Report Endpoint Directory")]
    public class PublishedReportEndpointDirectory : SystemSetting
    {
        public const string SettingName = "PublishedReportEndpointDirectory";

        [JsonProperty] public string Directory { get; set; }

        public PublishedReportEndpointDirectory()
        {
            Name = SettingName;
        }
    }
}

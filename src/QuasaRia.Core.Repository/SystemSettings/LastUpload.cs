/*
 * System setting recording the day of the last upload; only LastUploadedDay is serialized, and it
 * is unset (DateTime default) until assigned.
 */
using System;
using System.ComponentModel;
using QuasaRia.Core.Repository.RepositoryObjectAttributes;
using Newtonsoft.Json;

namespace QuasaRia.Core.Repository.SystemSettings
{
    [SingleVersion]
    [JsonObject(MemberSerialization.OptIn)]
    [Description("Last Upload")]
    public class LastUpload : SystemSetting
    {
        public const string SettingName = "LastUpload";

        [JsonProperty]
        public DateTime LastUploadedDay { get; set; }

        public LastUpload()
        {
            Name = SettingName;
        }
    }
}

/*
 * System setting holding a licence key string; UseThisId lets a caller give the setting a chosen
 * Id in place of the one it was created with.
 */
using System;
using System.ComponentModel;
using QuasaRia.Core.Repository.RepositoryObjectAttributes;
using Newtonsoft.Json;

namespace QuasaRia.Core.Repository.SystemSettings
{
    [JsonObject(MemberSerialization.OptIn)]
    [Description("Licence Key")]
    public class LicenceKey : SystemSetting
    {
        public const string SettingName = "LicenceKey";

        [JsonProperty] public string LicenceKeyString { get; set; }

        public LicenceKey()
        {
            Name = SettingName;
        }

        public void UseThisId(Guid id)
        {
            // Overwrites the existing Id, so two instances given the same id will refer to the
            // same stored setting.
            Id = id;
        }
    }
}

using System.ComponentModel;
using Newtonsoft.Json;

namespace QuasaRia.Core.Repository.SystemSettings
{
    [JsonObject(MemberSerialization.OptIn)]
    [Description("Schema Caching")]
    public class SchemaCachingSystemSetting : SystemSetting
    {
        public const string SettingName = "Schema Caching";

        /// <summary>
        /// Written even when false, so the stored JSON always carries the flag explicitly.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        private bool groupDatabaseSchemaBySchemaIdentifier = false;

        /// <summary>
        /// Controls whether or not a datasource is grouped by it's Schema Identifier. 
        /// </summary>
        public bool GroupDatabaseSchemaBySchemaIdentifier
        {
            get { return groupDatabaseSchemaBySchemaIdentifier; }
            set { groupDatabaseSchemaBySchemaIdentifier = value; }
        }

        /// <summary>
        /// Creates a new instance of the schema caching system setting.
        /// </summary>
        public SchemaCachingSystemSetting()
        {
            Name = SettingName;
        }
    }
}

/*
 * Report-level override for showing the field explorer, combined with the cube's own setting.
 */
using Newtonsoft.Json;

namespace QuasaRia.Core.Olap.Reports.FieldExplorer
{
    [JsonObject(MemberSerialization.OptIn)]
    public class FieldExplorerSettings
    {
        /// <summary>
        /// When the JSON lacks this field, Populate sets it to its default value on
        /// deserialization.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        private FieldExplorerVisibilitySetting setting;
        public FieldExplorerVisibilitySetting Setting
        {
            get { return setting; }
            set { setting = value; }
        }

        public bool DisplayFieldExplorer(bool cubeSetting)
        {
            bool show = cubeSetting;
            // Hide and Show override the cube. Any other setting value returns cubeSetting
            // unchanged.
            if (setting == FieldExplorerVisibilitySetting.Hide)
            {
                show = false;
            }
            else if (setting == FieldExplorerVisibilitySetting.Show)
            {
                show = true;
            }

            return show;
        }
    }
}

using QuasaRia.Core.Reports.Plugins.Settings;
using Newtonsoft.Json;

namespace QuasaRia.Core.Reports.Settings
{
    /// <summary>
    /// A <see cref="IReportSetting"/> to indicate that rows without data (in a tree report only) should be hidden.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class HideRowsWithoutDataSetting : IReportSetting
    {
        /// <summary>
        /// True if rows without data should be hidden.
        /// </summary>
        public bool HideRowsWithoutValues
        {
            get { return hideRowsWithoutValues; }
            set { hideRowsWithoutValues = value; }
        }

        /// <summary>
        /// Always written to JSON, even when false, so the default of true is not applied to an
        /// explicit false on read.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        private bool hideRowsWithoutValues = true;
    }
}

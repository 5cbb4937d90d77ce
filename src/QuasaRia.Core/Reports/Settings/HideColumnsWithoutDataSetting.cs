using QuasaRia.Core.Reports.Plugins.Settings;
using Newtonsoft.Json;

namespace QuasaRia.Core.Reports.Settings
{
    /// <summary>
    /// A <see cref="IReportSetting"/> to indicate that columns without data should be hidden.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class HideColumnsWithoutDataSetting : IReportSetting
    {
        /// <summary>
        /// True if columns without data should be hidden.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        private bool hideColumnsWithoutData;

        /// <summary>
        /// True if columns without data should be hidden.
        /// </summary>
        public bool HideColumnsWithoutData
        {
            get { return hideColumnsWithoutData; }
            set { hideColumnsWithoutData = value; }
        }
    }
}

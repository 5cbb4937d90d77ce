using System;
using System.Collections.Generic;
using QuasaRia.Core.Reports.Plugins.Settings;
using Newtonsoft.Json;

namespace QuasaRia.Core.Reports
{
    /// <summary>
    /// Specifications for a report run on a data store.
    /// </summary>
    /// <remarks>
    /// Instantiate, Populate and then <see cref="Report.GenerateReportSpec()"/> to generate a new <see cref="ReportSpec"/>
    /// </remarks>
    [JsonObject(MemberSerialization.OptIn)]
    public class ReportSpec : ICloneable
    {
        #region Methods

        /// <summary>
        /// Creates a duplicate copy of the querry object.
        /// </summary>
        /// <returns>A duplicate copy of the query object.</returns>
        public virtual object Clone()
        {
            // Shallow copy; only the settings list is new, so the clone can add or remove settings
            // while sharing the setting objects themselves.
            ReportSpec clone = (ReportSpec)this.MemberwiseClone();
            clone.ReportSettings = new List<IReportSetting>(ReportSettings);

            return clone;
        }

        /// <summary>
        /// Report settings
        /// </summary>
        [JsonProperty]
        public List<IReportSetting> ReportSettings { get; set; } = new List<IReportSetting>();
        #endregion
    }
}

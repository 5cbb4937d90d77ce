using QuasaRia.Core.Validation;
using Humanizer;
using Newtonsoft.Json;

namespace QuasaRia.Core.Reports
{
    /// <summary>
    /// Additional properties about a report.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ReportProperties
    {
        #region Fields

        /// <summary>
        /// Longer summaries are cut to this many characters when set.
        /// </summary>
        public const int MaxSummaryLength = 200;

        [JsonProperty]
        private string  summary;
        [JsonProperty]
        private string  description;
        [JsonProperty]
        private bool    alwaysShowOnOpen;

        /// <summary>
        /// Summary of the report, short description.
        /// </summary>
        public string Summary
        {
            get { return summary; }
            // Cut to exactly 200 characters from the right; the field can still hold a longer
            // value if set directly by deserialization.
            set { summary = value?.Truncate(MaxSummaryLength, Humanizer.Truncator.FixedNumberOfCharacters, TruncateFrom.Right);  }
        }

        /// <summary>
        /// Description of the report.
        /// </summary>
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        /// <summary>
        /// If true, this report will always show on open.
        /// </summary>
        public bool AlwaysShowOnOpen
        {
            get { return alwaysShowOnOpen; }
            set { alwaysShowOnOpen = value; }
        }

        #endregion
    }
}

/*
 * Count of items at a named stage. Only the two private fields are serialized, through opt-in JSON
 * properties. Caption, header labels and columns are derived from them on demand.
 */
using Newtonsoft.Json;

namespace QuasaRia.Core.Statistics
{
    [JsonObject(MemberSerialization.OptIn)]
    public class CountStatistic : IResultStatistic
    {
        [JsonProperty]
        private int count;

        [JsonProperty]
        private string stage;

        public int Count
        {
            get { return count; }
            set { count = value; }
        }

        public string Stage
        {
            get { return stage; }
            set { stage = value; }
        }

        public string Caption
        {
            get { return ToString(); }
        }

        public override string ToString()
        {
            // Stage "Load" and Count 3 give "Load: 3".
            return $"{Stage}: {Count}";
        }

        public object[] HeaderLabels()
        {
            // Labels are in the same order as the values ToColumnArray returns.
            return new object[] { "Stage", "Count" };
        }

        public object[] ToColumnArray()
        {
            return new object[] { Stage, Count };
        }
    }
}

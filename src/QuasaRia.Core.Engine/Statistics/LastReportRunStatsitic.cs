/*
 * Stamps the local time at construction as the last run. Caption and ToString show that time as a
 * short date and short time. The column value uses the default DateTime text instead.
 */
using System;
using Newtonsoft.Json;
using QuasaRia.Core.Statistics;

namespace QuasaRia.Core.Engine.Statistics
{
    [JsonObject(MemberSerialization.OptIn)]
    public class LastReportRunStatsitic : IResultStatistic
    {
        [JsonProperty]
        public DateTime LastRun { get; private set; }

        public string Caption
        {
            get
            {
                return ToString();
            }
        }
        public LastReportRunStatsitic()
        {
            LastRun = DateTime.Now;
        }



        public override string ToString()
        {
            // The "d" and "t" formats follow the current culture.
            return $"Last run: {LastRun:d} at {LastRun:t}";
        }

        public object[] HeaderLabels()
        {
            return new object[] { "Last Run" };
        }

        public object[] ToColumnArray()
        {
            return new object[] { this.LastRun.ToString() };
        }
    }
}

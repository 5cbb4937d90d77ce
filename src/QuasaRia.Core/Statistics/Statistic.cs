/*
 * Elapsed time for a named stage, serialized through opt-in JSON properties. Caption and the
 * column values format Elapsed with the ToFullString extension, and the header labels match the
 * column order.
 */
using QuasaRia.Core.Extensions;
using Newtonsoft.Json;
using System;

namespace QuasaRia.Core.Statistics
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Statistic : IResultStatistic
    {
        [JsonProperty]
        public TimeSpan Elapsed { get; set; }

        [JsonProperty]
        public string Stage { get; set; }

        public string Caption
        {
            get { return ToString(); }
        }

        public override string ToString()
        {
            return $"{Stage}: {Elapsed.ToFullString()}";
        }

        public object[] HeaderLabels()
        {
            return new object[] { "Stage", "Elapsed" };
        }

        public object[] ToColumnArray()
        {
            return new object[] { Stage, Elapsed.ToFullString() };
        }
    }
}

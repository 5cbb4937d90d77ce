/*
 * Records the elapsed time and the number of tuples added for one calculation in one pass.
 * Newtonsoft serializes only the properties marked with JsonProperty. HeaderLabels and
 * ToColumnArray give matching three-column rows.
 */
using Newtonsoft.Json;
using System;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Statistics;

namespace QuasaRia.Core.Engine.Statistics
{
    /// <summary>
    /// OptIn means members without JsonProperty, such as the methods' outputs, are left out of the
    /// JSON.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class CalculationStatistic : IResultStatistic
    {
        [JsonProperty]
        public string CalculationUniqueName { get; set; }

        [JsonProperty]
        public CalculationPass ExecutionPass { get; set; }

        [JsonProperty]
        public TimeSpan Elapsed { get; set; }

        [JsonProperty]
        public int TuplesAddedCount { get; set; }

        public object[] HeaderLabels()
        {
            return new object[]
            {
                "Calculation",
                "Elapsed",
                "Tuples Added",
            };
        }

        public object[] ToColumnArray()
        {
            // The order must match HeaderLabels: name, formatted elapsed time, tuple count.
            return new object[]
            {
                this.CalculationUniqueName,
                this.Elapsed.ToFullString(),
                this.TuplesAddedCount
            };
        }

        /// <summary>
        /// Has only First and Second, unlike CalculationErrorStatistic.CalculationPass, which also
        /// has Dimensions.
        /// </summary>
        public enum CalculationPass
        {
            First,
            Second
        }

        public override string ToString()
        {
            return $"Calculation ({ this.ExecutionPass.GetValueAsText() } pass): { this.CalculationUniqueName }: { Elapsed.ToFullString() } elapsed, { this.TuplesAddedCount } tuples added";
        }
    }
}

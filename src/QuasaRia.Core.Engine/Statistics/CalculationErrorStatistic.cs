using System.Linq;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Statistics;

namespace QuasaRia.Core.Engine.Statistics
{
    /// <summary>
    /// One row of the calculation error table, built from a single calculation error and the pass
    /// it occurred in.
    /// </summary>
    public class CalculationErrorStatistic : IResultStatistic
    {
        public enum CalculationPass
        {
            /// <summary>
            /// The initial run of calculation to create dynamic tuples for number format lookups on dimensions.
            /// </summary>
            Dimensions = 0,

            /// <summary>
            /// First pass of calculations. These are the initial calculations that are used by reports.
            /// </summary>
            First = 1,

            /// <summary>
            /// Second pass of calculations. These calculations are run after the initial calculations, and may be used to calculate variances, ratios, etc.
            /// </summary>
            Second = 2
        }

        public string CalculationUniqueName { get; set; }

        public string CalculationName
        {
            get
            {
                // The display name is derived from the unique name on every read, so only
                // CalculationUniqueName needs to be set.
                return Core.Olap.NameUtils.ToName(CalculationUniqueName);
            }
        }

        public CalculationPass ExecutionPass { get; set; }

        public Core.Olap.Reports.Calculations.CalculationError Error { get; set; }

        public string Context
        {
            get
            {
                // One "caption: code" pair per member of the source tuple, joined with ", " and
                // skipping blank entries; throws if Error is not set.
                return this.Error.Context.SourceTuple.Select(m => $"{m.Dimension.Caption}: {m.CodeValue}").JoinNonNullOrWhitespace(", ");
            }
        }

        public string ErrorMessage
        {
            get
            {
                //Last miniute check - this shouldn't ever be null, but it's null for some reason.
                if (this.Error.Exception == null)
                    return this.Error.DslError.Message;

                return this.Error.Exception.Message;
            }
        }

        public CalculationErrorStatistic()
        {
        }

        public object[] HeaderLabels()
        {
            return new object[]
            {
                "Calculation",
                "Context",
                "Error Message",
            };

        }

        public object[] ToColumnArray()
        {
            // Column order must match HeaderLabels; the table uses the unique name rather than the
            // short CalculationName.
            return new object[]
            {
                this.CalculationUniqueName,
                this.Context,
                this.ErrorMessage,
            };
        }

        public override string ToString()
        {
            return $"Error in Calculation ({ this.ExecutionPass.GetValueAsText() } pass): { this.CalculationUniqueName }: { this.ErrorMessage } at { this.Context }.";
        }
    }
}

/*
 * Percent formats reuse the numeric code builder and only add a % after the decimals; in .NET
 * custom formats % multiplies by 100, so with the defaults set here the code is 0% and 0.256 shows
 * as 26%.
 */
using QuasaRia.Core.Attributes;
using Newtonsoft.Json;

namespace QuasaRia.Core.Olap.Reports.Formatting.DataFormats.Numerics.Percentages 
{
    [DataType(typeof(short))]
    [DataType(typeof(int))]
    [DataType(typeof(long))]
    [DataType(typeof(float))]
    [DataType(typeof(double))]
    [DataType(typeof(decimal))]
    [JsonObject(MemberSerialization.OptIn)]
    public class PercentageDataFormat
        : NumericDataFormat
    {
        public PercentageDataFormat()
        {
            Category = "Percentage";
            Description = "Percentage formats multiply the cell value by 100 and display the result with a percent symbol.";
            DecimalPlaces = 0;
            UseThousandsSeparator = false;
        }

        public override bool IncludesPercentage
        {
            get
            {
                return true;
            }
        }

        protected override string ApplyPercentageFormat(string result)
        {
            return result + "%";
        }
    }
}

/*
 * Turns a handful of numeric settings into one custom format code used for both .NET formatting
 * and spreadsheet export. GenerateFormatString builds it in a fixed order: the whole-number part
 * with optional grouping and scaling commas, the decimal places, a percentage hook that subclasses
 * override, then a negative section and a zero section. Only the private fields marked
 * JsonProperty are serialized, and Merge fills settings still marked Inherit from another numeric
 * format.
 */
using System;
using QuasaRia.Core.Attributes;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Utilities;
using Newtonsoft.Json;

namespace QuasaRia.Core.Olap.Reports.Formatting.DataFormats.Numerics 
{
    [DataType(typeof(short))]
    [DataType(typeof(int))]
    [DataType(typeof(long))]
    [DataType(typeof(float))]
    [DataType(typeof(double))]
    [DataType(typeof(decimal))]
    [JsonObject(MemberSerialization.OptIn)]
    public class NumericDataFormat
        : DataFormat
    {
        public int DecimalPlaces
        {
            get
            {
                return decimalPlaces;
            }
            set
            {
                // Zero is allowed and means no decimal point is written.
                Contract.Requires<ArgumentException> (value >= 0, string.Format("Decimal Places must be greater than or equal to zero.  Attempted value: {0}.", value));
                decimalPlaces = value;
            }
        }

        public bool UseThousandsSeparator
        {
            get
            {
                return useThousandsSeparator;
            }
            set
            {
                useThousandsSeparator = value;
            }
        }

        public NegativeValueIndicator NegativeValueIndicator
        {
            get
            {
                return negativeValueIndicator;
            }
            set
            {
                negativeValueIndicator = value;
            }
        }

        public NumericDivisior NumericDivisor
        {
            get
            {
                return numericDivisor;
            }
            set
            {
                numericDivisor = value;
            }
        }

        public ZeroValueIndicator ZeroValueIndicator
        {
            get
            {
                return zeroValueIndicator;
            }
            set
            {
                zeroValueIndicator = value;
            }
        }

        public override string DotNetFormatString
        {
            get
            {
                return GenerateFormatString();
            }
        }

        public override string ExcelFormatString
        {
            get
            {
                return GenerateFormatString();
            }
        }

        public override string Example
        {
            get
            {
                double value = -1234.5678;
                // Interpolation formats the raw value with the current culture; with the default
                // settings and a culture using , and . the result reads -1234.5678  ==  -1,234.57.
                return $"{value}  ==  {value.ToString(DotNetFormatString)}";
            }
        }

        /// <summary>
        /// Include keeps a value of 0 in the JSON even under settings that ignore defaults; if it
        /// were left out, deserializing would keep the initializer's 2.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        private int decimalPlaces = 2;

        /// <summary>
        /// Likewise a false value is still written, so deserializing does not fall back to the
        /// initializer's true.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        private bool useThousandsSeparator = true;

        [JsonProperty]
        private NegativeValueIndicator negativeValueIndicator;

        [JsonProperty]
        private NumericDivisior numericDivisor;

        [JsonProperty]
        private ZeroValueIndicator zeroValueIndicator;

        public NumericDataFormat()
        {
            Category = "Numeric";
            Description = "Format numeric values as a number.  Currency and Percentage offer specialized formatting for monetary values or percentages respectively.";
        }

        public override void CopyFrom(DataFormat other)
        {
            var otherNumericFormat = (NumericDataFormat)other;
            // All five settings are replaced outright, unlike Merge; the cast throws
            // InvalidCastException for non-numeric sources.
            decimalPlaces = otherNumericFormat.decimalPlaces;
            useThousandsSeparator = otherNumericFormat.useThousandsSeparator;
            numericDivisor = otherNumericFormat.numericDivisor;
            negativeValueIndicator = otherNumericFormat.negativeValueIndicator;
            zeroValueIndicator = otherNumericFormat.zeroValueIndicator;
        }

        /// <summary>
        /// Only the indicators that are still Inherit are filled in from other. Decimal places and
        /// the thousands separator are never merged. A non-numeric other changes nothing.
        /// </summary>
        public override void Merge(DataFormat other)
        {
            base.Merge(other);
            var numericFormat = (other as NumericDataFormat);

            if (numericFormat != null)
            {
                if (negativeValueIndicator == NegativeValueIndicator.Inherit)
                {
                    // If other's indicator is itself Inherit, this one stays Inherit.
                    negativeValueIndicator = numericFormat.negativeValueIndicator;
                }

                if (zeroValueIndicator == ZeroValueIndicator.Inherit)
                {
                    zeroValueIndicator = numericFormat.zeroValueIndicator;
                }

                if (numericDivisor == NumericDivisior.Inherit)
                {
                    numericDivisor = numericFormat.numericDivisor;
                }
            }
        }

        public override bool Equals(object obj)
        {
            bool value = base.Equals(obj);
            if (value)
            {
                var other = obj as NumericDataFormat;
                // base.Equals has already matched runtime types, so a CurrencyDataFormat never
                // equals a plain NumericDataFormat with the same settings.
                value = value && decimalPlaces == other.decimalPlaces;
                value = value && useThousandsSeparator == other.useThousandsSeparator;
                value = value && numericDivisor == other.numericDivisor;
                value = value && negativeValueIndicator == other.negativeValueIndicator;
                value = value && zeroValueIndicator == other.zeroValueIndicator;
            }

            return value;
        }

        public override int GetHashCode()
        {
            return HashCodeGenerator.Generate(new object[] {
                decimalPlaces,
                useThousandsSeparator,
                numericDivisor,
                negativeValueIndicator
            }, base.GetHashCode());
        }

        protected string AddDecimalPlacesFormat(string result)
        {
            if (decimalPlaces > 0)
            {
                // PadRight counts the dot, so 3 places give .000; zero places add nothing and the
                // code has no decimal point.
                result += ".".PadRight(decimalPlaces + 1, '0');
            }
            return result;
        }

        protected string WholeNumberFormatString()
        {
            string value = useThousandsSeparator ? "#,##0" : "0";
            // Commas right before the decimal point or at the end scale the value: #,##0, shows
            // 1234567 as 1,235, and 0,, shows it as 1.
            if (numericDivisor == NumericDivisior.Thousands)
            {
                value += ",";
            }
            else if (numericDivisor == NumericDivisior.Millions)
            {
                value += ",,";
            }

            return value;
        }

        protected string ApplyNegativeValueFormat(string result)
        {
            if (negativeValueIndicator == NegativeValueIndicator.Parentheseis)
            {
                // The parentheses are backslash-escaped so they print literally; the second
                // section formats negatives without a minus sign, so 0.00 becomes 0.00;\(0.00\)
                // and -5 shows as (5.00).
                result += ";\\(" + result + "\\)";
            }
            return result;
        }

        protected string ApplyZeroValueIndicator(string result)
        {
            if (zeroValueIndicator == ZeroValueIndicator.Dash)
            {
                // A zero section needs an explicit negative section before it, and that section
                // drops the minus sign, so without parentheses one is added with a literal minus:
                // 0.00 becomes 0.00;-0.00;-.
                if (negativeValueIndicator != NegativeValueIndicator.Parentheseis)
                {
                    result += ";-" + result;
                }
                // The lone dash is the zero section, so 0 prints as -.
                result += ";-";
            }

            return  result;
        }

        protected virtual string ApplyPercentageFormat(string result)
        {
            return result;
        }

        protected virtual string GenerateFormatString()
        {
            var result = WholeNumberFormatString();
            result = AddDecimalPlacesFormat(result);
            // The percent sign goes in before the negative section copies the code, so the copy
            // carries the % too.
            result = ApplyPercentageFormat(result);
            result = ApplyNegativeValueFormat(result);
            // Zero runs last because its section must come third.
            result = ApplyZeroValueIndicator(result);
            return result;
        }
    }
}

/*
 * Turns values into Yes/No, True/False or 1/0 output, in the casing chosen by a stored
 * BooleanFormatStyle. The DataType attributes list the source types the format is declared for,
 * from bool through the numeric types to string. Convert first coerces the incoming Variant to
 * bool and then switches on the style. Equals and GetHashCode both build on the base result plus
 * the style, so equal formats hash alike, and CopyFrom transfers only the style.
 */
using System;
using Newtonsoft.Json;
using QuasaRia.Core.Attributes;
using QuasaRia.Core.Utilities;
using QuasaRia.Core.Data;

namespace QuasaRia.Core.Olap.Reports.Formatting.DataFormats.Booleans
{
    [DataType(typeof(bool))]
    [DataType(typeof(short))]
    [DataType(typeof(int))]
    [DataType(typeof(long))]
    [DataType(typeof(float))]
    [DataType(typeof(double))]
    [DataType(typeof(decimal))]
    [DataType(typeof(string))]
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class BooleanDataFormat : DataFormat
    {
        /// <summary>
        /// Serialized even when it holds the enum's default value.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        private BooleanFormatStyle booleanFormatStyle;

        public BooleanFormatStyle BooleanFormatStyle
        {
            get { return this.booleanFormatStyle; }
            set { this.booleanFormatStyle = value; }
        }

        public BooleanDataFormat()
        {
            Category = "Yes/No";

            Description = @"Yes/No formats allow number or Boolean columns to be displayed as Yes or No, True or False, etc. Zero is interpreted as no/false.  Afterwards, if you change the Display Format Category back to ""Inherit"", you will need to re-run the report for the change to take effect.";
        }

        /// <summary>
        /// Casts without a type check, so other must be a BooleanDataFormat; base fields are not
        /// copied here.
        /// </summary>
        public override void CopyFrom(DataFormat other)
        {
            var otherCast = (BooleanDataFormat) other;
            this.booleanFormatStyle = otherCast.booleanFormatStyle;
        }

        public override bool Equals(object obj)
        {
            // Base equality is checked first; after that, a different type or a different style
            // makes the formats unequal.
            var isEqual = base.Equals(obj);
            if (isEqual)
            {
                var otherCast = obj as BooleanDataFormat;
                isEqual = otherCast != null && this.booleanFormatStyle == otherCast.booleanFormatStyle;
            }

            return isEqual;
        }

        public override int GetHashCode()
        {
            return HashCodeGenerator.Generate(new object[] { this.booleanFormatStyle },
                base.GetHashCode());
        }

        public Variant Convert(Variant value)
        {
            Variant returnValue;
            var boolResult = false;
            // A value that does not convert to bool is formatted as false.
            if (value.TryConvert(typeof(bool), out var valueAsBool))
            {
                boolResult = (bool) valueAsBool;
            }

            switch (this.booleanFormatStyle)
            {
                case BooleanFormatStyle.YesNo:
                    returnValue = new Variant(boolResult ? "Yes" : "No");
                    break;
                case BooleanFormatStyle.YesNoUpperCase:
                    returnValue = new Variant(boolResult ? "YES" : "NO");
                    break;
                case BooleanFormatStyle.YesNoLowerCase:
                    returnValue = new Variant(boolResult ? "yes" : "no");
                    break;
                case BooleanFormatStyle.TrueFalse:
                    returnValue = new Variant(boolResult ? "True" : "False");
                    break;
                case BooleanFormatStyle.TrueFalseUpperCase:
                    returnValue = new Variant(boolResult ? "TRUE" : "FALSE");
                    break;
                case BooleanFormatStyle.TrueFalseLowerCase:
                    returnValue = new Variant(boolResult ? "true" : "false");
                    break;
                // The only style that yields a number rather than text: 1 or 0.
                case BooleanFormatStyle.OneZero:
                    returnValue = new Variant(boolResult ? 1 : 0);
                    break;
                // Styles not listed here throw instead of falling back to a default text.
                default:
                    throw new NotImplementedException(
                        $"Unknown boolean format style '{this.booleanFormatStyle}'.");
            }

            return returnValue;
        }
    }
}

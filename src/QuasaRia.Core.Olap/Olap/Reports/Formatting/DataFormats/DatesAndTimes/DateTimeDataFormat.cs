/*
 * Shared base for the date and time formats: it stores one .NET code and one spreadsheet code,
 * exposes them through read-only overrides and read-write properties over the same two fields, and
 * keeps a starting-code list that subclasses fill in their constructors. Its DataType attribute
 * names DateTime as the column type.
 */
using System.Collections.Generic;
using QuasaRia.Core.Attributes;
using QuasaRia.Core.Utilities;
using Newtonsoft.Json;

namespace QuasaRia.Core.Olap.Reports.Formatting.DataFormats.DatesAndTimes 
{
    [DataType(typeof(System.DateTime))]
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class DateTimeDataFormat : DataFormat
    {
        public override string DotNetFormatString
        {
            get
            {
                return dotNetFormatString;
            }
        }

        public override string ExcelFormatString
        {
            get
            {
                return excelFormatString;
            }
        }

        public string DotNetDateTimeFormatString
        {
            get
            {
                return dotNetFormatString;
            }

            set
            {
                dotNetFormatString = value;
            }
        }

        public string ExcelDateTimeFormatString
        {
            get
            {
                return excelFormatString;
            }

            set
            {
                excelFormatString = value;
            }
        }

        public override string Example
        {
            get
            {
                // Formats a fixed timestamp twice, in the default form and with the chosen code; a
                // null code gives the default form on both sides, and an invalid one throws
                // FormatException.
                var value = new System.DateTime(2012, 5, 14, 15, 03, 06);
                return value.ToString() + "  ==  " + value.ToString(DotNetFormatString);
            }
        }

        public IEnumerable<BuiltInFormatString> BuiltInFormatStrings
        {
            get
            {
                return builtInFormatStrings;
            }
        }

        /// <summary>
        /// Not serialized, so it is rebuilt from the current culture whenever an instance is
        /// constructed.
        /// </summary>
        protected List<BuiltInFormatString> builtInFormatStrings = new List<BuiltInFormatString>();

        [JsonProperty]
        protected string dotNetFormatString;

        [JsonProperty]
        protected string excelFormatString;

        /// <summary>
        /// Runs before the subclass constructor, whose Category and Description then replace these
        /// values.
        /// </summary>
        public DateTimeDataFormat()
        {
            Category = "Date/Time";
            Description = "Date/Time formats allow formatting of date/time columns as either Date or Time values or both.";
        }

        public override void CopyFrom(DataFormat other)
        {
            // Any DateTimeDataFormat works as the source, so a date format can copy a time
            // format's codes; other types throw InvalidCastException.
            var otherDateFormat = (DateTimeDataFormat)other;
            dotNetFormatString = otherDateFormat.dotNetFormatString;
            excelFormatString = otherDateFormat.excelFormatString;
        }

        public override bool Equals(object obj)
        {
            bool value = base.Equals(obj);
            if (value)
            {
                var other = obj as DateTimeDataFormat;
                value = value && dotNetFormatString == other.dotNetFormatString;
                value = value && excelFormatString == other.excelFormatString;
            }

            return value;
        }

        public override int GetHashCode()
        {
            return HashCodeGenerator.Generate(new object[] {
                dotNetFormatString,
                excelFormatString
            }, base.GetHashCode());
        }
    }
}

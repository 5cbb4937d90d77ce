/*
 * Keeps a user-written pair of format codes, one for .NET and one for spreadsheet export, and
 * reports whether the .NET code shows a percent sign. That answer is worked out lazily from
 * dotNetFormatString and cached in a nullable flag, which the .NET setter and CopyFrom clear so
 * the next read rescans. The constructor taking column types fills a starting-code list, borrowing
 * the date and time formats' own lists for DateTime columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using QuasaRia.Core.Utilities;
using Newtonsoft.Json;

namespace QuasaRia.Core.Olap.Reports.Formatting.DataFormats
{
    [JsonObject(MemberSerialization.OptIn)]
    public class CustomDataFormat
        : DataFormat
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

        public string DotNetCustomFormatString
        {
            get
            {
                return dotNetFormatString;
            }

            set
            {
                dotNetFormatString = value;
                // Clearing the cache makes the next IncludesPercentage read rescan the new code
                // instead of returning the answer for the old one.
                includesPercentage = null;
            }
        }

        public string ExcelCustomFormatString
        {
            get
            {
                return excelFormatString;
            }

            // The spreadsheet code plays no part in the percent check, so this setter leaves the
            // cache alone.
            set
            {
                excelFormatString = value;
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
        /// The answer is cached in includesPercentage and worked out again only after
        /// DotNetCustomFormatString is set or CopyFrom is called; setting the field directly leaves
        /// any earlier answer in place.
        /// </summary>
        public override bool IncludesPercentage
        {
            get
            {
                if (!includesPercentage.HasValue)
                {
                    // Null, empty or blank codes never contain a percent sign, so they cache false
                    // without running the regex.
                    if (string.IsNullOrWhiteSpace(dotNetFormatString))
                    {
                        includesPercentage = false;
                    }
                    else
                    {
                        // Quoted literal text is dropped first, so a code like 0.0 "%" gives false
                        // even though it prints a percent character.
                        Regex regex = new Regex("\"([^\"]*)\"");
                        var noQuotesFormat = regex.Replace(dotNetFormatString, string.Empty);
                        // Escaped backslash pairs go before escaped percents, so 0\\% (escaped
                        // backslash, then %) still counts as percent while 0\% gives false.
                        includesPercentage = noQuotesFormat
                            .Replace(@"\\", string.Empty)
                            .Replace(@"\%", string.Empty)
                            .Contains('%');
                    }
                }

                return includesPercentage.Value;
            }
        }

        [JsonProperty]
        protected string dotNetFormatString;

        [JsonProperty]
        protected string excelFormatString;

        protected List<BuiltInFormatString> builtInFormatStrings = new List<BuiltInFormatString>();

        private bool? includesPercentage = null;

        /// <summary>
        /// DataFormatCollection builds its instances through this parameterless constructor, so
        /// those carry an empty starting-code list.
        /// </summary>
        public CustomDataFormat()
        {
            Category = "Custom";
            Description = "Create a format code using one of the existing codes as a starting point.";
        }

        /// <summary>
        /// dataTypes is enumerated twice and must not be null, since Intersect and Any throw on a
        /// null source.
        /// </summary>
        public CustomDataFormat(IEnumerable<Type> dataTypes) : this()
        {
            var numericTypes = new List<Type>()
            {
                typeof(short),
                typeof(int),
                typeof(long),
                typeof(float),
                typeof(double),
                typeof(decimal)
            };

            // One numeric type in the list is enough for the numeric starting codes; a list
            // holding both a numeric type and DateTime gets both groups, numeric first.
            if (numericTypes.Intersect(dataTypes).Any())
            {
                builtInFormatStrings.Add(new BuiltInFormatString("0", "0", "Zero decimal places"));
                builtInFormatStrings.Add(new BuiltInFormatString("0.00", "0.00", "Two decimal places"));
                builtInFormatStrings.Add(new BuiltInFormatString("#,##0", "#,##0", "Zero decimal places, thousands separator"));
                builtInFormatStrings.Add(new BuiltInFormatString("#,##0;(#,##0)", "#,##0;(#,##0)", "Zero decimal places, negatives in parenthesis, thousands separator"));
                builtInFormatStrings.Add(new BuiltInFormatString("#,##0;(#,##0);-", "#,##0;(#,##0);-", "Zero decimal places, negatives in parenthesis, dashes for zeros"));
                // The arrows sit in double quotes so they are copied as literal text, and the
                // third section shows a dash for zero.
                builtInFormatStrings.Add(new BuiltInFormatString("#,##0 \"▲\";(#,##0) \"▼\";-", "#,##0 \"▲\";(#,##0) \"▼\";-", "Up/Down indicators, Zero decimal places, negatives in parenthesis, dashes for zeros"));
                builtInFormatStrings.Add(new BuiltInFormatString("#,##0.00", "#,##0.00", "Two decimal places, thousands separator"));
                builtInFormatStrings.Add(new BuiltInFormatString("£#,##0.00", "£#,##0.00", "Two decimal places, thousands separator, currency symbol"));
                builtInFormatStrings.Add(new BuiltInFormatString("$#,##0.00", "$#,##0.00", "Two decimal places, thousands separator, currency symbol"));
                builtInFormatStrings.Add(new BuiltInFormatString("€#,##0.00", "€#,##0.00", "Two decimal places, thousands separator, currency symbol"));
                builtInFormatStrings.Add(new BuiltInFormatString("0%", "0%", "Zero decimal places, percentage"));
                builtInFormatStrings.Add(new BuiltInFormatString("0.00%", "0.00%", "Two decimal places, percentage"));
                // A trailing comma scales the value down by 1,000 per comma, so 1234567 shows as
                // 1235 under #, and as 1 under #,,.
                builtInFormatStrings.Add(new BuiltInFormatString("#,", "0,", "Zero decimal places, divides value by 1,000"));
                builtInFormatStrings.Add(new BuiltInFormatString("#,;(#,)", "0,;(0,)", "Zero decimal places, negatives in parenthesis, divides value by 1,000"));
                builtInFormatStrings.Add(new BuiltInFormatString("#,,", "0,,", "Zero decimal places, divides value by 1,000,000"));
                builtInFormatStrings.Add(new BuiltInFormatString("#,,;(#,,)", "0,,;(0,,)", "Zero decimal places, negatives in parenthesis, divides value by 1,000,000"));
            }

            if (dataTypes.Any(t => t == typeof(DateTime)))
            {
                // New date and time format instances are built only for their lists, so these
                // entries follow the current culture at the moment this constructor runs.
                builtInFormatStrings.AddRange(new DatesAndTimes.DateDataFormat().BuiltInFormatStrings);
                builtInFormatStrings.AddRange(new DatesAndTimes.TimeDataFormat().BuiltInFormatStrings);
            }
        }

        public override void CopyFrom(DataFormat other)
        {
            // The cast throws InvalidCastException for other DataFormat types; only the two codes
            // are copied, and the cache is cleared because the .NET code may have changed.
            var otherCustomFormat = (CustomDataFormat)other;
            dotNetFormatString = otherCustomFormat.dotNetFormatString;
            includesPercentage = null;
            excelFormatString = otherCustomFormat.excelFormatString;
        }

        public override bool Equals(object obj)
        {
            bool value = base.Equals(obj);
            if (value)
            {
                var other = obj as CustomDataFormat;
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

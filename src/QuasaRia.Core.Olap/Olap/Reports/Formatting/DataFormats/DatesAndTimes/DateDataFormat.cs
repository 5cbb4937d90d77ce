/*
 * Builds the date starting codes: four entries derived from the current culture's patterns, then
 * fixed day, month and year codes. Each entry pairs a .NET code with a spreadsheet code and a
 * label; the class adds nothing else to DateTimeDataFormat.
 */
using System.Globalization;
using Newtonsoft.Json;

namespace QuasaRia.Core.Olap.Reports.Formatting.DataFormats.DatesAndTimes 
{
    [JsonObject(MemberSerialization.OptIn)]
    public class DateDataFormat : DateTimeDataFormat
    {
        public DateDataFormat()
        {
            Category = "Date";
            Description = "Date formats allow formatting of date/time columns as a date value.  Localized formats will use the computer's Date/Time locale.";

            var timeFormat = CultureInfo.CurrentCulture.DateTimeFormat;
            var shortDateString = timeFormat.ShortDatePattern;
            // The time strings are spreadsheet formats, where the AM/PM designator is written
            // "AM/PM", not "tt".
            var shortTimeString = timeFormat.ShortTimePattern.Replace("tt", "AM/PM");
            // Removing the long time pattern from the full pattern leaves its date part: were the
            // full pattern dddd, MMMM d, yyyy h:mm:ss tt and the long time h:mm:ss tt, the result
            // would be dddd, MMMM d, yyyy with a trailing space; a full pattern lacking the long
            // time text stays whole.
            var timelessLongDate = timeFormat.FullDateTimePattern.Replace(timeFormat.LongTimePattern, string.Empty);
            // As above, "tt" becomes the spreadsheet's "AM/PM".
            var shortStyleLongTime = timeFormat.LongTimePattern.Replace("tt", "AM/PM");

            // Localized date/time
            builtInFormatStrings.Add(new BuiltInFormatString("d", shortDateString, "Localized short date"));
            builtInFormatStrings.Add(new BuiltInFormatString("D", timelessLongDate, "Localized long date"));
            // With such a pattern the leftover trailing space plus this joining space puts two
            // spaces before the time.
            builtInFormatStrings.Add(new BuiltInFormatString("f", $"{timelessLongDate} {shortTimeString}", "Localized full date/time"));
            builtInFormatStrings.Add(new BuiltInFormatString("F", $"{timelessLongDate} {shortStyleLongTime}", "Localized full date/time (long time)"));

            // Various date formats
            builtInFormatStrings.Add(new BuiltInFormatString("MM/dd/yyyy", "mm/dd/yyyy", "Short date (month first)"));
            builtInFormatStrings.Add(new BuiltInFormatString("dd/MM/yyyy", "dd/mm/yyyy", "Short date (day first)"));

            // These differ from the pair above only in their first code; the second codes are the
            // same slash forms.
            builtInFormatStrings.Add(new BuiltInFormatString("MM-dd-yyyy", "mm/dd/yyyy", "Short date (month first)"));
            builtInFormatStrings.Add(new BuiltInFormatString("dd-MM-yyyy", "dd/mm/yyyy", "Short date (day first)"));

            builtInFormatStrings.Add(new BuiltInFormatString("dd", "dd", "Day of month"));
            builtInFormatStrings.Add(new BuiltInFormatString("ddd", "ddd", "Abbreviated day name"));
            builtInFormatStrings.Add(new BuiltInFormatString("dddd", "dddd", "Full day name"));

            // A lone M, like a lone y, would be read by .NET as a standard format, hence the %
            // prefix.
            builtInFormatStrings.Add(new BuiltInFormatString("%M", "m", "Month from 1 - 12"));
            builtInFormatStrings.Add(new BuiltInFormatString("MM", "mm", "Month from 01 - 12"));
            builtInFormatStrings.Add(new BuiltInFormatString("MMM", "mmm", "Abbreviated month name"));
            builtInFormatStrings.Add(new BuiltInFormatString("MMMM", "mmmm", "Full month name"));

            builtInFormatStrings.Add(new BuiltInFormatString("%y", "y", "The year from 0 - 99"));
            builtInFormatStrings.Add(new BuiltInFormatString("yy", "yy", "The year from 00 - 99"));
            builtInFormatStrings.Add(new BuiltInFormatString("yyyy", "yyyy", "The year as a 4 digit number"));

            // A lone m is the .NET standard month and day pattern, paired here with a spreadsheet
            // day and short month name.
            builtInFormatStrings.Add(new BuiltInFormatString("m", "dd mmm", "Day Month"));

        }
    }
}

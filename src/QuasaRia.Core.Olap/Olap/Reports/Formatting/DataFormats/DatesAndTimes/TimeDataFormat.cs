/*
 * Builds the time starting codes from the current culture's short and long time patterns, followed
 * by fixed hour, minute, second and AM/PM codes.
 */
using System;
using System.Globalization;

namespace QuasaRia.Core.Olap.Reports.Formatting.DataFormats.DatesAndTimes 
{
    public class TimeDataFormat : DateTimeDataFormat
    {
        public TimeDataFormat()
        {
            Category = "Time";
            Description = "Time formats allow formatting of date/time columns a time value.";

            // Reading CultureInfo.CurrentCulture here means instances built under different
            // cultures can hold different lists.
            var timeFormat = CultureInfo.CurrentCulture.DateTimeFormat;
            // These are spreadsheet formats, where the AM/PM designator is written "AM/PM", not "tt".
            var shortTimeString = timeFormat.ShortTimePattern.Replace("tt", "AM/PM");
            var longTimeString = timeFormat.LongTimePattern.Replace("tt", "AM/PM");

            // The standard .NET t and T codes follow the culture, so their spreadsheet partners
            // are the culture's own patterns, read once at construction.
            builtInFormatStrings.Add(new BuiltInFormatString("t", shortTimeString, "Short time"));
            builtInFormatStrings.Add(new BuiltInFormatString("T", longTimeString, "Long time"));

            builtInFormatStrings.Add(new BuiltInFormatString("h:mm:ss", "h:mm:ss", "Hours, Minutes, Seconds"));
            // On their own, single-letter custom specifiers such as "h", "m" and "s" are read by
            // .NET as standard format strings, so the .NET codes carry a leading '%'.
            builtInFormatStrings.Add(new BuiltInFormatString("%h", "h", "The hour, using a 12-hour clock from 1 to 12"));
            builtInFormatStrings.Add(new BuiltInFormatString("hh", "hh", "The hour, using a 12-hour clock from 01 to 12"));
            builtInFormatStrings.Add(new BuiltInFormatString("%H", "H", "The hour, using a 24-hour clock from 0 to 23"));
            builtInFormatStrings.Add(new BuiltInFormatString("HH", "HH", "The hour, using a 24-hour clock from 00 to 23"));

            builtInFormatStrings.Add(new BuiltInFormatString("%m", "m", "The minute, from 0 through 59"));
            builtInFormatStrings.Add(new BuiltInFormatString("mm", "mm", "The minute, from 00 through 59"));

            builtInFormatStrings.Add(new BuiltInFormatString("%s", "s", "The second, from 0 through 59"));
            builtInFormatStrings.Add(new BuiltInFormatString("ss", "ss", "The second, from 00 through 59"));

            // In .NET tt prints the culture's AM or PM designator, matching the spreadsheet AM/PM
            // token.
            builtInFormatStrings.Add(new BuiltInFormatString("tt", "AM/PM", "The AM/PM designator"));
        }
    }
}

using System;

namespace QuasaRia.Core.Extensions
{
    /// <summary>
    /// Converts between UTC and the wall-clock time of a time zone, and formats dates.
    /// </summary>
    public static class DateTimeExtensions
    {
        /// <summary>
        /// The wall-clock time in timeZone of a UTC time (the value's own kind is ignored).
        /// </summary>
        public static DateTime ConvertUtcToTimeZone(this DateTime utcDateTime, TimeZoneInfo timeZone)
        {
            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utcDateTime, DateTimeKind.Utc), timeZone);
        }

        /// <summary>
        /// The UTC time of a wall-clock time in timeZone (the value's own kind is ignored).
        /// </summary>
        public static DateTime ConvertToUtc(this DateTime dateTime, TimeZoneInfo timeZone)
        {
            return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(dateTime, DateTimeKind.Unspecified), timeZone);
        }

        /// <summary>
        /// The time with its seconds and smaller parts dropped; the kind is kept.
        /// </summary>
        public static DateTime TruncateToMinutes(this DateTime dateTime)
        {
            return new DateTime(dateTime.Ticks - dateTime.Ticks % TimeSpan.TicksPerMinute, dateTime.Kind);
        }

        /// <summary>
        /// The short date followed by the short time, e.g. "13/12/2026 17:58".
        /// </summary>
        public static string ToShortDateAndTimeString(this DateTime dateTime)
        {
            return dateTime.ToShortDateString() + " " + dateTime.ToShortTimeString();
        }
    }
}

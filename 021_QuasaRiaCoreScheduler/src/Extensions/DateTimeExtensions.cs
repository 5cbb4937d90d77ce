using System;

namespace QuasaRia.Core.Extensions
{
    /// <summary>
    /// Moves schedule times between UTC and the wall-clock time of a time zone.
    /// </summary>
    public static class DateTimeExtensions
    {
        /// <summary>
        /// The wall-clock time in the zone at the given UTC time.
        /// </summary>
        public static DateTime ConvertUtcToTimeZone(this DateTime utcTime, TimeZoneInfo timeZone)
        {
            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utcTime, DateTimeKind.Utc), timeZone);
        }

        /// <summary>
        /// The UTC time of a wall-clock time in the zone; a time the zone skips (daylight saving)
        /// throws.
        /// </summary>
        public static DateTime ConvertToUtc(this DateTime timeInZone, TimeZoneInfo timeZone)
        {
            return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(timeInZone, DateTimeKind.Unspecified), timeZone);
        }

        /// <summary>
        /// The same time with seconds and smaller parts dropped.
        /// </summary>
        public static DateTime TruncateToMinutes(this DateTime dateTime)
        {
            return new DateTime(dateTime.Ticks - dateTime.Ticks % TimeSpan.TicksPerMinute, dateTime.Kind);
        }
    }
}

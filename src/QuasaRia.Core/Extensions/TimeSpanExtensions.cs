namespace QuasaRia.Core.Extensions
{
	using System;

	public static class TimeSpanExtensions
	{
		public static string ToSecondsString(this TimeSpan timespan)
		{
			string result = string.Empty;
			// Example: 999.6 ms rounds to "1000 ms" and 90 s becomes "1.5 m". Negative spans
			// always take this branch.
			if (timespan.TotalMilliseconds < 1000)
			{
				result = string.Format("{0} ms", Convert.ToInt32(timespan.TotalMilliseconds));
			}
			else if (timespan.TotalSeconds < 60)
			{
				result = string.Format("{0} s", Math.Round(timespan.TotalSeconds, 2));
			}
			else
			{
				result = string.Format("{0} m", Math.Round(timespan.TotalMinutes, 2));
			}
			return result;
		}

		public static string ToFullString(this TimeSpan timeSpan)
		{
			return timeSpan.ToString("c");
		}

		/// <summary>
		/// Converts a span to hours, minutes, seconds
		/// Test case: (new TimeSpan(0, 1, 46, 18, 522)).ToHoursMinutesSecondsString() will return "1hrs 46mins 18secs "
		/// Each unit is followed by a trailing space
		/// </summary>
		/// <param name="span">Input timespan</param>
		/// <returns>hours, minutes and seconds formatted as "{0}hrs {1}mins {2}secs "</returns>
		public static string ToHoursMinutesSecondsString(this TimeSpan span)
		{
			var result = "";

			if (span.Hours > 0)
			{
				result += string.Format("{0:%h}hrs ", span);
			}
			// Minutes print whenever seconds do, so 5 s gives "0mins 5secs ". Days are dropped,
			// and a zero span returns an empty string.
			if (span.Minutes > 0 || span.Seconds > 0)
			{
				result += string.Format("{0:%m}mins ", span);
			}
			if (span.Seconds > 0)
			{
				result += string.Format("{0:%s}secs ", span);
			}

			return result;
		}
	}
}

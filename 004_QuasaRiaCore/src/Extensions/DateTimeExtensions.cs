namespace QuasaRia.Core.Extensions
{
	using System;

	public static class DateTimeExtensions
	{
		/// <summary>
		/// The short date followed by the short time, e.g. "13/12/2026 17:58".
		/// </summary>
		public static string ToShortDateAndTimeString(this DateTime dateTime)
		{
			return dateTime.ToShortDateString() + " " + dateTime.ToShortTimeString();
		}
	}
}

namespace Evrano.Common.Extensions
{
	using System;
	using System.Globalization;

	/// <summary>
	/// DateTime class extnsion.
	/// </summary>
	public static class DateTimeExtensions
	{
		/// <summary>
		/// Creates had(with additiona formating) string for datetime object
		/// </summary>
		/// <param name="value">DateTime</param>
		/// <param name="format">Format</param>
		/// <returns>String representation of DateTime</returns>
		public static string ToFormatString(this DateTime value, string format)
		{
			return value.ToString(format);
		}

		/// <summary>
		/// Returns a MS SQL string representation of the specified DateTime object in
		/// the format yyyy-MM-ddTHH:mm:ss.
		/// </summary>
		/// <param name="value">
		/// A DateTime object.
		/// </param>
		/// <returns>
		/// A string representation of value in format yyyy-MM-ddTHH:mm:ss.
		/// </returns>
		public static string ToSqlString(this DateTime value)
		{
            // Invariant culture keeps the output independent of the thread culture, for example
            // 2010-05-01T13:45:00.
            return value.ToString("s", CultureInfo.InvariantCulture);
		}

		/// <summary>
		///   Get difference in hours between local time and UTC(GMT calc)
		/// </summary>
		/// <param name="value">Value for calculation</param>
		/// <returns>Different in hours</returns>
		public static int GetGMTOffset(this DateTime value)
		{
			// Only the whole-hour part is returned, so a +5:30 zone gives 5; the result depends on
			// the value's Kind.
			return (value - value.ToUniversalTime()).Hours;
		}

		/// <summary>
		/// Reset milliseconds
		/// </summary>
		public static DateTime ResetMilliseconds(this DateTime value)
		{
			// Subtracting the millisecond part keeps ticks below one millisecond.
			return value.AddMilliseconds(-value.Millisecond);
		}

		/// <summary>
		/// Takes the time part from a date time object
		/// and applies it to a different date time object
		/// </summary>
		/// <param name="dateTime">Object containing the date part and to update</param>
		/// <param name="time">Object containing the time part</param>
		public static DateTime SetTime(DateTime dateTime, DateTime time)
		{
			// Milliseconds and the Kind of both inputs are dropped; the result has Unspecified
			// kind.
			return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, time.Hour, time.Minute, time.Second);
		}
	}
}

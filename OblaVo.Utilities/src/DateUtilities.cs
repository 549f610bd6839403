namespace OblaVo.Utilities {

	using System;

	/// <summary>
	/// Week helpers for Period. A week starts on Sunday, as DATEPART(week) counts it.
	/// </summary>
	public static class DateUtilities {

		/// <summary>
		/// The Sunday of the week that holds now, moved by the given number of weeks, at midnight.
		/// </summary>
		public static DateTime GetStartOfCurrentWeek(DateTime now, int weeks) {
			return now.Date.AddDays(7 * weeks - (int)now.DayOfWeek);
		}

		/// <summary>
		/// The start of the week that holds now, but not before January 1 of now's year.
		/// </summary>
		public static DateTime GetStartOfCurrentWeekOfYear(DateTime now) {
			DateTime start = GetStartOfCurrentWeek(now, 0);
			return start.Year < now.Year ? new DateTime(now.Year, 1, 1) : start;
		}

		/// <summary>
		/// The Saturday of the week that holds start, but not after December 31 of start's year.
		/// </summary>
		public static DateTime GetEndOfCurrentWeekOfYear(DateTime start) {
			DateTime end = GetStartOfCurrentWeek(start, 0).AddDays(6);
			return end.Year > start.Year ? new DateTime(start.Year, 12, 31) : end;
		}
	}
}

/*
 * Turns a relative period kind, such as last month or a span of days around a given moment, into a
 * start and end DateTimeRange. A Period pairs a Periods kind with two integers whose meaning
 * depends on the kind: day offsets for the era kinds, keys into a caller-supplied dictionary for
 * InPeriod, PeriodYear and PeriodRange. The static GetDateRange switches on the kind, and the
 * date-based cases funnel through GetLimits, which builds dates at midnight. Only the
 * dictionary-based kinds end one second before the following midnight.
 */
namespace OblaVo.Utilities {

	using System;
	using System.Collections.Generic;
	using System.Text.RegularExpressions;

	[Serializable]
	public class Period {

		/// <summary>
		/// Shared ready-made instances of the kinds that need no values.
		/// </summary>
		public static Period LastMonth = new Period(Periods.LastMonth);
		public static Period LastQuarter = new Period(Periods.LastQuarter);
		public static Period LastWeek = new Period(Periods.LastWeek);
		public static Period LastYear = new Period(Periods.LastYear);
		public static Period NextMonth = new Period(Periods.NextMonth);
		public static Period NextQuarter = new Period(Periods.NextQuarter);
		public static Period NextWeek = new Period(Periods.NextWeek);
		public static Period NextYear = new Period(Periods.NextYear);
		public static Period ThisMonth = new Period(Periods.ThisMonth);
		public static Period ThisQuarter = new Period(Periods.ThisQuarter);
		public static Period ThisWeek = new Period(Periods.ThisWeek);
		public static Period ThisYear = new Period(Periods.ThisYear);
		public static Period Today = new Period(Periods.Today);
		public static Period Tomorrow = new Period(Periods.Tomorrow);
		public static Period Yesterday = new Period(Periods.Yesterday);
		public static Period WeekOfYear = new Period(Periods.WeekOfYear);

		/// <summary>
		/// Public so that XmlSerializer keeps the period in a saved filter.
		/// </summary>
		public Periods Periods;
		/// <summary>
		/// Both values default to 0; which kinds read them is set by the switch in GetDateRange.
		/// </summary>
		public int ValueA;
		public int ValueB;

		public Period()
			: this(Periods.None) {
		}

		public Period(Periods periods)
			: this(periods, 0) {
		}

		public Period(Periods periods, int valueA)
			: this(periods, valueA, 0) {
		}

		public Period(Periods periods, int valueA, int valueB) {
			this.Periods = periods;
			this.ValueA = valueA;
			this.ValueB = valueB;
		}

		/// <summary>
		/// The kind as a number: (int)Periods.
		/// </summary>
		public int Value {
			get { return (int)this.Periods; }
		}

		/// <summary>
		/// The kind in words, e.g. "This month", followed by its values when it has any.
		/// </summary>
		public string Caption {
			get {
				// A space goes before each capital that follows a lowercase letter, then
				// everything after the first character is lowercased. For example, ThisMonth
				// becomes "This month", and with ValueA 7 the caption is "This month (7, 0)".
				string words = Regex.Replace(this.Periods.ToString(), "(?<=[a-z])(?=[A-Z])", " ");
				words = words.Substring(0, 1) + words.Substring(1).ToLower();
				return this.ValueA == 0 && this.ValueB == 0 ? words : string.Format("{0} ({1}, {2})", words, this.ValueA, this.ValueB);
			}
		}

		/// <summary>
		/// Without period values: the kinds that read them (InPeriod, PeriodYear, PeriodRange)
		/// throw here and need the form below.
		/// </summary>
		public DateTimeRange GetDateRange(DateTime now) {
			return GetDateRange(now, null);
		}

		public DateTimeRange GetDateRange(DateTime now, Dictionary<int, DateTimeRange> periodValues) {
			return GetDateRange(now, this.Periods, this.ValueA, this.ValueB, periodValues);
		}

		public static DateTimeRange GetDateRange(DateTime now, Periods periods, int valueA, int valueB, Dictionary<int, DateTimeRange> periodValues) {
			switch (periods) {
				case Periods.Yesterday: return GetDay(now, -1);
				case Periods.Today: return GetDay(now);
				case Periods.Tomorrow: return GetDay(now, 1);
				case Periods.LastWeek: return GetWeek(now, -1);
				case Periods.ThisWeek: return GetWeek(now);
				case Periods.WeekOfYear: return GetWeekOfYear(now);
				case Periods.NextWeek: return GetWeek(now, 1);
				case Periods.LastMonth: return GetMonth(now, -1);
				case Periods.ThisMonth: return GetMonth(now, 0);
				case Periods.NextMonth: return GetMonth(now, 1);
				case Periods.LastQuarter: return GetQuarter(now, -1);
				case Periods.ThisQuarter: return GetQuarter(now, 0);
				case Periods.NextQuarter: return GetQuarter(now, 1);
				case Periods.LastYear: return GetYear(now, -1);
				case Periods.ThisYear: return GetYear(now, 0);
				case Periods.NextYear: return GetYear(now, 1);
				// Era offsets count days from now. LastEra with ValueA 7 spans from seven days
				// before now through now; ThisEra adds ValueB days after now; NextEra runs from
				// now through ValueA days ahead.
				case Periods.LastEra: return GetEra(now, -valueA, 0);
				case Periods.ThisEra: return GetEra(now, -valueA, valueB);
				case Periods.NextEra: return GetEra(now, 0, valueA);
				case Periods.InPeriod: return GetInPeriodDateRange(periodValues, valueA);
				case Periods.PeriodYear:
				case Periods.PeriodRange: return GetPeriodRangeDateRange(periodValues, valueA, valueB);
				// None and any other kind not listed give the widest range, from the date of
				// DateTime.MinValue to the date of DateTime.MaxValue.
				default: return GetDates(DateTime.MinValue, DateTime.MaxValue);
			}
		}

		/// <summary>
		/// The key comes from ValueA. A missing key throws KeyNotFoundException, which is why the
		/// form without a dictionary fails for this kind. The end becomes 23:59:59 on the stored
		/// end's date, so the whole last day is covered.
		/// </summary>
		private static DateTimeRange GetInPeriodDateRange(Dictionary<int, DateTimeRange> periodValues, int valueA) {
			var range = periodValues[valueA];
			DateTime start = range.Start.Date;
			DateTime end = range.End.Date
				.AddDays(1).Subtract(TimeSpan.FromSeconds(1));
			return new DateTimeRange(start, end);
		}

		/// <summary>
		/// Starts at the date of the range stored under ValueA and ends at 23:59:59 on the end date
		/// of the range stored under ValueB.
		/// </summary>
		private static DateTimeRange GetPeriodRangeDateRange(Dictionary<int, DateTimeRange> periodValues, int valueA, int valueB) {
			var range1 = periodValues[valueA];
			var range2 = periodValues[valueB];
			DateTime start = range1.Start.Date;
			DateTime end = range2.End.Date
				.AddDays(1).Subtract(TimeSpan.FromSeconds(1));
			return new DateTimeRange(start, end);
		}

		public static DateTimeRange GetDay(DateTime now) {
			return GetDay(now, 0);
		}

		/// <summary>
		/// Offsets by whole days, and GetDates then drops the time of day.
		/// </summary>
		public static DateTimeRange GetDay(DateTime now, int days) {
			now = now.AddDays(days);
			return GetDates(now, now);
		}

		public static DateTimeRange GetWeek(DateTime now) {
			return GetWeek(now, 0);
		}

		/// <summary>
		/// The range runs seven days, from the week start returned for the given week offset
		/// through six days later.
		/// </summary>
		public static DateTimeRange GetWeek(DateTime now, int weeks) {
			now = DateUtilities.GetStartOfCurrentWeek(now, weeks);
			return GetDates(now, now.AddDays(6));
		}

		public static DateTimeRange GetWeekOfYear(DateTime now) {
			now = DateUtilities.GetStartOfCurrentWeekOfYear(now);
			return GetDates(now, DateUtilities.GetEndOfCurrentWeekOfYear(now));
		}

		public static DateTimeRange GetMonth(DateTime now) {
			return GetMonth(now, 0);
		}

		public static DateTimeRange GetMonth(DateTime now, int months) {
			int year;
			int month = GetMonthYear(now, months, out year);
			return GetLimits(year, month, 1, DateTime.DaysInMonth(year, month));
		}

		public static DateTimeRange GetQuarter(DateTime now) {
			return GetQuarter(now, 0);
		}

		/// <summary>
		/// GetMonthYear first shifts the month by three per quarter, then the month is rounded down
		/// to the quarter's first month. For example, month 8 gives 3 * (7 / 3) + 1 = 7, so the
		/// range runs from the first day of month 7 to day 30 of month 9.
		/// </summary>
		public static DateTimeRange GetQuarter(DateTime now, int quarters) {

			int year;
			int month = GetMonthYear(now, 3 * quarters, out year);
			month = 3 * ((month - 1) / 3) + 1;
			return GetLimits(year, month, 1, month + 2, DateTime.DaysInMonth(year, month + 2));
		}

		public static DateTimeRange GetYear(DateTime now) {
			return GetYear(now, 0);
		}

		public static DateTimeRange GetYear(DateTime now, int years) {
			var year = now.Year + years;
			// December always has 31 days, so the range runs from January 1 through December 31.
			return GetLimits(year, 1, 1, 12, DateTime.DaysInMonth(year, 12));
		}

		public static DateTimeRange GetEra(DateTime now, int days1, int days2) {
			return GetDates(now.AddDays(days1), now.AddDays(days2));
		}

		/// <summary>
		/// Keeps only the year, month and day of each end, so both ends fall at midnight.
		/// </summary>
		private static DateTimeRange GetDates(DateTime start, DateTime end) {
			return GetLimits(start.Year, start.Month, start.Day, end.Year, end.Month, end.Day);
		}

		private static DateTimeRange GetLimits(int year, int month, int day1, int day2) {
			return GetLimits(year, month, day1, month, day2);
		}

		private static DateTimeRange GetLimits(int year, int month1, int day1, int month2, int day2) {
			return GetLimits(year, month1, day1, year, month2, day2);
		}

		private static DateTimeRange GetLimits(int year1, int month1, int day1, int year2, int month2, int day2) {
			return new DateTimeRange(new DateTime(year1, month1, day1), new DateTime(year2, month2, day2));
		}

		/// <summary>
		/// The year and month are combined into a single month count so that offsets cross year
		/// boundaries. For example, month 1 of year Y with offset -1 gives 12 * Y - 1, which DivRem
		/// splits into year Y - 1 with remainder 11, so the result is month 12.
		/// </summary>
		private static int GetMonthYear(DateTime now, int months, out int year) {
			int remainder;
			year = Math.DivRem(12 * now.Year + now.Month + months - 1, 12, out remainder);
			return remainder + 1;
		}
	}
}

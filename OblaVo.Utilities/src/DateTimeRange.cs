namespace OblaVo.Utilities {

	using System;

	/// <summary>
	/// An inclusive range of dates. An End at midnight stands for the whole end day.
	/// </summary>
	[Serializable]
	public class DateTimeRange {

		private readonly DateTime mStart;
		private readonly DateTime mEnd;

		public DateTimeRange(DateTime start, DateTime end) {
			mStart = start;
			mEnd = end;
		}

		public DateTime Start {
			get { return mStart; }
		}

		public DateTime End {
			get { return mEnd; }
		}
	}
}

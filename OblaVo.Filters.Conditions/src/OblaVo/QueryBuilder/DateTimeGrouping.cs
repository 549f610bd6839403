using System;

namespace OblaVo.QueryBuilder
{
	/// <summary>
	/// Specifies how to group date/time results.
	/// </summary>
	[Serializable]
	[Flags]
	public enum DateTimeFormat
	{
		#region cases
		
		None = 0,
		Year = 1,
		Quarter = 2,
		Month = 4,
		DayOfYear = 8,
		Day = 16,
		Week = 32,
		Weekday = 64,
		Hour = 128,
		Minute = 256,
		Second = 512,
		Millisecond = 1024,
		/// <summary>
		/// The sum matches a bitwise OR here because each part is a distinct single bit. The total
		/// is 2047.
		/// </summary>
		All = Year + Quarter + Month + DayOfYear + Day + Week + Weekday + Hour + Minute + Second + Millisecond,
		YYYY_Q = Year + Quarter,
		YYYY_MM = Year + Month,
		YYYY_MM_DD = Year + Month + Day,
		YYYY_WW = Year + Week,
		YYYY_WW_D = Year + Week + Weekday,
		YYYY_DDD = Year + DayOfYear,
		MM_DD = Month + Day,
		WW_D = Week + Weekday,
		HH_MM = Hour + Minute,
		HH_MM_SS = Hour + Minute + Second,
		HH_MM_SS_NNN = Hour + Minute + Second + Millisecond,
		MM_SS = Minute + Second,
		MM_SS_NNN = Minute + Second + Millisecond,
		SS_NNN = Second + Millisecond,
		Date = YYYY_MM_DD,
		Time = HH_MM_SS_NNN,
		/// <summary>
		/// Date and Time use no bits in common, so adding them is the same as combining the flags.
		/// </summary>
		DateTime = YYYY_MM_DD + HH_MM_SS_NNN

		#endregion
	}

	#region Group enumeration

	/// <summary>
	/// Specifies whether to group leaf results.
	/// </summary>
	[Serializable]
	public enum Group
	{
		No,
		Yes,
	}

	#endregion Group enumeration

	#region Order enumeration

	/// <summary>
	/// Specifies the sort order for leaf results.
	/// </summary>
	[Serializable]
	public enum Order
	{
		None,
		Ascending,
		Descending,
	}

	#endregion Order enumeration

	#region Summary enumeration

	/// <summary>
	/// Specifies the aggregate function to summarize leaf results by, if any.
	/// </summary>
	[Serializable]
	public enum Summary
	{
		None,
		Count,
		Avg,
		Sum,
		Min,
		Max,
		/// <summary>
		/// 2 &lt;&lt; 29 is bit 30, which is set apart from the function codes 0 to 5. For example,
		/// SumDistinct is 3 + 0x40000000.
		/// </summary>
		Distinct = 2 << 29,
		CountDistinct = Count + Distinct,
		AvgDistinct = Avg + Distinct,
		SumDistinct = Sum + Distinct,
		MinDistinct = Min + Distinct,
		MaxDistinct = Max + Distinct
	}

	#endregion Summary enumeration
}

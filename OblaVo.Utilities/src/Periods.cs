/*
 * Flag values for relative date periods. Each group of three bits holds last, this and next for
 * days, weeks, months, quarters, years and eras, and flags for fixed dates follow them.
 */
namespace OblaVo.Utilities {
   public enum Periods {
      // empty
      None = 0x00000,

      // days
      Yesterday = 0x00001,
      Today = 0x00002,
      Tomorrow = 0x00004,

      // weeks
      LastWeek = 0x00008,
      ThisWeek = 0x00010,
      NextWeek = 0x00020,

      // months
      LastMonth = 0x00040,
      ThisMonth = 0x00080,
      NextMonth = 0x00100,

      // quarters
      LastQuarter = 0x00200,
      ThisQuarter = 0x00400,
      NextQuarter = 0x00800,

      // years
      LastYear = 0x01000,
      ThisYear = 0x02000,
      NextYear = 0x04000,

      // eras
      LastEra = 0x08000,
      ThisEra = 0x10000,
      NextEra = 0x20000,

      // fixed dates
      AnyTime = 0x40000,
      InPeriod = 0x80000,
      WeekOfYear = 0x100000,
      PeriodYear = 0x200000,
      PeriodRange = 0x400000,

      // composites
      Days = Yesterday | Today | Tomorrow,
      Weeks = LastWeek | ThisWeek | NextWeek,
      Months = LastMonth | ThisMonth | NextMonth,
      Quarters = LastQuarter | ThisQuarter | NextQuarter,
      Years = LastYear | ThisYear | NextYear,
      Eras = LastEra | ThisEra | NextEra,
      /// <summary>
      /// Past, Present and Future are literal masks. Each one includes every Last*, This* or Next*
      /// member respectively.
      /// </summary>
      Past = 0x689249,
      Present = 0xD12492,
      Future = 0x1A24924,
      All = 0x1ffffff,
   }
}

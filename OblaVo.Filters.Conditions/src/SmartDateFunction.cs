/*
 * Renders a date as text, adding hours and minutes only when the time is not exactly midnight,
 * either as a SQL Server expression or in memory.
 */
using System;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;

namespace OblaVo.Filters.Conditions
{
    public sealed class SmartDateFunction : ICustomFunctionOperatorFormattable
    {
        public const string FunctionName = "SmartDate";

        #region ICustomFunctionOperatorFormattable Members

        public string Format(Type providerType, params string[] operands)
        {
            if (!typeof(MSSqlConnectionProvider).IsAssignableFrom(providerType))
            {
                throw new NotSupportedException(string.Format("The SmartDateFunction function does not support the {0} provider", providerType.Name));
            }

            // Style 114 yields hh:mi:ss:mmm, so midnight gives only the dd/mm/yyyy date of style
            // 103. Any other time appends style 108 cut to five characters, so 14:30:15 shows as
            // "14:30".
            return string.Format(@"CASE WHEN (CONVERT(VARCHAR(12), {0}, 114) <> '00:00:00:000')
                                       THEN CONVERT(VARCHAR(10), {0}, 103) + ' ' + CONVERT(VARCHAR(5), {0}, 108)
                                       ELSE CONVERT(VARCHAR(10), {0}, 103)
                                   END", operands[0]); 
        }

        #endregion

        #region ICustomFunctionOperator Members

        public object Evaluate(params object[] operands)
        {
            // A missing or null operand gives an empty string, and a non-DateTime operand fails at
            // the cast.
            if (operands.Length == 0 || operands.Length > 0 && operands[0] == null)
            {
                return String.Empty;
            }
            DateTime dt = (DateTime)operands[0];
            // The "g" and "d" patterns follow the current culture, so in-memory text can differ
            // from the fixed SQL format.
            return dt.ToString(dt.TimeOfDay > TimeSpan.Zero ? "g" : "d");
        }

        public string Name
        {
            get
            {
                return FunctionName;
            }
        }

        public Type ResultType(params Type[] operands)
        {
            return typeof(string);
        }

        #endregion
    }
}

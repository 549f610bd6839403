/*
 * Exposes ContainsNonConfidentialKeyword to criteria as a call to the SQL function
 * dbo.ContainsNonConfidentialKeyword with two operands. It can be formatted only for
 * MSSqlConnectionProvider and its subclasses, and any other provider raises NotSupportedException.
 */
using System;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;

namespace OblaVo.Filters.Conditions
{
    public sealed class GetContainsNonConfidentialKeywordFunction : ICustomFunctionOperatorFormattable {

		public const string FunctionName = "ContainsNonConfidentialKeyword";

        #region ICustomFunctionOperatorFormattable Members

        public string Format(Type providerType, params string[] operands)
        {
            if (!typeof(MSSqlConnectionProvider).IsAssignableFrom(providerType))
            {
                throw new NotSupportedException(string.Format("The ContainsNonConfidentialKeyword function does not support the {0} provider", providerType.Name));
            }
            // Both operands arrive as SQL fragments that are already formatted, and they are
            // placed in the order given.
            return string.Format(@"dbo.ContainsNonConfidentialKeyword({0}, {1})", operands[0], operands[1]); 
        }

        #endregion

        #region ICustomFunctionOperator Members

        /// <summary>
        /// Returns -1 whatever the operands, so no keyword check happens in memory.
        /// </summary>
        public object Evaluate(params object[] operands)
        {
            return -1;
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
            return typeof(bool);
        }

        #endregion
    }
}

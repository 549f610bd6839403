/*
 * Plugs a full-text search function into DevExpress XPO criteria: when criteria are turned into
 * SQL, Format writes it as CONTAINS over the first two formatted operands, and only for a SQL
 * Server provider. Evaluate always throws, so any criteria that use it have to be run by the
 * database.
 */
using System;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;

namespace OblaVo.Filters.Conditions
{
    /// <summary>
    /// Full-text search of a column: FullTextContains(column, searchCondition) gives SQL Server's
    /// CONTAINS(column, searchCondition).
    /// </summary>
    public sealed class FullTextContainsFunction : ICustomFunctionOperatorFormattable
    {
        public const string FunctionName = "FullTextContains";

        #region ICustomFunctionOperatorFormattable Members

        public string Format(Type providerType, params string[] operands)
        {
            // IsAssignableFrom also accepts providers derived from MSSqlConnectionProvider; every
            // other provider type gets NotSupportedException.
            if (!typeof(MSSqlConnectionProvider).IsAssignableFrom(providerType))
            {
                throw new NotSupportedException(string.Format("The FullTextContains function does not support the {0} provider", providerType.Name));
            }
            return string.Format(@"CONTAINS({0}, {1})", operands[0], operands[1]);
        }

        #endregion

        #region ICustomFunctionOperator Members

        public object Evaluate(params object[] operands)
        {
            throw new NotSupportedException("The full-text function '" + FunctionName + "' cannot be evaluated on the client side.");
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

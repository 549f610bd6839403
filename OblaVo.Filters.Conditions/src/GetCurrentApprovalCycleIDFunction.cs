/*
 * Exposes GetCurrentApprovalCycleID to criteria as a call to the SQL function
 * dbo.GetCurrentApprovalCycleID with one operand. Formatting works only for SQL Server providers.
 */
using System;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;

namespace OblaVo.Filters.Conditions
{
    public sealed class GetCurrentApprovalCycleIDFunction : ICustomFunctionOperatorFormattable {

		public const string FunctionName = "GetCurrentApprovalCycleID";

        #region ICustomFunctionOperatorFormattable Members

        public string Format(Type providerType, params string[] operands)
        {
            // IsAssignableFrom accepts MSSqlConnectionProvider and any subclass, and every other
            // provider type throws.
            if (!typeof(MSSqlConnectionProvider).IsAssignableFrom(providerType))
            {
                throw new NotSupportedException(string.Format("The GetCurrentApprovalCycleID function does not support the {0} provider", providerType.Name));
            }
            return string.Format(@"dbo.GetCurrentApprovalCycleID({0})", operands[0]); 
        }

        #endregion

        #region ICustomFunctionOperator Members

        public object Evaluate(params object[] operands)
        {
            // Gives -1 for any input, so only the server-side translation produces a real cycle
            // ID.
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
            return typeof(string);
        }

        #endregion
    }
}
